/*
 * ScriptableObject asset holding a list of CarBoost products.
 */
using UnityEngine;
using System.Collections.Generic;

namespace RenviRel.Gameplay.Boosts
{
	public class CarBoostDatabase : ScriptableObject
	{
		public List<CarBoost> Boosts;
	}
}
