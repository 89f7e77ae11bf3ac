/*
 * Shows the result of one endless wave. Show fills in the wave score, resets the bonus and clears
 * old rows, then a coroutine reveals one row per score multiplier every 0.3 s while adding up the
 * bonus. Next hides itself and starts TransferBonusScore, which works out the bonus from the
 * combined multiplier, rolls it into the total score and pops the menu, after which OnUnstacked
 * calls OnClosed. The steps share score, waveResult, bonusScore and scoreMultipliers, so Show must
 * run before Next is pressed.
 */
using AwesomeEngine.Core.Managers;
using AwesomeEngine.Gameplay;
using AwesomeEngine.Gui.Components;
using AwesomeEngine.Gui.Menu;
using RenviRel.Gameplay.GameModes.Derby.Endless;
using RenviRel.Gameplay.GameModes.Derby.Endless.Multipliers;
using RenviRel.Tools;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace RenviRel.Gui.Menus.GameModes.Endless {
    public class EndlessWaveResultMenu : Menu {
        public TextMesh TextScore;
        public TextMesh TextWaveScore;
        public TextMesh TextWaveScoreBonus;
        public MultiplierTextEntry MultiplierTextEntryPrefab;
        public Transform EntriesRoot;
        public Button ButtonNext;
        public Button ButtonClose;
        public Action OnClosed;

        private int score;
        private EndlessWaveResult waveResult;
        private int bonusScore;
        /// <summary>
        /// Vertical gap in local units between rows; each new row is placed this far below the
        /// previous one.
        /// </summary>
        private const float spacingY = 0.39f;
        /// <summary>
        /// Rows created by AddMultiplierLine, kept so ClearEntries can destroy them when the menu
        /// is shown again.
        /// </summary>
        private List<MultiplierTextEntry> multiplierEntries = new List<MultiplierTextEntry>();

        private List<ScoreMultiplier> scoreMultipliers;

        private void Awake() {
            ButtonNext.OnClicked += OnButtonNextClicked;
        }
        
        public override void OnUnstacked() {
            if (OnClosed != null)
            {
                OnClosed();
            }
        }

        private void OnButtonNextClicked(GuiComponent sender)
        {
            ButtonNext.gameObject.SetActive(false);
            StartCoroutine(TransferBonusScore());
        }

        public void Show(int score, EndlessWaveResult waveResult, List<ScoreMultiplier> scoreMultipliers)
        {
            // Stored for TransferBonusScore, which runs later when Next is clicked.
            this.scoreMultipliers = scoreMultipliers;

            this.waveResult = waveResult;

            TextWaveScore.text = waveResult.Score.ToString();

            ButtonNext.gameObject.SetActive(true);
            ButtonClose.gameObject.SetActive(false);

            // Removes rows from a previous showing so the first new row starts again at y = 0.
            ClearEntries();

            // Passing false resets the text scale to one, undoing any scale left from an earlier
            // pulsation.
            SetScore(score, false);
            SetBonusScore(0, false);

            StartCoroutine(AddMultiplierLines(scoreMultipliers));
        }

        private void ClearEntries()
        {
            if (multiplierEntries.Count > 0)
            {
                for (int i = 0; i < multiplierEntries.Count; i++)
                {
                    Destroy(multiplierEntries[i].gameObject);
                }

                multiplierEntries.Clear();
            }
        }

        private IEnumerator AddMultiplierLines(List<ScoreMultiplier> scoreMultipliers)
        {
            for (int i = 0; i < scoreMultipliers.Count; i++)
            {
                ScoreMultiplier scoreMultiplier = scoreMultipliers[i];
                // The wait comes before each row, so the first row appears 0.3 s after Show.
                yield return new WaitForSeconds(0.3f);
                AddMultiplierLine(scoreMultiplier);

                // Each multiplier's bonus is computed on its own against the base wave score. With
                // a wave score of 100 and a multiplier of 0.25, newScore is ceil(100 × 1.25) =
                // 125, and the diff of 25 is added to bonusScore.
                int newScore = Mathf.CeilToInt(waveResult.Score * (scoreMultiplier.GetMultiplier() + 1));
                int diff = newScore - waveResult.Score;
                SetBonusScore(bonusScore + diff, true);
            }
        }

        private void SetScore(int score, bool pulsate)
        {
            TextScore.text = score.ToString();
            this.score = score;

            if (pulsate)
            {
                // The callback maps the pulsation parameter t to a scale between 1 and 1.2.
                Vector3 targetScale = Vector3.one * 1.2f;
                StartCoroutine(MotionTools.PulsateOnce(0.3f, delegate(float t) {
                    TextScore.transform.localScale = Vector3.Lerp(Vector3.one, targetScale, t);
                }));
            }
            else
            {
                TextScore.transform.localScale = Vector3.one;
            }
        }

        private void SetBonusScore(int bonusScore, bool pulsate)
        {
            this.bonusScore = bonusScore;
            TextWaveScoreBonus.text = bonusScore.ToString();

            if (pulsate)
            {
                // The bonus text pulses down to 0.8, while the total score pulses up to 1.2.
                Vector3 targetScale = Vector3.one * 0.8f;
                StartCoroutine(MotionTools.PulsateOnce(0.3f, delegate(float t)
                {
                    TextWaveScoreBonus.transform.localScale = Vector3.Lerp(Vector3.one, targetScale, t);
                }));
            }
            else
            {
                TextWaveScoreBonus.transform.localScale = Vector3.one;
            }
        }

        private void AddMultiplierLine(ScoreMultiplier multiplier)
        {
            float entryPosY = 0.0f;

            if (multiplierEntries.Count > 0)
            {
                MultiplierTextEntry lastEntry = multiplierEntries[multiplierEntries.Count - 1];
                // Rows stack downward: the first at y 0, the second at -0.39, the third at -0.78.
                entryPosY = lastEntry.transform.localPosition.y - spacingY;
            }

            MultiplierTextEntry entry = Instantiate(MultiplierTextEntryPrefab) as MultiplierTextEntry;
            entry.transform.parent = EntriesRoot;
            entry.transform.localPosition = new Vector3(0.0f, entryPosY, 0.0f);
            entry.TextMultiplier.text = multiplier.ToString();
            // The shown factor is the multiplier plus one, so 0.25 displays as "x1.25"; a
            // multiplier that did not pass shows FAILED instead.
            entry.TextMultiplication.text = multiplier.Passed ? FormatMultiplier(multiplier.GetMultiplier() + 1.0f) : "FAILED";

            multiplierEntries.Add(entry);

            // animate
            Vector3 targetScale = Vector3.one * 0.8f;
            StartCoroutine(MotionTools.PulsateOnce(0.3f, delegate(float t) {
                entry.transform.localScale = Vector3.Lerp(Vector3.one, targetScale, t);
            }));
        }

        private IEnumerator TransferBonusScore()
        {
            // The bonus to transfer is the base wave score times the combined multiplier, minus
            // the base score. For example, a wave score of 100 and a combined value of 1.3 give
            // ceil(130) = 130 and a bonus of 30.
            float combinedMultiplier = ScoreMultiplier.GetCombinedMultiplier(scoreMultipliers);
            int newWaveScore = Mathf.CeilToInt(waveResult.Score * combinedMultiplier);
            int bonusScore = newWaveScore - waveResult.Score;
            int newScore = score + bonusScore;

            // With no positive bonus the counters are left as they are and the menu closes at
            // once.
            if (bonusScore > 0)
            {
                // Both counters roll for 1 s in parallel: the total up to newScore and the bonus
                // text down to 0.
                StartCoroutine(TextMeshTools.RollCounter(TextScore, newScore, 1));
                StartCoroutine(TextMeshTools.RollCounter(TextWaveScoreBonus, 0, 1));

                yield return new WaitForSeconds(1.0f);

                // After the roll, SetScore stores newScore in the score field and pulses the text.
                SetScore(newScore, true);

                yield return new WaitForSeconds(1.0f);
            }

            // Popping the menu triggers OnUnstacked, which calls OnClosed.
            Manager<MenuManager>.Instance.DeactivateMenu();
        }

        private string FormatMultiplier(float multiplier)
        {
            // Two decimals with an x prefix, so 1.5 becomes "x1.50".
            return string.Format("x{0:0.00}", multiplier);
        }
    }
}
