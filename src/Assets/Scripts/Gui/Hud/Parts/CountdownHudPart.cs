/*
 * Shows countdown sprites on one renderer: number n picks CountSprites[n - 1], and ShowSpriteGo
 * shows the go sprite.
 */
using UnityEngine;
using AwesomeEngine.Gui.Hud.Parts;

namespace RenviRel.Gui.Hud.Parts {
	public class CountdownHudPart : HudPart {
		
		public Sprite[] CountSprites;
		public Sprite SpriteGo;
		public SpriteRenderer SpriteRenderer;
		
		public void ShowSpriteNumber(int number) {
			int spriteIndex = number - 1;
			// Numbers below 1 or above the sprite count are ignored.
			if(spriteIndex < 0 || spriteIndex > CountSprites.Length - 1) return;
			SpriteRenderer.sprite = CountSprites[spriteIndex];
		}
		
		public void ShowSpriteGo() {
			SpriteRenderer.sprite = SpriteGo;
		}
	}
}
