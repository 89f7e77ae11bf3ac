/*
 * Shows a native Android yes/no alert and turns the user's answer into the OnConfirm or OnCancel
 * event. The alert callbacks only set flags. Update takes one flag, starts a coroutine that waits
 * half a second of real time, then sends a message to this GameObject, raises the event and
 * resets, or destroys the dialog. QuickShowDialogYesNo builds a temporary dialog object in a
 * single call.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class SfStandardDialog : MonoBehaviour
{
	public enum DialogType
	{
		YesNo
	}

	public enum DialogShowMode
	{
		Manual,
		Start,
		OnClick,
		AppResume
	}

	public DialogShowMode dialogShowMode = DialogShowMode.Manual;
	public DialogType dialogType = DialogType.YesNo;

	public string title;
	public string description;

	public bool destroyWhenDone = true;

	public string txtYes = "Yes";
	public string txtNo = "No";
	
	public delegate void DialogEvent();
	public event DialogEvent OnConfirm;
	public event DialogEvent OnCancel;

	/// <summary>
	/// Set from the alert callbacks and consumed in Update. processSelection blocks a second answer
	/// while one is waiting.
	/// </summary>
	private bool fireConfirm = false;
	private bool fireCancel = false;
	private bool processSelection = false;
	private float _timeToContinue = 0.0f;

	// Use this for initialization
	void Start()
	{
		if (dialogShowMode == DialogShowMode.Start)
		{
			ShowDialog();
		}
	}
	
	// Update is called once per frame
	void Update()
	{
		if (!processSelection)
		{
			if (fireConfirm)
			{
				processSelection = true;
				// Real time is used, so the delay still elapses when Time.timeScale is 0.
				_timeToContinue = Time.realtimeSinceStartup + 0.50f;
				StartCoroutine (DoConfirm ());
			}
			else if (fireCancel)
			{
				processSelection = true;
				_timeToContinue = Time.realtimeSinceStartup + 0.50f;
				StartCoroutine (DoCancel ());
			}
		}
	}
	
	public static void QuickShowDialogYesNo(string title, string description, string txtYes, string txtNo, DialogEvent confirmEvent, DialogEvent cancelEvent)
	{
		GameObject go = new GameObject("sf.temp.dialog");
		// AddComponent runs OnEnable at once, so the alert listeners are in place before
		// ShowDialog opens the alert.
		SfStandardDialog sd = go.AddComponent<SfStandardDialog>();

		sd.title = title;
		sd.description = description;
	    sd.txtYes = txtYes;
	    sd.txtNo = txtNo;
		sd.dialogType = DialogType.YesNo;
		sd.destroyWhenDone = true;

		if (confirmEvent != null)
		{
			sd.OnConfirm += confirmEvent;
		}

		if (cancelEvent != null)
		{
			sd.OnCancel += cancelEvent;
		}

		sd.ShowDialog();
	}

	public void ShowDialog()
	{
        EtceteraAndroid.showAlert(title, description, txtYes, txtNo);
	}
	
	public void OnApplicationPause(bool pause)
	{
		if (!pause && dialogShowMode == DialogShowMode.AppResume)
		{
			ShowDialog();
		}
	}
	
	private void SelectionDone()
	{
		fireConfirm = false;
		fireCancel = false;
		processSelection = false;
		if (destroyWhenDone)
		{
			// Destroying the object disables it, and OnDisable then unsubscribes from the alert
			// events.
			Destroy(gameObject);
		}
	}
	
	private IEnumerator DoConfirm()
	{
		bool quit = false;
		while (!quit)
		{
			yield return null;
			if (Time.realtimeSinceStartup >= _timeToContinue)
			{
		        SendMessage("SfDialogConfirm", SendMessageOptions.DontRequireReceiver);
				if (OnConfirm != null)
				{
					OnConfirm();
				}
		
				SelectionDone();
				quit = true;
			}
		}
	}
	
	private IEnumerator DoCancel()
	{
		bool quit = false;
		while (!quit)
		{
			yield return null;
			if (Time.realtimeSinceStartup >= _timeToContinue)
			{
				SendMessage("SfDialogCancel", SendMessageOptions.DontRequireReceiver);
				if (OnCancel != null)
				{
					OnCancel();
				}
			
				SelectionDone();
				quit = true;
			}
		}
	}

    void OnEnable()
    {
        // The manager's events are static, so every enabled dialog receives each alert result, not
        // only the dialog that showed it.
        EtceteraAndroidManager.alertButtonClickedEvent += alertButtonClickedEvent;

	EtceteraAndroidManager.alertCancelledEvent += alertCancelledEvent;

    }


    void OnDisable()
    {
        EtceteraAndroidManager.alertButtonClickedEvent -= alertButtonClickedEvent;

	EtceteraAndroidManager.alertCancelledEvent -= alertCancelledEvent;
	}

	// listeners
        void alertButtonClickedEvent(string positiveButton)
        {
		// Matching is done on button text. If txtYes equals txtNo, every click counts as confirm.
		if (positiveButton == txtYes)
		{
			fireConfirm = true;
		}
		else if (positiveButton == txtNo)
		{
			fireCancel = true;
		}
	}
    
	void alertCancelledEvent()
	{
		fireCancel = true;
	}
}
