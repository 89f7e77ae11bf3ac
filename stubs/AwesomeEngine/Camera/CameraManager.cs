// Stand-in for AwesomeEngine's camera manager: which view the main camera takes of which target; it follows
// the target each frame (behind it, or at it for the driver's views).
using AwesomeEngine.Core.Managers;
using UnityEngine;

namespace AwesomeEngine.Camera
{
    public enum CameraType
    {
        ThirdPerson,
        FirstPerson,
        Chase,
        Pilot
    }

    /// <summary>The view, target and on/off state of the main camera.</summary>
    public class CameraInterface
    {
        public CameraType CameraType { get; private set; }
        public Transform Target { get; private set; }
        public bool Enabled { get; private set; } = true;

        public void SetCameraByType(CameraType cameraType) { CameraType = cameraType; }

        public void SetTarget(Transform target) { Target = target; }

        public void SetEnabled(bool enabled) { Enabled = enabled; }
    }

    public class CameraManager : Manager<CameraManager>
    {
        private readonly CameraInterface cameraInterface = new CameraInterface();

        public CameraInterface CameraInterface { get { return cameraInterface; } }

        private void LateUpdate()
        {
            Transform target = cameraInterface.Target;
            UnityEngine.Camera cam = UnityEngine.Camera.main;
            if (!cameraInterface.Enabled || target == null || cam == null)
                return;

            CameraType type = cameraInterface.CameraType;
            if (type == CameraType.FirstPerson || type == CameraType.Pilot)
            {
                cam.transform.position = target.position + target.up;
                cam.transform.rotation = target.rotation;
            }
            else
            {
                cam.transform.position = target.position - target.forward * 6f + Vector3.up * 2.5f;
                cam.transform.LookAt(target.position);
            }
        }
    }
}
