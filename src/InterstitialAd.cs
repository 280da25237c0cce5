/*
 * On Start, builds a Java admob.admob object from the publisher ID, test device ID and
 * show-on-load flag, then forwards showInterstitial calls to it.
 */
using UnityEngine;

public class InterstitialAd : MonoBehaviour {
	/// <summary>
	/// Static, so all instances share one object, and each Start replaces it.
	/// </summary>
	private static AndroidJavaObject jo;
	
	public string PublisherID = "YOUR_AD_UNIT_ID";
	
	public string TestDeviceID = string.Empty;
	
	public bool ShowInterstitialOnLoad = true;

	void Start() {
		initializeInterstitial();
	}
	
	private void initializeInterstitial() {
		jo = new AndroidJavaObject("admob.admob", new object[] {PublisherID,
			                                                    TestDeviceID, 
			                                                    ShowInterstitialOnLoad});
	}
	
	public void showInterstitial() {
		// Needs Start to have run first; until then jo is null.
		jo.Call("showInterstitial");
	}
}
