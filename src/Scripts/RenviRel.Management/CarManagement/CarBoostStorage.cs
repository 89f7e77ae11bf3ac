/*
 * Keeps a fixed set of boost slots for one owner and saves them in PlayerPrefs under keys built
 * from PlayerPrefsKey. The slot count comes from the GarageManager's MaxBoostSlots, which is read
 * each time MaxSlots is used. The array is sized at construction and on Clear, and AddBoost grows
 * it if that value has risen. Saving writes a marker key plus one ID string per filled slot.
 * Loading checks the marker, rebuilds the array and turns each ID back into a CarBoost through the
 * GarageManager, and each change to the collection raises OnCollectionChanged.
 */
using System;
using System.Text;
using UnityEngine;
using RenviRel.Shop;
using AwesomeEngine.Core.Managers;
using RenviRel.Gameplay.Boosts;

namespace RenviRel.Management.CarManagement
{
    public class CarBoostStorage
    {
        public delegate void CollectionChangedEventHandler(CarBoostStorage storage);
        /// <summary>
        /// Raised by Clear, a load, an add or a delete, with this storage as the argument;
        /// listeners see the array after it has changed.
        /// </summary>
        public event CollectionChangedEventHandler OnCollectionChanged;

        private const string ppKeySegBoostCount = "BOOSTCOUNT";
        private const string ppKeySegBoostEntry = "BOOST";

        public string PlayerPrefsKey;

        /// <summary>
        /// Slots keep fixed positions, and a null entry is an empty slot; the index is what ties an
        /// entry to its saved key.
        /// </summary>
        public CarBoost[] Boosts { get; private set; }

        public int MaxSlots
        {
            get
            {
                return Manager<GarageManager>.Instance.MaxBoostSlots;
            }
        }

        /// <summary>
        /// Kept by hand instead of by counting Boosts: a load and AddBoost increment it,
        /// DeleteBoost(int) decrements it and Clear resets it to zero.
        /// </summary>
        public int BoostCount { get; private set; }

        public bool IsFull
        {
            get
            {
                return BoostCount >= MaxSlots;
            }
        }

        public string ShopID { get; private set; }

        public CarBoostStorage(string PlayerPrefsKey)
        {

            this.PlayerPrefsKey = PlayerPrefsKey;
            ShopID = "BOOSTSLOT";

            Boosts = new CarBoost[MaxSlots];
        }

        public void SaveToPlayerPrefs()
        {
            // The marker value lets LoadFromPlayerPrefs tell a saved storage from one that was
            // never written.
            PlayerPrefs.SetInt(PlayerPrefsKey, 1);
            SaveBoosts();
        }

        private void SaveBoosts()
        {
            for (int i = 0; i < Boosts.Length; i++)
            {
                string ppKeyEntry = GetPPKeyBoostEntry(i);
                CarBoost boost = Boosts[i];
                if (boost == null)
                {
                    // Deleting the key of an empty slot stops a boost removed since the last save
                    // from coming back on the next load.
                    PlayerPrefs.DeleteKey(ppKeyEntry);
                    continue;
                }
                PlayerPrefs.SetString(ppKeyEntry, boost.ID);
            }
        }

        public void LoadFromPlayerPrefs()
        {
            if (!PlayerPrefs.HasKey(PlayerPrefsKey))
                return;

            LoadBoosts();
        }

        private void LoadBoosts()
        {
            // Clear resets the array to the current MaxSlots and BoostCount to zero, so the loop
            // below counts from nothing; it also fires the event once before the final one.
            Clear();

            GarageManager gm = Manager<GarageManager>.Instance;

            for (int i = 0; i < Boosts.Length; i++)
            {
                string ppKeyEntry = GetPPKeyBoostEntry(i);
                if (!PlayerPrefs.HasKey(ppKeyEntry))
                {
                    Boosts[i] = null;
                    continue;
                }

                string boostID = PlayerPrefs.GetString(ppKeyEntry);
                CarBoost boost = gm.GetCarBoostByID(boostID);
                Boosts[i] = boost;
                BoostCount++;
            }

            FireChangedEvent();
        }

        public void Clear()
        {
            Boosts = new CarBoost[MaxSlots];
            BoostCount = 0;
            FireChangedEvent();
        }

        public bool ContainsBoost(CarBoost boost)
        {
            return Array.Exists(Boosts, b => b == boost);
        }

        public void AddBoost(CarBoost boost)
        {
            if (IsFull)
                return;

            // Grows the array when MaxSlots has risen since the array was allocated, so
            // InsertBoost can reach the new free slots.
            if (Boosts.Length < MaxSlots)
            {
                CarBoost[] boosts = Boosts;
                Array.Resize(ref boosts, MaxSlots);
                Boosts = boosts;
            }

            InsertBoost(boost);
            BoostCount++;
            
            FireChangedEvent();
        }

        public void DeleteBoost(CarBoost boost)
        {
            int index = Array.FindIndex(Boosts, b => b == boost);
            if (index != -1)
                DeleteBoost(index);
        }

        
        public void DeleteBoost(int index)
        {
            Boosts[index] = null;
            BoostCount--;
            FireChangedEvent();
        }

        public CarBoost GetBoost(int index)
        {
            // An index out of range returns null, the same as an empty slot.
            if (index < 0 || index > Boosts.Length - 1)
                return null;

            return Boosts[index];
        }
        
        private void EnsureHasBoost(CarBoost boost)
        {
            if (!ContainsBoost(boost))
                AddBoost(boost);
        }

        /// <summary>
        /// Fills the first null slot, so freed gaps are reused before later slots; returns false
        /// only when no slot is null.
        /// </summary>
        private bool InsertBoost(CarBoost boost)
        {
            int length = Boosts.Length;
            for (int i = 0; i < length; i++)
            {
                if (Boosts[i] != null)
                    continue;

                Boosts[i] = boost;
                return true;
            }

            return false;
        }
        

       private string GetPPKeyBoostCount()
        {
            return GetPPKey(ppKeySegBoostCount);
        }

        private string GetPPKeyBoostEntry(int entryNumber)
        {
            // With PlayerPrefsKey "P", slot 2 is stored under "P_BOOST_2".
            return GetPPKey(ppKeySegBoostEntry + "_" + entryNumber.ToString());
        }
        

        private string GetPPKey(string segment)
        {
            return PlayerPrefsKey + "_" + segment;
        }
        
        private void FireChangedEvent()
        {
            if (OnCollectionChanged != null)
                OnCollectionChanged(this);
        }
    }
}
