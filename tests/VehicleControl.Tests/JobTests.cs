/*
 * Runs the mod end to end on the scripted host: each test drives vehicles, sends keys or gamepad
 * controls through EngineTest's helpers, and checks the vehicle, the ini, the log or the text
 * printed to the console. Press sends its keys one after another, each with its own two frames,
 * while ScriptHost.PressKeys with several keys holds them together as one chord. Menus are walked
 * by counts of Up, Down, Left and Right, so the assertions depend on the order of the items in
 * each menu. Shown() is called before a check to drop earlier output, so the check sees only what
 * followed.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using GTA;
using GTA.Math;
using Xunit;
using Control = GTA.Control;
using Keys = System.Windows.Forms.Keys;

namespace VehicleControl.Tests
{
    public class JobTests : EngineTest
    {
        [Fact]
        public void StartWritesEveryDefaultAndTheLogAndUsesAnEditedValueAfterARestart()
        {
            foreach (string section in new[] { "{[KeyboardKeys]", "{[ControllerKeys]", "{[Configs]", "{[Advanced]" }) Assert.Contains(section, Ini);
            Assert.Contains("Configurations Has Been Loaded", File.ReadAllText(Engine.LogFile));

            // Swapping 84 (Keys.T) for 69 (Keys.E) in the saved ini and restarting makes the new
            // Engine read E as the engine key: T then does nothing and E starts the engine.
            File.WriteAllText(Engine.ConfigFile, Ini.Replace("ToggleVehicleEngine 84", "ToggleVehicleEngine 69"));
            // Start builds a new world, so from here Car names the freshly created Elegy, not the
            // one from before the restart.
            Start();
            Drive(Car);
            Press(Keys.T);
            Assert.False(Car.IsEngineRunning);
            Press(Keys.E);
            Assert.True(Car.IsEngineRunning);
        }

        [Fact]
        public void DrivenVehiclesAreManagedNewestFirstUpToTheMaximumAndDeletedOnesDropOut()
        {
            Vehicle police = ScriptHost.CreateVehicle("Police", "LSPD 03", new Vector3(0, 30, 0), siren: true);
            Drive(Car);
            Drive(Convertible);
            Drive(police);
            VehicleState carState = VehicleManager.GetVehicleState(Car);
            // Lowering the limit takes effect on the next frame: police stays because it was
            // driven last, the two older entries go, and the Elegy's dropped state is marked
            // disposed.
            Engine.MaxManagedVehicles = 1;
            ScriptHost.Frame();
            Assert.Equal(new[] { police }, VehicleManager.GetVehicles(true).Select(state => state.vehicle));
            Assert.True(carState.disposed);

            Engine.MaxManagedVehicles = 2;
            // With room for two, driving the Convertible and then the police car again puts them
            // back in the list, newest first.
            Drive(Convertible);
            Drive(police);
            Assert.Equal(new[] { police, Convertible }, VehicleManager.GetVehicles(true).Select(state => state.vehicle));

            // A deleted vehicle leaves the list on the next frame without any change to the limit.
            Convertible.Delete();
            ScriptHost.Frame();
            Assert.Equal(new[] { police }, VehicleManager.GetVehicles(true).Select(state => state.vehicle));
        }

        [Fact]
        public void EngineKeyTurnsTheEngineOnAndOffUnlessEngineControlIsDisabled()
        {
            Drive(Car);
            Press(Keys.T);
            Assert.True(Car.IsEngineRunning);
            Press(Keys.T);
            Assert.False(Car.IsEngineRunning);

            // With engine control off, the same key leaves the engine stopped.
            Engine.EngineControlEnabled = false;
            Press(Keys.T);
            Assert.False(Car.IsEngineRunning);
        }

        [Fact]
        public void LightKeysReachTheVehicle()
        {
            Drive(Car);
            Press(Keys.J);
            Assert.True(Car.IsLeftIndicatorLightOn);
            // Press sends J and then L as separate presses: J switches the left indicator off
            // again and L turns the right one on.
            Press(Keys.J, Keys.L);
            Assert.False(Car.IsLeftIndicatorLightOn);
            Assert.True(Car.IsRightIndicatorLightOn);
            // L again clears the right indicator, then K lights both sides together.
            Press(Keys.L, Keys.K);
            Assert.True(Car.IsLeftIndicatorLightOn && Car.IsRightIndicatorLightOn);
            Press(Keys.I);
            Assert.True(Car.IsInteriorLightOn);
        }

        [Fact]
        public void BodyKeysOpenAndCloseTheVehicle()
        {
            Drive(Convertible);
            // The convertible gives the roof something to open; after these five presses the hood
            // and trunk are open, every window is rolled down, the roof is opened and the
            // handbrake is forced on.
            Press(Keys.Y, Keys.U, Keys.Z, Keys.OemCloseBrackets, Keys.Oemcomma);
            Assert.True(Convertible.Doors[VehicleDoorIndex.Hood].IsOpen);
            Assert.True(Convertible.Doors[VehicleDoorIndex.Trunk].IsOpen);
            Assert.All(Enum.GetValues(typeof(VehicleWindowIndex)).Cast<VehicleWindowIndex>(), window => Assert.True(Convertible.Windows[window].IsRolledDown));
            Assert.Equal(VehicleRoofState.Opened, Convertible.RoofState);
            Assert.True(Convertible.IsHandbrakeForcedOn);

            Press(Keys.Y);
            Assert.False(Convertible.Doors[VehicleDoorIndex.Hood].IsOpen);
            Press(Keys.X);
            Assert.True(Convertible.Doors[VehicleDoorIndex.BackRightDoor].IsOpen);
            Press(Keys.X);
            // Once the vehicle is locked, the door key leaves the front-left door shut until
            // CanOpenDoorsOnVehicleLock is set.
            Convertible.LockStatus = VehicleLockStatus.Locked;
            Press(Keys.X);
            Assert.False(Convertible.Doors[VehicleDoorIndex.FrontLeftDoor].IsOpen);
            Engine.CanOpenDoorsOnVehicleLock = true;
            Press(Keys.X);
            Assert.True(Convertible.Doors[VehicleDoorIndex.FrontLeftDoor].IsOpen);

            Press(Keys.B, Keys.Enter, Keys.OemCloseBrackets, Keys.Down, Keys.Down, Keys.Down, Keys.Down, Keys.Down, Keys.Down, Keys.Down, Keys.Down);
            // Dropping the menu output so far means the check below sees only what the last Enter
            // printed.
            Shown();
            Press(Keys.Enter);
            Assert.DoesNotContain("Vehicle's Roof Closed!", Shown());
        }

        [Fact]
        public void LockKeyLocksClosingTheDoorsAndUnlocks()
        {
            Drive(Car);
            // The player leaves first, so the lock key is used from outside; locking also shuts
            // the front-left door that was opened by hand.
            Leave();
            Car.Doors[VehicleDoorIndex.FrontLeftDoor].Open();
            Press(Keys.OemOpenBrackets);
            Assert.Equal(VehicleLockStatus.Locked, Car.LockStatus);
            Assert.False(Car.Doors[VehicleDoorIndex.FrontLeftDoor].IsOpen);
            Press(Keys.OemOpenBrackets);
            Assert.Equal(VehicleLockStatus.Unlocked, Car.LockStatus);
        }

        [Fact]
        public void CallKeyRefusesTheVehicleThePlayerSitsInUnlocksANearOneAndDrivesAFarOneToThePlayer()
        {
            Drive(Car);
            Press(Keys.OemQuestion);
            Assert.Contains("You can't call a vehicle you are already in!", Shown());

            Leave();
            Car.LockStatus = VehicleLockStatus.Locked;
            // When the vehicle is near and locked, the call unlocks it and opens the front-left
            // door.
            Press(Keys.OemQuestion);
            Assert.Equal(VehicleLockStatus.Unlocked, Car.LockStatus);
            Assert.True(Car.Doors[VehicleDoorIndex.FrontLeftDoor].IsOpen);
            // Clearing the screen ties the remote sound checked next to getting back in, and the
            // log must hold no exception text afterwards.
            Shown();
            Drive(Car);
            Assert.Contains("[sound] Remote_Control_Close", Shown());
            Assert.DoesNotContain("Exception", File.ReadAllText(Engine.LogFile));

            Leave();
            Player.Position = new Vector3(40, 30, 0);
            // From this farther spot the call puts a driver in the car; within 20 frames it must
            // come within 5 units, open the door and leave no driver.
            Press(Keys.OemQuestion);
            Assert.NotNull(Car.Driver);
            Frames(20);
            Assert.True(Car.Position.DistanceTo(Player.Position) <= 5);
            Assert.True(Car.Doors[VehicleDoorIndex.FrontLeftDoor].IsOpen);
            Assert.Null(Car.Driver);
            Assert.Contains("Your Personal Vehicle Has Arrived!", Shown());

            Player.Position = new Vector3(400, 30, 0);
            // Here the call is chained with menu presses, so the radio change reaches the car
            // while it is on its way; 100 frames, ten seconds at the host's 0.1 frame time, are
            // allowed for the longer trip.
            Press(Keys.OemQuestion, Keys.B, Keys.Enter, Keys.Down, Keys.Down, Keys.Down, Keys.Down, Keys.Down, Keys.Down, Keys.Down, Keys.Down, Keys.Down, Keys.Down, Keys.Right, Keys.Enter);
            Assert.Equal("RADIO_01_CLASS_ROCK", Car.RadioStation);
            Frames(100);
            Assert.True(Car.Position.DistanceTo(Player.Position) <= 5);
            Assert.DoesNotContain("Exception", File.ReadAllText(Engine.LogFile));
        }

        [Fact]
        public void SeatKeyEntersTheNearestVehicleOnFootAndShufflesInside()
        {
            // On foot, G seats the player as driver of the nearest vehicle: the Elegy at x 2
            // rather than the Stinger at x 40. Pressed again inside, it moves the player off the
            // driver's seat while they stay in the car.
            Press(Keys.G);
            Assert.Same(Player, Car.Driver);
            Press(Keys.G);
            Assert.Same(Car, Player.CurrentVehicle);
            Assert.Null(Car.Driver);
        }

        [Fact]
        public void VehicleMenuListsTheVehiclesAndControlsThem()
        {
            // Driving the Stinger and then the Elegy makes the Elegy current and newest, so it is
            // listed first, marked current and under the selection pointer.
            Drive(Convertible);
            Drive(Car);
            Shown();
            Press(Keys.B);
            string menu = Shown();
            Assert.Contains("  > Elegy(NEON 01) *Current*", menu);
            Assert.True(menu.IndexOf("Elegy(NEON 01)") < menu.IndexOf("Stinger(TOP 02)"));

            // Enter opens the current vehicle's submenu, and the item four steps down locks it.
            Press(Keys.Enter, Keys.Down, Keys.Down, Keys.Down, Keys.Down, Keys.Enter);
            Assert.Equal(VehicleLockStatus.Locked, Car.LockStatus);
            // Six more steps reach the radio list; Right moves it one station and Enter applies it
            // to the car.
            Press(Keys.Down, Keys.Down, Keys.Down, Keys.Down, Keys.Down, Keys.Down, Keys.Right, Keys.Enter);
            Assert.Equal("RADIO_01_CLASS_ROCK", Car.RadioStation);

            Press(Keys.Escape, Keys.Down, Keys.Enter, Keys.Up);
            Shown();
            Press(Keys.Enter, Keys.Enter);
            // Assert.Single checks that the removal confirmation is printed once for the two
            // Enters; afterwards only the Elegy is still managed.
            Assert.Single(Regex.Matches(Shown(), "Are You Sure You Want To Remove This Vehicle"));
            Assert.Equal(new[] { Car }, VehicleManager.GetVehicles(true).Select(state => state.vehicle));
        }

        [Fact]
        public void KeybindsMenuChangesKeyboardAndControllerKeybinds()
        {
            Drive(Car);
            Press(Keys.B, Keys.Down, Keys.Enter, Keys.Enter, Keys.Down, Keys.Enter);
            // Control and E are held together in one PressKeys call and saved as 17 69, the Keys
            // values of ControlKey and E; the same chord then starts the engine.
            ScriptHost.PressKeys(Keys.ControlKey, Keys.E);
            Press(Keys.Enter);
            Assert.Contains("ToggleVehicleEngine 17 69", Ini);
            ScriptHost.PressKeys(Keys.ControlKey, Keys.E);
            Assert.True(Car.IsEngineRunning);

            // A fourth key in one recording brings the three-key message, and Escape cancels
            // without touching the saved binding.
            Press(Keys.Enter, Keys.A, Keys.B, Keys.C, Keys.D);
            Assert.Contains("You can only use 3 Keys!", Shown());
            Press(Keys.Escape);
            Assert.Contains("Keybinds Change Canceled", Shown());
            Assert.Contains("ToggleVehicleEngine 17 69", Ini);

            // Controller bindings record a gamepad control instead of a key: FrontendY is stored
            // as 204, its value in the Control enum.
            Press(Keys.Escape, Keys.Down, Keys.Enter, Keys.Enter);
            ScriptHost.PressControls(Control.FrontendY);
            Press(Keys.Enter);
            Assert.Contains("ToggleVehicleMenu 204", Ini);
        }

        [Fact]
        public void ConfigurationsMenuSavesReloadsAndResets()
        {
            // Game.GetUserInput reads one line of Console.In per call, so this reader supplies the
            // keyboard entries in order: an empty line, 0, 300, abc and 5.
            Console.SetIn(new StringReader("\n0\n300\nabc\n5\n"));
            // The toggle reached here is written to the ini as soon as it is changed, before any
            // explicit save.
            Press(Keys.B, Keys.Up, Keys.Enter, Keys.Enter);
            Assert.Contains("EngineAutoOn True", Ini);

            Press(Keys.Up, Keys.Up, Keys.Up, Keys.Up, Keys.Up, Keys.Enter);
            Assert.Equal(5, Engine.MaxManagedVehicles);
            Press(Keys.Enter);
            Assert.Equal(1, Engine.MaxManagedVehicles);
            Press(Keys.Down, Keys.Down, Keys.Enter);
            Assert.Equal(200, Engine.CalledVehicleSpeed);
            Press(Keys.Enter);
            Assert.Equal(200, Engine.CalledVehicleSpeed);
            Press(Keys.Enter);
            Assert.Contains("CalledVehicleSpeed 15", Ini);

            // The driving-style list is moved three steps right and applied; the enum name, not
            // its number, goes into the ini, and the live setting changes too.
            Press(Keys.Up, Keys.Right, Keys.Right, Keys.Right, Keys.Enter, Keys.Down, Keys.Down, Keys.Enter);
            Assert.Contains("CalledVehicleDrivingStyle Rushed", Ini);
            Assert.Equal(DrivingStyle.Rushed, Engine.CalledVehicleDrivingStyle);

            Shown();
            Press(Keys.Up, Keys.Enter, Keys.Enter);
            // Reset asks for confirmation exactly once and brings EngineAutoOn and the driving
            // style back to their defaults.
            Assert.Single(Regex.Matches(Shown(), "Are you sure you want to reset"));
            Assert.Contains("EngineAutoOn False", Ini);
            Assert.Equal(DrivingStyle.AvoidTrafficExtremely, Engine.CalledVehicleDrivingStyle);
            Press(Keys.Enter, Keys.Up, Keys.Enter);
            // The screen was read after the first reset, so this Single counts only the prompt
            // printed since then.
            Assert.Single(Regex.Matches(Shown(), "Are you sure you want to reset"));
            Assert.Contains("EngineAutoOn True", Ini);
        }

        [Fact]
        public void GamepadBindingActsWhenNoMenuIsOpen()
        {
            Drive(Car);
            // With no menu open, FrontendUp acts as the engine binding.
            Pad(Control.FrontendUp);
            Assert.True(Car.IsEngineRunning);
            Pad(Control.FrontendDown);
            Assert.Contains("[menu] Vehicle Control", Shown());
            // The menu opened by FrontendDown now takes FrontendUp as navigation, so the engine is
            // not toggled off.
            Pad(Control.FrontendUp);
            Assert.True(Car.IsEngineRunning);
        }
    }
}
