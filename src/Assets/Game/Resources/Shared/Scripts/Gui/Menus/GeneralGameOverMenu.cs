/*
 * End-of-round menu for the derby mode. When stacked, it fills the player's ranking position,
 * completion money, crash money and XP from the inherited gameMode and its Rewards. It then builds
 * one text label per ranked car. Update keeps calling UpdateRankings, so cars added to Rankings
 * after the menu opens also get labels. Labels are only appended, never removed or reordered.
 * Awake wires the three buttons; the Next handler defined here opens MissionSelectMenu.
 */
using System;
using System.Collections.Generic;
using AwesomeEngine.Core.Managers;
using AwesomeEngine.Gui.Components;
using AwesomeEngine.Props.Vehicles.Cars.AdvancedCar;
using RenviRel.Gameplay.GameModes.Derby;
using RenviRel.Gui.Menus.MessageBox.Contents;
using RenviRel.Management;
using RenviRel.Tools;
using RenviRel.Shop;

using UnityEngine;
using Action = System.Action;
using PlayerXP = RenviRel.Management.PlayerXP;

namespace RenviRel.Gui.Menus
{
	public class GeneralGameOverMenu : GameOverMenu
	{
		public TextMesh TextPosition;
		public TextMesh TextRankMoney;
		public TextMesh TextCrashMoney;
		public TextMesh TextXPGained;

		public Button ButtonRestart;
		public Button ButtonHome;
		public Button ButtonNext;

		public GuiComponent RankingsRoot;
		public TextMesh RankingsEntryTemplate;
		/// <summary>
		/// Its Count is compared with gameMode.Rankings.Count to decide how many labels are still
		/// missing.
		/// </summary>
		private List<TextMesh> rankingEntries = new List<TextMesh>();

		protected override void Awake ()
		{
			base.Awake ();

			ButtonRestart.OnClicked += OnButtonRestartClicked;
			ButtonHome.OnClicked += OnButtonHomeClicked;
			ButtonNext.OnClicked += OnButtonNextClicked;
		}

		public override void OnStacked()
		{
			base.OnStacked();

			DerbyGameMode.PlayerRewards rewards = gameMode.Rewards;

			TextPosition.text = gameMode.FindPositionInRankings(gameMode.PlayerCar).ToString();
			TextRankMoney.text = rewards.CompletionMoney.ToString();
			TextCrashMoney.text = rewards.CrashMoney.ToString();
			TextXPGained.text = rewards.XPGained.ToString();

			UpdateRankings ();
		}

		private void Update ()
		{
			UpdateRankings ();
		}

		private void UpdateRankings ()
		{
			var rankings = gameMode.Rankings;

			// With 5 cars ranked and 3 labels, diff is 2 and start is 3, so cars 3 and 4 get
			// labels; a zero or negative diff adds nothing.
			int diff = rankings.Count - rankingEntries.Count;

			if (diff <= 0)
				return;

			int start = rankings.Count - diff;

			for (int i = start; i < start + diff; i++)
			{
				var car = rankings[i];

				AddRanking(car.name);
			}
		}

		/// <summary>
		/// Inspector context-menu helper that adds fixed sample names; these count toward
		/// rankingEntries, so UpdateRankings later skips that many real cars.
		/// </summary>
		[ContextMenu("Developer test rankings")]
		private void DeveloperTestRankings ()
		{
			var testNames = new List<string>()
			{
				"Yolo McSwaggerton",
				"M.D. Mantis Toboggan",
				"Rickety Cricket",
				"Giant Dad",
				"Obobobo",
				"The Love train",
			};
			SetRankings(testNames);
		}

		private void SetRankings(List<string> names)
		{
			foreach (var name in names)
			{
				AddRanking(name);
			}
		}

		public void AddRanking (string name)
		{
			// Each new label goes one spacing step past the current children, so with 2 children
			// it lands at childrenSpacing * 2; childCount includes every child of RankingsRoot.
			int childrenCount = RankingsRoot.transform.childCount;
			var spacing = RankingsRoot.childrenSpacing;

			// The template is cloned and then explicitly activated, so the template itself may
			// stay inactive.
			var instance = (TextMesh) Instantiate(RankingsEntryTemplate);
			instance.transform.parent = RankingsRoot.transform;
			instance.transform.localScale = Vector3.one;
			instance.transform.localPosition = spacing * childrenCount;
			instance.text = name;
			instance.gameObject.SetActive (true);

			rankingEntries.Add (instance);

			Debug.Log ("Added ranking: " + name);
		}

		private void OnButtonNextClicked(GuiComponent sender)
		{
			this.SafeActivateMenu<MissionSelectMenu>();
		}
	}
}
