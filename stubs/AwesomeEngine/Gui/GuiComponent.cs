// Stand-in for AwesomeEngine's GUI components (sprites and text meshes seen by an orthographic GUI camera):
// press/release handling, click events (and the OnClick message), bounds on screen, and placement by screen position.
using AwesomeEngine.Core.Managers;
using UnityEngine;

namespace AwesomeEngine.Gui.Components
{
    public class GuiComponent : MonoBehaviour
    {
        public delegate void OnClickedHandler(GuiComponent sender);

        public event OnClickedHandler OnClicked;
        public event OnClickedHandler OnPressedDown;
        public event OnClickedHandler OnPressedUp;

        public bool useScreenPosition;
        public Vector2 screenPosition;
        public bool customAnchor;
        public Vector2 anchorPosition = new Vector2(0.5f, 0.5f);
        public Vector3 childrenSpacing;
        public bool autoUpdateBounds = true;

        protected Bounds cachedBounds;

        public bool IsDown { get; private set; }

        public Bounds Bounds
        {
            get
            {
                if (autoUpdateBounds) UpdateBoundsAutomatic();
                return cachedBounds;
            }
            set { cachedBounds = value; }
        }

        public UnityEngine.Camera GuiCamera
        {
            get
            {
                GuiManager gui = Manager<GuiManager>.Instance;
                return gui != null ? gui.GuiCamera : UnityEngine.Camera.main;
            }
        }

        private void Awake() { AwakeComponent(); }
        private void Start() { StartComponent(); Refresh(); }
        private void Update() { UpdateComponent(); }

        protected virtual void AwakeComponent() { }
        protected virtual void StartComponent() { }
        protected virtual void UpdateComponent() { }
        protected virtual void OnEnable() { }
        protected virtual void OnDisable() { if (IsDown) IsDown = false; }
        public virtual void OnDrawGizmos() { }

        /// <summary>Places the component's anchor point at its screen position (viewport coordinates of the GUI camera).</summary>
        public virtual void Refresh()
        {
            UnityEngine.Camera cam = GuiCamera;
            if (!useScreenPosition || cam == null) return;
            Vector3 p = cam.ViewportToWorldPoint(new Vector3(screenPosition.x, screenPosition.y, 0f));
            if (customAnchor)
            {
                Bounds b = Bounds;
                p -= new Vector3((anchorPosition.x - 0.5f) * b.size.x, (anchorPosition.y - 0.5f) * b.size.y, 0f);
            }
            transform.position = new Vector3(p.x, p.y, transform.position.z);
        }

        public virtual void PressDown(Vector3 position)
        {
            IsDown = true;
            if (OnPressedDown != null) OnPressedDown(this);
        }

        public virtual void UpdatePressedDown(Vector3 position) { }

        /// <summary>Releases the press; released over the component, it is a click, which the object's scripts also
        /// get as the OnClick message (as Unity's GUI packages send it).</summary>
        public virtual void PressUp(Vector3 position, bool inside)
        {
            if (!IsDown) return;
            IsDown = false;
            if (OnPressedUp != null) OnPressedUp(this);
            if (inside && OnClicked != null) OnClicked(this);
            if (inside) SendMessage("OnClick", SendMessageOptions.DontRequireReceiver);
        }

        protected virtual void UpdateBoundsAutomatic() { cachedBounds = GetBounds(gameObject); }

        /// <summary>The world bounds of the object's colliders, renderers and text, with its children's.</summary>
        protected Bounds GetBounds(GameObject go)
        {
            bool found = false;
            Bounds b = new Bounds(go.transform.position, Vector3.zero);
            foreach (BoxCollider c in go.GetComponentsInChildren<BoxCollider>())
            {
                if (!found) b = c.bounds; else b.Encapsulate(c.bounds);
                found = true;
            }
            if (!found)
                foreach (Renderer r in go.GetComponentsInChildren<Renderer>())
                {
                    if (!found) b = r.bounds; else b.Encapsulate(r.bounds);
                    found = true;
                }
            return b;
        }

        public Vector2 GetSizeOnScreen()
        {
            UnityEngine.Camera cam = GuiCamera;
            Bounds b = Bounds;
            if (cam == null) return new Vector2(b.size.x, b.size.y);
            Vector3 min = cam.WorldToScreenPoint(b.min), max = cam.WorldToScreenPoint(b.max);
            return new Vector2(Mathf.Abs(max.x - min.x), Mathf.Abs(max.y - min.y));
        }

        /// <summary>The input position relative to the lower left corner of the component on screen.</summary>
        public Vector3 GetRelativeInputPosition(Vector3 inputPosition)
        {
            UnityEngine.Camera cam = GuiCamera;
            Vector3 min = cam != null ? cam.WorldToScreenPoint(Bounds.min) : Bounds.min;
            return new Vector3(inputPosition.x - min.x, inputPosition.y - min.y, 0f);
        }

        protected Vector3 GetTopRight() { Bounds b = Bounds; return new Vector3(b.max.x, b.max.y, b.center.z); }
        protected Vector3 GetBottomRight() { Bounds b = Bounds; return new Vector3(b.max.x, b.min.y, b.center.z); }
    }

    /// <summary>A tappable component; held down it may click repeatedly.</summary>
    public class Button : GuiComponent
    {
        public bool RapidFireWhenHeld;
    }

    /// <summary>A bar filled to Progress (0..1) by scaling its fill along x.</summary>
    public class Bar : GuiComponent
    {
        public Transform Fill;
        private float progress = 1f;

        public float Progress
        {
            get { return progress; }
            set
            {
                progress = Mathf.Clamp01(value);
                if (Fill != null) Fill.localScale = new Vector3(progress, Fill.localScale.y, Fill.localScale.z);
            }
        }
    }

    /// <summary>A bar of slots (sprites) of which Segments are lit.</summary>
    public class SegmentedBar : GuiComponent
    {
        public SpriteRenderer[] Slots = new SpriteRenderer[0];
        public Color ColorOn = Color.white;
        public Color ColorOff = new Color(1f, 1f, 1f, 0.2f);
        private int segments;

        public Sprite Sprite
        {
            get { return Slots.Length > 0 && Slots[0] != null ? Slots[0].sprite : null; }
            set { foreach (SpriteRenderer slot in Slots) if (slot != null) slot.sprite = value; }
        }

        public int Segments
        {
            get { return segments; }
            set
            {
                segments = Mathf.Clamp(value, 0, Slots.Length);
                for (int i = 0; i < Slots.Length; i++)
                    if (Slots[i] != null) Slots[i].color = i < segments ? ColorOn : ColorOff;
            }
        }
    }
}
