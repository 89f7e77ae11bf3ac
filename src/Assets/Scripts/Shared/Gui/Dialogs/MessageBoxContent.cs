/*
 * Base class for message box bodies. FireButtonEvent calls the given handler, then closes the box
 * held in MessageBox when the globally open box shows this content. Disabling the component raises
 * OnClosed, except during application quit.
 */
using RenviRel.Gui.MessageBox;
using UnityEngine;

namespace RenviRel.Gui.Menus.MessageBox.Contents
{
	public abstract class MessageBoxContent : MonoBehaviour
	{
		public bool DisableBackButton = false;

		public delegate void ButtonClickedHandler();

		public event ButtonClickedHandler OnClosed;

		public RenviRel.Gui.MessageBox.MessageBox MessageBox { get; set; }

		protected void FireButtonEvent(ButtonClickedHandler eventHandler)
		{
		    if (eventHandler != null)
		    {
		        eventHandler();
		    }

		    var activeMessageBox = RenviRel.Gui.MessageBox.MessageBox.Instance;
		    if (activeMessageBox != null && activeMessageBox.MessageBoxContent == this)
		    {
		        // Closes through the MessageBox property, so it must be assigned.
		        MessageBox.Close();
		    }
		}

        private bool isShuttingDown;
        private bool isClosing;

	    private void OnDisable()
	    {
	        if (isShuttingDown)
	            return;

	        FireClosedEvent();

	    }

	    private void OnApplicationQuit()
	    {
	        isShuttingDown = true;
	    }

	    public virtual void UnbindEvents()
		{
		}

		public void FireClosedEvent()
		{
		    // isClosing is never reset, so each content instance raises OnClosed at most once.
		    if (isClosing)
		        return;

		    isClosing = true;

			if (OnClosed != null)
				OnClosed();

			OnClosed = null;
		}
	}
}
