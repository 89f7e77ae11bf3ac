/*
 * Holds one provider's parsed limits along with its running show count and its last show time, in
 * whole seconds since startup. The placement reads these fields for its quota checks, and
 * confirmShow updates them.
 */
using UnityEngine;

public class SfLibAdPlacementProviderData
{
	private string	_providerName;

	//add these
	public int		_max_impressions;
	public int		_min_time_interval;
	public int		_alloc_percentage;

	//---cache these for next time
	public int		_impressions;
	public long 	_last_impression_time;

	//--------- accessors
	//--
	public SfLibAdPlacementProviderData(string provider, int max_impressions, int min_time_interval, int alloc_percentage )
	{
		_max_impressions 	= max_impressions;
		_min_time_interval 	= min_time_interval;
		_alloc_percentage 	= alloc_percentage;
		_providerName	  	= provider;
	}

	//--
	public string getProviderName()
	{ return _providerName; }

	//--
	public void confirmShow()
	{
		_impressions += 1;
		_last_impression_time = (long)( Time.realtimeSinceStartup );
	}

	public float GetTimeTillAvailable()
	{
		if( _last_impression_time == 0 )
			return 0f;

		float elapsed = Time.realtimeSinceStartup - _last_impression_time;
		// With a 30-second interval, a show at 100 and now at 112.5, the wait is 17.5 seconds; the
		// result stays between 0 and the interval.
		return Mathf.Clamp( _min_time_interval - elapsed, 0f, _min_time_interval );
	}
}
