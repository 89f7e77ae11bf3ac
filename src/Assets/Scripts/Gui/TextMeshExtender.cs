/*
 * Adds word wrapping within a set width to a TextMesh. Setting Text calls OnTextChanged, and so
 * does every Update in the editor outside play mode; it wraps when WrapLines is on. WrapText
 * splits the text on newlines and builds each line one word at a time inside the TextMesh. After
 * each word it measures the renderer bounds and breaks before the word that pushes the width past
 * MaxWidth. The result replaces the mesh text, and a gizmo draws the MaxWidth box in the scene
 * view.
 */
using System;
using System.Text;
using UnityEngine;

namespace RenviRel.Gui
{
    [RequireComponent(typeof(TextMesh))]
    [ExecuteInEditMode]
    public class TextMeshExtender : MonoBehaviour
    {
        #region Inspector fields
        
        /// <summary>
        /// A world-space width, compared with the renderer's bounds size on x.
        /// </summary>
        public float MaxWidth = 2;
        public bool WrapLines;

        #endregion

        #region Non-inspector fields

        private TextMesh textMesh = null;

        #endregion

        #region Non-inspector properties

        public TextMesh TextMesh
        {
            get
            {
                // A lazy lookup, so the property also works in edit mode and before Awake;
                // RequireComponent ensures the TextMesh is present.
                if (this.textMesh == null)
                {
                    this.textMesh = this.GetComponent<TextMesh>();
                }
                return this.textMesh;
            }
        }

        public string Text
        {
            get { return TextMesh.text; }
            set
            {
                this.TextMesh.text = value;
                OnTextChanged();
            }
        }

        #endregion



        #region Unity methods

        private void Update()
        {
            // ExecuteInEditMode runs Update in the editor, which keeps the preview wrapped. In
            // play mode, wrapping happens only when Text is set.
            if (!Application.isPlaying)
            {
                OnTextChanged();
            }
        }

        #endregion



        #region Inheritable methods

        protected virtual void OnTextChanged()
        {
            if (this.WrapLines)
            {
                WrapText();
            }
        }

        #endregion

        #region Public methods

        public void WrapText()
        {
            string unwrappedText = TextMesh.text;

            if (unwrappedText.Length == 0)
                return;

            // Text already narrower than MaxWidth is left untouched. Already-wrapped text
            // therefore passes through unchanged, which keeps the repeated editor calls stable.
            if (TextMesh.renderer.bounds.size.x < MaxWidth)
                return;

            string[] lines = GetLines(unwrappedText);
            StringBuilder wrappedTextBuilder = new StringBuilder();

            for (int i = 0; i < lines.Length; ++i)
            {
                string line = lines[i];
                // WrapLine uses TextMesh.text as a scratch area for measuring; the assignment
                // after the loop puts the full wrapped text back.
                string wrappedLine = WrapLine(line);
                
                // The last line gets no trailing newline, so the line count does not grow on each
                // pass.
                bool lastLine = i == lines.Length - 1;
                if (lastLine)
                {
                    wrappedTextBuilder.Append(wrappedLine);
                }
                else
                {
                    wrappedTextBuilder.AppendLine(wrappedLine);
                }
            }

            TextMesh.text = wrappedTextBuilder.ToString();
        }

        private string WrapLine(string text)
        {
            StringBuilder wrappedTextBuilder = new StringBuilder();
            // Splits on single spaces only, so tabs and other whitespace stay inside words.
            string[] words = text.Split(' ');

            TextMesh.text = string.Empty;

            for (int i = 0; i < words.Length; ++i)
            {
                string word = words[i];

                bool lastWord = i == words.Length - 1;
                string wordWithSpace = word + (lastWord ? string.Empty : " ");

                string previousText = TextMesh.text;
                TextMesh.text = TextMesh.text + wordWithSpace;

                // When a word pushes the width past MaxWidth, the text before it becomes a line
                // and the word starts the next one. For example, if "aa bb " fits and adding "cc"
                // exceeds the width, "aa bb " is emitted and the mesh restarts with "cc". The
                // length check keeps a single overlong word on its own line instead of emitting an
                // empty line.
                if (TextMesh.renderer.bounds.size.x > MaxWidth && previousText.Length > 0)
                {
                    wrappedTextBuilder.AppendLine(previousText);
                    TextMesh.text = wordWithSpace;
                }

                if (lastWord)
                {
                    // The last word flushes whatever is pending, whether or not a break just
                    // happened.
                    wrappedTextBuilder.Append(this.textMesh.text);
                }
            }

            return wrappedTextBuilder.ToString();
        }

        private string[] GetLines(string text)
        {
            // AppendLine also writes Environment.NewLine, so wrapped output splits back into the
            // same lines.
            return text.Split(new[] { Environment.NewLine }, StringSplitOptions.None);
        }

        private void OnDrawGizmos()
        {
            Gizmos.color = new Color(1f, 165f / 255f, 0f);
            var bounds = TextMesh.renderer.bounds;
            // The box is MaxWidth wide and as tall as the current text bounds.
            Gizmos.DrawWireCube(bounds.center, new Vector3(MaxWidth, bounds.size.y));
        }
        
        #endregion
    }
}
