// Stand-in for GTA V and ScriptHookVDotNet v3: the game, its world, the scripts' base class and the host's side that runs them.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using GTA.Math;

namespace GTA
{
    public sealed class Player
    {
        public Ped Character { get; } = new Ped(new Model("player_zero"));
    }

    public static class Game
    {
        internal static readonly HashSet<Control> Pressed = new HashSet<Control>();
        internal static readonly HashSet<Control> JustPressed = new HashSet<Control>();
        internal static readonly HashSet<Control> JustReleased = new HashSet<Control>();

        public static Player Player { get; internal set; } = new Player();
        public static InputMethod LastInputMethod { get; internal set; }

        public static bool IsControlPressed(Control control) => Pressed.Contains(control);

        public static bool IsControlJustPressed(Control control) => JustPressed.Contains(control);

        public static bool IsControlJustReleased(Control control) => JustReleased.Contains(control);

        // The game's on-screen keyboard: here, the next line of standard input.
        public static string GetUserInput(WindowTitle windowTitle, string defaultText, int maxLength)
        {
            Console.WriteLine("[keyboard] type a value (was " + defaultText + ", up to " + maxLength + " characters)");
            string text = Console.In.ReadLine() ?? "";
            return text.Length > maxLength ? text.Substring(0, maxLength) : text;
        }
    }

    public static class World
    {
        internal static readonly List<Entity> Entities = new List<Entity>();

        public static Vehicle GetClosestVehicle(Vector3 position, float radius)
        {
            return Entities.OfType<Vehicle>().Where(vehicle => vehicle.Position.DistanceTo(position) <= radius)
                .OrderBy(vehicle => vehicle.Position.DistanceTo(position)).FirstOrDefault();
        }

        public static Ped CreateRandomPed(Vector3 position) => new Ped(new Model("random_ped")) { Position = position };

        public static Prop CreateProp(Model model, Vector3 position, bool dynamic, bool placeOnGround) => new Prop(model) { Position = position };

        public static Vector3 GetNextPositionOnStreet(Vector3 position) => position;
    }

    public abstract class Script
    {
        public event EventHandler Tick;
        public event KeyEventHandler KeyDown;
        public event KeyEventHandler KeyUp;

        public int Interval { get; set; }

        // The host runs scripts on its own thread, one frame after another: there is nothing to wait for.
        public static void Wait(int ms)
        {
        }

        internal void OnTick() => Tick?.Invoke(this, EventArgs.Empty);

        internal void OnKeyDown(Keys key) => KeyDown?.Invoke(this, new KeyEventArgs(key));

        internal void OnKeyUp(Keys key) => KeyUp?.Invoke(this, new KeyEventArgs(key));
    }

    // The host's side: what ScriptHookVDotNet and the game do around the scripts.
    public static class ScriptHost
    {
        public const float FrameTime = 0.1f;

        static readonly List<Script> scripts = new List<Script>();

        // The keys the game maps to its menu controls.
        static readonly Dictionary<Keys, Control> MenuKeys = new Dictionary<Keys, Control>
        {
            { Keys.Enter, Control.FrontendAccept },
            { Keys.Escape, Control.FrontendCancel },
            { Keys.Back, Control.FrontendCancel },
            { Keys.Up, Control.FrontendUp },
            { Keys.Down, Control.FrontendDown },
            { Keys.Left, Control.FrontendLeft },
            { Keys.Right, Control.FrontendRight }
        };

        public static void NewWorld()
        {
            scripts.Clear();
            World.Entities.Clear();
            Game.Player = new Player();
            Game.LastInputMethod = InputMethod.MouseAndKeyboard;
            Game.Pressed.Clear();
            Game.JustPressed.Clear();
            Game.JustReleased.Clear();
        }

        public static Vehicle CreateVehicle(string displayName, string numberPlate, Vector3 position, ModelKind kind = ModelKind.Car,
            bool convertible = false, bool siren = false, bool neonLights = false)
        {
            Vehicle vehicle = new Vehicle(new Model(displayName, kind), displayName, numberPlate) { Position = position, IsConvertible = convertible, HasSiren = siren };
            vehicle.Mods.NeonLightsFitted = neonLights;
            return vehicle;
        }

        public static void Start(Script script)
        {
            scripts.Add(script);
        }

        // A frame: the scripts' ticks, then the world's tasks, then the controls' just-pressed and just-released states move on.
        public static void Frame()
        {
            foreach (Script script in scripts.ToList()) script.OnTick();
            foreach (Entity entity in World.Entities.ToList())
            {
                if (entity.Exists()) entity.Update();
            }
            Game.JustPressed.Clear();
            Game.JustReleased.Clear();
        }

        // Keys held together: KeyDown, a frame, KeyUp, a frame; the menu keys press their controls in the same frames.
        public static void PressKeys(params Keys[] keys)
        {
            Game.LastInputMethod = InputMethod.MouseAndKeyboard;
            Control[] controls = keys.Where(MenuKeys.ContainsKey).Select(key => MenuKeys[key]).ToArray();
            foreach (Keys key in keys)
            {
                foreach (Script script in scripts.ToList()) script.OnKeyDown(key);
            }
            Press(controls);
            Frame();
            foreach (Keys key in keys)
            {
                foreach (Script script in scripts.ToList()) script.OnKeyUp(key);
            }
            Release(controls);
            Frame();
        }

        // Gamepad controls held together: pressed for a frame, released the next.
        public static void PressControls(params Control[] controls)
        {
            Game.LastInputMethod = InputMethod.GamePad;
            Press(controls);
            Frame();
            Release(controls);
            Frame();
        }

        static void Press(Control[] controls)
        {
            Game.Pressed.UnionWith(controls);
            Game.JustPressed.UnionWith(controls);
        }

        static void Release(Control[] controls)
        {
            Game.Pressed.ExceptWith(controls);
            Game.JustReleased.UnionWith(controls);
        }
    }
}
