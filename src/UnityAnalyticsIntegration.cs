/*
 * Starts the Unity Analytics SDK in Start, passing the project id as a string.
 */
using UnityEngine;
using UnityEngine.Cloud.Analytics;

public class UnityAnalyticsIntegration : MonoBehaviour
{
	//<< Use start for initialization
	void Start ()
	{
		UnityAnalytics.StartSDK ("YOUR_UNITY_ANALYTICS_PROJECT_ID");
	}
}
