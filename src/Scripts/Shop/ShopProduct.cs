/*
 * Describes one catalogue item bought through ShopManager: its serialized ID, its VC and dollar
 * prices, and an optional paywall with an installation duration and a VC price to skip it.
 */
using System;
using UnityEngine;

namespace RenviRel.Shop
{
    public class ShopProduct : MonoBehaviour
    {
        [SerializeField]
        private string id;
        public string ID { get { return id; } }

        public string Name;

        public int PriceVC;
        public int PriceDollars;

        public bool HasPaywall;

        public PaywallConfiguration PaywallSettings;
        public GameObject Prefab;
        public Sprite Icon;

        /// <summary>
        /// Returns 0 for any currency type other than Dollars or VC.
        /// </summary>
        public int GetPrice(CurrencyType currencyType)
        {
            switch (currencyType)
            {
                case CurrencyType.Dollars:
                    return PriceDollars;
                case CurrencyType.VC:
                    return PriceVC;
                default:
                    return 0;
            }

        }

        [Serializable]
        public struct PaywallTimeSpan
        {
            public int Hours;
            public int Minutes;
            public int Seconds;

            public TimeSpan ToTimeSpan()
            {
                // Hours, minutes and seconds go straight to TimeSpan, which carries any overflow,
                // so 0 hours, 90 minutes and 0 seconds becomes 1:30:00.
                return new TimeSpan(Hours, Minutes, Seconds);
            }
        }

        [Serializable]
        public struct PaywallConfiguration
        {
            public PaywallTimeSpan InstallationDuration;
            public int SkipPriceVC;
        }
    }
}
