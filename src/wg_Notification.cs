/*
 * Static wrappers that log, then, only on Android or iPhone players, schedule or cancel local
 * notifications through the UM_NotificationController singleton; on any other platform they only
 * log.
 */
using UnityEngine;



public class wg_Notification {

	public static void SetNotification(string _header,string _body,  int _time){
		Debug.Log("SetNotification "+_header+" "+_body+" "+_time);
		if(Application.platform == RuntimePlatform.Android || Application.platform == RuntimePlatform.IPhonePlayer)
		{
			SA_Singleton<UM_NotificationController>.instance.ScheduleLocalNotification(_header,_body,_time);
		}
	}

	public static void CancelAllNotifications ()
	{
		Debug.Log("CancelAllNotifications");
		if(Application.platform == RuntimePlatform.Android || Application.platform == RuntimePlatform.IPhonePlayer)
		{
			SA_Singleton<UM_NotificationController>.instance.CancelAllLocalNotifications();
		}
	}
}
