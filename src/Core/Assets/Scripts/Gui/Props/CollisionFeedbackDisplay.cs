/*
 * Shows collision feedback banners (message, reward money and an optional wrecked icon) that slide
 * down from above the screen. EnqueueMessage only adds to a queue. Update takes the next message
 * when none is current and starts the display chain. The chain slides in and waits IdleTime, flips
 * to each further queued message in turn with a pause after each, then slides out and clears the
 * current message and coroutine handle so Update can start again. The coroutines are started on
 * the current derby game mode rather than on this component, and they all share currentMessage,
 * pendingMessages and displayCoroutine.
 */
namespace RenviRel.Gui.Hud.Components
{
    using AwesomeEngine.Core.Managers;
    using AwesomeEngine.Gameplay.GameMode;
    using System.Collections;
    using System.Collections.Generic;
    using UnityEngine;
    using AwesomeEngine.Gui;
    using RenviRel.Gameplay.GameModes.Derby;

    public class CollisionFeedbackDisplay : MonoBehaviour
    {
        private enum State
        {
            MoveIn,
            Idle,
            MoveOut
        }

        /// <summary>
        /// Content of one banner; the reward is shown as its plain integer text.
        /// </summary>
        public struct CollisionFeedbackMessage
        {
            public string Message;
            public int RewardMoney;
            public bool IsWreckedMessage;

            public CollisionFeedbackMessage(string message, int rewardMoney, bool isWreckedMessage)
            {
                this.Message = message;
                this.RewardMoney = rewardMoney;
                this.IsWreckedMessage = isWreckedMessage;
            }
        }

        public float MoveSpeed = 5;
        public float IdleTime = 1.5f;
        public float FlipSpeed = 10;
        public float MovementDeadzone = 0.05f;

        public Vector3 ViewportPosition = new Vector3(0.5f, 0.88f, 1);
        public SpriteRenderer Background;

        public TextMesh TextMessage;
        public TextMesh TextRewardMoney;
        public SpriteRenderer SpriteRendererWrecked;

        private Vector3 worldStartPosition;
        private Vector3 worldEndPosition;
        /// <summary>
        /// Null when no banner is showing. Update dequeues only while this is null, so every later
        /// dequeue belongs to the display chain.
        /// </summary>
        private CollisionFeedbackMessage? currentMessage;
        private Queue<CollisionFeedbackMessage> pendingMessages = new Queue<CollisionFeedbackMessage>();        
        private Coroutine displayCoroutine;

        public Bounds Bounds
        {
            get
            {
                return this.Background.bounds;
            }
        }

        private DerbyGameMode derbyGameMode
        {
            get
            {
                // Null when the current game mode is not a DerbyGameMode.
                return Manager<GameModeManager>.Instance.GameMode as DerbyGameMode;
            }
        }

        private void Awake()
        {
            var gui = Manager<GuiManager>.Instance;
            var guiCamera = gui.GuiCamera;

            // Placed first at the top edge (viewport y 1), then raised by the distance from its
            // position down to the bottom of the background bounds, so the banner starts just
            // above the screen.
            var worldPosition = guiCamera.ViewportToWorldPoint(new Vector3(ViewportPosition.x, 1, ViewportPosition.z));
            this.transform.position = worldPosition;
            float capsuleBottomPos = this.Bounds.min.y;
            float diff = this.transform.position.y - capsuleBottomPos;
            
            this.worldStartPosition = this.transform.position;
            this.worldStartPosition.y += diff;
            this.transform.position = this.worldStartPosition;

            this.worldEndPosition = guiCamera.ViewportToWorldPoint(ViewportPosition);
        }

        private void Update()
        {
            // Messages posted while a banner is up are left in the queue for UpdateIdle to flip
            // through.
            if (!this.currentMessage.HasValue && this.pendingMessages.Count > 0)
            {
                this.currentMessage = this.pendingMessages.Dequeue();
            }

            if (this.currentMessage.HasValue && this.displayCoroutine == null)
            {
                // Started on the game mode, so the chain runs on that object's coroutines rather
                // than this component's.
                this.displayCoroutine = this.derbyGameMode.StartCoroutine(this.UpdateMoveIn());
            }
        }

        private IEnumerator UpdateMoveIn()
        {
            this.UpdateVisuals();

            this.transform.position = this.worldStartPosition;
            // Each stage yields the next started coroutine, so the stages run in order.
            yield return this.derbyGameMode.StartCoroutine(this.LerpToPosition(this.worldEndPosition));
            yield return this.derbyGameMode.StartCoroutine(this.UpdateIdle());
        }

        private IEnumerator UpdateIdle()
        {
            yield return new WaitForSeconds(IdleTime);
            // Checked after each pause, so messages queued during the display are also shown
            // before the banner leaves.
            while (this.pendingMessages.Count > 0)
            {
                yield return this.derbyGameMode.StartCoroutine(this.UpdateFlip());
                yield return new WaitForSeconds(IdleTime);
            }
            yield return this.derbyGameMode.StartCoroutine(this.UpdateMoveOut());
        }

        private IEnumerator UpdateMoveOut()
        {
            // Aims one unit above the start, so the eased approach ends beyond the off-screen
            // position instead of a dead zone short of it.
            Vector3 startPos = this.worldStartPosition + new Vector3(0, 1, 0);
            yield return this.derbyGameMode.StartCoroutine(this.LerpToPosition(startPos));
            // Clearing both lets Update take the next queued message on a later frame.
            this.currentMessage = null;
            this.displayCoroutine = null;
        }

        private IEnumerator UpdateFlip()
        {
            // Squashes the width toward 0.1 and stops at 0.11, because the Lerp approaches its
            // target without reaching it. The content swaps while the banner is edge-on.
            while (this.transform.localScale.x > 0.11f)
            {
                Vector3 scale = this.transform.localScale;
                scale.x = Mathf.Lerp(scale.x, 0.1f, Time.deltaTime * this.FlipSpeed);
                this.transform.localScale = scale;
                yield return null;
            }            

            // The queue is not empty here: UpdateIdle starts a flip only when Count > 0, and
            // Update takes nothing while a message is current.
            this.currentMessage = this.pendingMessages.Dequeue();
            this.UpdateVisuals();

            // Grows back until 0.98, leaving the x scale just under 1 rather than snapping it to
            // 1.
            while (this.transform.localScale.x < 0.98f)
            {
                Vector3 scale = this.transform.localScale;
                scale.x = Mathf.Lerp(scale.x, 1f, Time.deltaTime * this.FlipSpeed);
                this.transform.localScale = scale;
                yield return null;
            }
        }

        private IEnumerator LerpToPosition(Vector3 position)
        {
            // Each frame covers deltaTime * MoveSpeed of the remaining distance, about 8% at 60
            // fps with speed 5.
            while (Vector3.Distance(this.transform.position, position) > this.MovementDeadzone)
            {
                this.transform.position = Vector3.Lerp(this.transform.position, position, Time.deltaTime * this.MoveSpeed);
                yield return null;
            }
        }

        public void EnqueueMessage(string message, int rewardMoney, bool isWreckedMessage)
        {
            CollisionFeedbackMessage msg = new CollisionFeedbackMessage(message, rewardMoney, isWreckedMessage);
            this.EnqueueMessage(msg);
        }

        public void EnqueueMessage(CollisionFeedbackMessage msg)
        {
            this.pendingMessages.Enqueue(msg);
        }

        private void SetVisuals(CollisionFeedbackMessage msg)
        {
            this.TextMessage.text = msg.Message;
            this.TextRewardMoney.text = msg.RewardMoney.ToString();
            // The wrecked sprite is shown for wrecked messages and hidden for all others.
            this.SpriteRendererWrecked.gameObject.SetActive(msg.IsWreckedMessage);
        }

        private void UpdateVisuals()
        {          
            if (!this.currentMessage.HasValue)
            {
                return;
            }

            CollisionFeedbackMessage msg = this.currentMessage.Value;
            this.SetVisuals(msg);
        }

        [ContextMenu("Test")]
        private void DeveloperTest()
        {
            this.EnqueueMessage("Test", UnityEngine.Random.Range(200, 500), true);
        }
    }
}
