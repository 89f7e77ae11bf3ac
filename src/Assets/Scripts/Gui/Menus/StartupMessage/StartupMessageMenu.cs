/*
 * Styles the two buttons of the startup message. SetStyle sizes and colors the More Info and OK
 * buttons for the chosen MessageStyle. It then restarts an endless pulse that shrinks the OK
 * button from its new scale. The coroutine handle is kept, so a later SetStyle stops the old pulse
 * first.
 */
using AwesomeEngine.Gui.Components;
using AwesomeEngine.Gui.Menu;
using System;
using UnityEngine;

namespace RenviRel.Gui.Menus.StartupMessage
{
    public class StartupMessageMenu : Menu
    {
        public TextMeshExtender TextMessage;
        public TextMesh TextButtonMoreInfo;
        public TextMesh TextButtonOK;
        public Button ButtonMoreInfo;
        public Button ButtonOK;
        
        public Color EmphasizedButtonColor;
        public Color EmphasizedTextColor;
        public Color DefaultButtonColor;
        public Color DefaultTextColor;

        private MessageStyle messageStyle;
        /// <summary>
        /// Kept so StartButtonEffects can stop the previous pulse; two pulses would fight over the
        /// OK button's scale.
        /// </summary>
        private Coroutine buttonPulsateCoroutine;

        public void SetStyle(MessageStyle style)
        {
            this.messageStyle = style;

            var buttonMoreInfoSprite = this.ButtonMoreInfo.GetComponent<SpriteRenderer>();
            var buttonOkSprite = this.ButtonOK.GetComponent<SpriteRenderer>();

            // Terms makes OK large (scale 2) and emphasized; Update sets both buttons to 1.5 and
            // emphasizes More Info instead. Any other value matches no case and leaves the buttons
            // as they were.
            switch (style)
            {
                case MessageStyle.Terms:
                    this.ButtonMoreInfo.transform.localScale = Vector3.one;
                    buttonMoreInfoSprite.color = this.DefaultButtonColor;
                    this.TextButtonMoreInfo.color = this.DefaultTextColor;

                    this.ButtonOK.transform.localScale = Vector3.one * 2f;
                    buttonOkSprite.color = this.EmphasizedButtonColor;
                    this.TextButtonOK.color = this.EmphasizedTextColor;
                    break;

                case MessageStyle.Update:
                    this.ButtonMoreInfo.transform.localScale = Vector3.one * 1.5f;
                    buttonMoreInfoSprite.color = this.EmphasizedButtonColor;
                    this.TextButtonMoreInfo.color = this.EmphasizedTextColor;

                    this.ButtonOK.transform.localScale = Vector3.one * 1.5f;
                    buttonOkSprite.color = this.DefaultButtonColor;
                    this.TextButtonOK.color = this.DefaultTextColor;
                    break;
            }

            Debug.Log(string.Format("Startup message style set to \"{0}\".", style));

            // Must come after the scale is set, because the pulse captures the OK button's current
            // scale as its start.
            StartButtonEffects();
        }

        [ContextMenu("Toggle style")]
        private void TestToggleStyle()
        {
            // An editor context-menu action that flips between the two styles so both layouts can
            // be previewed.
            var style = (this.messageStyle == MessageStyle.Terms ? MessageStyle.Update : MessageStyle.Terms);
            this.SetStyle(style);
        }
        
        private void StartButtonEffects()
        {
            if (buttonPulsateCoroutine != null)
            {
                // Stopping mid-pulse can leave OK at a partial scale; SetStyle resets the scale
                // before calling this.
                StopCoroutine(buttonPulsateCoroutine);
                buttonPulsateCoroutine = null;
            }

            Vector3 beginScale = this.ButtonOK.transform.localScale;
            // With Terms the pulse runs between 2 and 1.6; with Update it runs between 1.5 and
            // 1.2.
            Vector3 targetScale = beginScale * 0.8f;

            buttonPulsateCoroutine = StartCoroutine(Tools.MotionTools.Pulsate(duration: 1f, count: Single.PositiveInfinity, callback: t =>
                {
                    this.ButtonOK.transform.localScale = Vector3.Lerp(beginScale, targetScale, t);
                }));
        }
    }
}
