/*
 * Plays a sequence of Step components taken from the active children of StepsRoot, one after
 * another, from a coroutine. It moves on only once the current step stops reporting IsPlaying.
 * Play turns off hardware buttons when DisableBackButton is set, keeps the screen awake and clears
 * the caches of child ObjectFinders so their targets are searched again. Finish restores the
 * buttons, resets the sleep timeout to the core default and raises OnCompleted. Skip stops the
 * coroutine and calls Skip on the current step and on each later one, in order. The coroutine,
 * Skip and CurrentStep all share stepIndex.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using AwesomeEngine.Core.Managers;
using AwesomeEngine.Gui.Menu;
using AwesomeEngine.Core;

namespace RenviRel.Cinematics
{
	public class Cutscene : MonoBehaviour
	{
		public Transform StepsRoot;
		
		/// <summary>
		/// Filled from every ObjectFinder under this object; its caches are cleared on play, skip
		/// and normal completion so finders search the scene again.
		/// </summary>
		private List<ObjectFinder> objectFinders;
		
		public bool PlayOnStart;
		
		public bool ResetObjectFinders = true;
		
		public bool DisableBackButton = true;
		
		private IEnumerator playRoutine;
		
		/// <summary>
		/// Index into Steps of the step being played or skipped; set back to 0 when playback ends
		/// on its own.
		/// </summary>
		private int stepIndex;
		
		public System.Action<Cutscene> OnStarted;
		public System.Action<Cutscene> OnCompleted;
		
		/// <summary>
		/// True exactly while the coroutine reference is held; Stop and normal completion set it to
		/// null.
		/// </summary>
		public bool IsPlaying {
			get {
				return playRoutine != null;
			}
		}
		
		public List<Step> Steps {
			get;
			set;
		}
		
		public Step CurrentStep {
			get {
				// Indexes Steps directly, so with no steps cached this throws instead of returning
				// null.
				return Steps[stepIndex];
			}
		}
		
		private void Awake() {
			CacheSteps();
			CacheObjectFinders();
		}
		
		private void Update() {
			if (!IsPlaying) {
				return;
			}
			
			// Escape ends a playing cutscene through Skip rather than Stop, so the remaining steps
			// still run their Skip logic.
			if (UnityEngine.Input.GetKeyDown(KeyCode.Escape)) {
				Skip();
			}
		}
		
		private void Start() {
			if (PlayOnStart) {
				Play();
			}
		}
		
		private void CacheSteps() {
			Steps = new List<Step>();
			
			if (StepsRoot == null) {
				return;
			}
			
			// Only active children count, in hierarchy order; a child without a Step gets one
			// added, so every active child becomes a step.
			foreach (Transform child in StepsRoot) {
				if (!child.gameObject.activeInHierarchy) {
					continue;
				}
				
				Step step = child.GetComponent<Step>();
				if (step == null) {
					step = child.gameObject.AddComponent<Step>();
				}
				
				Steps.Add(step);
			}
		}
		
		private void CacheObjectFinders() {
			objectFinders = new List<ObjectFinder>(gameObject.GetComponentsInChildren<ObjectFinder>());
		}
		
		#region Playback
		[ContextMenu("Play")]
		public void Play() {
			// Refused with only a warning, before any button or sleep setting has been changed.
			if (StepsRoot == null) {
				Debug.LogWarning("Can't play cutscene \"" + name + "\" because the steps root is not set.");
				return;
			}
			
			SetHardwareButtonsEnabled(false);
			
			Screen.sleepTimeout = SleepTimeout.NeverSleep;
			// Steps is null only if Awake has not run yet.
			if (Steps == null) {
				CacheSteps();
			}
			
			ClearObjectFinderCaches();
			
			// The reference is kept so Stop can stop this exact coroutine and IsPlaying can test
			// it.
			playRoutine = UpdatePlay();
			StartCoroutine(playRoutine);
			
			if (OnStarted != null) {
				OnStarted.Invoke(this);
			}
		}
		
		[ContextMenu("Skip")]
		public void Skip() {
			if (!IsPlaying) {
				return;
			}
			
			Stop();
			ClearObjectFinderCaches();
			
			// Starts at the step that was playing, so steps that already finished are not skipped
			// a second time; SetStep keeps CurrentStep pointing at step i.
			for (int i = stepIndex; i < Steps.Count; i++) {
				SetStep(i);
				
				CurrentStep.Skip();
			}
			
			Finish();
		}
		
		public void Stop() {
			if (CurrentStep != null) {
				CurrentStep.Stop();
			}
			
			if (playRoutine != null) {
				StopCoroutine(playRoutine);
				playRoutine = null;
			}
		}
		
		private IEnumerator UpdatePlay() {
			for (int i = 0; i < Steps.Count; i++) {
				SetStep(i);
				
				CurrentStep.Play();
				
				// UpdateStep is called every frame until the step's own coroutine clears its
				// current action.
				while (CurrentStep.IsPlaying) {
					CurrentStep.UpdateStep();
					yield return null;
				}
			}
			
			ClearStep();
			ClearObjectFinderCaches();
			// Cleared before Finish so IsPlaying is already false when OnCompleted handlers run.
			playRoutine = null;
			
			Finish();
		}
		
		private void Finish() {
			SetHardwareButtonsEnabled(true);
			Screen.sleepTimeout = AwesomeCore.Instance.DefaultScreenSleepTimeout;
			if (OnCompleted != null) {
				OnCompleted.Invoke(this);
			}
		}
		#endregion
		
		private void SetStep(int index) {
			this.stepIndex = index;
		}
		
		private void ClearStep() {
			SetStep(0);
		}
		
		private void ClearObjectFinderCaches() {
			if (objectFinders == null) {
				CacheObjectFinders();
			}
			
			for (int i = 0; i < objectFinders.Count; i++) {
				objectFinders[i].ClearCache();
			}
		}
		
		private void SetHardwareButtonsEnabled(bool enabled) {
			// With DisableBackButton off, the menu manager's hardware-button setting is left
			// untouched both at start and at finish.
			if (!DisableBackButton) {
				return;
			}
			
			MenuManager menuManager = Manager<MenuManager>.Instance;
			
			menuManager.UseHardwareButtons = enabled;
		}
	}
}
