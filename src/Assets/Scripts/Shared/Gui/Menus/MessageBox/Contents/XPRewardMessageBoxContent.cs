/*
 * Message box body announcing a level-up reward. Both Show overloads write the reached level and
 * the VC amount. The three-argument one also names the level of the next reward and shows
 * NextRewardRoot; the two-argument one hides that root. ButtonNext goes through FireButtonEvent,
 * and UnbindEvents also clears OnNextClicked.
 */
using System;
using AwesomeEngine.Core.Managers;
using AwesomeEngine.Gui.Components;
using RenviRel.Management;
using RenviRel.Shop;
using RenviRel.Shop.Gui;
using UnityEngine;

namespace RenviRel.Gui.Menus.MessageBox.Contents
{
    public class XPRewardMessageBoxContent : MessageBoxContent
    {
        [Serializable]
        public struct CurrencySprite
        {
            public int Value;
            public Sprite Sprite;
        }

        public TextMesh TextCurrentLevel;
        public TextMesh TextNextLevel;
        public CurrencyPlate CurrencyPlate;
        public Button ButtonNext;

        public Transform NextRewardRoot;

        public event ButtonClickedHandler OnNextClicked;

        private void Awake()
        {
            ButtonNext.OnClicked += (GuiComponent) => FireButtonEvent(OnNextClicked);
        }

        private void Start()
        {
            CurrencyPlate.gameObject.SetLayer(0, true);
        }

        public void Show(int levelReached, int levelNextReward, int vcAmount)
        {
            // Show(5, 10, 200) gives "level 5", "level 10" and a plate amount of 200.
            TextCurrentLevel.text = "level " + levelReached;
            TextNextLevel.text = "level " + levelNextReward;
            CurrencyPlate.Amount = vcAmount;

            NextRewardRoot.gameObject.SetActive(true);
        }

        public void Show(int levelReached, int vcAmount)
        {
            // TextNextLevel is left untouched here, and NextRewardRoot is hidden below.
            TextCurrentLevel.text = "level " + levelReached;
            CurrencyPlate.Amount = vcAmount;

            NextRewardRoot.gameObject.SetActive(false);
        }

        public override void UnbindEvents()
        {
            base.UnbindEvents();

            OnNextClicked = null;
        }
    }
}
