using System;
using System.IO;
using GTA;
using GTA.Math;
using Xunit;
using Control = GTA.Control;
using Keys = System.Windows.Forms.Keys;

// Engine, VehicleManager and MenuUpdater keep static state.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace VehicleControl.Tests
{
    // Engine started on a fresh stand-in world, as the example host does, with its files in a new temporary folder.
    public abstract class EngineTest : IDisposable
    {
        /// <summary>
        /// Ends in a slash because the ini and log names are appended to it directly below.
        /// </summary>
        readonly string folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName()) + "/";
        /// <summary>
        /// Field initializers run before the constructor, so this keeps the real paths for Dispose
        /// to restore.
        /// </summary>
        readonly string[] paths = { Engine.ConfigDir, Engine.ConfigFile, Engine.LogFile };
        readonly TextWriter console = Console.Out;
        readonly TextReader input = Console.In;
        readonly StringWriter screen = new StringWriter();
        protected Vehicle Car;
        protected Vehicle Convertible;

        protected EngineTest()
        {
            Engine.ConfigDir = folder;
            Engine.ConfigFile = folder + "VehicleConfig.ini";
            Engine.LogFile = folder + "Log.txt";
            // Everything the host draws goes to the console, so Shown() can read it back.
            Console.SetOut(screen);
            Start();
        }

        protected static Ped Player => Game.Player.Character;

        protected static string Ini => File.ReadAllText(Engine.ConfigFile);

        // The mod's settings come back to their defaults from the new ini on the first frame.
        protected void Start()
        {
            ScriptHost.NewWorld();
            // The managed list is static, so vehicles from an earlier world or an earlier Start in
            // the same test would remain in it.
            VehicleManager.ManagedVehicles.Clear();
            Car = ScriptHost.CreateVehicle("Elegy", "NEON 01", new Vector3(2, 0, 0), neonLights: true);
            Convertible = ScriptHost.CreateVehicle("Stinger", "TOP 02", new Vector3(40, 0, 0), convertible: true);
            ScriptHost.Start(new Engine());
            ScriptHost.Frame();
        }

        // What the screen showed since it was last read.
        protected string Shown()
        {
            string text = screen.ToString();
            // Clearing means the next Shown() returns only what was drawn after this call.
            screen.GetStringBuilder().Clear();
            return text;
        }

        protected static void Frames(int count)
        {
            for (int i = 0; i < count; i++) ScriptHost.Frame();
        }

        protected static void Drive(Vehicle vehicle)
        {
            Player.Task.WarpIntoVehicle(vehicle, VehicleSeat.Driver);
            Frames(2);
        }

        protected static void Leave()
        {
            Player.Task.LeaveVehicle();
            Frames(2);
        }

        protected static void Press(params Keys[] keys)
        {
            foreach (Keys key in keys) ScriptHost.PressKeys(key);
        }

        // A gamepad binding acts in the frame of the release; the vehicle follows in the next.
        protected static void Pad(Control control)
        {
            ScriptHost.PressControls(control);
            ScriptHost.Frame();
        }

        public void Dispose()
        {
            Console.SetOut(console);
            Console.SetIn(input);
            Engine.ConfigDir = paths[0];
            Engine.ConfigFile = paths[1];
            Engine.LogFile = paths[2];
            // These flags are static; a test that stops midway through a rebind would otherwise
            // leave the next test capturing keys.
            Engine.IsModifingKeyboardKey = Engine.IsModifingControllerKey = Engine.EnterKeyPressed = false;
            VehicleManager.ManagedVehicles.Clear();
            // Recursive, because the folder holds the ini and the log.
            Directory.Delete(folder, true);
        }
    }
}
