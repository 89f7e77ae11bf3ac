/*
 * Sets up derby car visuals: on vehicle set, a clone of the nitro particle prefab is placed at
 * each non-null exhaust root, and the roof plate's TextMeshes are collected before the plate is
 * hidden. DerbyCar toggles the nitro effects while nitro is active. The default skin comes from
 * the body and wheel upgrades, and the roof plate can be shown and relabelled.
 */
using RenviRel.Management.CarManagement.Upgrading;
using UnityEngine;
using AwesomeEngine.Props.Vehicles.Cars;
using AwesomeEngine.Props.Vehicles.Cars.AdvancedCar;
using AwesomeEngine.Props.Vehicles.Cars.AdvancedCar.Components;
using System.Collections.Generic;

namespace RenviRel.Cars.DerbyCar.Components
{
    public class DerbyCarVisuals : AdvancedCarVisuals
    {
        public CarUpgrade DefaultBodyUpgrade;
        public CarUpgrade DefaultWheelsUpgrade;

        public Transform[] ExhaustEmissionRoots;
        public ParticleSystem NitroExhaustEffect;
        /// <summary>
        /// One clone per non-null exhaust root, in root order.
        /// </summary>
        protected List<ParticleSystem> nitroExhaustEffects;

        public bool IsShowingNitroEffects { get { return isShowingNitroEffects; } }
        /// <summary>
        /// Set by SetNitroEffectsEnabled so DerbyCar only toggles effects when the state changes.
        /// </summary>
        private bool isShowingNitroEffects;

        public Transform RoofNumberPlateRoot;
        /// <summary>
        /// Collected once on vehicle set; stays null when there is no roof plate root.
        /// </summary>
        private TextMesh[] roofNumberPlateTextMeshes;

        protected override void OnVehicleSet()
        {
            base.OnVehicleSet();
            nitroExhaustEffects = new List<ParticleSystem>();
            for (int i = 0; i < ExhaustEmissionRoots.Length; ++i)
            {
                var root = ExhaustEmissionRoots[i];
                if(root == null)
                    continue;

                nitroExhaustEffects.Add(CreateNitroEffect(root));
            }

            if (RoofNumberPlateRoot != null)
            {
                roofNumberPlateTextMeshes = RoofNumberPlateRoot.GetComponentsInChildren<TextMesh>();
            }
            // The plate always starts hidden, even when its text has been set.
            SetRoofNumberPlateEnabled(false);
        }

        private ParticleSystem CreateNitroEffect(Transform parent)
        {
            // Each clone is parented to its root with zero local offset and rotation, so it plays
            // from the exhaust position.
            var nitroEffect = (ParticleSystem)Object.Instantiate(NitroExhaustEffect);
            nitroEffect.transform.parent = parent;
            nitroEffect.transform.localPosition = Vector3.zero;
            nitroEffect.transform.localRotation = Quaternion.identity;
            return nitroEffect;
        }

        protected override void ConfigureDefaultSkin()
        {
            base.ConfigureDefaultSkin();

            // Applied after the base default skin, overriding its body and wheel skins.
            SetBodySkin(DefaultBodyUpgrade.Skin);
            SetWheelSkin(DefaultWheelsUpgrade.Skin);
        }

        public void SetNitroEffectsEnabled(bool enabled)
        {
            for (int i = 0; i < nitroExhaustEffects.Count; ++ i)
            {
                var effect = nitroExhaustEffects[i];
                // Only effects whose state differs are touched, so repeated calls don't restart
                // playing effects.
                if (enabled && !effect.isPlaying)
                {
                    effect.Play();
                }
                else if (!enabled && effect.isPlaying)
                {
                    effect.Stop();
                }
            }
            isShowingNitroEffects = enabled;
        }

        public void SetRoofNumberPlateEnabled(bool enabled)
        {
            if(RoofNumberPlateRoot==null)
                return;

            RoofNumberPlateRoot.gameObject.SetActive(enabled);
        }

        public void SetRoofNumberPlateText(string text)
        {
            // Both the root and the collected TextMeshes must exist; the text reaches every
            // TextMesh under the root, even while it is hidden.
            if(RoofNumberPlateRoot==null || roofNumberPlateTextMeshes==null)
                return;

            for (int i = 0; i < roofNumberPlateTextMeshes.Length; i++)
            {
                roofNumberPlateTextMeshes[i].text = text;
            }
        }
    }
}
