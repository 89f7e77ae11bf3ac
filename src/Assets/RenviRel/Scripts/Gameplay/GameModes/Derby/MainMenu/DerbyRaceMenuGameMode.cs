/*
 * Runs an AI-only race with no countdown or HUD, and cycles the main camera through the
 * CinematicCamera components under CamerasRoot. Awake gives each camera the lerp speed,
 * deactivates it, then activates the first one. Each time the fixed-update timer passes
 * CameraSwitchInterval seconds, the next camera in hierarchy order is activated, wrapping back to
 * the first. That camera is aimed at whichever spawned car is nearest the main camera at that
 * moment.
 */
using UnityEngine;
using AwesomeEngine.Core.Managers;
using AwesomeEngine.Gameplay.GameMode;
using AwesomeEngine.Gui.Hud;
using AwesomeEngine.Gui.Menu;
using AwesomeEngine.Props.Vehicles.Cars.AdvancedCar;
using RenviRel.Cars.DerbyCar;
using RenviRel.Gameplay.GameModes.Derby.Racing;
using RenviRel.Management;
using RenviRel.World;

namespace RenviRel.Gameplay.GameModes.Derby.MainMenu
{
    public class DerbyRaceMenuGameMode : DerbyRaceGameMode
    {
        public float CameraLerpSpeed = 2f;
        public float CameraSwitchInterval = 5f;
        public Transform CamerasRoot;
        private CinematicCamera[] cameras;
        public CinematicCamera CurrentCamera { get { return cameras[currentCameraIndex]; } }
        private int currentCameraIndex;
        private float currentTime;

        private Transform target;
        private Camera mainCamera;

        protected override void AwakeGameMode()
        {
            // The base Awake runs SpawnCars, overridden below to spawn only AI cars, before the
            // cameras are set up.
            base.AwakeGameMode();
            adCacheDelay = float.PositiveInfinity;
            this.mainCamera = Camera.main;

            this.UseCountdown = false;
            HudManager.Instance.SetHudEnabled(false);

            // Cameras are found in hierarchy order, and SwitchToNextCamera cycles through them in
            // that order.
            cameras = CamerasRoot.GetComponentsInChildren<CinematicCamera>();

            for (int i = 0; i < cameras.Length; i++)
            {
                var camera = cameras[i];

                camera.LerpSpeed = CameraLerpSpeed;
                camera.gameObject.SetActive(false);
            }

            SetCameraIndex(0);
        }

        public override void StartGameMode()
        {
            base.StartGameMode();
            HudManager.Instance.SetHudEnabled(false);
        }

        public override void SpawnCars()
        {
            SpawnAICars();
        }

        private void FixedUpdate()
        {
            this.currentTime += Time.deltaTime;

            // Inside FixedUpdate, Time.deltaTime is the fixed step, so the timer advances by that
            // step each call and resets once it passes the interval.
            if (currentTime > this.CameraSwitchInterval)
            {
                SwitchToNextCamera();
                currentTime = 0f;
            }
        }

        [ContextMenu("Switch to next camera")]
        private void SwitchToNextCamera()
        {
            // With 3 cameras, index 2 wraps to 0 and any other index moves up by one.
            var nextIndex = currentCameraIndex == cameras.Length - 1 ? 0 : currentCameraIndex + 1;
            SetCameraIndex(nextIndex);
        }

        private void SetCameraIndex(int index)
        {
            // Out-of-range indices are ignored, and with an empty array every index is.
            if (index < 0 || index > cameras.Length - 1)
                return;

            // On the first call the current index is already 0, so camera 0 is deactivated just
            // before it is activated again.
            if(CurrentCamera)
                CurrentCamera.gameObject.SetActive(false);

            currentCameraIndex = index;
            // The shared main camera is handed over before activation, so the new component's
            // OnEnable moves it to this viewpoint and the distance search below measures from
            // there.
            CurrentCamera.Camera = mainCamera;
            CurrentCamera.gameObject.SetActive(true);

            var nearestDistance = float.MaxValue;
            AdvancedCar nearestCar = null;
            for (int i = 0; i < SpawnedCars.Count; i++)
            {
                var car = SpawnedCars[i];

                var distance = Vector3.Distance(
                    mainCamera.transform.position,
                    car.transform.position);

                // Strict less-than keeps the earlier car on ties; with no spawned cars, nearestCar
                // stays null and the previous Target is kept.
                if (distance < nearestDistance)
                {
                    nearestDistance = distance;
                    nearestCar = car;
                }
            }

            if (nearestCar != null)
                CurrentCamera.Target = nearestCar;
        }
    }
}
