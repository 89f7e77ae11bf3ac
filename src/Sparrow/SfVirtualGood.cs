/*
 * Describes a virtual good for the inspector and reads its owned quantity from PlayerPrefs.
 */
using UnityEngine;

public class SfVirtualGood : MonoBehaviour
{
	public int initialQuantity;
	public int maxQuantity = -1;			// no limit by default
	public int vcUnitPrice;

	public string title;
	public string description;

	public string gategory;
	public int type;

	public bool disableTracking;

	public int GetQuantity()
	{
		// The key uses the GameObject's name, so renaming the object starts a new count. An unset
		// key returns 0.
		return PlayerPrefs.GetInt("sf.vgq." + gameObject.name);
	}
}
