/*
 * Drives one part of the ad overlay. The isBackground and isCloseButton flags pick its role:
 * full-screen background, corner close button, or the ad image itself, which also animates and
 * draws a GIF when one is set. CloseAd starts a countdown kept in a static that all instances
 * share. The close button's OnGUI counts it down and then calls FinalClose, which hides the parent
 * object.
 */
using UnityEngine;
using LgGIF;

public class LsAdHandler : MonoBehaviour
{
	public bool isBackground = false;
	public bool isCloseButton = false;
	
	private static int closeCountdown;

	public Image _currentGif = null;
	
	
	void OnEnable()
	{
		if(isBackground)
		{
			guiTexture.pixelInset = new Rect(0,0,Screen.width, Screen.height);
		}
		if(isCloseButton)
		{
			int maxSiz = 100;
			int minSiz = 40;
			
			int curSiz = Screen.width < Screen.height ? Screen.width : Screen.height;
			// One tenth of the shorter screen side, clamped to 40..100 pixels; a 720x1280 screen
			// gives 72.
			curSiz /= 10;
			if(curSiz < minSiz) curSiz = minSiz;
			if(curSiz > maxSiz) curSiz = maxSiz;
			
			
			guiTexture.pixelInset = new Rect(-curSiz, -curSiz, curSiz, curSiz);
		}
		
		closeCountdown = -1;
	}
	
	void OnDisable()
	{
		// reset textures
		if(!isBackground && !isCloseButton)
		{
			guiTexture.texture = null;
			_currentGif = null;
			Debug.Log("clear ad texture");
		}
	}
	
	
	private void Update()
	{
		if(_currentGif != null)
			_currentGif.Animate();
	}
	
	private void OnGUI()
	{
		if(isCloseButton && closeCountdown != -1)
		{
			// Counts OnGUI calls rather than frames, and OnGUI can run several times per frame, so
			// the 50-step delay is not a fixed number of frames.
			closeCountdown--;
			if(closeCountdown <= 0)
			{
				this.SendMessage("FinalClose");
			}
		}
		
		if(isCloseButton && Input.GetKeyUp("escape"))
		{
			CloseAd();
		}
		
		if(_currentGif != null)
			_currentGif.Draw((Screen.width-_currentGif._width)/2, (Screen.height-_currentGif._height)/2);
	}
	
	//----------------------------------------------------
	
	private void OnMouseDown()
	{
		if(!isBackground && !isCloseButton)
		{
			CloseAd();
			Application.OpenURL(SfTeldanexAdsConfig.lastLink);
		}
	}
	
	private void OnMouseUp()
	{
		if(isCloseButton)
		{
			CloseAd();
		}
	}
	
	private void FinalClose()
	{
		closeCountdown = -1;
		SfTeldanexAdsConfig.IsActive = false;
		transform.parent.gameObject.SetActive(false);
	}
	
	private void CloseAd()
	{
		if(closeCountdown == -1)
		{
			closeCountdown = 50;
		}
	}
	
	
}
