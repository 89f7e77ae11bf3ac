/*
 * Shows an optional startup message before loading NextSceneName. Awake wires the message menu's
 * buttons and hides it. Start shows the message only when PlayerPrefs holds the text setting key;
 * otherwise it loads the next scene at once. The text, button labels, link and style come from
 * SfLibUserData config with fallbacks. Pressing OK or having no active menu both end in
 * LoadNextScene, which also disables this component.
 */
using AwesomeEngine.Core.Managers;
using AwesomeEngine.Gui.Components;
using AwesomeEngine.Gui.Menu;
using System;
using UnityEngine;

namespace RenviRel.Gui.Menus.StartupMessage
{
    public class StartupMessageManager : Manager<StartupMessageManager>
    {
        private const string settingNameUrl = "cx_msg_moreurl";
        private const string settingNameText = "cx_msg_text";
        private const string settingNameMoreLabel = "cx_msg_morelabel";
        private const string settingNameOKLabel = "cx_msg_oklabel";
        private const string settingNameStyle = "cx_msg_style";

        public string NextSceneName = "MainMenu";

        #region Unity methods

        private void Awake()
        {
            // The menu is fetched and hidden here and stays hidden until ShowStartupMessage
            // activates it.
            var msgMenu = MenuManager.Instance.GetMenu<StartupMessageMenu>();
            msgMenu.ButtonMoreInfo.OnClicked += OnButtonMoreInfoClicked;
            msgMenu.ButtonOK.OnClicked += OnButtonOKClicked;

            msgMenu.gameObject.SetActive(false);
        }

        private void Start()
        {
            var hasText = PlayerPrefs.HasKey(settingNameText);
            if (hasText)
            {
                Debug.Log("Found startup message. Showing...");
                ShowStartupMessage();
            }
            else
            {
                Debug.Log("No startup message found. Proceeding to the next scene...");
                LoadNextScene();
            }
        }

        private void Update()
        {
            var menuManager = MenuManager.Instance;
            // Once no menu is active, for example after the message is closed some other way, the
            // manager moves on.
            if (menuManager.ActiveMenu == null)
            {
                LoadNextScene();
            }
        }
        #endregion

        #region Non-interface methods

        public string GetSetting(string settingName, string defaultText)
        {
            return SfLibUserData.GetConfig(settingName, defaultText);
        }

        [ContextMenu("Show startup message")]
        private void ShowStartupMessage()
        {
            var msgMenu = MenuManager.Instance.ActivateMenu<StartupMessageMenu>(true);
            msgMenu.TextMessage.Text = GetSetting(settingNameText, string.Empty);
            msgMenu.TextButtonMoreInfo.text = GetSetting(settingNameMoreLabel, "More info");
            msgMenu.TextButtonOK.text = GetSetting(settingNameOKLabel, "OK");

            var moreUrl = GetSetting(settingNameUrl, string.Empty);
            // The more-info button appears only when a URL setting is non-empty.
            msgMenu.ButtonMoreInfo.gameObject.SetActive(moreUrl.Length > 0);

            var styleSetting = GetSetting(settingNameStyle, "terms");
            MessageStyle style = MessageStyle.Terms;
            // Parsing ignores case, so "update" selects MessageStyle.Update. An unrecognised value
            // logs a warning and leaves the Terms default.
            try { style = (MessageStyle)System.Enum.Parse(typeof(MessageStyle), styleSetting, true); }
            catch { Debug.LogWarning(string.Format("Unknown startup message style \"{0}\".", styleSetting)); }
            msgMenu.SetStyle(style);
        }
        
        private void LoadNextScene()
        {
            var menu = MenuManager.Instance.ActiveMenu;
            if (menu != null)
            {
                MenuManager.Instance.DeactivateMenu();
            }

            // Disabling stops Update, so LoadNextScene is not called again on the frames while the
            // scene loads.
            enabled = false;
            Application.LoadLevel(NextSceneName);
        }
        
        private void OnButtonMoreInfoClicked(GuiComponent sender)
        {
            // The button is only visible when the URL setting was non-empty, so the fallback
            // applies only if the config changes after the message was shown.
            var moreUrl = GetSetting(settingNameUrl, "http://www.gamestudio.example");
            if (!string.IsNullOrEmpty(moreUrl))
            {
                Application.OpenURL(moreUrl);
            }
        }

        private void OnButtonOKClicked(GuiComponent sender)
        {
            Sparrow sparrow = Sparrow.GetInstance();
            if (sparrow != null)
            {
                // The confirm count is increased before the next scene loads, and only when the
                // instance exists.
                ++sparrow.StartupMessageConfirmCount;
            }
            LoadNextScene();
        }

        #endregion
    }
}
