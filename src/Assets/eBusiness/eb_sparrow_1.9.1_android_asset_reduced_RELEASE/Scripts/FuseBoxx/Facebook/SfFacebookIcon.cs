/*
 * Click handler that forwards a click to SfFacebookConfig.OpenFacebookPage.
 */
using UnityEngine;

public class SfFacebookIcon : MonoBehaviour
{
	
	private void OnClick()
	{
		SfFacebookConfig.OpenFacebookPage();
	}
	
}
