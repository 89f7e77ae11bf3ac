/*
 * General-purpose message box body with a text line and either an OK button, a Yes/No pair, or no
 * buttons. Show sets the text when one is given and toggles the buttons from the chosen option.
 * Each click goes through FireButtonEvent, which raises the matching event and closes the open box
 * showing this content. UnbindEvents clears all three events.
 */
using AwesomeEngine.Gui.Components;
using UnityEngine;

namespace RenviRel.Gui.Menus.MessageBox.Contents
{
	public sealed class DefaultMessageBoxContent : MessageBoxContent
	{
		public enum MessageBoxOptions
		{
			OK,
			YesNo,
			None
		}

		public TextMesh TextMessage;

		/// <summary>
		/// Private but serialized, so the buttons are assigned in the inspector and Awake needs all
		/// three set.
		/// </summary>
		[SerializeField] private Button ButtonOK;
		[SerializeField] private Button ButtonYes;
		[SerializeField] private Button ButtonNo;

		public event ButtonClickedHandler OnOKClicked;
		public event ButtonClickedHandler OnYesClicked;
		public event ButtonClickedHandler OnNoClicked;

		private void Awake()
		{
			ButtonOK.OnClicked += OnButtonOKClicked;
			ButtonYes.OnClicked += OnButtonYesClicked;
			ButtonNo.OnClicked += OnButtonNoClicked;
		}

		public void Show(MessageBoxOptions options)
		{
			// Passing null text keeps whatever TextMessage already shows.
			Show(null, options);
		}

		public void Show(string text, MessageBoxOptions options)
		{
			// Update text
			if (TextMessage != null && text != null)
			{
				TextMessage.text = text;
			}

			// MessageBoxOptions.None hides all three buttons.
			ButtonYes.gameObject.SetActive(options == MessageBoxOptions.YesNo);
			ButtonNo.gameObject.SetActive(options == MessageBoxOptions.YesNo);
			ButtonOK.gameObject.SetActive(options == MessageBoxOptions.OK);
		}

		private void OnButtonOKClicked(GuiComponent sender)
		{
			FireButtonEvent(OnOKClicked);

		}

		private void OnButtonYesClicked(GuiComponent sender)
		{
			FireButtonEvent(OnYesClicked);
		}

		private void OnButtonNoClicked(GuiComponent sender)
		{
			FireButtonEvent(OnNoClicked);
		}

		public override void UnbindEvents()
		{
			base.UnbindEvents();

			OnOKClicked = null;
			OnYesClicked = null;
			OnNoClicked = null;
		}
	}
}
