/*
 * Fetches, caches and displays banner ads for the two SfAdIntegrationTeldanexAds instances it
 * registers at start-up, one front-fill and one back-fill. loadAd asks the ad server to describe
 * an ad for a placement, parses the XML reply and downloads the image. It stores a texture or an
 * animated GIF, with its click link, size and beacon URLs, in adCache under the placement. The
 * integration learns the result through onCacheDone or onCacheFail. ShowAd puts the cached entry
 * on the overlay, sets IsActive and lastLink for LsAdHandler, calls the beacon URLs and drops the
 * entry, so each cached ad is shown at most once.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using LgGIF;
using System.Xml.Linq;

public class SfTeldanexAdsConfig : MonoBehaviour
{
	// public prefab variables
	// can be made public for testing with different servers
	private string baseURL = "http://adserver.example/luna/sparrow/?";
	/// <summary>
	/// When false, SfStart destroys the object and registers no integrations.
	/// </summary>
	public bool switchedOn = true;
	
	// to be set from Unity Editor Inspector
	public GUITexture adTexture;
	public GameObject adRoot;
	
	// private static variables
	public static SfTeldanexAdsConfig _config;
	/// <summary>
	/// Click target of the ad last shown; LsAdHandler opens it when the ad image is tapped.
	/// </summary>
	public static string lastLink;
	
	// runtime private variables
	private Dictionary<string,LSADCACHE> adCache = new Dictionary<string, LSADCACHE>();
	
	/// <summary>
	/// One downloaded ad: either texture or _gif is set, and width and height come from the server
	/// or fall back to the image size.
	/// </summary>
	private class LSADCACHE
	{
		public LgGIF.Image _gif;
		public Texture2D texture;
		public string link;
		public int width;
		public int height;
		public string beacon1;
		public string beacon2;
	}
	
	/// <summary>
	/// Set true by ShowAd and set back to false by LsAdHandler.FinalClose when the overlay is
	/// hidden.
	/// </summary>
	public static bool IsActive {get; set;}
	
	public static bool IsAdActive()
	{
		return IsActive;
	}

	
	private void SfStart()
	{
		// Remote config key sf-lsadserver can replace the base URL; this happens before the switch
		// is checked.
		baseURL = SfLibUserData.GetConfig("sf-lsadserver", baseURL);
		
		if(!switchedOn)
		{
			Destroy(this.gameObject);
		}
		else
		{
			IsActive = false;
			_config = this;
			// The front-fill instance gets the name lsf and the other ls, matching what
			// SfAdIntegrationTeldanexAds.getName returns.
			SfLibAdPlacementManager.addAdIntegration("lsf", new SfAdIntegrationTeldanexAds(true));
			SfLibAdPlacementManager.addAdIntegration("ls", new SfAdIntegrationTeldanexAds(false));
		}
	}
	
	/// <summary>
	/// Builds the query appended to baseURL. Without a Sparrow instance, the IDs stay empty, the
	/// store stays GooglePlay and the boot count stays 1.
	/// </summary>
	private string getServerRequestURL(string placement, SfAd.AdType at, bool isFrontfill)
	{
		string lsID = string.Empty;
		string userID = string.Empty;
		Sparrow.AndroidStore androidStore = Sparrow.AndroidStore.GooglePlay;
		int bmCount = 1;
		
		Sparrow session = Sparrow.GetInstance();
		if(session != null)
		{
			lsID = session.teldanexId;
			userID = session.GetUserUid();
			androidStore = session.androidStore;
			bmCount = session.GetBootCount();
		}
		
		string sUrl = baseURL;
		sUrl += "app="+lsID;
		sUrl += "&bld=android";
		if(androidStore == Sparrow.AndroidStore.GooglePlay)
			sUrl += "&store=google";
		else if(androidStore == Sparrow.AndroidStore.Amazon)
			sUrl += "&store=amazon";
		else if(androidStore == Sparrow.AndroidStore.NokiaStore)
			sUrl += "&store=nokiastore";
		else if(androidStore == Sparrow.AndroidStore.AndroidOther)
			sUrl += "&store=androidother";
		
		sUrl += "&uid="+userID+"&v="+SparrowConfigIO._versionCode;
		sUrl += "&w="+Screen.width+"&h="+Screen.height;
		sUrl += "&dui="+WWW.EscapeURL(SystemInfo.deviceUniqueIdentifier);
		sUrl += "&dm="+WWW.EscapeURL(SystemInfo.deviceModel);
		sUrl += "&dn="+WWW.EscapeURL(SystemInfo.deviceName);
		// t is i for screen ads and m for any other type; prio is f for front-fill and b
		// otherwise.
		sUrl += "&t="+(at==SfAd.AdType.ScreenAd?"i":"m");
		sUrl += "&prio="+(isFrontfill?"f":"b");
		sUrl += "&p="+placement;
		sUrl += "&bc="+bmCount;
		// Sends the number the coming impression will have, one above SfAd.impressionCount.
		sUrl += "&ic="+(SfAd.impressionCount+1);
		
		Debug.Log("u: "+sUrl);
		
		return sUrl;
	}
	
	public void loadAd(string placement, SfAd.AdType at, bool isFrontfill, SfAdIntegrationTeldanexAds callback)
	{
		LSADCACHE ac;
		// An entry still in the cache counts as loaded and is reported done at once, without a new
		// request.
		if(!adCache.TryGetValue(placement, out ac))
		{
			StartCoroutine(loadAdAsync(placement, at, isFrontfill, callback));
		}
		else
		{
			callback.onCacheDone(placement);
		}
		
	}
	
	private void TrackAdError(string plc, WWW w, int internalCode)
	{
		Sparrow session = Sparrow.GetInstance();
		if(session != null)
		{
			Debug.Log("ls ad error: WWW: "+(w != null ? w.error : string.Empty)+" / IC: "+internalCode);
			
			session.TrackEvent("sf-lsad-error", "WWW.error", w != null ? w.error : string.Empty, "code", internalCode);
		}
	}
	
    /// <summary>
    /// The while loop runs once and lets any failure leave with break; the flag is cleared only
    /// after a successful cache.
    /// </summary>
    private IEnumerator loadAdAsync(string placement, SfAd.AdType at, bool isFrontfill, SfAdIntegrationTeldanexAds callback)
    {
		// get the server URL built
		string url = getServerRequestURL(placement, at, isFrontfill);
		string data = string.Empty;
		bool doOneLoopForBreak = true;
		
		while(doOneLoopForBreak)
		{
			WWW www = new WWW(url);
	        yield return www;
			
			// server error
			if(www.isDone)
			{
				data = www.text;
			}
			else
			{
				data = null;
				// Every failure reports onCacheFail, and most also send a tracking event whose
				// internal code names the failing step.
				TrackAdError(placement, www, 1);
				callback.onCacheFail(placement);
				break;
			}
			
			if(string.IsNullOrEmpty(data))
			{
				TrackAdError(placement, www, 2);
				callback.onCacheFail(placement);
				break;
			}
			
			XDocument xml = null;
			try
			{
				// Parse errors are swallowed and handled like an unreadable reply, tracked as code
				// 3.
				xml = XDocument.Parse(data);
			} 
			catch(System.Exception)
			{
				xml = null;
			}
			if(xml == null)
			{
				// "0102....no banner to be displayed resp. server error (*)"
				TrackAdError(placement, null, 3);
				callback.onCacheFail(placement);
				break;
			}
			
			// The reply needs a root whose ad child holds image and url; width, height and both
			// beacons are optional.
			XElement node = xml.Root.Element("ad");
			
			string imgUrl = string.Empty;
			string clickUrl = string.Empty;
			int w = 0;
			int h = 0;
			string b1 = string.Empty;
			string b2 = string.Empty;
			
			if(node != null)
			{
				XElement nodeImg = node.Element("image");
				XElement nodeLink = node.Element("url");
				XElement nodeW = node.Element("width");
				XElement nodeH = node.Element("height");
				XElement nodeB1 = node.Element("beacon1");
				XElement nodeB2 = node.Element("beacon2");
				
				if(nodeImg == null || nodeLink == null)
				{
					callback.onCacheFail(placement);
					break;
				}
				
				imgUrl = nodeImg.Value;
				clickUrl = nodeLink.Value;
				
				// Missing or non-numeric sizes stay 0, which later means the image's own size is
				// used.
				if(nodeW != null)
					if(!int.TryParse(nodeW.Value, out w)) w = 0;
				if(nodeH != null)
					if(!int.TryParse(nodeH.Value, out h)) h = 0;
				if(nodeB1 != null)
					b1 = nodeB1.Value;
				if(nodeB2 != null)
					b2 = nodeB2.Value;
				if(string.IsNullOrEmpty(imgUrl) || string.IsNullOrEmpty(clickUrl))
				{
					callback.onCacheFail(placement);
					break;
				}
			}
			else
			{
				// "0102....no banner to be displayed resp. server error (*)"
				TrackAdError(placement, null, 4);
				callback.onCacheFail(placement);
				break;
			}
			WWW wwwT = new WWW(imgUrl);
			yield return wwwT;
			
			if(!wwwT.isDone)
			{
				// content not available
				TrackAdError(placement, wwwT, 5);
				callback.onCacheFail(placement);
				break;
			}
			
			LSADCACHE ac = new LSADCACHE();
			Image gif;
			Texture2D tx;
			if(wwwT.error != null)
			{
				TrackAdError(placement, null, 8);
				callback.onCacheFail(placement);
				break;
			}
			else
			{
				// The data is classified by its leading bytes: matching data goes to LgGIF.Image,
				// and anything else to the WWW texture.
				if(IsGIF(wwwT.bytes))
				{
					gif = new LgGIF.Image();
					if(gif.Load(wwwT.bytes))
					{
						tx = null;
						// A server width of 0 with a 320x50 GIF gives width 320, while a server
						// width of 300 wins over the image.
						ac.width = w == 0 ? gif._width : w;
						ac.height = h == 0 ? gif._height : h;
					}
					else
					{
						TrackAdError(placement, null, 7);
						callback.onCacheFail(placement);
						break;
					}
				}
				else
				{
					gif = null;
					tx = wwwT.texture;
					if(tx == null)
					{
						TrackAdError(placement, null, 6);
						callback.onCacheFail(placement);
						break;
					}
					
					ac.width = w == 0 ? tx.width : w;
					ac.height = h == 0 ? tx.height : h;
				}
			}
					
			// create cache data set
			// save to dictionary
			
			adCache.Remove(placement);
			ac._gif = gif;
			ac.texture = tx;
			ac.link = clickUrl;
			ac.beacon1 = b1;
			ac.beacon2 = b2;
			// Dictionary.Add throws on an existing key, which the Remove above prevents.
			adCache.Add(placement, ac);
			
			// fire cached event
			Debug.Log("cached ad: "+placement);
			callback.onCacheDone(placement);
			
			doOneLoopForBreak = false;
		}
		
    }
	
	/// <summary>
	/// Needs more than six bytes and compares the first six against a fixed signature, with two
	/// allowed values for the fifth byte.
	/// </summary>
	private bool IsGIF(byte[] data)
	{
		bool ret = false;
		if(data.Length > 6)
		{
			if(data[0] == 71 && data[1] == 73 && data[2] == 70 && data[3] == 56)
			if(data[4] == 55 || data[4] == 57)
			if(data[5] == 97)
				ret = true;
		}
		return ret;
	}
	
	public void ShowAd(string placement)
	{
		LSADCACHE ac;
		// With no entry nothing is shown, yet the placement is still removed below.
		if(adCache.TryGetValue(placement, out ac) && ac != null)
		{
			Texture2D t = ac.texture;
			if(t != null)
			{
				// Centers the image on the anchor: a 320x50 ad gets an inset starting at x -160, y
				// -25.
				adTexture.pixelInset = new Rect(-(ac.width/2), -(ac.height/2), ac.width, ac.height);
				adTexture.texture = t;
				lastLink = ac.link;
				
				IsActive = true;
				
				// Beacon URLs are stored in PlayerPrefs and read back from there by callBeacons.
				PlayerPrefs.SetString("sf-adbeacon1", ac.beacon1);
				PlayerPrefs.SetString("sf-adbeacon2", ac.beacon2);
				PlayerPrefs.Save();

				adRoot.SetActive(true);
				Debug.Log("show ad: "+placement);
				
				StartCoroutine(callBeacons());
			}
			else if(ac._gif != null)
			{
				// GIF ads leave adTexture.texture untouched; the LsAdHandler on the same object
				// animates the GIF and draws it centered on screen.
				adTexture.gameObject.GetComponent<LsAdHandler>()._currentGif = ac._gif;
				lastLink = ac.link;
				
				IsActive = true;
				
				PlayerPrefs.SetString("sf-adbeacon1", ac.beacon1);
				PlayerPrefs.SetString("sf-adbeacon2", ac.beacon2);
				PlayerPrefs.Save();

				adRoot.SetActive(true);
				Debug.Log("show ad: "+placement);
				
				StartCoroutine(callBeacons());
			}
		}
		
		// Removing after the show means the next cacheAd for this placement downloads a fresh ad.
		adCache.Remove(placement);
	}
	
	/// <summary>
	/// Calls each non-empty beacon URL in turn, waiting for the first before the second; responses
	/// are only logged, not checked.
	/// </summary>
	private IEnumerator callBeacons()
	{
		string b1 = PlayerPrefs.GetString("sf-adbeacon1", string.Empty);
		string b2 = PlayerPrefs.GetString("sf-adbeacon2", string.Empty);
		
		if(!string.IsNullOrEmpty(b1))
		{
			WWW www = new WWW(b1);
			yield return www;
			Debug.Log("beacon1 called");
		}
		
		if(!string.IsNullOrEmpty(b2))
		{
			WWW www = new WWW(b2);
			yield return www;
			Debug.Log("beacon2 called");
		}
	}
}
