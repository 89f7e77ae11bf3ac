/// <summary>
/// Base for ad network integrations. Subclasses implement the abstract support, cache, show and
/// readiness calls, and report outcomes by calling the protected fire methods. Those methods pass
/// the placement name to subscribers and do nothing when no handler is attached. Placements
/// subscribe to these events to learn when their ad has cached or finished showing.
/// </summary>
public abstract class SfLibAdIntegration
{
	public delegate void IntegrationEvent( string placement );
	public event IntegrationEvent onCache;
	public event IntegrationEvent onCacheFailed;
	public event IntegrationEvent onShowDone;
	public event System.Action onRequestPromo;

	//--
	protected void fireCache( string placement )
	{
		if( onCache != null )
			onCache( placement );
	}

	//--
	protected void fireCacheFailed( string placement )
	{
		if( onCacheFailed != null )
			onCacheFailed( placement );
	}

	//--
	protected void fireShowDone( string placement )
	{
		if( onShowDone != null )
			onShowDone( placement );
	}

	//--
	protected void fireRequestPromo()
	{
		if( onRequestPromo != null )
			onRequestPromo();
	}
	
	//--

	public abstract bool checkSupport( SfAd.AdType tp, SfAd.Rewards rw, SfAd.CustomRewards customRw, string vgUid, int vgAmount  );	

	public abstract void cacheAd	 ( string placement, SfAd.AdType tp, SfAd.Rewards rw, SfAd.CustomRewards customRw, string vgUid, int vgAmount  );	
	
	public abstract void showAd		 ( string placement, SfAd.AdType tp, SfAd.Rewards rw, SfAd.CustomRewards customRw, string vgUid, int vgAmount  );	

	public abstract bool canShowAd   ( string placement, SfAd.AdType tp, SfAd.Rewards rw, SfAd.CustomRewards customRw, string vgUid, int vgAmount  );	

	public abstract string getName   ();
}
