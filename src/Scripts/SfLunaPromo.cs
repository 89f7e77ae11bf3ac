/*
 * Shows a yes/no promotion overlay and turns a completed click on one of its buttons into a
 * purchase or a decline sent to the Sparrow instance. On hides the overlay at Start and shows it
 * again when called with true, toggling every child renderer and collider and the attached camera
 * together. Update runs a two-step press and release machine in _state: pressing a button records
 * it and swaps in its down material, and releasing over the same button fires its action and hides
 * the overlay.
 */
using UnityEngine;

public class SfLunaPromo : MonoBehaviour
{
	public string _promoID = null;
	public string _purchaseID = null;
	public GameObject _yes = null;
	public GameObject _no = null;
	public Material _yesUpMaterial = null;
	public Material _yesDownMaterial = null;
	public Material _noUpMaterial = null;
	public Material _noDownMaterial = null;

	/// <summary>
	/// Gates Update; it is only set by On, so input is ignored while the overlay is hidden.
	/// </summary>
	private bool _on = false;

	public void On(bool on)
	{
		// Passing true also finds renderers and colliders on inactive children, so they are all
		// switched even if some objects start inactive.
		Renderer[] rarr = GetComponentsInChildren<Renderer>(true);
		foreach (Renderer r in rarr)
		{
			r.enabled = on;
		}
		
		Collider[] carr = GetComponentsInChildren<Collider>(true);
		foreach (Collider c in carr)
		{
			c.enabled = on;
		}
		
		_on = on;
		camera.enabled = on;
		
		if (on)
		{
			// Showing the overlay clears any press left over from the last time it was shown.
			_state = enSTATES.UP;
			
			if (_yesUpMaterial != null)
			{
				_yes.renderer.material = _yesUpMaterial;
			}
			
			if (_noUpMaterial != null)
			{
				_no.renderer.material = _noUpMaterial;
			}
		}
	}
	
	/// <summary>
	/// UP means no press is pending. The DOWN states remember which button the press started on, so
	/// a release counts only over that same button.
	/// </summary>
	private enum enSTATES
	{
		UP,
		YES_DOWN,
		NO_DOWN
	}
	private enSTATES _state;
	
	// Use this for initialization
	void Start ()
	{
		On(false);
	}
	
	// Update is called once per frame
	void Update ()
	{
		if (_on && _yes != null && _no != null)
		{
			// Release is tested before press, so a press that comes in the same frame as a release
			// is dropped.
			if (Input.GetMouseButtonUp(0))
			{
				Ray ray = camera.ScreenPointToRay(Input.mousePosition);
				RaycastHit hit = new RaycastHit();
				if (Physics.Raycast(ray, out hit))
				{
					// Dragging from No onto Yes and releasing does nothing, because _state is
					// NO_DOWN and not YES_DOWN.
					if (hit.transform.gameObject == _yes && _state == enSTATES.YES_DOWN)
					{
						Sparrow sf = Sparrow.GetInstance();
						if (sf != null)
						{
							sf.InitiatePurchase(_purchaseID, true);
						}
						
						On(false);
					}
					else if (hit.transform.gameObject == _no && _state == enSTATES.NO_DOWN)
					{
						Sparrow sf = Sparrow.GetInstance();
						if (sf != null)
						{
							sf.PromoNotPurchased(true);
						}
						
						On(false);
					}
				}
				
				// This runs after any release, hit or miss, so a cancelled drag still restores the
				// up look. It also runs after On(false).
				_state = enSTATES.UP;		// Up status always valid
				if (_yesUpMaterial != null)
				{
					_yes.renderer.material = _yesUpMaterial;
				}
				
				if (_noUpMaterial != null)
				{
					_no.renderer.material = _noUpMaterial;
				}
			}
			else if (Input.GetMouseButtonDown(0))
			{
				Ray ray = camera.ScreenPointToRay(Input.mousePosition);
				RaycastHit hit = new RaycastHit();
				if (Physics.Raycast(ray, out hit))
				{
					if (hit.transform.gameObject == _yes)
					{
						_state = enSTATES.YES_DOWN;
						if (_yesDownMaterial != null)
						{
							_yes.renderer.material = _yesDownMaterial;
						}
					}
					else if (hit.transform.gameObject == _no)
					{
						_state = enSTATES.NO_DOWN;
						if (_noDownMaterial != null)
						{
							_no.renderer.material = _noDownMaterial;
						}
					}
				}
			}
		}
	}
}
