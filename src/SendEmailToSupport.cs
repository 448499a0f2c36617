/*
 * Opens the device mail client on a mailto link with a subject built from appName and an empty
 * body.
 */
using UnityEngine;

public class SendEmailToSupport : MonoBehaviour
{
	public string appName = "appName";

	private void SendEmail()
	{
		string email = "support@feedback-desk.example";
		string subject = escapeURL("Feedback on "+appName);
		string body = escapeURL("");
		Application.OpenURL("mailto:" + email + "?subject=" + subject + "&body=" + body);
	}
	string escapeURL (string url)
	{
		return WWW.EscapeURL(url).Replace("+","%20");
	}
}
