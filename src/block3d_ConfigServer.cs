/*
 * Fetches game configuration in two requests. The first goes to m_url with the id and bundle id,
 * and its response body is the URL of an XML document, which is parsed into BlockGun3DConfig.
 * Parsed kill limits and ad values are stored in PlayerPrefs under their attribute names, and the
 * ad type and timer are passed by SendMessage to SetAdType and SetAdTimer receivers on the same
 * GameObject. BlockGun3DConfig can also be saved to or loaded from a file, and createXML writes
 * default values to bg3d.xml under the persistent data path.
 */
using System.Collections;
using UnityEngine;
using System.Xml;
using System.Xml.Serialization;
using System.IO;

public class block3d_ConfigServer : MonoBehaviour {
	
	public bool testing;
	
	public string m_BundleID;
	public string m_url = "http://localhost/bg/api/getgameconfig.php";
	public string m_id = "bg123456";
	
	/// <summary>
	/// These are the per-level kill limits for createXML. When the array is non-empty, indices 0 to
	/// 5 are read, so it must hold six entries.
	/// </summary>
	public int[] m_DefaultMpKills;
	// Use this for initialization
	void Start () {
		StartCoroutine(getConfig());
	}
	
	void createXML()
	{
		string path = Path.Combine(Application.persistentDataPath, "bg3d.xml");
		Debug.Log(path);
		
		BlockGun3DConfig config = new BlockGun3DConfig();
		config.Adtype = 1;

		// An empty array falls back to 16 kills for each of the six levels.
		if(m_DefaultMpKills.Length == 0)
		{
			config.level_0_MpMaxKills = 16;
			config.level_1_MpMaxKills = 16;
			config.level_2_MpMaxKills = 16;
			config.level_3_MpMaxKills = 16;
			config.level_4_MpMaxKills = 16;
			config.level_5_MpMaxKills = 16;
		}
		else
		{
			config.level_0_MpMaxKills = m_DefaultMpKills[0];
			config.level_1_MpMaxKills = m_DefaultMpKills[1];
			config.level_2_MpMaxKills = m_DefaultMpKills[2];
			config.level_3_MpMaxKills = m_DefaultMpKills[3];
			config.level_4_MpMaxKills = m_DefaultMpKills[4];
			config.level_5_MpMaxKills = m_DefaultMpKills[5];
		}
		
		config.mp_death_ad_frequency = 5;
		config.mp_inactive_timeout = 30;
		config.ad_timer = 60;
		
		config.Save(path);
	}
	
	IEnumerator getConfig()
	{
		
		// When testing is set, the literal suffix test is appended to the bundle id value, so a
		// bundle id of abc is sent as abctest.
		WWW wwwphp = new WWW(m_url + "?id=" + m_id + "&bundleid="+m_BundleID + (testing ? "test" : string.Empty));
		yield return wwwphp;
		
		// If the first request fails, the coroutine logs the error and ends without writing
		// PlayerPrefs, so any values stored earlier remain.
		if (!string.IsNullOrEmpty(wwwphp.error))
		{
			Debug.LogError("Error "+wwwphp.error);
		}
		else
		{
			// The first response's text is used directly as the URL of the XML document.
			WWW wwwxml = new WWW(wwwphp.text);
			yield return wwwxml;
			
			if (!string.IsNullOrEmpty(wwwxml.error))
			{
				Debug.LogError("Error loading config "+wwwxml.error);
			}
			else
			{
				BlockGun3DConfig config = BlockGun3DConfig.LoadFromText(wwwxml.text);
				
				if (config != null)
				{
					Debug.Log(config.level_0_MpMaxKills);
					// With Unity's default SendMessage options, an error is logged when no
					// component on this GameObject has a matching method.
					SendMessage("SetAdType", config.Adtype.ToString());

					// The keys match the XML attribute names, so code reading PlayerPrefs must use
					// the same strings.
					PlayerPrefs.SetInt("level_0_MpMaxKills", config.level_0_MpMaxKills);
					PlayerPrefs.SetInt("level_1_MpMaxKills", config.level_1_MpMaxKills);
					PlayerPrefs.SetInt("level_2_MpMaxKills", config.level_2_MpMaxKills);
					PlayerPrefs.SetInt("level_3_MpMaxKills", config.level_3_MpMaxKills);
					PlayerPrefs.SetInt("level_4_MpMaxKills", config.level_4_MpMaxKills);
					PlayerPrefs.SetInt("level_5_MpMaxKills", config.level_5_MpMaxKills);
					PlayerPrefs.SetInt("mp_death_ad_frequency", config.mp_death_ad_frequency);
					PlayerPrefs.SetInt("mp_inactive_timeout", config.mp_inactive_timeout);
					SendMessage("SetAdTimer", config.ad_timer.ToString());
				}
			}
		}
			
		
	}
	
	// Update is called once per frame
	void Update () {
	
	}
}

[XmlRoot("BlockGun3DConfig")]
public class BlockGun3DConfig
{
	/// <summary>
	/// Each field is read and written as an attribute on the BlockGun3DConfig root element rather
	/// than as a child element.
	/// </summary>
	[XmlAttribute("Adtype")]
	public int Adtype;
	
	[XmlAttribute("level_0_MpMaxKills")]
	public int level_0_MpMaxKills;
	
	[XmlAttribute("level_1_MpMaxKills")]
	public int level_1_MpMaxKills;
	
	[XmlAttribute("level_2_MpMaxKills")]
	public int level_2_MpMaxKills;
	[XmlAttribute("level_3_MpMaxKills")]
	public int level_3_MpMaxKills;
	[XmlAttribute("level_4_MpMaxKills")]
	public int level_4_MpMaxKills;
	[XmlAttribute("level_5_MpMaxKills")]
	public int level_5_MpMaxKills;
	
	[XmlAttribute("mp_death_ad_frequency")]
	public int mp_death_ad_frequency;
	[XmlAttribute("mp_inactive_timeout")]
	public int mp_inactive_timeout;
	[XmlAttribute("ad_timer")]
	public int ad_timer;
	
	/// <summary>
	/// FileMode.Create truncates any existing file at _path, so earlier contents are replaced.
	/// </summary>
	public void Save(string _path)
	{
		var serializer = new XmlSerializer(typeof(BlockGun3DConfig));
		using(var stream = new FileStream(_path, FileMode.Create))
		{
			serializer.Serialize(stream, this);
		}
	}
	
	/// <summary>
	/// Returns null only for a missing file, because just FileNotFoundException is caught; other
	/// I/O or XML errors propagate to the caller.
	/// </summary>
	public static BlockGun3DConfig Load(string _path)
	{
		var serializer = new XmlSerializer(typeof(BlockGun3DConfig));
		try
		{
			using(var stream = new FileStream(_path, FileMode.Open))
			{
				return serializer.Deserialize(stream) as BlockGun3DConfig;
			}
		}
		catch (FileNotFoundException e)
		{
			Debug.Log(e.Message);
			return null;
		}
		
	}
	
	 /// <summary>
	 /// Parses XML held in memory with external resolution disabled and DTDs prohibited, so a
	 /// document containing a DTD raises an exception instead of being processed.
	 /// </summary>
	 public static BlockGun3DConfig LoadFromText(string text) 
	 {
        var serializer = new XmlSerializer(typeof(BlockGun3DConfig));
        XmlReaderSettings settings = new XmlReaderSettings();
        settings.XmlResolver = null;
        settings.ProhibitDtd = true;
        using (XmlReader reader = XmlReader.Create(new StringReader(text), settings))
        {
            return serializer.Deserialize(reader) as BlockGun3DConfig;
        }
	 }
}
