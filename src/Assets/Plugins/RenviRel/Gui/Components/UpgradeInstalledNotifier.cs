/*
 * Slides a notice into view when the shop manager raises OnPaywallRemoved, holds it for IdleTime
 * seconds, then slides it back out. Awake uses the GUI camera to work out an off-screen start
 * below the bottom edge and an end point from ViewportPosition. OnUpgradeInstalled starts a
 * chained coroutine (move in, idle, move out). It ignores further events until displayCoroutine is
 * cleared, either at the end of the move out or on disable.
 */
namespace RenviRel.Gui.Components
{
    using System.Collections;
    using AwesomeEngine.Core.Managers;
    using AwesomeEngine.Gui;
    using RenviRel.Shop;
    using UnityEngine;

    public class UpgradeInstalledNotifier : MonoBehaviour
    {
        public float MoveSpeed = 5.0f;
        public float IdleTime = 1.5f;
        public float MovementDeadzone = 0.05f;

        public Vector3 ViewportPosition = new Vector3(0.5f, 0.88f, 1);
        public SpriteRenderer Background;

        private Vector3 worldStartPosition;
        private Vector3 worldEndPosition;
        private Coroutine displayCoroutine;
        private bool isShuttingDown;

        public Bounds Bounds
        {
            get
            {
                return this.Background.bounds;
            }
        }

        private void Awake()
        {
            var gui = Manager<GuiManager>.Instance;
            var guiCamera = gui.GuiCamera;

            // Placed first at the bottom edge of the GUI camera's view (viewport y 0), with the
            // configured x and depth.
            var worldPosition = guiCamera.ViewportToWorldPoint(new Vector3(ViewportPosition.x, 0, ViewportPosition.z));
            this.transform.position = worldPosition;
            float capsuleTopPos = this.Bounds.max.y;
            // The notice is then lowered by the distance from its position up to the top of the
            // background bounds. That puts the background's top at the bottom edge, so the notice
            // starts out of sight.
            float diff = capsuleTopPos - this.transform.position.y;

            this.worldStartPosition = this.transform.position;
            this.worldStartPosition.y -= diff;
            this.transform.position = this.worldStartPosition;

            this.worldEndPosition = guiCamera.ViewportToWorldPoint(ViewportPosition);
        }

        private void OnEnable()
        {
            this.BindEvents();
        }

        private void OnDisable()
        {
            this.UnbindEvents();
            // Cleared so that a display cut short by disabling does not leave OnUpgradeInstalled
            // ignoring every later event.
            this.displayCoroutine = null;
        }

        private void OnApplicationQuit()
        {
            this.isShuttingDown = true;
        }

        private void BindEvents()
        {
            var shopManager = Manager<ShopManager>.Instance;
            shopManager.OnPaywallRemoved += this.OnUpgradeInstalled;
        }

        private void UnbindEvents()
        {
            // During application quit the ShopManager instance is not reached.
            if (this.isShuttingDown)
            {
                return;
            }

            var shopManager = Manager<ShopManager>.Instance;
            shopManager.OnPaywallRemoved -= this.OnUpgradeInstalled;
        }

        public void OnUpgradeInstalled(PurchaseInformation purchaseInfo)
        {
            // While a notice is showing, further events are dropped, not queued.
            if (this.displayCoroutine != null)
            {
                return;
            }

            this.displayCoroutine = this.StartCoroutine(this.UpdateMoveIn());
        }

        private IEnumerator UpdateMoveIn()
        {
            this.transform.position = this.worldStartPosition;
            // Yielding a started coroutine waits for it to finish, which chains the stages in
            // order.
            yield return this.StartCoroutine(this.LerpToPosition(this.worldEndPosition));
            yield return this.StartCoroutine(this.UpdateIdle());
        }

        private IEnumerator UpdateIdle()
        {
            yield return new WaitForSeconds(IdleTime);
            yield return this.StartCoroutine(this.UpdateMoveOut());
        }

        private IEnumerator UpdateMoveOut()
        {
            // Aims one world unit below the start. The eased approach stops within
            // MovementDeadzone of its target, so it still ends past the off-screen start.
            Vector3 startPos = this.worldStartPosition + new Vector3(0, -1, 0);
            yield return this.StartCoroutine(this.LerpToPosition(startPos));
            this.displayCoroutine = null;
        }

        private IEnumerator LerpToPosition(Vector3 position)
        {
            while (Vector3.Distance(this.transform.position, position) > this.MovementDeadzone)
            {
                // Each frame covers deltaTime * MoveSpeed of the remaining distance, about 8% at
                // 60 fps with speed 5.
                this.transform.position = Vector3.Lerp(this.transform.position, position, Time.deltaTime * this.MoveSpeed);
                yield return null;
            }
        }

        [ContextMenu("Test")]
        private void DeveloperTest()
        {
            this.OnUpgradeInstalled(null);
        }
    }
}
