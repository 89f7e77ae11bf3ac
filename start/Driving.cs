using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using AwesomeEngine.Core.Managers;
using AwesomeEngine.Gui.Components;
using AwesomeEngine.Gui.Hud;
using AwesomeEngine.Props.Vehicles.Cars.BaseCar;
using RenviRel.AI.Agents.Derby.Base;
using RenviRel.Gui.Hud.Components;
using RenviRel.Gui.Hud.Parts;
using RenviRel.Gui.Menus;
using RenviRel.Management;
using UnityEngine;

namespace DerbyStart
{
    /// <summary>Driving in an arena: the pause menu, and what the HUD shows beside its texts (bars, minimap, the
    /// opponents' health indicators).</summary>
    public static partial class Scenes
    {
        /// <summary>The pause menu the HUD's pause button opens, with its steering-sensitivity slider.</summary>
        private static void PauseMenu(OcMenuManager menus)
        {
            OcPauseMenu pause = Menu<OcPauseMenu>(menus);
            pause.SensitivitySlider.gameObject.AddComponent<BoxCollider>();
            menus.PauseMenu = pause;
        }

        /// <summary>The HUD's bars (in percent, the nitro bar's from its fill), the cars on the minimap (position and
        /// heading, or wrecked) and the opponents' health indicators shown (their health, from their colour).</summary>
        public static string HudStatus()
        {
            HudManager hud = Manager<HudManager>.Instance;
            List<string> bars = hud.GetComponentsInChildren<Bar>().Select(b => b.name + "=" + Mathf.RoundToInt(b.Progress * 100f) + "%").ToList();
            CarHudPart car = HudManager.GetHudPart<CarHudPart>();
            if (car != null && car.NitroRoot.gameObject.activeInHierarchy)
                bars.Add("Nitro=" + Mathf.RoundToInt(Mathf.InverseLerp(car.NitroAlphaMax, car.NitroAlphaMin, car.NitroRenderer.material.GetFloat("_Cutoff")) * 100f) + "%");
            string text = bars.Count > 0 ? "hud bars: " + string.Join(" ", bars) + "\n" : string.Empty;

            DerbyHudPart derby = HudManager.GetHudPart<DerbyHudPart>();
            if (derby == null || !derby.Minimap.gameObject.activeInHierarchy) return text;
            Dictionary<Car, SpriteRenderer> marks = Private<Dictionary<Car, SpriteRenderer>>(derby.Minimap, "spriteRenderersByCar");
            if (marks.Count > 0)
                text += "minimap: " + string.Join(", ", marks.Select(m => m.Key.name + (m.Value.color == derby.Minimap.BrokenColor ? " wrecked"
                    : " " + Position(m.Key.transform) + " heading "
                      + Mathf.RoundToInt(-m.Value.transform.localRotation.eulerAngles.z + 360f) % 360))) + "\n";
            Dictionary<DerbyCarAI, SpriteRenderer> indicators = Private<Dictionary<DerbyCarAI, SpriteRenderer>>(derby.CarHealthIndicator, "spriteRenderersByCarAI");
            string shown = string.Join(" ", indicators.Where(i => i.Value.enabled).Select(i => i.Key.name + "=" + Mathf.RoundToInt(i.Value.color.g * 100f) + "%"));
            return shown.Length > 0 ? text + "health indicators: " + shown + "\n" : text;
        }

        private static T Private<T>(object target, string field)
        {
            return (T)target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(target);
        }
    }
}
