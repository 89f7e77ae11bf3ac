/*
 * Drives an assigned Camera in one of three modes. Static leaves the camera where OnEnable put it.
 * LookAt turns it smoothly toward the target car each frame, and FirstPerson pins it to the car's
 * hood camera transform. OnEnable snaps the camera to this object's own position and rotation, so
 * enabling the component moves the camera to this viewpoint. Setting Target afterwards in LookAt
 * mode points the camera at the car at once.
 */
using AwesomeEngine.Props.Vehicles.Cars.AdvancedCar;
using UnityEngine;

namespace RenviRel.Gameplay.GameModes.Derby.MainMenu
{
    public class CinematicCamera : MonoBehaviour
    {
        public enum CinematicCameraType
        {
            Static, LookAt, FirstPerson
        }

        public CinematicCameraType CameraType = CinematicCameraType.Static;
        private RigidbodyInterpolation prevInterpolation;
        public Camera Camera;
        public float LerpSpeed { get; set; }
        private AdvancedCar target;
        public AdvancedCar Target
        {
            get { return target; }
            set { SetTarget(value); }
        }

        public void Update()
        {
            switch (CameraType)
            {
                case CinematicCameraType.LookAt:
                    UpdateLookAt();
                    break;
                case CinematicCameraType.FirstPerson:
                    UpdateFirstPerson();
                    break;
            }
        }

        private void UpdateFirstPerson()
        {
            if (this.Target == null)
                return;

            var visuals = this.Target.VehicleVisuals;
            var hoodCameraTransform = visuals.HoodCameraTransform;
            if (Camera != null)
            {
                Camera.transform.position = hoodCameraTransform.position;
                Camera.transform.rotation = hoodCameraTransform.rotation;
            }
        }

        private void UpdateLookAt()
        {
            if (this.Target == null)
                return;

            // Find lookat pos..
            var lookAtPos = this.Target.transform.position;

            // Determine new rotation
            var dirVector = lookAtPos - Camera.transform.position;
            // The lerp factor is deltaTime times LerpSpeed, e.g. 0.02 s * 2 = 0.04 of the
            // remaining angle per frame, so the turn eases in rather than finishing in a fixed
            // time.
            var wantedRotation = Quaternion.LookRotation(dirVector);

            // Existing rotation
            var currentRotation = Camera.transform.rotation;

            // Interpolate between current rotation and wanted
            var rot = Quaternion.Lerp(currentRotation, wantedRotation, Time.deltaTime * LerpSpeed);

            Camera.transform.rotation = rot;
        }

        public void SetTarget(AdvancedCar target)
        {
            this.target = target;

            // Snapping straight to the new car avoids a slow swing from the previous heading when
            // the target changes; other modes just store the target.
            if (CameraType == CinematicCameraType.LookAt && Camera != null && target != null)
                Camera.transform.LookAt(target.transform.position);
        }

        private void OnEnable()
        {
            if (Camera != null)
            {
                Camera.transform.position = transform.position;
                Camera.transform.rotation = transform.rotation;
            }
        }
    }
}
