/*
 * A clickable GUI slot bound to one DerbyMission. Its lock state is shown through sprite alpha and
 * a collider that is enabled only while unlocked. Configure applies the lock state and then calls
 * RefreshSlot, and OnEnable also calls RefreshSlot. The stars display is instantiated under the
 * slot the first time a star is toggled, and individual stars are its children.
 */
using AwesomeEngine.Gui.Components;
using RenviRel.Gameplay.Missions;
using UnityEngine;

namespace RenviRel.Gui.Menus
{
    [RequireComponent(typeof(BoxCollider))]
    [RequireComponent(typeof(SpriteRenderer))]
    public partial class MissionSlot : GuiComponent
    {
        public DerbyMission Mission;
        public GameObject StarsPrefab;
        private GameObject starsInst;
        private bool isUnlocked;
        public Color InsufficientMoneyColor;
        private Color? startingColor;
        private SpriteRenderer spriteRenderer;

        public bool IsUnlocked
        {
            get
            {
                return isUnlocked;
            }
            set
            {
                SetUnlocked(value);
            }
        }

        public SpriteRenderer SpriteRenderer
        {
            get
            {
                // The renderer is looked up on first access and cached after that.
                // RequireComponent guarantees one is present.
                return spriteRenderer ?? (spriteRenderer = GetComponent<SpriteRenderer>());
            }
        }

        protected override void OnEnable()
        {
            base.OnEnable();

            RefreshSlot();
        }

        private void SetStarEnabled(int starIndex, bool enabled)
        {
            // The stars prefab is instantiated lazily and parented with an identity local
            // transform, so it lines up with the slot.
            if (starsInst == null)
            {
                starsInst = (GameObject)Instantiate(StarsPrefab);
                starsInst.transform.parent = transform;
                starsInst.transform.localPosition = Vector3.zero;
                starsInst.transform.localScale = Vector3.one;
                starsInst.transform.localRotation = Quaternion.identity;
            }

            // starIndex selects a child of the stars instance and must be within the prefab's
            // child count.
            Transform star = starsInst.transform.GetChild(starIndex);
            star.gameObject.SetActive(enabled);
        }

        public void SetUnlocked(bool unlocked)
        {
            Color color = SpriteRenderer.color;
            // Locked slots are drawn at 30% alpha and unlocked ones at full alpha. The RGB values
            // are kept.
            color.a = unlocked ? 1 : 0.3f;
            SpriteRenderer.color = color;

            collider.enabled = unlocked;

            isUnlocked = unlocked;
        }

        public void Configure(bool isUnlocked)
        {
            SetUnlocked(isUnlocked);
            RefreshSlot();
        }
    }
}
