using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using AwesomeEngine.Core.Managers;
using AwesomeEngine.Gameplay.GameMode;
using AwesomeEngine.Gui;
using AwesomeEngine.Gui.Components;
using AwesomeEngine.Gui.Hud;
using AwesomeEngine.Gui.Menu;
using RenviRel.Gameplay.GameModes.Derby;
using RenviRel.Gui.Components.TouchInputModeSelector;
using RenviRel.Gui.Menus;
using RenviRel.Gui.Menus.BoostShop;
using UnityEngine;
using UnityEngine.Internal;

namespace DerbyStart
{
    /// <summary>
    /// Does the Unity player's part for the game: builds the scenes it loads, runs frames, and takes the user's
    /// commands, printing the screen after each.
    /// </summary>
    public sealed class Game
    {
        /// <summary>Frames run after a tap or a key, for the game to answer.</summary>
        public const float SettleSeconds = 0.5f;

        private readonly string firstScene;

        public Game(Settings settings)
        {
            firstScene = settings.FirstScene;
            Engine.Reset();
            PlayerPrefs.FilePath = settings.PrefsPath;
            WWW.Redirects.Clear();
            WWW.Redirects[Sparrow.onlineSettingsUrl] = settings.ServerUrl;
            WWW.Redirects["http://adserver.example/"] = settings.ServerUrl;
            Prime31.PlayGameServices.RefusesSignIn = settings.SignInRefused;
            FuseSDK.GameConfiguration.Clear();
            foreach (KeyValuePair<string, string> p in Server.MakerServer.ReadSettings(settings.ServerSettingsFile)) FuseSDK.GameConfiguration[p.Key] = p.Value;
            Resources.Roots.Clear();
            Resources.Roots.AddRange(settings.ResourceRoots);
            Scenes.Register();
        }

        /// <summary>Loads the first scene (the boot scene unless set) and runs frames until the game shows its first menu
        /// (or GUI).</summary>
        public void Boot()
        {
            Application.LoadLevel(firstScene);
            for (int i = 0; i < 600 && !Engine.QuitRequested; i++)
            {
                Engine.Frame();
                if (Application.loadedLevelName != Scenes.Boot && (ActiveMenu != null || GUI.Drawn.Count > 0)) break;
            }
            Engine.Run(SettleSeconds);
        }

        /// <summary>Closes the game as a user closes the app: OnApplicationQuit, then the PlayerPrefs are written.</summary>
        public void Quit()
        {
            Application.Quit();
        }

        private static MenuManager Menus { get { return Manager<MenuManager>.Instance; } }
        private static Menu ActiveMenu { get { return Menus != null ? Menus.ActiveMenu : null; } }

        /// <summary>Runs one command; returns the screen, or what was wrong with the command.</summary>
        public string Execute(string line)
        {
            string[] words = line.Trim().Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0) return string.Empty;
            try
            {
                switch (words[0])
                {
                    case "show": break;
                    case "click": Arg(words, 1); Click(string.Join(" ", words.Skip(1))); break;
                    case "hold": Hold(Arg(words, 1), Seconds(Arg(words, 2)), words.Skip(3)); break;
                    case "tilt": Input.acceleration = new Vector3(Number(Arg(words, 1)), 0f, -1f); Engine.Run(SettleSeconds); break;
                    case "key": Input.PressKey((KeyCode)Enum.Parse(typeof(KeyCode), Arg(words, 1), true)); Engine.Run(SettleSeconds); break;
                    case "wait": Engine.Run(Seconds(Arg(words, 1))); break;
                    case "crash": Crash(Arg(words, 1), Arg(words, 2), Seconds(Arg(words, 3))); break;
                    case "enter": Enter(Arg(words, 1), Arg(words, 2)); break;
                    default: return "unknown command: " + words[0];
                }
            }
            catch (ArgumentException e)
            {
                return e.Message + "\n";
            }
            return Screen();
        }

        private static string Arg(string[] words, int i)
        {
            if (i >= words.Length) throw new ArgumentException("missing argument " + i + " of " + words[0]);
            return words[i];
        }

        private static float Seconds(string word)
        {
            float s = Number(word);
            if (s < 0f) throw new ArgumentException("not a number: " + word);
            return s;
        }

        private static float Number(string word)
        {
            float s;
            if (!float.TryParse(word, NumberStyles.Float, CultureInfo.InvariantCulture, out s)) throw new ArgumentException("not a number: " + word);
            return s;
        }

        /// <summary>The visible GUI components that take taps (no disabled collider, no blockade before them): the menus'
        /// first (active menu on top), then the HUD's.</summary>
        private static IEnumerable<GuiComponent> Visible<T>() where T : GuiComponent
        {
            GuiManager gui = Manager<GuiManager>.Instance;
            List<T> found = new List<T>();
            if (ActiveMenu != null) found.AddRange(ActiveMenu.GetComponentsInChildren<T>());
            if (Menus != null) found.AddRange(Menus.MenuTransform.GetComponentsInChildren<T>());
            HudManager hud = Manager<HudManager>.Instance;
            if (hud != null) found.AddRange(hud.GetComponentsInChildren<T>());
            return found.Where(c => c.enabled && (c.collider == null || c.collider.enabled) && (gui == null || !gui.IsCovered(c))).Distinct();
        }

        private static GuiComponent Find(string name)
        {
            GuiComponent found = Visible<GuiComponent>().FirstOrDefault(c => c.name == name && c is Button)
                ?? Visible<GuiComponent>().FirstOrDefault(c => c.name == name);
            if (found == null) throw new ArgumentException("no visible button " + name);
            return found;
        }

        private void Click(string name)
        {
            GUITexture overlay = Overlays().FirstOrDefault(t => t.name == name);
            if (GUI.Drawn.Contains("[" + name + "]"))
                Touch(new Vector2(GUI.Buttons[name].center.x, UnityEngine.Screen.height - GUI.Buttons[name].center.y), () => GUI.Click(name));
            else if (overlay != null)
                Guard(() => { overlay.SendMessage("OnMouseDown", SendMessageOptions.DontRequireReceiver); overlay.SendMessage("OnMouseUp", SendMessageOptions.DontRequireReceiver); });
            else if (!Guard(() => EtceteraAndroid.PressAlertButton(name)))
            {
                GuiComponent target = Find(name);
                Touch(Manager<GuiManager>.Instance.ScreenPositionOf(target), () => Guard(() => Manager<GuiManager>.Instance.Tap(target)));
            }
            Engine.Run(SettleSeconds);
        }

        /// <summary>A tap as the device reports it as well: a touch (and the mouse's button) down at the position for a
        /// frame, then up.</summary>
        private static void Touch(Vector2 at, Action tap)
        {
            Input.Press(at, true);
            tap();
            Engine.Frame();
            Input.Press(at, false);
        }

        /// <summary>The GUI textures shown over the game (a house ad); a click reaches them as Unity's mouse events.</summary>
        private static IEnumerable<GUITexture> Overlays()
        {
            return UnityEngine.Object.FindObjectsOfType<GUITexture>().Where(t => t.enabled);
        }

        /// <summary>Presses the control at its centre, or at the first point given (x,y: fractions of its width and height
        /// from its lower left corner), the finger moving on to each further point a frame later; it stays pressed
        /// there for the seconds.</summary>
        private void Hold(string name, float seconds, IEnumerable<string> path)
        {
            GuiManager gui = Manager<GuiManager>.Instance;
            GuiComponent control = Find(name);
            Vector2[] points = path.Select(p => PointOn(control, p)).DefaultIfEmpty(gui.ScreenPositionOf(control)).ToArray();
            Guard(() => gui.Hold(control, points[0]));
            Input.Press(points[0], true);
            foreach (Vector2 point in points.Skip(1))
            {
                Engine.Frame();
                Input.Press(point, true);
            }
            Engine.Run(seconds);
            Guard(gui.Release);
            Input.Press(points[points.Length - 1], false);
            Engine.Frame();
        }

        private static Vector2 PointOn(GuiComponent control, string point)
        {
            string[] xy = point.Split(',');
            if (xy.Length != 2) throw new ArgumentException("not a point x,y: " + point);
            Bounds b = control.Bounds;
            Vector3 p = b.min + Vector3.Scale(b.size, new Vector3(Number(xy[0]), Number(xy[1]), 0.5f));
            Camera camera = Manager<GuiManager>.Instance.GuiCamera;
            return camera != null ? camera.WorldToScreenPoint(p) : p;
        }

        /// <summary>Input reaches the game inside Unity's loop, which logs what the game throws and goes on.</summary>
        private static void Guard(Action input)
        {
            Guard(() => { input(); return true; });
        }

        private static bool Guard(Func<bool> input)
        {
            try
            {
                return input();
            }
            catch (Exception e)
            {
                Engine.Exceptions.Add(e);
                Debug.LogException(e);
                return true;
            }
        }

        /// <summary>A body (a car) of that name first, else any object of that name or path (e.g. "Player/WheelRL").</summary>
        private static Collider ColliderOf(string name)
        {
            GameObject go = UnityEngine.Object.FindObjectsOfType<Rigidbody>().Select(r => r.gameObject).FirstOrDefault(g => g.name == name) ?? GameObject.Find(name);
            Collider c = go != null ? go.GetComponentInChildren<Collider>() : null;
            if (c == null) throw new ArgumentException("no object with a collider named " + name);
            return c;
        }

        private void Crash(string first, string second, float speed)
        {
            Collider a = ColliderOf(first), b = ColliderOf(second);
            Vector3 direction = (b.transform.position - a.transform.position).normalized;
            if (direction == Vector3.zero) direction = Vector3.forward;
            Physics.Collide(a, b, direction * speed);
            Engine.Run(SettleSeconds);
        }

        private void Enter(string car, string trigger)
        {
            Physics.Enter(ColliderOf(car), ColliderOf(trigger));
            Engine.Run(SettleSeconds);
        }

        /// <summary>The screen: the scene, the active menu with its buttons, texts and bars, the HUD.</summary>
        public string Screen()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("scene: ").Append(Application.loadedLevelName).Append('\n');
            IEnumerable<Menu> shown = Menus != null ? Menus.MenuStack.Where(m => m.gameObject.activeInHierarchy) : new Menu[0];
            sb.Append("menu: ").Append(shown.Any() ? string.Join(" > ", shown.Select(m => m.GetType().Name)) : "-").Append('\n');
            if (Menus != null)
            {
                Transform root = Menus.MenuTransform;
                sb.Append("buttons: ").Append(Tappable(root)).Append('\n');
                sb.Append("texts: ").Append(Texts(root)).Append('\n');
                string chosen = string.Join(" ", root.GetComponentsInChildren<TouchInputModeOption>()
                    .Where(o => o.SpriteRendererStatus.gameObject.activeSelf && o.transform.lossyScale != Vector3.zero).Select(o => o.InputMode));
                if (chosen.Length > 0) sb.Append("touch input: ").Append(chosen).Append('\n');
                string unlocks = string.Join(" ", root.GetComponentsInChildren<CarUnlockIndicator>().Select(i => i.name + "=" + (i.SpriteUnlock.enabled ? "locked" : "unlocked")));
                if (unlocks.Length > 0) sb.Append("unlocks: ").Append(unlocks).Append('\n');
                string boosts = string.Join(" ", root.GetComponentsInChildren<BoostSlotDisplay>().Select(s => s.Button.name + "=" + (s.SpriteRendererIcon.sprite != null ? s.SpriteRendererIcon.sprite.name : "-")));
                if (boosts.Length > 0) sb.Append("boosts: ").Append(boosts).Append('\n');
                string bars = Bars(root);
                if (bars.Length > 0) sb.Append("bars: ").Append(bars).Append('\n');
            }
            HudManager hud = Manager<HudManager>.Instance;
            if (hud != null && hud.gameObject.activeInHierarchy && hud.IsHudEnabled)
            {
                sb.Append("hud buttons: ").Append(Tappable(hud.transform)).Append('\n');
                sb.Append("hud texts: ").Append(Texts(hud.transform)).Append('\n');
                DerbyGameMode derby = GameModeManager.Instance != null ? GameModeManager.Instance.GameMode as DerbyGameMode : null;
                if (derby != null && derby.SpawnedCars != null)
                    sb.Append("cars: ").Append(string.Join(" ", derby.SpawnedCars.Select(c => c.name + "=" + Mathf.RoundToInt(c.VehicleDamage.Health)))).Append('\n');
                sb.Append(Scenes.HudStatus());
            }
            if (Overlays().Any()) sb.Append("overlay: ").Append(string.Join(" ", Overlays().Select(t => t.name))).Append('\n');
            sb.Append(Scenes.CityStatus());
            sb.Append(Scenes.TutorialStatus());
            if (GUI.Drawn.Count > 0) sb.Append("gui: ").Append(string.Join(" | ", GUI.Drawn)).Append('\n');
            if (EtceteraAndroid.Alert != null) sb.Append("alert: ").Append(string.Join(" | ", EtceteraAndroid.Alert)).Append('\n');
            foreach (string url in Engine.OpenedUrls) sb.Append("opened: ").Append(url).Append('\n');
            if (Prime31.PlayGameServices.Shown != null) sb.Append("play games: ").Append(Prime31.PlayGameServices.Shown).Append('\n');
            Prime31.PlayGameServices.Shown = null;
            Engine.OpenedUrls.Clear();
            if (Engine.QuitRequested) sb.Append("quit\n");
            return sb.ToString();
        }

        /// <summary>The names of the visible buttons, and of other components that take taps (a collider), under the root.</summary>
        private static string Tappable(Transform root)
        {
            return string.Join(" ", Visible<GuiComponent>().Where(b => (b is Button || b.collider != null) && b.transform.IsChildOf(root)).Select(b => b.name));
        }

        private static string Texts(Transform root)
        {
            return string.Join(" ", root.GetComponentsInChildren<TextMesh>()
                .Where(t => !string.IsNullOrEmpty(t.text) && OnScreen(t))
                .Select(t => t.name + "=\"" + t.text.Replace("\n", "\\n") + "\""));
        }

        /// <summary>Whether the GUI camera sees the object's position (a text moved off the screen isn't shown).</summary>
        private static bool OnScreen(Component c)
        {
            Camera camera = Manager<GuiManager>.Instance != null ? Manager<GuiManager>.Instance.GuiCamera : null;
            if (camera == null) return true;
            Vector3 p = camera.WorldToViewportPoint(c.transform.position);
            return p.x >= 0f && p.x <= 1f && p.y >= 0f && p.y <= 1f;
        }

        /// <summary>Segmented bars: their lit segments, counted by sprite (an upgrade's preview lights other sprites).</summary>
        private static string Bars(Transform root)
        {
            return string.Join(" ", root.GetComponentsInChildren<SegmentedBar>().Select(b => b.name + "=\"" + string.Join(", ",
                b.Slots.Take(b.Segments).GroupBy(s => s.sprite != null ? s.sprite.name : "-").Select(g => g.Count() + " " + g.Key)) + "\""));
        }
    }
}
