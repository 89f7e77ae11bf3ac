/*
 * Shows the end-of-round result screen for the active game mode and keeps score records of a
 * comparable type T in PlayerPrefs. When the menu is stacked it asks the game mode whether the
 * player won. A win runs ProcessScore, which takes the current score from the subclass, updates
 * the stored best and last values under keys the game mode supplies, and writes all three into
 * text meshes. Subclasses decide how values are read, stored, compared and formatted. The buttons
 * lead to a restart, cross-promotion, the main menu or mission selection.
 */
using AwesomeEngine.Core;
using AwesomeEngine.Core.Managers;
using AwesomeEngine.Gameplay.GameMode;
using AwesomeEngine.Gui.Components;
using AwesomeEngine.Gui.Menu;
using RenviRel.Ads;
using UnityEngine;
using PlayerPrefs = UnityEngine.PlayerPrefs;

namespace RenviRel.Gui.Menus
{
    public abstract class ResultMenu<T> : Menu where T : System.IComparable<T>
    {
        public TextMesh textCurrent;
        public TextMesh textLast;
        public TextMesh textBest;
        public TextMesh textTitle;

        public Transform scoresRoot;

        public Button buttonRestart;
        public Button buttonMoreGames;
        public Button buttonMainMenu;
        public Button buttonNextMission;

        /// <summary>
        /// The cast yields null when the active mode is not this type, and the key properties below
        /// read from it without a check.
        /// </summary>
        protected Gameplay.GameModes.OcGameMode GameMode
        {
            get { return GameModeManager.Instance.GameMode as Gameplay.GameModes.OcGameMode; }
        }

        protected string keyBest
        {
            get { return GameMode.PlayerPrefsKeyBest; }
        }

        protected string keyLast
        {
            get { return GameMode.PlayerPrefsKeyLast; }
        }

        protected abstract T GetCurrent();
        protected abstract T GetValue(string key);
        protected abstract void SetValue(string key, T value);
        /// <summary>
        /// Returns true when input should replace compareTo as the best. The subclass picks the
        /// direction, so T's IComparable ordering is not used by this class itself.
        /// </summary>
        protected abstract bool IsBetterThan(T input, T compareTo);

        /// <summary>
        /// Formats the specified value for display.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <returns>A string representation of the value, in a format user-desired format.</returns>
        protected abstract string FormatString(T value);

        protected virtual void Awake()
        {
            this.buttonRestart.OnClicked += OnReplayClicked;
            this.buttonMoreGames.OnClicked += OnMoreGamesClicked;
            this.buttonMainMenu.OnClicked += OnMainMenuClicked;
            this.buttonNextMission.OnClicked += OnNextMissionClicked;

            // Escape is handled in Update instead of through the menu back button.
            this.disableBackButton = true;

            // The more-games button is only visible while cross promotions are enabled.
            this.buttonMoreGames.gameObject.SetActive(AdManager.Instance.CrossPromotionsEnabled);
        }

        private void Update()
        {
            // Escape skips the menu stack and loads the main menu directly, the same way from
            // every state of this screen.
            if (!UnityEngine.Input.GetKeyDown(KeyCode.Escape)) return;

            AwesomeCore.Instance.LoadMainMenu();
        }

        public override void OnStacked()
        {
            if (GameMode.PlayerWon)
                OnPlayerWon();
            else
                OnPlayerLost();
        }

        protected virtual void OnPlayerWon()
        {
            ProcessScore();
        }

        protected virtual void OnPlayerLost()
        {
            // When cross promotions are off, the restart button is moved to where the next-mission
            // button sits.
            if (!AdManager.Instance.CrossPromotionsEnabled)
                this.buttonRestart.transform.position = this.buttonNextMission.transform.position;
        }

        protected void ProcessScore()
        {
            // UpdateBest runs before UpdateLast, and UpdateLast reads the old stored value before
            // overwriting it, so both labels show the previous records next to the new score.
            T current = GetCurrent();
            UpdateBest(current);
            UpdateLast(current);

            textCurrent.text = FormatString(current);
        }

        private void UpdateBest(T current)
        {
            // HasKey is checked separately because GetValue on a missing key returns whatever
            // default the subclass chooses. The first recorded score therefore always becomes the
            // best: with no best stored and a current score of 120, the best becomes 120 without
            // calling IsBetterThan.
            bool hasValue = PlayerPrefs.HasKey(keyBest);
            var best = GetValue(keyBest);

            if (!hasValue || IsBetterThan(current, best))
            {
                SetValue(keyBest, current);
                best = current;
            }

            textBest.text = FormatString(best);
        }

        private void UpdateLast(T current)
        {
            // The value is read before current is stored, so the "last" label shows the previous
            // round. On a first play it shows the subclass's default for a missing key.
            T last = GetValue(keyLast);
            textLast.text = FormatString(last);
            SetValue(keyLast, current);
        }

        /// <summary>
        /// An editor context-menu action; after it runs, the next win records a fresh best.
        /// </summary>
        [ContextMenu("Clear records")]
        private void ClearRecords()
        {
            PlayerPrefs.DeleteKey(keyBest);
            PlayerPrefs.DeleteKey(keyLast);
        }

        private void OnReplayClicked(GuiComponent sender)
        {
            Management.OcMissionManager.RestartMission(false);
        }

        private void OnMoreGamesClicked(GuiComponent sender)
        {
            AdManager.Instance.ShowMoreGames();
        }

        private void OnMainMenuClicked(GuiComponent sender)
        {
            AwesomeCore.Instance.LoadLevel("MainMenu");
        }

        private void OnNextMissionClicked(GuiComponent sender)
        {
            MenuManager.Instance.ActivateMenu<MissionSelectMenu>(true);
        }
    }
}
