/*
 * Decides when stacked whether the game-over cause gets its own screen. None and PlayerWrecked pop
 * the menu at once. PlayerRearWheelsGone shows its panel and pops the menu after 3 seconds. Either
 * way OnUnstacked then invokes OnClosed so the caller can continue.
 */
using AwesomeEngine.Core.Managers;
using AwesomeEngine.Gameplay.GameMode;
using AwesomeEngine.Gui.Menu;
using RenviRel.Gameplay.GameModes.Derby;
using RenviRel.Gui.MessageBox;
using RenviRel.Gui.Menus.MessageBox.Contents;
using RenviRel.Tools;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace RenviRel.Gui.Menus {
    public class GameOverCauseMenu : Menu {
        public Action OnClosed;
        public Transform CauseRearWheelsGone;

        public override void OnStacked()
        {
            // The "as" cast yields null if the active game mode is not a DerbyGameMode.
            DerbyGameMode derbyGameMode = Manager<GameModeManager>.Instance.GameMode as DerbyGameMode;
            GameOverCause gameOverCause = derbyGameMode.GameOverCause;

            Debug.Log("Game over cause: " + gameOverCause);

            // Any other cause value matches no case, so the menu stays stacked until something
            // else deactivates it.
            switch (gameOverCause)
            {
                case GameOverCause.None:
                case GameOverCause.PlayerWrecked:
                    Manager<MenuManager>.Instance.DeactivateMenu();
                    break;

                case GameOverCause.PlayerRearWheelsGone:
                    ShowRearWheelsGone();
                    break;
            }
        }

        public override void OnUnstacked()
        {
            if (OnClosed != null)
            {
                OnClosed();
            }
        }

        private void ShowRearWheelsGone()
        {
            CauseRearWheelsGone.gameObject.SetActive(true);
            StartDelayedClose();
        }

        private void StartDelayedClose()
        {
            StartCoroutine(UpdateDelayedClose());
        }

        private IEnumerator UpdateDelayedClose()
        {
            // The panel stays up for 3 s, then the menu is popped.
            yield return new WaitForSeconds(3.0f);
            Manager<MenuManager>.Instance.DeactivateMenu();
        }
    }
}
