/*
 * Maps collider section names to display names, building a dictionary from the Settings list on
 * the first lookup. GetScreenName falls back to the section's own name when no setting matches.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using AwesomeEngine.Tools.BoxColliderSplitter;

namespace RenviRel.Gameplay.GameModes.Derby
{
	public class CollisionFeedbackSettings : ScriptableObject
	{
		public List<CollisionFeedbackSetting> Settings;
		
		/// <summary>
		/// Built once, lazily; changes to Settings after the first lookup are not picked up.
		/// </summary>
		private Dictionary<string, CollisionFeedbackSetting> settingsByColliderName;
		
		public string GetScreenName(BoxColliderSection section) {
			if (settingsByColliderName == null) {
				CacheSettings();
			}
			
			string colliderName = section.Name;
			if (settingsByColliderName.ContainsKey(colliderName)) {
				return settingsByColliderName[colliderName].ScreenName;
			} else {
				return colliderName;
			}
		}

		private void CacheSettings() {
			settingsByColliderName = new Dictionary<string, CollisionFeedbackSetting>();
			for (int i = 0; i < Settings.Count; i++) {
				CollisionFeedbackSetting setting = Settings[i];
				// Assigning through the indexer means a duplicate ColliderName keeps the last
				// entry instead of throwing.
				settingsByColliderName[setting.ColliderName] = setting;
			}
		}
		
		[Serializable]
		public struct CollisionFeedbackSetting {
			public string ColliderName;
			public string ScreenName;
		}
	}
}
