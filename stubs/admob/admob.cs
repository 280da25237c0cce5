// Stand-in for the Android ad plug-in, not the plug-in itself: it keeps its settings and loads an
// interstitial; showing one prints a line to the game's log naming the publisher ID.
using UnityEngine;

namespace admob {
	public class admob {
		readonly string publisherID;

		public admob(string publisherID, string testDeviceID, bool showInterstitialOnLoad) {
			this.publisherID = publisherID;
			Debug.Log("Interstitial loaded for " + publisherID + (testDeviceID.Length > 0 ? " on test device " + testDeviceID : ""));
			if (showInterstitialOnLoad)
				showInterstitial();
		}

		public void showInterstitial() {
			Debug.Log("Interstitial shown for " + publisherID);
		}
	}
}
