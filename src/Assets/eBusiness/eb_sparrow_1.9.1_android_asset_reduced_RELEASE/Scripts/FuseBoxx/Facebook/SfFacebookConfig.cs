using UnityEngine;

public class SfFacebookConfig : MonoBehaviour
{
	// to be set in Unity UI Editor Inspector
	public string fabebookPageUrl;
	
	// private static variables
	private static string _fabebookPageUrl = null;
	
	private void SfStart()
	{
		_fabebookPageUrl = fabebookPageUrl;
	}

	/// <summary>
	/// Does nothing until an SfStart has copied the Inspector URL into the static field.
	/// </summary>
	public static void OpenFacebookPage()
	{
		if(_fabebookPageUrl != null)
			Application.OpenURL(_fabebookPageUrl);
	}

}
