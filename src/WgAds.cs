/*
 * Keeps a reward timestamp in PlayerPrefs as DateTime.ToBinary text; setting the property stores
 * now plus 8 hours, and reading returns now minus the stored time, or zero when nothing is stored.
 */
using System;
using UnityEngine;

public class WgAds {

	static string ppKeyUnityAds = "wg_bg_unityads_new";
	public static TimeSpan LAST_UNITY_REWARD
	{
		get
		{
			if(PlayerPrefs.HasKey(ppKeyUnityAds)){
				DateTime lvc = DateTime.Now;
				long lvb = Convert.ToInt64( PlayerPrefs.GetString(ppKeyUnityAds));				

				// A non-negative stored value is replaced by now plus 8 hours before use, so just
				// after a set or this reset the span is about minus 8 hours and reaches zero 8
				// hours later.
				if(lvb>=0){
					UnityEngine.Debug.LogError("Last ads time is " + lvb);
					
					DateTime lva = System.DateTime.Now;
					lva = lva.AddHours(8);
					
					PlayerPrefs.SetString(ppKeyUnityAds, lva.ToBinary().ToString());
					lvb = Convert.ToInt64( PlayerPrefs.GetString(ppKeyUnityAds));
				}
				
				DateTime lvtemp =  DateTime.FromBinary(lvb);
				
				TimeSpan lvc2 = lvc.Subtract(lvtemp);
				
				return lvc2;
			}
			else
			{
				return new TimeSpan(0,0,0);
			}
		}

		set
		{
			DateTime temp = System.DateTime.Now;
			temp = temp.AddHours(8);
			PlayerPrefs.SetString(ppKeyUnityAds, temp.ToBinary().ToString());
		}
	} 
	
}
