/*
 * Start initializes WPresage and copies the inspector-set wg_UnityAds into a static field; ShowAd
 * asks for an interstitial, and when none is found the handler falls back to that static Unity Ads
 * instance.
 */
using UnityEngine;

public class PresageWiz : MonoBehaviour
{
	public wg_UnityAds uAds;
	public static wg_UnityAds g_uAds;

	private void Start () {
		WPresage.Initialize();
		g_uAds = uAds;
	}


	private void ShowAd()
	{
		WHandlerImpl listener = new WHandlerImpl();
		WPresage.AdToServe("interstitial", listener);
	}
}


public class WHandlerImpl : WPresage.IADHandler
{
	public void OnAdNotFound()
	{
		Debug.Log("onAdNotFound");

		PresageWiz.g_uAds.ShowUnityAdSP();
	}
	
	public void OnAdFound()
	{
		Debug.Log("onAdFound");
	}
	
	public void OnAdClosed()
	{
		Debug.Log("onAdClosed");
	}
}
