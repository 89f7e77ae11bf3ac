/*
 * When stacked, shows the player's final derby ranking as a sprite, with a star bar for positions
 * 1 to 3 and a disqualification sprite for the rest. A position with no matching sprite skips
 * straight to the general game-over menu, and so does the Next button.
 */
using UnityEngine;

using AwesomeEngine.Gameplay.GameMode;
using AwesomeEngine.Gui.Components;
using AwesomeEngine.Gui.Menu;
using RenviRel.Gameplay.GameModes.Derby;

namespace RenviRel.Gui.Menus {
	public class EndPositionMenu : AwesomeEngine.Gui.Menu.Menu {
		public Button ButtonNext;

		public SpriteRenderer SpriteEndPosition;
		public SpriteRenderer SpriteDisqualificationPosition;
		public Sprite[] EndPositionSprites;
		public SegmentedBar StarsBar;
		public Transform StarsRoot;

		public float GameOverCauseDisplayTime = 3.0f;
		
		private DerbyGameMode gameMode;

		private void Awake() {
			ButtonNext.OnClicked += (GuiComponent) => {
				AwesomeEngine.Core.Managers.Manager<MenuManager>.Instance.ActivateMenu<GeneralGameOverMenu>();
			};
		}

		public override void OnStacked() {
			gameMode = AwesomeEngine.Core.Managers.Manager<GameModeManager>.Instance.GameMode as DerbyGameMode;
			Show();
		}

		public void Show() {
			int position = gameMode.FindPositionInRankings(gameMode.PlayerCar);
			// Positions start at 1, so position 1 uses sprite index 0.
			int spriteIndex = position - 1;
			
			if (spriteIndex < 0 || spriteIndex > EndPositionSprites.Length - 1) {
				AwesomeEngine.Core.Managers.Manager<MenuManager>.Instance.ActivateMenu<GeneralGameOverMenu>();
				return;
			}

			bool hasCrossedFinish = position <= 3;
			StarsRoot.gameObject.SetActive(hasCrossedFinish);
			SpriteDisqualificationPosition.gameObject.SetActive(!hasCrossedFinish);
			if (hasCrossedFinish) {
				// Position 1 gives 3 segments, position 2 gives 2 and position 3 gives 1.
				StarsBar.Segments = Mathf.Clamp(4 - position, 0, 3);
			}

			SpriteEndPosition.sprite = EndPositionSprites[spriteIndex];
		}
	}
}
