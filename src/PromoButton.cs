/*
 * Shows a downloaded cross-promotion icon from the second app launch on, counting launches in
 * PlayerPrefs. Start keeps the object across scene loads with its renderers hidden, FetchInfo
 * loads the icon and then a destination URL and shows the button only if both succeed, and OnClick
 * opens the URL and removes the button. Any failed step destroys the object.
 */
using UnityEngine;
using System.Collections;

public class PromoButton : MonoBehaviour {
	
	public GameObject objectToTexture;
	string destinationUrl = string.Empty;
	int numSessions;
	string lastPromoUrl=string.Empty;
	public string textureQueryUrl = "http://www.crosspromo.example/crossPromo/icon_ch.png";
	public string destinationQueryUrl_and = "http://www.crosspromo.example/crossPromo/url_ch_and.txt";
	public string destinationQueryUrl_ios = "http://www.crosspromo.example/crossPromo/url_ch_ios.txt";

	private void Start () 
	{
		if(PlayerPrefs.HasKey("numSessions")){
			numSessions=PlayerPrefs.GetInt("numSessions");
		}
		// A missing key leaves numSessions at 0, so the first launch stores 1 and is destroyed
		// below, while the second stores 2 and goes on.
		numSessions++;
		PlayerPrefs.SetInt("numSessions", numSessions);

		if(PlayerPrefs.HasKey("lastPromoUrl")){
			lastPromoUrl=PlayerPrefs.GetString("lastPromoUrl");
		}
		if(!PlayerPrefs.HasKey("promoPressed")){
			PlayerPrefs.SetInt("promoPressed", 0);
		}

		if(objectToTexture==null || numSessions<=1){
			Destroy(this.gameObject);
			return;
		}
		
		DontDestroyOnLoad(this.gameObject);
		foreach(Renderer r in this.GetComponentsInChildren<Renderer>()){
			r.enabled=false;
		}
		
		StartCoroutine(FetchInfo());
	}

	
	private IEnumerator FetchInfo() {
		string destUrl=destinationQueryUrl_and;

		
		WWW wwwTexture = new WWW(textureQueryUrl);
		yield return wwwTexture; // wait for answer
		
		if(wwwTexture.error==null || wwwTexture.error==string.Empty){
			if(wwwTexture.texture!=null){
				objectToTexture.renderer.material.mainTexture = wwwTexture.texture;
				
				WWW wwwDestination = new WWW(destUrl);
				yield return wwwDestination;
				if(wwwDestination.error==null || wwwDestination.error==string.Empty){
					if(wwwDestination.text!=string.Empty){
						destinationUrl = wwwDestination.text;
						
						// A new destination clears promoPressed so the promo shows again; the same
						// destination already pressed removes the button instead.
						if(lastPromoUrl!=destinationUrl){
							PlayerPrefs.SetString("lastPromoUrl", destinationUrl);
							PlayerPrefs.SetInt("promoPressed", 0);
						}else{
							if(PlayerPrefs.GetInt("promoPressed")==1){
								Destroy(this.gameObject);
								yield break;
							}
						}
						
						foreach(Renderer r in this.GetComponentsInChildren<Renderer>()){
							r.enabled=true;
						}
					}else{
						Destroy(this.gameObject);
					}
				}else{
					Destroy(this.gameObject);
				}
			}else{
				Destroy(this.gameObject);
			}
		}else{
			Destroy(this.gameObject);
		}
	}
	
	/// <summary>
	/// Does nothing until FetchInfo has stored a destination; after opening it, marks it pressed so
	/// later launches skip that same URL.
	/// </summary>
	public void OnClick(){
		if(destinationUrl==string.Empty)
			return;
		
		Application.OpenURL(destinationUrl);
		PlayerPrefs.SetInt("promoPressed", 1);
		Destroy(this.gameObject);
	}
	
	public void OnKill(){
		Destroy(this.gameObject);
	}
}
