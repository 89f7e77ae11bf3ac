using UnityEngine;

//scene object that picks the biller integration of the store the app is built for
public class SfBillerConfig : MonoBehaviour
{
	//--
	public SfLibBillerIntegration Initialize()
	{
		if( SparrowConfigIO._store == Sparrow.AndroidStore.GooglePlay )
			return new SfLibBillerIntegrationGooglePlay();

		Debug.LogWarning( "No biller integration for store " + SparrowConfigIO._store );
		return null;
	}
}
