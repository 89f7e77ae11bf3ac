// Stand-in for AwesomeEngine's HUD: a HudManager that turns the HUD (the parts under its root) on and off and
// finds its parts; a pointer that turns toward its target.
using AwesomeEngine.Core.Managers;
using AwesomeEngine.Gui.Hud.Parts;
using UnityEngine;

namespace AwesomeEngine.Gui.Hud
{
    public class HudManager : Manager<HudManager>
    {
        public Transform HudRoot;

        public bool IsHudEnabled { get { return Root.gameObject.activeSelf; } }

        private Transform Root { get { return HudRoot != null ? HudRoot : transform; } }

        public void SetHudEnabled(bool enabled)
        {
            Root.gameObject.SetActive(enabled);
        }

        public static T GetHudPart<T>() where T : HudPart
        {
            HudManager manager = Instance;
            return manager != null ? manager.Root.GetComponentInChildren<T>(true) : null;
        }
    }
}

namespace AwesomeEngine.Gui.Hud.Parts
{
    public class HudPart : MonoBehaviour
    {
    }
}

namespace AwesomeEngine.Gui.Hud.Components
{
    public class ObjectivePointer : MonoBehaviour
    {
        public Transform target;

        private void LateUpdate()
        {
            UnityEngine.Camera cam = UnityEngine.Camera.main;
            if (target == null || cam == null) return;
            Vector3 local = cam.transform.InverseTransformPoint(target.position);
            transform.localRotation = Quaternion.Euler(0f, 0f, -Mathf.Atan2(local.x, local.z) * Mathf.Rad2Deg);
        }
    }
}
