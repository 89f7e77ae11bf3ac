/*
 * Shows an amount of one currency on a TextMesh. A plate with a parent counts as a placeholder: on
 * Awake it clones the shop's plate for the same currency, moves the clone's Content and text field
 * under itself in place of its own, and destroys the rest. Awake then shows InitialAmount unless
 * an amount has already been set.
 */
using RenviRel.Shop;
using UnityEngine;

namespace RenviRel.Shop.Gui
{
    public class CurrencyPlate : MonoBehaviour
    {
        public CurrencyType CurrencyType;

        public Transform Content;
        [SerializeField]
        private TextMesh TextAmount;
        /// <summary>
        /// Set by SetAmount. Once it is true, ResetAmount keeps the current amount instead of going
        /// back to InitialAmount.
        /// </summary>
        private bool overrideInitialAmount;
        public int InitialAmount;
        
        private int amount;

        #region Properties

        public int Amount
        {
            get { return amount; }
            set { SetAmount(value); }
        }

        public bool IsPlaceholder
        {
            get
            {
                // Any parent makes the plate a placeholder; only plates at the root are used as
                // they are.
                return transform.parent != null;
            }
        }

        #endregion

        #region Unity callbacks

        private void Awake()
        {
            if (IsPlaceholder)
            {
                LoadFromShop();
            }
            ResetAmount();
        }

        #endregion

        #region Setup from Shop and properties

        private void LoadFromShop()
        {
            ShopManager shopManager = ShopManager.Instance;
            CurrencyPlate existingCurrencyPlate = shopManager.GetCurrencyPlate(CurrencyType);
            // If the shop has no plate for this currency, the placeholder keeps its own content
            // and text.
            if (existingCurrencyPlate == null)
            {
                return;
            }

            CurrencyPlate thisCurrencyPlate = (CurrencyPlate) Instantiate(existingCurrencyPlate, transform.position, transform.rotation);
            Transform oldContent = Content;

            Content = thisCurrencyPlate.Content;
            Content.parent = transform;
            Content.localPosition = existingCurrencyPlate.Content.localPosition;
            Content.localScale = existingCurrencyPlate.Content.localScale;

            TextAmount = thisCurrencyPlate.TextAmount;

            // The placeholder's old content and the emptied clone are both destroyed; only the
            // moved Content remains.
            Destroy(oldContent.gameObject);
            Destroy(thisCurrencyPlate.gameObject);
        }

        [ContextMenu("Reset amount")]
        private void ResetAmount()
        {
            Amount = overrideInitialAmount ? Amount : InitialAmount;
        }

        public void SetAmount(int amount)
        {
            this.amount = amount;
            overrideInitialAmount = true;

            // TextAmount must be assigned, either in the inspector or by LoadFromShop.
            TextAmount.text = Amount.ToString();
        }

        #endregion
    }
}
