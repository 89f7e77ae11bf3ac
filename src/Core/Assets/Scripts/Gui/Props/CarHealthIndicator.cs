/*
 * Draws a coloured health marker over each registered derby car on the GUI layer. RegisterCar adds
 * the car's AI and creates a sprite from its driver profile as a child of this object;
 * UnregisterCar removes both and destroys the sprite. Every frame, DrawHealthIndicators projects a
 * point above each car through the main camera. If the point is behind the camera or the car is
 * broken, the marker is hidden. Otherwise the marker is placed at the same viewport point in front
 * of the GUI camera and coloured by health.
 */
namespace RenviRel.Gui.Hud.Components
{
    using System.Collections.Generic;
    using AwesomeEngine.Core.Managers;
    using AwesomeEngine.Gui;
    using RenviRel.AI.Agents.Derby.Base;
    using RenviRel.AI.Profiles;
    using RenviRel.Cars.DerbyCar;
    using RenviRel.Cars.DerbyCar.Components;
    using UnityEngine;

    public class CarHealthIndicator : MonoBehaviour
    {
        public float VerticalOffset = 1.5f;
        public Vector3 HealthIndicatorScale = new Vector3(0.25f, 0.25f, 0.25f);

        /// <summary>
        /// Sets the drawing order. The dictionary below must hold a marker for every AI in this
        /// list.
        /// </summary>
        private List<DerbyCarAI> carAIs;

        private Dictionary<DerbyCarAI, SpriteRenderer> spriteRenderersByCarAI;

        private void Awake()
        {
            this.carAIs = new List<DerbyCarAI>();
            this.spriteRenderersByCarAI = new Dictionary<DerbyCarAI, SpriteRenderer>();
        }

        private void Update()
        {
            if (this.carAIs == null)
            {
                return;
            }

            this.DrawHealthIndicators();
        }

        private SpriteRenderer CreateIndicator(DriverProfile driverProfile)
        {
            var go = new GameObject("HealthIndicator");

            GuiManager gui = Manager<GuiManager>.Instance;
            go.layer = gui.GuiLayer;

            var renderer = go.AddComponent<SpriteRenderer>();
            renderer.sprite = driverProfile.IndicatorSprite;

            renderer.transform.parent = this.transform;

            return renderer;
        }

        public void DrawHealthIndicators()
        {
            for (int i = 0; i < this.carAIs.Count; i++)
            {
                DerbyCarAI carAI = this.carAIs[i];
                DerbyCar car = carAI.Car;
                DerbyCarDamage carDamage = car.VehicleDamage;

                SpriteRenderer indicator = this.spriteRenderersByCarAI[carAI];

                Vector3 indicatorPos = carAI.transform.position + (Vector3.up * this.VerticalOffset);
                Vector3 viewportPos = Camera.main.WorldToViewportPoint(indicatorPos);
                // A negative viewport z means the point lies behind the main camera, where its
                // projected x and y would not match anything on screen.
                if (viewportPos.z < 0 || carDamage.IsBroken)
                {
                    indicator.enabled = false;
                    continue;
                }

                indicator.enabled = true;
                // Depth 1 puts the marker one unit in front of the GUI camera, whatever the car's
                // distance in the world.
                viewportPos.z = 1;

                Camera guiCamera = Manager<GuiManager>.Instance.GuiCamera;

                float healthRatio = carDamage.Health / carDamage.MaxHealth;
                // Red to green: a health ratio of 0 gives (1, 0, 0), 0.5 gives (0.5, 0.5, 0), and
                // 1 gives (0, 1, 0).
                indicator.color = new Color(Mathf.Lerp(1, 0, healthRatio), Mathf.Lerp(0, 1, healthRatio), 0);
                indicator.transform.localScale = HealthIndicatorScale;
                indicator.transform.position = guiCamera.ViewportToWorldPoint(viewportPos);
            }
        }

        public void RegisterCar(DerbyCarAI carAI)
        {
            this.carAIs.Add(carAI);
            this.spriteRenderersByCarAI[carAI] = this.CreateIndicator(carAI.DriverProfile);
        }

        public void UnregisterCar(DerbyCarAI carAI)
        {
            // AIs that were never registered are ignored.
            if (this.carAIs.Contains(carAI))
            {
                this.carAIs.Remove(carAI);

                SpriteRenderer renderer = this.spriteRenderersByCarAI[carAI];
                Destroy(renderer.gameObject);
                this.spriteRenderersByCarAI.Remove(carAI);
            }
        }
    }
}
