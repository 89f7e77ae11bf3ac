/*
 * Exposes sounds and particle systems assigned in the inspector through the Manager<EffectManager>
 * singleton; it has no behavior of its own.
 */
using AwesomeEngine.Core.Managers;
using System.Collections.Generic;
using UnityEngine;

namespace RenviRel.Gameplay
{
	/// <summary>
	/// Manages all effect assets.
	/// </summary>
	public class EffectManager : Manager<EffectManager>
	{
		public List<AudioClip> WoodBreakingSounds;
		public ParticleSystem WoodBreakEffect;
		public ParticleSystem CarExplosionEffect;
		public AudioClip PropHitSound;
	}
}
