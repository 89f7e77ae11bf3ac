/*
 * Runs a paged tutorial. On Awake it hooks the three buttons and takes the direct children of
 * TextsRoot as pages, and each time the menu is stacked it goes back to the first page.
 * SetTextIndex is the one place that swaps the visible page, toggles Back, Next and Start by
 * position, and writes the "n/total" counter. Start pops the menu through the MenuManager, and
 * OnUnstacked then invokes OnClosed so the caller learns the tutorial ended.
 */
using AwesomeEngine.Core.Managers;
using AwesomeEngine.Gui.Components;
using AwesomeEngine.Gui.Menu;
using RenviRel.Ads;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace RenviRel.Gui.Menus.GameModes.Endless {
    public class EndlessTutorialMenu : Menu {
        public Button ButtonBack;
        public Button ButtonNext;
        public Button ButtonStart;
        public Transform TextsRoot;
        public TextMesh TextCurrentStep;
        public Action OnClosed;

        private List<Transform> texts;
        /// <summary>
        /// -1 means no page has been shown yet, so SetTextIndex knows there is no previous page to
        /// hide.
        /// </summary>
        private int textIndex = -1;
        public List<Transform> GameServiceTexts;

        private Transform CurrentText {
            get {
                // Returns the page at textIndex, so a valid index must already be set; -1 would be
                // out of range.
                return (texts != null && texts.Count > 0) ? texts[textIndex] : null;
            }
        }

        private void Awake() {
            ButtonBack.OnClicked += OnButtonBackClicked;
            ButtonNext.OnClicked += OnButtonNextClicked;
            ButtonStart.OnClicked += OnButtonStartClicked;

            CacheTexts();
        }

	    public override void OnStacked() {
            ButtonBack.gameObject.SetActive(true);
            ButtonNext.gameObject.SetActive(true);
            ButtonStart.gameObject.SetActive(false);
            // If the menu was shown before, textIndex still points at the last page seen, so
            // SetTextIndex(0) hides that page before showing the first.
            SetTextIndex(0);
    	}

	    public override void OnUnstacked() {
            if (OnClosed != null) {
                OnClosed();
            }
    	}

        private void CacheTexts()
        {
            texts = new List<Transform>();
            // Iterating a Transform enumerates its direct children in hierarchy order, and that
            // order becomes the page order.
            foreach (Transform text in TextsRoot) {
                texts.Add(text);
            }
        }

        private void SetTextIndex(int index)
        {
            if (textIndex != -1)
            {
                CurrentText.gameObject.SetActive(false);
            }

            textIndex = index;
            CurrentText.gameObject.SetActive(true);

            // With 3 pages, index 0 shows only Next, index 1 shows Back and Next, and index 2
            // shows Back and Start; a single page shows Start alone.
            ButtonBack.gameObject.SetActive(textIndex > 0);
            ButtonNext.gameObject.SetActive(textIndex < texts.Count - 1);
            ButtonStart.gameObject.SetActive(textIndex == texts.Count - 1);

            // For example, index 1 of 3 pages yields "2/3".
            TextCurrentStep.text = string.Format("{0}/{1}", textIndex + 1, texts.Count);
        }

        private void OnButtonBackClicked(GuiComponent sender)
        {
            SetTextIndex(textIndex - 1);
        }

        private void OnButtonNextClicked(GuiComponent sender)
        {
            SetTextIndex(textIndex + 1);
        }

        private void OnButtonStartClicked(GuiComponent sender)
        {
            Manager<MenuManager>.Instance.DeactivateMenu();
        }
    }
}
