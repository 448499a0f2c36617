/*
 * Initializes the ad manager at scene start; ShowAd starts an interstitial ad.
 */
using UnityEngine;

public class AdMobWiz : MonoBehaviour { 
	// Use this for initialization
	private void Start () {
		UM_AdManager.instance.Init();
	}

	public void ShowAd(){
		UM_AdManager.instance.StartInterstitialAd();
	}
}
