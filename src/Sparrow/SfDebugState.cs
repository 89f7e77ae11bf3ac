/*
 * Holds debug fields for the inspector. Start forces switchedOn to false, so the GameObject this
 * component sits on is always destroyed on its first Start.
 */
using System.Security.Cryptography;
using UnityEngine;

public class SfDebugState : MonoBehaviour
{
	private Sparrow _sf;
	private SfVirtualGood _vg;
	
	public bool debugClearSavedData;

	// Data:
	public int outCurrencyAmount;
	public int outVgQuantity;
	public float outTimeScale;

	private string _vgcached = null;
	
    public bool switchedOn = true;

	public bool debugConfigVc = true;
	public string debugConfigVgUid = string.Empty;
	private float debugConfigInterval = 2f;

	void Awake ()
	{

	}
    
    // Use this for initialization
    void Start()
    {
        switchedOn = false;
        if( ! switchedOn )
        {
            // Destroy removes the whole GameObject, together with its other components and
            // children.
            Destroy(gameObject);
            return;
        }
	}

	void OnDestroy()
	{
	}
}
