/*
 * Shows the garage's boost storage as icons on the child SpriteRenderers of SlotsRoot, one
 * renderer per storage slot. While enabled it subscribes to the storage's change event and redraws
 * every slot on each change, and it also redraws when enabled.
 */
using AwesomeEngine.Core.Managers;
using RenviRel.Gameplay.Boosts;
using RenviRel.Management;
using RenviRel.Management.CarManagement;
using UnityEngine;

namespace RenviRel.Gui
{
	public class BoostBar : MonoBehaviour
	{
		public Transform SlotsRoot;

		private bool isShuttingDown;

		private SpriteRenderer[] slots;

		private bool initialized;



		public CarBoostStorage BoostStorage
		{
			// Looked up from GarageManager on every access, not cached.
			get { return Manager<GarageManager>.Instance.BoostStorage; }
		}

		private void Awake()
		{
			Initialize();
		}

		private void Initialize()
		{
			// Awake and RefreshBoosts both call this; the flag makes the slot lookup run once.
			if (initialized) return;

			slots = SlotsRoot.GetComponentsInChildren<SpriteRenderer>();

			if (slots.Length < BoostStorage.MaxSlots)
				Debug.LogWarning("BoostBar does not have enough slots to support CarBoostStorage.");

			initialized = true;
		}

		private void OnEnable()
		{
			BindEvents();
			RefreshBoosts();
		}

		private void OnDisable()
		{
			UnbindEvents();
		}

		private void OnApplicationQuit()
		{
			isShuttingDown = true;
		}

		public void RefreshBoosts()
		{
			if (!initialized)
				Initialize();

			// Stops at whichever is shorter, the storage slots or the sprite slots; empty storage
			// slots get a null sprite.
			for (var i = 0; i < BoostStorage.MaxSlots && i < slots.Length; i++)
			{
				var slot = slots[i];
				var boost = BoostStorage.GetBoost(i);

				if (boost != null) slot.sprite = boost.Icon;
				else slot.sprite = null;
			}
		}

		public void Clear()
		{
			for (var i = 0; i < slots.Length; i++)
			{
				var slot = slots[i];
				slot.sprite = null;
			}
		}

		private void OnBoostCollectionChanged(CarBoostStorage boostStorage)
		{
			RefreshBoosts();
		}

		private void BindEvents()
		{
			BoostStorage.OnCollectionChanged += OnBoostCollectionChanged;
		}

		private void UnbindEvents()
		{
			// After OnApplicationQuit has run, the unsubscribe is skipped.
			if (isShuttingDown) return;
			BoostStorage.OnCollectionChanged -= OnBoostCollectionChanged;
		}
	}
}
