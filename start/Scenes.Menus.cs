/*
 * Finishes the main menu after Core has made it: one option per touch-input mode, a remove-ads
 * button wrapped around the menu's existing button, and a multiplayer URL entry among the
 * settings' defaults.
 */
using System;
using RenviRel.Gui.Components;
using RenviRel.Gui.Components.TouchInputModeSelector;
using RenviRel.Gui.Menus;
using RenviRel.Input.Touch;
using RenviRel.Management.Settings;
using UnityEngine;

namespace DerbyStart
{
    public static partial class Scenes
    {
        /// <summary>The main menu's own parts: an option per touch-input mode behind Settings (folded away, its button
        /// named after the mode), the remove-ads button, the settings' defaults.</summary>
        private static void MainMenuParts(OcMainMenu main, SettingsManager settings)
        {
            // The options start folded, at the selector's slide-start scale.
            main.TouchInputModeSelector.OptionsRoot.localScale = main.TouchInputModeSelector.SlideStartScale;
            foreach (TouchInputMode mode in Enum.GetValues(typeof(TouchInputMode)))
            {
                // Each option is named after its mode plus "Option", and its button is named after
                // the mode alone.
                TouchInputModeOption option = Child<TouchInputModeOption>(main.TouchInputModeSelector.OptionsRoot, mode + "Option");
                option.InputMode = mode;
                option.Button.name = mode.ToString();
                option.Button.gameObject.AddComponent<BoxCollider>();
            }

            RemoveAdsButton removeAds = Placeholders.Create<RemoveAdsButton>("RemoveAdsButton", main.transform,
                b => { b.Button = main.ButtonRemoveAds; b.RemoveAdsProduct = Content.RemoveAds; }, "RemoveAdsMessageBoxContent");
            // Passing false keeps the button's local position, rotation and scale, now relative to
            // the new wrapper.
            main.ButtonRemoveAds.transform.SetParent(removeAds.transform, false);
            removeAds.RemoveAdsMessageBoxContent.TextDeal.text = "Remove all ads for {0}\nand get {1} coins!";

            settings.SettingsDatabase.Settings.Add(new DatabaseEntry { Key = "url_multiplayer", Value = string.Empty });
        }
    }
}
