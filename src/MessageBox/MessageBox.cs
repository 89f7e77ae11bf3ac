/*
 * Runs a message-box menu that holds one content instance at a time under ContentRoot. Every
 * static helper goes through Show(), which reuses the box if it is already the active menu and
 * otherwise activates it through MenuManager. SetContent then replaces whatever content is there.
 * The preset helpers (insufficient currency, purchase confirmation, sign-in failure, reward) pick
 * a prefab or text and configure the returned content. Content is destroyed when the menu is
 * stacked or unstacked, and only unstacking raises the content's closed event.
 */
using AwesomeEngine.Core.Managers;
using AwesomeEngine.Gui.Menu;
using RenviRel.Gui.MessageBox;
using RenviRel.Gui.Menus.MessageBox.Contents;
using RenviRel.Gui.Menus.Shop;
using RenviRel.Shop;
using RenviRel.Social;
using RenviRel.Social.Services;
using UnityEngine;
                    
namespace RenviRel.Gui.MessageBox
{
    public class MessageBox : Menu
    {
        //ui
        public Transform ContentRoot;
        public DefaultMessageBoxContent DefaultContent;
        public BuyConfirmationMessageBoxContent BuyConfirmationContent;
        public RewardReceivedMessageBoxContent RewardReceivedContent;

        //properties
        public MessageBoxContent MessageBoxContent
        {
            get;
            private set;
        }
        /// <summary>
        /// Close checks this, so it is true only while this box is the top menu in MenuManager.
        /// </summary>
        public bool IsActive { get { return MenuManager.Instance.ActiveMenu == this; } }
        public static MessageBox Instance { get { return MenuManager.Instance.GetMenu<MessageBox>(); } }

        public override void OnStacked()
        {
            // Leftover content from an earlier showing is removed here without raising its closed
            // event, unlike OnUnstacked.
            DestroyContent(false);
        }

        public override void OnUnstacked()
        {
            DestroyContent(true);
        }

        private void DestroyContent(bool fireClosedEvent)
        {
            // This uses Unity's object truthiness, so it fails both when no content was set and
            // when the content was already destroyed.
            if (MessageBoxContent)
            {
                if (fireClosedEvent)
                {
                    MessageBoxContent.FireClosedEvent();
                }

                MessageBoxContent.UnbindEvents();

                Destroy(MessageBoxContent.gameObject);
            }
        }

        private static MessageBox Show()
        {
            MenuManager menuManager = MenuManager.Instance;

            Menu activeMenu = menuManager.ActiveMenu;
            // An already open box is returned as is, so a second message replaces the first one's
            // content instead of stacking another box.
            if(activeMenu is MessageBox)
            {
                return activeMenu as MessageBox;
            }
            MessageBox menu = menuManager.ActivateMenu<MessageBox>(false);
            return menu;
        }

        public static T Show<T>(T contentPrefab) where T : MessageBoxContent
        {
            MessageBox messageBox = Show();
            return messageBox.SetContent(contentPrefab);
        }

        public static DefaultMessageBoxContent Show(string text, DefaultMessageBoxContent.MessageBoxOptions options)
        {
            DefaultMessageBoxContent content = Show(Instance.DefaultContent);
            content.Show(text, options);
            return content;
        }

        public T SetContent<T>(T contentPrefab) where T : MessageBoxContent
        {
            // Showing new content always closes the old one first, raising its closed event, so a
            // handler on the previous message runs before the new one appears.
            DestroyContent(true);

            // Setting transform.parent keeps the world position. The prefab's local position,
            // scale and rotation are therefore copied afterwards, so the content keeps its
            // authored layout relative to ContentRoot.
            T contentObj = (T)Instantiate(contentPrefab);
            Transform contentTrans = contentObj.transform;
            contentTrans.parent = ContentRoot;

            contentTrans.localPosition = contentPrefab.transform.localPosition;
            contentTrans.localScale = contentPrefab.transform.localScale;
            contentTrans.localRotation = contentPrefab.transform.localRotation;

            // This back-reference lets the content instance reach the box that hosts it.
            contentObj.MessageBox = this;
            MessageBoxContent = contentObj;

            return contentObj;
        }

        public static DefaultMessageBoxContent ShowInsufficientCurrency(CurrencyType type)
        {
            bool enableNavigation = ShopManager.Instance.IsBillingEnabled();
            string currencyName = ShopManager.Instance.GetCurrencyNamePlural(type);
            // For example, with billing enabled the text becomes "Insufficient <plural name>."
            // followed by a blank line and "Go to shop?".
            string text = string.Format("Insufficient {0}.", currencyName);
            if (enableNavigation)
            {
                text += "\n\nGo to shop?";
            }
            return ShowInsufficientCurrency(text);
        }

        public static DefaultMessageBoxContent ShowInsufficientCurrency(string text)
        {
            DefaultMessageBoxContent content;
            // Billing is checked again here to choose the buttons. YesNo gets a Yes handler that
            // opens ShopMenu, and OK only closes. Callers that pass their own text should add a
            // shop question only when billing is enabled, as the two wrappers do.
            bool enableNavigation = ShopManager.Instance.IsBillingEnabled();
            if (enableNavigation)
            {
                content = Show(text, DefaultMessageBoxContent.MessageBoxOptions.YesNo);
                content.OnYesClicked += () =>
                {
                    MenuManager.Instance.ActivateMenu<ShopMenu>(true);
                };
            }
            else
            {
                content = Show(text, DefaultMessageBoxContent.MessageBoxOptions.OK);
            }
            return content;
        }

        public static DefaultMessageBoxContent ShowInsufficientCurrencyForFee()
        {
            bool enableNavigation = ShopManager.Instance.IsBillingEnabled();
            string text = "Insufficient funds to pay\nfor the entry fee.";
            if (enableNavigation)
            {
                text += "\n\nGo to the shop?";
            }
            return ShowInsufficientCurrency(text);
        }

        public static BuyConfirmationMessageBoxContent ShowPurchaseConfirmation(CurrencyType currencyType, int price)
        {
            BuyConfirmationMessageBoxContent content = Show(Instance.BuyConfirmationContent);
            content.SetInfo(price, currencyType);
            return content;
        }

        public static DefaultMessageBoxContent ShowGameServiceLoginFailed(bool showContinueOffline)
        {
            GameServiceManager gameServiceManager = GameServiceManager.Instance;
            GameService service = gameServiceManager.GameService;
            // Falls back to a generic name when no game service is set.
            string serviceName = service != null ? service.ScreenName : "game service";
            DefaultMessageBoxContent content;
            if (showContinueOffline)
            {
                content = Show("There was a problem\nsigning in to " + serviceName + ".\n\nContinue offline?", DefaultMessageBoxContent.MessageBoxOptions.YesNo);
            }
            else
            {
                content = Show("There was a problem\nsigning in to " + serviceName + ".\n\nPlease try again later.", DefaultMessageBoxContent.MessageBoxOptions.OK);
            }
            // Both sign-in texts are shrunk to the same character size, since these messages run
            // to several lines.
            content.TextMessage.characterSize = 0.09f;
            return content;
        }

        public static RewardReceivedMessageBoxContent ShowRewardReceived(CurrencyType currencyType, int rewardedAmount)
        {
            RewardReceivedMessageBoxContent content = Show(Instance.RewardReceivedContent);
            content.SetRewardedAmount(currencyType, rewardedAmount);
            return content;
        }

        public void Close()
        {
            // This guard makes Close a no-op when another menu is on top, so it never pops a menu
            // that isn't this box.
            if (!IsActive)
            {
                return;
            }

            MenuManager.Instance.DeactivateMenu();
        }
    }
}
