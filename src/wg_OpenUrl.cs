using UnityEngine;

public class wg_OpenUrl : MonoBehaviour
{
	public string m_Url = "";

	public void OpenUrl ()
	{
		// An empty m_Url is skipped; a null one throws here.
		if (!(m_Url.Equals(string.Empty))){
			Application.OpenURL(m_Url);
		}
	}
}
