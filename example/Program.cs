// Example host: plays the game's part for Vehicle Control on the ScriptHookVDotNet stand-in, driven by lines typed on standard input.
using System;
using System.Collections.Generic;
using System.Linq;
using GTA;
using GTA.Math;
using Keys = System.Windows.Forms.Keys;

namespace VehicleControl.Example
{
    public static class Program
    {
        /// <summary>
        /// Printed at start and again after a blank line or any line Run turns down.
        /// </summary>
        const string Hint = "[host] type a key (T, Enter, 191, ControlKey+T), pad CONTROL[+CONTROL], enter, leave, goto X Y Z, wait N or status";

        public static void Main()
        {
            // The game's folder is Windows's: its paths are turned round for this system.
            Engine.ConfigDir = Engine.ConfigDir.Replace('\\', '/');
            Engine.ConfigFile = Engine.ConfigFile.Replace('\\', '/');
            Engine.LogFile = Engine.LogFile.Replace('\\', '/');

            // Must come first: it empties World.Entities and makes a new player, and each entity
            // registers itself there when built, so anything made earlier would be lost.
            ScriptHost.NewWorld();
            // The player starts at the origin, so the Elegy, 2 units away against 30 and 40, is
            // what a first enter picks.
            Vehicle[] vehicles =
            {
                ScriptHost.CreateVehicle("Elegy", "NEON 01", new Vector3(2, 0, 0), neonLights: true),
                ScriptHost.CreateVehicle("Stinger", "TOP 02", new Vector3(40, 0, 0), convertible: true),
                ScriptHost.CreateVehicle("Police", "LSPD 03", new Vector3(0, 30, 0), siren: true)
            };
            ScriptHost.Start(new Engine());
            // Lets the script's Tick run once before any input.
            ScriptHost.Frame();
            Console.WriteLine(Hint);

            string line;
            while ((line = Console.ReadLine()) != null)
            {
                string[] words = line.Trim().Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                if (words.Length == 0 || !Run(words, vehicles)) Console.WriteLine(Hint);
            }
        }

        /// <summary>
        /// Tries the command forms in turn and returns false when none fits; the bare key form
        /// comes last. Enter, leave and goto then run one frame so the change reaches the script.
        /// </summary>
        static bool Run(string[] words, Vehicle[] vehicles)
        {
            Ped player = Game.Player.Character;
            float[] position = new float[3];
            int frames;
            Keys[] keys;
            Control[] controls;
            if (words[0] == "enter" && words.Length == 1)
            {
                // With float.MaxValue any vehicle qualifies; null comes back only when there are
                // none.
                Vehicle nearest = World.GetClosestVehicle(player.Position, float.MaxValue);
                if (nearest != null) player.Task.WarpIntoVehicle(nearest, VehicleSeat.Driver);
                ScriptHost.Frame();
            }
            else if (words[0] == "leave" && words.Length == 1)
            {
                // Only recorded here: the ped leaves in this frame's entity update, after the
                // scripts' ticks.
                player.Task.LeaveVehicle();
                ScriptHost.Frame();
            }
            else if (words[0] == "goto" && words.Length == 4 && words.Skip(1).Select((word, i) => float.TryParse(word, out position[i])).All(parsed => parsed))
            {
                // TryParse fills position through the Select above and All stops at the first
                // failure, so goto 1 2 x shows the hint. When the player is seated, this moves the
                // vehicle.
                player.Position = new Vector3(position[0], position[1], position[2]);
                ScriptHost.Frame();
            }
            else if (words[0] == "wait" && words.Length == 2 && int.TryParse(words[1], out frames) && frames >= 0)
            {
                // wait 0 runs no frame; negative counts show the hint.
                for (int i = 0; i < frames; i++) ScriptHost.Frame();
            }
            else if (words[0] == "status" && words.Length == 1)
            {
                Console.WriteLine("[status] player at " + player.Position + (player.IsOnFoot ? ", on foot" : ", in " + player.CurrentVehicle.DisplayName));
                foreach (Vehicle vehicle in vehicles) Console.WriteLine(Status(vehicle, player));
            }
            else if (words[0] == "pad" && words.Length == 2 && TryParse(words[1], out controls))
            {
                // Two frames: controls pressed in one, released in the next.
                ScriptHost.PressControls(controls);
            }
            else if (words.Length == 1 && TryParse(words[0], out keys))
            {
                // A number such as 191 parses too, if Keys defines that value.
                ScriptHost.PressKeys(keys);
            }
            else return false;
            return true;
        }

        /// <summary>
        /// Enum.TryParse takes case-sensitive names or numbers and IsDefined rejects numbers with
        /// no member. True only when every plus-separated part parsed, found by comparing counts:
        /// ControlKey+T gives 2 of 2, ControlKey+Foo 1 of 2; an empty string is one empty part and
        /// fails.
        /// </summary>
        static bool TryParse<T>(string text, out T[] values) where T : struct
        {
            List<T> parsed = new List<T>();
            foreach (string name in text.Split('+'))
            {
                T value;
                if (Enum.TryParse(name, out value) && Enum.IsDefined(typeof(T), value)) parsed.Add(value);
            }
            values = parsed.ToArray();
            return values.Length == text.Split('+').Length;
        }

        // What the screen would show of a vehicle.
        static string Status(Vehicle vehicle, Ped player)
        {
            // The roof shows only for convertibles, siren replaces alarm when there is one, and a
            // blip reads on or off by whether its alpha is non-zero.
            return "[status] " + vehicle.DisplayName + " (" + vehicle.NumberPlate + ") at " + vehicle.Position
                + ": engine " + OnOff(vehicle.IsEngineRunning) + ", " + vehicle.LockStatus
                + ", lights " + OnOff(vehicle.AreLightsOn) + ", high beams " + OnOff(vehicle.AreHighBeamsOn)
                + ", left indicator " + OnOff(vehicle.IsLeftIndicatorLightOn) + ", right indicator " + OnOff(vehicle.IsRightIndicatorLightOn)
                + ", interior light " + OnOff(vehicle.IsInteriorLightOn)
                + ", doors open: " + Names(Enum.GetValues(typeof(VehicleDoorIndex)).Cast<VehicleDoorIndex>().Where(door => vehicle.Doors[door].IsOpen))
                + ", windows down: " + Names(Enum.GetValues(typeof(VehicleWindowIndex)).Cast<VehicleWindowIndex>().Where(window => vehicle.Windows[window].IsRolledDown))
                + (vehicle.IsConvertible ? ", roof " + vehicle.RoofState : "")
                + ", hand brake " + OnOff(vehicle.IsHandbrakeForcedOn)
                + ", blip " + (vehicle.AttachedBlip == null ? "none" : OnOff(vehicle.AttachedBlip.Alpha != 0))
                + ", radio " + (vehicle.IsRadioEnabled ? vehicle.RadioStation : "off")
                + ", driver " + (vehicle.Driver == null ? "none" : vehicle.Driver == player ? "player" : "ped")
                + (vehicle.HasSiren ? ", siren " + OnOff(vehicle.IsSirenActive) : ", alarm " + OnOff(vehicle.IsAlarmSounding))
                + ", horn " + OnOff(vehicle.IsHornActive)
                + ", neon on: " + Names(Enum.GetValues(typeof(VehicleNeonLight)).Cast<VehicleNeonLight>().Where(vehicle.Mods.IsNeonLightsOn));
        }

        static string OnOff(bool on) => on ? "on" : "off";

        /// <summary>
        /// none for an empty sequence, else the values joined by spaces.
        /// </summary>
        static string Names<T>(IEnumerable<T> values) => values.Any() ? string.Join(" ", values) : "none";
    }
}
