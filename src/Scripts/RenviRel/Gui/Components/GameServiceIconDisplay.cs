using AwesomeEngine.Core.Managers;
using RenviRel.Social;
using UnityEngine;

namespace RenviRel.Gui.Components
{
	[RequireComponent(typeof(SpriteRenderer))]
	public class GameServiceIconDisplay : MonoBehaviour
	{
		private SpriteRenderer spriteRenderer;

		public void Awake()
		{
			// Cache component if not set
			spriteRenderer = GetComponent<SpriteRenderer>();

			if (spriteRenderer == null)
				spriteRenderer = gameObject.AddComponent<SpriteRenderer>();

			// Set icon
			var gameServiceManager = Manager<GameServiceManager>.Instance;

			// The sprite is cleared unless both the manager and its GameService exist.
			if (gameServiceManager != null && gameServiceManager.GameService != null)
				spriteRenderer.sprite = gameServiceManager.GameService.Icon;
			else
				spriteRenderer.sprite = null; // Hide the icon if the manager could not be found
		}
	}
}
