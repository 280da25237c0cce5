/*
 * Checks the Menu scene in one copy: its single untitled button loads a scene with a ViralLeader,
 * and the camera's InterstitialAd logs a load and a show on start, shows again on
 * showInterstitial, and only loads when showing on load is off.
 */
using System.Linq;
using UnityEngine;
using Xunit;

public class MenuTests {
	[Fact]
	public void MenuButtonLoadsDemoScene() {
		Copy menu = Play.Start("Menu")[0];
		Play.Run(Copy.Step);
		Assert.Equal("Button \"\"", menu.Controls.Single().ToString());
		// The button's text is empty, so it is picked by index.
		menu.Click("0");
		Assert.NotNull(menu.Get<ViralLeader>("Player"));
		Play.NoErrors(menu);
	}

	[Fact]
	public void InterstitialIsShownOnLoadAndOnDemand() {
		Copy menu = Play.Start("Menu")[0];
		menu.Get<InterstitialAd>("Main Camera").TestDeviceID = "phone";
		Play.Run(Copy.Step);
		Assert.Equal(new[] { "Interstitial loaded for YOUR_AD_UNIT_ID on test device phone", "Interstitial shown for YOUR_AD_UNIT_ID" }, menu.Log);
		menu.Find("Main Camera").SendMessage("showInterstitial");
		Assert.Equal(2, menu.Log.Count(l => l == "Interstitial shown for YOUR_AD_UNIT_ID"));

		menu = Play.Start("Menu")[0];
		menu.Get<InterstitialAd>("Main Camera").ShowInterstitialOnLoad = false;
		Play.Run(Copy.Step);
		Assert.Equal(new[] { "Interstitial loaded for YOUR_AD_UNIT_ID" }, menu.Log);
	}
}
