using UnityEngine;
using UnityEngine.Advertisements;

/// <summary>
/// Unity Ads fallback for PresageWiz: shows an ad when one is ready.
/// </summary>
public class wg_UnityAds : MonoBehaviour
{
    public string m_GameId = string.Empty;

    void Start()
    {
        Advertisement.Initialize(m_GameId);
    }

    public void ShowUnityAdSP()
    {
        if (Advertisement.IsReady())
        {
            Advertisement.Show();
        }
        else
        {
            Debug.Log("wg_UnityAds->ShowUnityAdSP no ad ready");
        }
    }
}
