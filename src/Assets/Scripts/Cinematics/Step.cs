/*
 * Runs the Action components on its active children one at a time, each as a coroutine that must
 * finish before the next starts. IsPlaying is true while a current action is set, and Cutscene
 * polls it to decide when to advance. Setting the current action also gives that action a
 * reference back to this step. Skip stops playback and calls Skip on every action in turn, with
 * IsSkipping true throughout.
 */
using System;
using RenviRel.Cinematics.Actions;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

namespace RenviRel.Cinematics
{
	public class Step : MonoBehaviour
	{
		private Actions.Action currentAction;
		
		public List<Actions.Action> Actions {
			get;
			set;
		}
		
		public Actions.Action CurrentAction {
			get {
				return currentAction;
			}
			set {
				SetCurrentAction(value);
			}
		}
		
		public bool IsPlaying {
			get {
				return CurrentAction != null;
			}
		}
		
		public bool IsSkipping {
			get;
			private set;
		}
		
		private void Awake() {
			CacheActions();
		}
		
		/// <summary>
		/// Empty; Cutscene calls it each frame while this step plays.
		/// </summary>
		public void UpdateStep() {
			
		}
		
		private void CacheActions() {
			Actions = new List<Actions.Action>();
			
			foreach (Transform child in transform) {
				Actions.Action action = child.GetComponent<Actions.Action>();
				// Children inactive when the cache is built are left out; UpdatePlay checks again
				// at play time.
				if (action == null || !action.gameObject.activeInHierarchy) {
					continue;
				}
				
				Actions.Add(action);
			}
		}
		
		[ContextMenu("Skip")]
		public void Skip() {
			IsSkipping = true;
			if (IsPlaying) {
				Stop();
			}
			
			// Starts from the first action, not the one that was playing, so every action gets
			// Skip even if it already ran.
			for (int i = 0; i < Actions.Count; i++) {
				SetCurrentAction(Actions[i]);
				CurrentAction.Skip();
			}
			CurrentAction = null;
			
			IsSkipping = false;
		}
		
		public void Play() {
			if (Actions == null) {
				CacheActions();
			}
			
			StartCoroutine(UpdatePlay());
		}
		
		private void SetCurrentAction(Actions.Action action) {
			currentAction = action;
			if (currentAction != null) {
				currentAction.Step = this;
			}
		}
		
		private IEnumerator UpdatePlay() {
			for (int i = 0; i < Actions.Count; i++) {
				Actions.Action action = Actions[i];
				if (!action.gameObject.activeInHierarchy) {
					continue;
				}
				
				CurrentAction = action;
				
				// Waits for the action's Play coroutine, started on this step, to end before
				// moving to the next action.
				yield return StartCoroutine(CurrentAction.Play());
			}
			
			// Clearing the action is what marks the step as no longer playing.
			CurrentAction = null;
		}
		
		public void Stop() {
			if (CurrentAction != null) {
				CurrentAction.Stop();
				CurrentAction = null;
			}
			
			// Also ends UpdatePlay, so no later action starts after Stop.
			StopAllCoroutines();
		}
	}
}
