/*
 * Base for shop products that change a DerbyCar through ApplyToCar; Description holds a sprite.
 */
using UnityEngine;
using RenviRel.Shop;
using RenviRel.Cars.DerbyCar;

namespace RenviRel.Gameplay.Boosts
{
	public abstract class CarBoost : ShopProduct
	{
		public Sprite Description;
		
		public abstract void ApplyToCar(DerbyCar car);
	}
}
