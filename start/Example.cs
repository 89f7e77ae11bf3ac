// README's example: a small game on the bundled Sparrow SDK, calling its API as a game does (virtual currency and
// goods, levels with stars, restoring purchases, tracking, dialogs), with DebugGui showing its state and InputResolver
// resolving taps and clicks. The start runs it with the host setting first-scene=SparrowExample.
using System.Collections.Generic;
using RenviRel.Input.Generic;
using RenviRel.Input.Generic.Devices;
using UnityEngine;

namespace DerbyStart
{
    public static partial class Scenes
    {
        public const string Example = "SparrowExample";

        /// <summary>Sparrow as the boot scene holds it, with a virtual good and two groups of two levels (the second locked
        /// until the first is won); DebugGui; the game.</summary>
        private static void BuildExample()
        {
            BuildBoot();
            Sparrow sparrow = Sparrow.GetInstance();
            sparrow.startScene = null;
            SfVirtualGood shield = Child<SfVirtualGood>(Placeholders.NewObject("virtualGoods", sparrow.transform, true).transform, "shield");
            shield.title = "shields";
            shield.vcUnitPrice = 30;
            Transform levels = Placeholders.NewObject("levels", sparrow.transform, true).transform;
            Child<SfLevelGroupConfig>(levels, "world1").nrOfLevels = 2;
            SfLevelGroupConfig world2 = Child<SfLevelGroupConfig>(levels, "world2");
            world2.nrOfLevels = 2;
            world2.firstLevelIsUnlocked = false;
            Root("DebugGui").AddComponent<DebugGui>().style = new GUIStyle();
            Root("Game").AddComponent<SparrowExample>();
            Activate();
        }
    }

    /// <summary>The example's game: buttons to earn, spend and buy with diamonds, win or lose the current level, restore
    /// purchases and quit; DebugGui shows the balance, the levels and what the last action did.</summary>
    public class SparrowExample : MonoBehaviour
    {
        private readonly InputResolver touch = new InputResolver();
        private readonly InputResolver mouse = new InputResolver { InputDevice = new Mouse() };
        private readonly List<string> news = new List<string>();
        private Sparrow sf;
        private SfLibLevelUserState level;

        /// <summary>Sparrow is ready (settings, currency, goods, store).</summary>
        private void SfStart()
        {
            sf = Sparrow.GetInstance();
            sf.OnChangeVC += (was, now) => news.Add("diamonds " + was + " -> " + now);
            sf.OnRewardVC += (was, now, source) => news.Add("reward: " + source);
            sf.OnChangeVG += (good, was, now) => news.Add(good.title + " " + was + " -> " + now);
            sf.OnLevelUnlock += state => news.Add("unlocked " + Name(state));
            sf.OnLevelFailed += state => news.Add("lost " + Name(state));
            sf.onTransactionsRestored += done => news.Add(done ? "purchases restored" : "restore failed");
            SfpAPI.OnCoinChange += (was, now) => news.Add("diamonds " + was + " -> " + now);
            level = sf.LvGetLevelUserState("world1", 0);
        }

        private void Update()
        {
            touch.Update();
            mouse.Update();
            if (touch.Phase == InputPhase.Began) news.Clear();
            if (touch.Phase == InputPhase.Ended) news.Add("tap at " + touch.InputPosition);
            if (mouse.Phase == InputPhase.Ended) news.Add("click at " + mouse.InputPosition);
            if (sf == null) return;
            DebugGui.ShowMessage("diamonds " + sf.VcGetAmount() + ", shields " + sf.VgGetItem("shield").GetQuantity() + ", stars " + level.GetAggregatedStars());
            List<string> levels = new List<string>();
            foreach (string group in new[] { "world1", "world2" })
                for (int i = 0; i < 2; i++)
                {
                    SfLibLevelUserState state = sf.LvGetLevelUserState(group, i);
                    levels.Add(Name(state) + (state.IsLocked() ? " locked" : " " + state.GetLevelStars() + "/" + state.GetLevelMaxStars()));
                }
            DebugGui.ShowMessage("levels " + string.Join(", ", levels.ToArray()) + "; playing " + Name(level));
            foreach (string line in news) DebugGui.ShowMessage(line, Color.yellow);
        }

        private void OnGUI()
        {
            if (sf == null) return;
            if (Button(0, "Add 100")) SfpAPI.AddCoins(100);
            if (Button(1, "Bonus")) sf.VcReward(20, "bonus");
            if (Button(2, "Spend 50")) sf.VcSpendAmount(50);
            if (Button(3, "Buy shield") && !sf.VcPurchase(sf.VgGetItem("shield"), 1)) news.Add("not enough diamonds");
            if (Button(4, "Win"))
            {
                level.LevelComplete(Mathf.Max(1, 3 - level.GetLevelFailedCount()), 100);
                sf.TrackLevel(level.GetCurrentLevel() + 1);
                sf.VcReward(10, "level");
                level.NextLevel(true);
            }
            if (Button(5, "Lose"))
            {
                level.LevelFailed(10);
                sf.TrackEvent("level-lost");
            }
            if (Button(6, "Restore")) sf.RestoreTransactions();
            if (Button(7, "Quit"))
            {
                // The game holds still while it asks (SfDialog); a Windows build asks through SfW8MessageBox.
                SfDialog pause = new GameObject("Pause").AddComponent<SfDialog>();
                SfW8MessageBox.ShowMessage("Quit", "Leave the game?", "Yes", "No");
                SfStandardDialog.QuickShowDialogYesNo("Quit", "Leave the game?", "Yes", "No", pause.triggerOnSfDialogConfirm, pause.triggerOnSfDialogCancel);
            }
        }

        /// <summary>SfDialog's answers, sent to every root object.</summary>
        private void OnSfDialogConfirm() { Application.Quit(); }
        private void OnSfDialogCancel() { news.Add("still playing"); }

        private static bool Button(int i, string text)
        {
            return GUI.Button(new Rect(20 + 155 * i, Screen.height - 80, 150, 60), text);
        }

        private static string Name(SfLibLevelUserState state)
        {
            return state.GetCurrentGroup() + "-" + (state.GetCurrentLevel() + 1);
        }
    }
}
