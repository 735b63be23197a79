using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using GTA;
using GTA.Math;
using GTA.Native;
using GTA.UI;
using GTA.NaturalMotion;
using Keys = System.Windows.Forms.Keys;
using Font = GTA.UI.Font;
using Control = GTA.Control;
using Screen = GTA.UI.Screen;
using NativeUI;

namespace VehicleControl
{
    /// <summary>
    /// Most state is static, so helpers such as Log, ShowNotify, PlaySoundFromEntity and
    /// DriveVehicleTo can be called without an instance. Instance fields hold the menu pool, the
    /// config handle, the binding lists and the rebinding event bus.
    /// </summary>
    public class Engine : Script
    {
        //Ini
        public static string ConfigDir = "scripts\\VehicleControl\\";
        /// <summary>
        /// Both files sit under ConfigDir, a relative path resolved against the process working
        /// directory. LoadConfigFile creates that directory before either file is read or written.
        /// </summary>
        public static string ConfigFile = ConfigDir + "VehicleConfig.ini";
        public static string LogFile = ConfigDir + "Log.txt";
        public static string VERSION = "V1.5";

        /// <summary>
        /// Caps on how many keys or controls one binding may hold. The AddKeys handlers in
        /// MENU_Keybinds refuse input past these counts, and LoadConfigFile reloads both from the
        /// [Advanced] section with defaults of 3 keyboard keys and 2 controls.
        /// </summary>
        public static int MaxControllerKeys = 2;
        public static int MaxKeyboardKeys = 3;
        /// <summary>
        /// Set while a keyboard or controller binding is being edited. OnKeyDown, OnKeyUp and
        /// CheckForGamepadKeyPress all test these flags to send input to the rebinding handlers
        /// instead of the vehicle actions. The SaveKeys and CancelKeys handlers clear both flags,
        /// whichever kind of edit was running.
        /// </summary>
        public static bool IsModifingKeyboardKey = false;
        public static bool IsModifingControllerKey = false;
        /// <summary>
        /// Soaks up the first confirm release after an edit starts. The first release only sets
        /// this flag and the next one raises SaveKeys, so a save needs two confirm releases. Save
        /// and cancel both reset it to false.
        /// </summary>
        public static bool EnterKeyPressed = false;
        /// <summary>
        /// When true, keyboard bindings fire from OnKeyDown. When false, the default read from
        /// [Advanced], they fire from OnKeyUp. The two handlers test opposite values, so each
        /// binding fires from exactly one of them.
        /// </summary>
        public static bool ReceiveKeyPressOnKeyDown = false;
        /// <summary>
        /// Boxed copy of EngineControlEnabled that MenuUpdater can hold by reference for the engine
        /// checkbox's enabled state. GameLoop copies the static bool into it on every tick after
        /// the first.
        /// </summary>
        public static ReferenceContainer<bool> EngineControlEnabledReference = new ReferenceContainer<bool>(true);

        //Configs
        public static bool EnableNotifications = true;
        /// <summary>
        /// Master switches read by PlaySoundFromEntity and ShowNotify. Both helpers also take a
        /// force argument that bypasses the switch, which the settings menu uses so its
        /// confirmations still appear.
        /// </summary>
        public static bool EnableSounds = true;
        public static bool EngineControlEnabled = true;
        /// <summary>
        /// When on, GameLoop starts the engine of the vehicle the player is in at most once per
        /// VehicleState, tracked through WasEngineAffectedByAutoEngineOn, so the player can still
        /// switch it off afterwards.
        /// </summary>
        public static bool EngineAutoOn = false;
        public static bool EngineAutoOff = false;
        /// <summary>
        /// Passed to VehicleManager.UpdateVehicles on every tick. The menu editor keeps it at 1 or
        /// more, but a value typed straight into the INI is used as read.
        /// </summary>
        public static int MaxManagedVehicles = 5;
        /// <summary>
        /// Style and speed for the AI driver of a called vehicle. GameLoop reapplies both every
        /// tick, and the speed editor in the menu clamps to 15..200.
        /// </summary>
        public static DrivingStyle CalledVehicleDrivingStyle = DrivingStyle.AvoidTrafficExtremely;
        public static int CalledVehicleSpeed = 50;
        /// <summary>
        /// When on, GameLoop forces the brake lights of the player's vehicle on during every tick
        /// its speed is exactly zero.
        /// </summary>
        public static bool EnableBreakingLightsOnStop = true;
        /// <summary>
        /// Mirrors the last block argument given to BlockAllKeys.
        /// </summary>
        public static bool IsKeysBlocked = false;
        /// <summary>
        /// Decides how locking treats a vehicle the player sits in: false uses StickPlayerInside,
        /// true uses Locked and sets VehicleLockedWhileDriverIn. The field starts false, but the
        /// default LoadConfigFile writes to a new file is true.
        /// </summary>
        public static bool UnlockVehicleAutomaticly = false;
        /// <summary>
        /// CloseDoorsOnVehicleLock makes locking also close every door. CanOpenDoorsOnVehicleLock
        /// lets the door submenu open doors of a locked vehicle; closing is allowed either way.
        /// </summary>
        public static bool CloseDoorsOnVehicleLock = true;
        public static bool CanOpenDoorsOnVehicleLock = false;
        /// <summary>
        /// Passed to VehicleManager.UpdateVehicles each tick along with the engine control switch.
        /// </summary>
        public static bool TurnOnLightsOnVehicleHorn = true;

       
        /// <summary>
        /// Key fob prop made by PlaySoundFromEntity for the remote animation; the null check there
        /// keeps it to at most one prop at a time. GameLoop deletes it once the fob_click animation
        /// has stopped and reselects CurrentWeaponHash, the weapon the ped held when the prop was
        /// created.
        /// </summary>
        public static Prop FobKey = null;
        public static bool CanProcessFobAnim = false;
        public static WeaponHash CurrentWeaponHash = WeaponHash.Unarmed;
        /// <summary>
        /// Set when the type is first used and refreshed at the start of every tick, so the static
        /// helpers see this tick's player character.
        /// </summary>
        public static Ped GamePlayer = Game.Player.Character;

        /// <summary>
        /// Created in LoadConfigFile, which first runs on the first tick; menu handlers that write
        /// settings use this handle and depend on that load having run.
        /// </summary>
        private SectionScript _config;
        /// <summary>
        /// Replaced with a fresh pool each time the vehicle menu is opened by key, so submenus
        /// built for an earlier opening are dropped. mainMenu itself is reused and cleared.
        /// </summary>
        private MenuPool _menuPool;
        private UIMenu mainMenu;
        /// <summary>
        /// The player's current vehicle (null on foot) and last vehicle, refreshed each tick.
        /// OnKeyReceive, the lock checkbox and CallPersonalVehicle compare a target against
        /// playerVehicle to tell whether the player is inside it.
        /// </summary>
        public static Vehicle playerVehicle;
        public static Vehicle playerLastVehicle;
        /// <summary>
        /// False until the first tick has loaded the config. That first tick runs none of the
        /// per-tick vehicle logic in GameLoop's else branch.
        /// </summary>
        private bool EngineLoaded = false;

        /// <summary>
        /// Every binding in the [KeyboardKeys] and [ControllerKeys] INI sections, rebuilt by
        /// LoadConfigFile as ((section, name), keys). The keybind submenus add one item per entry
        /// in list order, so a menu item index is used directly as an index into these lists.
        /// </summary>
        public List<Tuple<Tuple<string,string>, MultiComplex<int>>> KeyboardKeys = new List<Tuple<Tuple<string, string>, MultiComplex<int>>>();
        public List<Tuple<Tuple<string, string>, MultiComplex<int>>> ControllerKeys = new List<Tuple<Tuple<string, string>, MultiComplex<int>>>();

        /// <summary>
        /// Named-event bus for rebinding. MENU_Keybinds registers handlers under AddKeys, SaveKeys
        /// and CancelKeys, and the input handlers raise them by name.
        /// </summary>
        public EventTrigger eventHandler = new EventTrigger();

        /// <summary>
        /// Keyboard key values the player is holding: OnKeyDown adds each key, OnKeyUp removes it
        /// after matching, and both match bindings against this set.
        /// </summary>
        public MultiComplex<int> PressedKeys = new MultiComplex<int>();
        public MultiComplex<int> PressedControls = new MultiComplex<int>();
        /// <summary>
        /// Default keyboard bindings, used only until LoadConfigFile replaces each with the INI
        /// value; a loaded binding can hold up to MaxKeyboardKeys keys. EnterVehicleAsPassenger and
        /// SwitchVehicleSeats both default to G.
        /// </summary>
        private MultiComplex<int> ToggleVehicleMenu_KEY = new MultiComplex<int>((int)Keys.B);
        private MultiComplex<int> ToggleVehicleEngine_KEY = new MultiComplex<int>((int)Keys.T);
        private MultiComplex<int> ToggleVehicleHazards_KEY = new MultiComplex<int>((int)Keys.K);
        private MultiComplex<int> ToggleVehicleLeftIndicator_KEY = new MultiComplex<int>((int)Keys.J);
        private MultiComplex<int> ToggleVehicleRightIndicator_KEY = new MultiComplex<int>((int)Keys.L);
        private MultiComplex<int> ToggleVehicleInteriorLight_KEY = new MultiComplex<int>((int)Keys.I);
        private MultiComplex<int> ToggleVehicleHood_KEY = new MultiComplex<int>((int)Keys.Y);
        private MultiComplex<int> ToggleVehicleTrunk_KEY = new MultiComplex<int>((int)Keys.U);
        private MultiComplex<int> ToggleVehicleDoors_KEY = new MultiComplex<int>((int)Keys.X);
        private MultiComplex<int> ToggleVehicleWindows_KEY = new MultiComplex<int>((int)Keys.Z);
        private MultiComplex<int> ToggleVehicleHandBrake_KEY = new MultiComplex<int>((int)Keys.Oemcomma);
        private MultiComplex<int> ToggleVehicleRoof_KEY = new MultiComplex<int>((int)Keys.OemCloseBrackets);
        private MultiComplex<int> ToggleVehicleLock_KEY = new MultiComplex<int>((int)Keys.OemOpenBrackets);
        private MultiComplex<int> SwitchVehicleSeats_KEY = new MultiComplex<int>((int)Keys.G);
        private MultiComplex<int> CallCurrentVehicle_KEY = new MultiComplex<int>((int)Keys.OemQuestion);
        private MultiComplex<int> EnterVehicleAsPassenger_KEY = new MultiComplex<int>((int)Keys.G);

        /// <summary>
        /// Default controller bindings, replaced on the first load; -1 marks an action with no
        /// control, which CheckForGamepadKeyPress treats as never pressed. The defaults written by
        /// the first load differ from these for the menu (FrontendDown), engine (FrontendUp) and
        /// call (FrontendCancel) actions.
        /// </summary>
        private MultiComplex<int> CallCurrentVehicle_CONTROL = new MultiComplex<int>((int)Control.FrontendY);
        private MultiComplex<int> EnterVehicleAsPassenger_CONTROL = new MultiComplex<int>((int)Control.FrontendX);
        private MultiComplex<int> SwitchVehicleSeats_CONTROL = new MultiComplex<int>((int)Control.FrontendX);
        private MultiComplex<int> ToggleVehicleEngine_CONTROL = new MultiComplex<int>((int)Control.FrontendAccept);
        private MultiComplex<int> ToggleVehicleMenu_CONTROL = new MultiComplex<int>((int)Control.FrontendCancel);
        private MultiComplex<int> ToggleVehicleHazards_CONTROL = new MultiComplex<int>(-1);
        private MultiComplex<int> ToggleVehicleLeftIndicator_CONTROL = new MultiComplex<int>(-1);
        private MultiComplex<int> ToggleVehicleRightIndicator_CONTROL = new MultiComplex<int>(-1);
        private MultiComplex<int> ToggleVehicleInteriorLight_CONTROL = new MultiComplex<int>(-1);
        private MultiComplex<int> ToggleVehicleHood_CONTROL = new MultiComplex<int>(-1);
        private MultiComplex<int> ToggleVehicleTrunk_CONTROL = new MultiComplex<int>(-1);
        private MultiComplex<int> ToggleVehicleDoors_CONTROL = new MultiComplex<int>(-1);
        private MultiComplex<int> ToggleVehicleWindows_CONTROL = new MultiComplex<int>(-1);
        private MultiComplex<int> ToggleVehicleHandBrake_CONTROL = new MultiComplex<int>(-1);
        private MultiComplex<int> ToggleVehicleRoof_CONTROL = new MultiComplex<int>(-1);
        private MultiComplex<int> ToggleVehicleLock_CONTROL = new MultiComplex<int>(-1);

        /// <summary>
        /// Keys that save or cancel a binding edit, reloaded from [Advanced]. During a controller
        /// edit OnKeyDown lets only these two through and suppresses every other keyboard key.
        /// </summary>
        private Keys ModifyKeybindsConfirm = Keys.Enter;
        private Keys ModifyKeybindsCancel = Keys.Escape;

        /// <summary>
        /// Registers the main menu with the pool and hooks the keyboard and tick events. Interval =
        /// 1 asks for a 1 ms gap between ticks, so GameLoop runs as often as the host allows.
        /// </summary>
        public Engine()
        {
            _menuPool = new MenuPool();
            mainMenu = new UIMenu("~s~" + "Vehicle Control", "~r~By Robin Hale ~g~" + VERSION);
            _menuPool.Add(mainMenu);
  
            KeyDown += OnKeyDown;
            KeyUp += OnKeyUp;
            Tick += GameLoop;
            Interval = 1;
        }

        /// <summary>
        /// Per-tick driver. Player references are refreshed first so every later step sees this
        /// tick's vehicle. The config loads on the first tick only, and the vehicle logic starts on
        /// the second. Any exception is logged and swallowed, so the next tick still runs.
        /// </summary>
        private void GameLoop(object sender, EventArgs e)
        {
            try
            {
                playerVehicle = Game.Player.Character.CurrentVehicle;
                playerLastVehicle = Game.Player.Character.LastVehicle;
                GamePlayer = Game.Player.Character;

                // On the first tick this runs before LoadConfigFile, so that one call uses the
                // field initializers rather than the INI values.
                VehicleManager.UpdateVehicles(MaxManagedVehicles, EngineControlEnabled, false, TurnOnLightsOnVehicleHorn);
                CheckForGamepadKeyPress();
                MenuUpdater.Update();

                // ProcessMenus draws and handles input for whichever menu in the current pool is
                // open; the pool may have been replaced by OnKeyReceive since the last tick.
                _menuPool.ProcessMenus();

                if (!EngineLoaded)
                {
                    EngineLoaded = true;
                    // Nothing after this in the tick runs on the first pass, so called vehicles
                    // and auto-engine handling begin one tick after the config is read.
                    LoadConfigFile();
                }
                else
                {
                    // Copied on every tick so MenuUpdater sees changes made through the engine
                    // control checkbox or a reload.
                    EngineControlEnabledReference.Value = EngineControlEnabled;
                    Function.Call((Hash)0xB9EFD5C25018725A, "LoadMPData", true); // LoadMPData

                   
                    // The prop is cleared once the player is no longer playing the fob_click clip
                    // from the key_fob dictionary. The weapon saved in CurrentWeaponHash is
                    // reselected so the fob animation does not leave the player unarmed.
                    if (FobKey != null && !Function.Call<bool>(Hash.IS_ENTITY_PLAYING_ANIM, GamePlayer, "anim@mp_player_intmenu@key_fob@","fob_click", 3))
                    {
                        FobKey.Delete();
                        FobKey = null;
                        GamePlayer.Weapons.Select(CurrentWeaponHash);
                    }
                   

                    // Steers each called vehicle until it reaches the player. The state's engine
                    // flag is forced on every tick. The called location follows the player only
                    // while the player stands still with speed exactly 0, so a walking player is
                    // not chased step by step.
                    foreach (VehicleState vs in VehicleManager.GetCalledVehicles())
                    {
                        Vehicle vehicle = vs.vehicle;
                        vs.IsEngineRunning = true;
                        if (vs.CalledLocation != GamePlayer.Position && GamePlayer.Speed == 0)
                        {
                            vs.CalledLocation = GamePlayer.Position;
                        }

                        // While someone other than the player is at the wheel, arrival is checked.
                        // Within 5 m, with the player on foot, the AI driver is removed, the doors
                        // closed and the driver door opened, the car stopped and the call ended.
                        // The break then stops the loop, so any other called vehicles are handled
                        // on later ticks.
                        if (vehicle.Driver != Game.Player.Character)
                        {
                            if (vehicle.Position.DistanceTo(GamePlayer.Position) <= 5)
                            {
                                if (GamePlayer.IsOnFoot)
                                {
                                    if (vehicle.Driver != null)
                                    {
                                        vehicle.Driver.Task.LeaveVehicle();
                                        vehicle.Driver.Delete();
                                    }
                                    vs.CloseAllDoors();
                                    // Doors are closed first through the VehicleState and only
                                    // then is the driver door opened, so the player arrives to
                                    // exactly one open door.
                                    vehicle.Doors[VehicleDoorIndex.FrontLeftDoor].Open(false, false);
                                    vehicle.Speed = 0;

                                    vs.IsCalled = false;
                                    ShowNotify("~s~Your Personal Vehicle Has ~g~Arrived~s~!");
                                    PlaySoundFromEntity(-1, "Remote_Control_Open", vehicle, "PI_Menu_Sounds");
                                    Log("Personal Vehicle Arrived At Location!");
                                    break;
                                }
                            }
                            
                            // CallLocationChanged is consumed here: it is cleared, and the driver
                            // is re-tasked to the player's current position with a 5 m arrival
                            // radius at the configured speed and style.
                            if (vs.CallLocationChanged)
                            {
                                vs.CallLocationChanged = false;
                                DriveVehicleTo(vehicle.Driver, vehicle.Driver.CurrentVehicle, Game.Player.Character.Position, 5,
                                    CalledVehicleSpeed, CalledVehicleDrivingStyle, false);
                            }

                            // Speed and style are reapplied every tick, so menu changes take
                            // effect on a vehicle that is already on its way.
                            vehicle.Driver.DrivingSpeed = CalledVehicleSpeed;
                            vehicle.Driver.DrivingStyle = CalledVehicleDrivingStyle;
                        }
                        else
                        {
                            // With the player driving a called vehicle, the call is treated as
                            // taken over and WasCalled is cleared.
                            vs.WasCalled = false;
                        }

                    }

                    // Rules for the vehicle the player is in. AddVehicle is called on every tick
                    // while the player is inside a vehicle, and the state is looked up just before
                    // that call.
                    if(playerVehicle != null)
                    {
                        VehicleState vs = VehicleManager.GetVehicleState(playerVehicle);
                        VehicleManager.AddVehicle(playerVehicle);
                        // A vehicle unlocked from close range by CallPersonalVehicle has WasCalled
                        // set and its driver door open. Once the player is inside, that door is
                        // closed, the blip hidden by alpha 0 and a close sound played, and
                        // WasCalled is cleared so this happens only once.
                        if (VehicleManager.WasVehicleCalled(playerVehicle))
                        {
                            vs.WasCalled = false;
                            playerVehicle.Doors[VehicleDoorIndex.FrontLeftDoor].Close(false);
                            
                            if (playerVehicle.AttachedBlip != null) playerVehicle.AttachedBlip.Alpha = 0;
                            PlaySoundFromEntity(-1, "Remote_Control_Close", playerVehicle, "PI_Menu_Sounds");
                            
                        }


                        // Brake lights are set on every tick the vehicle is stationary; this block
                        // never switches them off when the vehicle moves again.
                        if (EnableBreakingLightsOnStop)
                        {
                            if (playerVehicle.Speed == 0)
                            {
                                playerVehicle.AreBrakeLightsOn = true;
                            }
                        }

                        // Auto-on fires once per VehicleState. On the first tick the engine is
                        // found off, the state is told to run it and
                        // WasEngineAffectedByAutoEngineOn is set, so a later manual switch-off is
                        // not undone. Example: the player enters a car with the engine off and
                        // tick 1 starts it; the player turns it off, and tick 2 sees the flag and
                        // leaves it off.
                        if(EngineAutoOn && playerVehicle.IsEngineRunning == false) {
                            if (vs.WasEngineAffectedByAutoEngineOn == false) {
                                vs.IsEngineRunning = true;
                                vs.WasEngineAffectedByAutoEngineOn = true;
                            }
                        }
                        else if (!EngineAutoOn && !vs.IsEngineStateSet) {
                            // With auto-on disabled and no engine state set yet, the state copies
                            // the real engine status, so engine control starts from how the
                            // vehicle was found.
                            vs.IsEngineRunning = playerVehicle.IsEngineRunning;
                        }

                        else {
                            // With auto-on enabled and the engine already running on entry, the
                            // flag is still set, so auto-on never starts this vehicle later after
                            // a manual switch-off.
                            if (EngineAutoOn) {
                                if (playerVehicle.IsEngineRunning == true) {
                                    if (vs.WasEngineAffectedByAutoEngineOn == false) {
                                        vs.WasEngineAffectedByAutoEngineOn = true;
                                    }
                                }
                            }
                        }
                    }

                }
            }
            catch (Exception ex)
            {
                // Errors from any step go to the log and are not rethrown. Because Log rewrites
                // the whole file, a failure that repeats every tick also costs one full file
                // rewrite per tick.
                Log(ex.ToString());
            }
        }



        /// <summary>
        /// Records the key as held and, when ReceiveKeyPressOnKeyDown is on and no keyboard edit is
        /// running, fires any keyboard binding this press completes.
        /// </summary>
        private void OnKeyDown(object sender, KeyEventArgs e)
        {
            bool CanReceiveKey = true;
            PressedKeys.AddComplex(e.KeyValue);
           
            // During a controller edit, every key other than confirm and cancel is marked handled
            // and suppressed, and CanReceiveKey stops this press from firing a binding.
            if (IsModifingControllerKey)
            {
                if(e.KeyCode != ModifyKeybindsCancel && e.KeyCode != ModifyKeybindsConfirm)
                {
                    CanReceiveKey = false;
                    e.Handled = true;
                    e.SuppressKeyPress = true;
                }
               

            }

            if (ReceiveKeyPressOnKeyDown) {
                if (IsModifingKeyboardKey == false) {
                    // A binding fires when the last input was not a gamepad, PressedKeys contains
                    // the binding, the binding is non-empty, this key is part of it and its text
                    // is not blank. The check that this key belongs to the binding keeps an
                    // unrelated key press from refiring a binding that is being held. Example:
                    // binding {T}; pressing T adds T to PressedKeys and T is in the binding, so it
                    // fires.
                    foreach (Tuple<Tuple<string,string>, MultiComplex<int>> tc in KeyboardKeys) {
                        if (Game.LastInputMethod != InputMethod.GamePad) {
                            // OnKeyReceive is called with Keyboard left false; it still takes the
                            // keyboard branch, because the last input method is not the gamepad.
                            if (PressedKeys.Contains(tc.Item2) && tc.Item2.Count() > 0 && tc.Item2.Contains(e.KeyValue) && !string.IsNullOrWhiteSpace(tc.Item2.ToString()) && CanReceiveKey) OnKeyReceive(tc.Item2);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Handles three modes in order: controller edit, keyboard edit, then normal input. The
        /// released key leaves PressedKeys only at the end, after matching, so a binding still
        /// finds its own key held when it fires on release.
        /// </summary>
        private void OnKeyUp(object sender, KeyEventArgs e)
        {
            if (IsModifingControllerKey)
            {

                // Confirm has to be released twice: the first release only sets EnterKeyPressed,
                // the second raises SaveKeys. Cancel raises CancelKeys at once. Other keys are
                // ignored here, since controller input reaches AddKeys through
                // CheckForGamepadKeyPress.
                if (e.KeyCode == ModifyKeybindsConfirm)
                {
                    if (!EnterKeyPressed)
                        EnterKeyPressed = true;
                    else
                        eventHandler.Call("SaveKeys");
                }
                else if (e.KeyCode == ModifyKeybindsCancel)
                {
                    eventHandler.Call("CancelKeys");
                }
            }
            else if (IsModifingKeyboardKey)
            {
                // In a keyboard edit, any key other than confirm or cancel goes to AddKeys by its
                // key value. Handler exceptions are logged and written to the console, and the
                // event is then marked handled and suppressed whatever happened.
                try
                {
                    if (e.KeyCode == ModifyKeybindsConfirm)
                    {
                        if (!EnterKeyPressed)
                            EnterKeyPressed = true;
                        else
                            eventHandler.Call("SaveKeys");
                    }
                    else if (e.KeyCode == ModifyKeybindsCancel)
                    {
                        eventHandler.Call("CancelKeys");
                    }
                    else
                    {
                        eventHandler.Call("AddKeys", e.KeyValue);
                    }
                }
                catch (Exception ex) { Log(ex.ToString()); Console.WriteLine(ex); }
                e.Handled = true;
                e.SuppressKeyPress = true;
            }
            else
            {
                // Normal key-up path, used when bindings fire on release. It uses the same
                // matching rules as OnKeyDown, without the CanReceiveKey gate.
                if (ReceiveKeyPressOnKeyDown == false)
                {
                    foreach (Tuple<Tuple<string, string>, MultiComplex<int>> tc in KeyboardKeys) {
                        if (Game.LastInputMethod != InputMethod.GamePad) {
                            if (PressedKeys.Contains(tc.Item2) && tc.Item2.Count() > 0 && tc.Item2.Contains(e.KeyValue) && !string.IsNullOrWhiteSpace(tc.Item2.ToString())) OnKeyReceive(tc.Item2);
                        }
                    }
                }
            }
            // Removing the key only after matching lets a multi-key binding still match on the
            // release of its last key.
            PressedKeys.RemoveComplex(e.KeyValue);

        }

        /// <summary>
        /// Disables or re-enables all control actions for each control-type index from 0 up to the
        /// numeric value of Control.MoveUpDown, and can freeze the player in place. Unblocking
        /// always unfreezes, whatever freeze was passed when blocking. Rebinding calls this with
        /// true when an edit starts and with false on save or cancel.
        /// </summary>
        public void BlockAllKeys(bool block, bool freeze = true)
        {
            if (block)
            {
                for (int i = 0; i <= (int)Control.MoveUpDown; i++)
                {
                    Function.Call(Hash.DISABLE_ALL_CONTROL_ACTIONS, i);
                }
                if(freeze)
                GamePlayer.IsPositionFrozen = true;
            }
            else
            {
                for (int i = 0; i <= (int)Control.MoveUpDown; i++)
                {
                    Function.Call(Hash.ENABLE_ALL_CONTROL_ACTIONS, i);
                }
                GamePlayer.IsPositionFrozen = false;
            }
            IsKeysBlocked = block;
        }

        /// <summary>
        /// Polls controller input on each tick, but only when the last input came from a gamepad.
        /// During a controller edit it feeds released controls to AddKeys; otherwise it fires
        /// controller bindings while no menu is open.
        /// </summary>
        public void CheckForGamepadKeyPress()
        {
            if(Game.LastInputMethod == InputMethod.GamePad)
            {
                if (IsModifingControllerKey)
                {
                    // Every known control value is checked for a release. The first FrontendAccept
                    // release after an edit starts only sets EnterKeyPressed. After that,
                    // FrontendAccept and any other control whose name is neither None nor NA goes
                    // to AddKeys. In this file SaveKeys and CancelKeys are raised only from
                    // OnKeyUp, by the keyboard confirm and cancel keys.
                    foreach (int key in ControllerKeyNames.GetAllControlsValue())
                    {
                        if (key != -1)
                            if (Game.IsControlJustReleased((Control)key))
                            {
                                if(Game.LastInputMethod == InputMethod.GamePad)
                                {
                                    if(key == (int)Control.FrontendAccept && !EnterKeyPressed)
                                        EnterKeyPressed = true;
                                    else if (!ControllerKeyNames.GetControlName(key).Equals("None") && !ControllerKeyNames.GetControlName(key).Equals("NA"))
                                        eventHandler.Call("AddKeys", key);
                                }

                            }
                    }
                }
                else
                {
                    // A -1 anywhere in a binding makes it inactive. A single-control binding fires
                    // on the tick its control is released. A multi-control binding fires on every
                    // tick that all its controls are held. Example: {FrontendX} fires once per
                    // press; {FrontendX, FrontendY} fires each tick while both are down. SaveKeys
                    // stores -1 for an empty selection, so a binding saved empty never fires.
                    foreach (Tuple<Tuple<string, string>, MultiComplex<int>> tc in ControllerKeys) {
                        Boolean IsPressed = true;
                        foreach (int key in tc.Item2.GetAll()) {
                            if (key == -1)
                                IsPressed = false;
                            else {
                                if (tc.Item2.Count() > 1) {
                                    if (!Game.IsControlPressed((Control)key)) {
                                        IsPressed = false;
                                    }
                                }
                                else if (!Game.IsControlJustReleased((Control)key))
                                    IsPressed = false;
                            }

                        }

                        if (IsPressed)
                        {
                            // Bindings are skipped while any menu is open, so the same controls
                            // can drive the menu without also toggling the vehicle.
                            if (!_menuPool.IsAnyMenuOpen())
                            {
                                OnKeyReceive(tc.Item2);
                            }
                        }
                    }
                }
                
            }
        }

        /// <summary>
        /// Single dispatch point for every binding. A gamepad binding (Keyboard false and last
        /// input from a gamepad) is translated into the matching keyboard binding, and the method
        /// recurses with Keyboard true. Anything else is acted on directly against the vehicle
        /// state.
        /// </summary>
        public void OnKeyReceive(MultiComplex<int> key, bool Keyboard = false)
        {
            if (!Keyboard && Game.LastInputMethod == InputMethod.GamePad)
            {
                // Matching stops at the first equal control binding. When two actions share a
                // control, as EnterVehicleAsPassenger and SwitchVehicleSeats share FrontendX by
                // default, the earlier branch here wins. A control binding that matches no branch
                // is dropped.
                if (key.Equals(ToggleVehicleEngine_CONTROL))
                {
                    OnKeyReceive(ToggleVehicleEngine_KEY, true);
                }
                else if (key.Equals(ToggleVehicleMenu_CONTROL))
                {
                    OnKeyReceive(ToggleVehicleMenu_KEY, true);

                }
                else if (key.Equals(EnterVehicleAsPassenger_CONTROL))
                {
                    OnKeyReceive(EnterVehicleAsPassenger_KEY, true);
                }
                else if (key.Equals(SwitchVehicleSeats_CONTROL))
                {
                    OnKeyReceive(SwitchVehicleSeats_KEY, true);
                }
                else if (key.Equals(CallCurrentVehicle_CONTROL))
                {
                    OnKeyReceive(CallCurrentVehicle_KEY, true);
                }
                else if (key.Equals(ToggleVehicleHazards_CONTROL)) {
                    OnKeyReceive(ToggleVehicleHazards_KEY, true);
                }
                else if (key.Equals(ToggleVehicleLeftIndicator_CONTROL)) {
                    OnKeyReceive(ToggleVehicleLeftIndicator_KEY, true);
                }
                else if (key.Equals(ToggleVehicleRightIndicator_CONTROL)) {
                    OnKeyReceive(ToggleVehicleRightIndicator_KEY, true);
                }
                else if (key.Equals(ToggleVehicleInteriorLight_CONTROL)) {
                    OnKeyReceive(ToggleVehicleInteriorLight_KEY, true);
                }
                else if (key.Equals(ToggleVehicleHood_CONTROL)) {
                    OnKeyReceive(ToggleVehicleHood_KEY, true);
                }
                else if (key.Equals(ToggleVehicleTrunk_CONTROL)) {
                    OnKeyReceive(ToggleVehicleTrunk_KEY, true);
                }
                else if (key.Equals(ToggleVehicleDoors_CONTROL)) {
                    OnKeyReceive(ToggleVehicleDoors_KEY, true);
                }
                else if (key.Equals(ToggleVehicleWindows_CONTROL)) {
                    OnKeyReceive(ToggleVehicleWindows_KEY, true);
                }
                else if (key.Equals(ToggleVehicleHandBrake_CONTROL)) {
                    OnKeyReceive(ToggleVehicleHandBrake_KEY, true);
                }
                else if (key.Equals(ToggleVehicleLock_CONTROL)) {
                    OnKeyReceive(ToggleVehicleLock_KEY, true);
                }
                else if (key.Equals(ToggleVehicleRoof_CONTROL)) {
                    OnKeyReceive(ToggleVehicleRoof_KEY, true);
                }

            }
            else
            {
                
                // Passenger entry and seat switching are checked independently and gated by
                // opposite states, on foot and in a vehicle. If their keyboard bindings compare
                // equal, as with the default G for both, the player's state decides which one
                // runs.
                if (key.Equals(EnterVehicleAsPassenger_KEY))
                {
                    if (GamePlayer.CurrentVehicle == null)
                    {
                        // Only a vehicle within a 3 m radius of the player counts, and it must
                        // exist and be alive; VehicleSeat.Any leaves the seat choice to the game.
                        Vehicle nearestVeh = World.GetClosestVehicle(GamePlayer.Position, 3);
                        if (nearestVeh != null)
                        {
                            if (nearestVeh.Exists() && nearestVeh.IsAlive)
                            {
                                GamePlayer.Task.EnterVehicle(nearestVeh, VehicleSeat.Any);
                                Log("Player Entering Vehicle As Passenger");
                            }
                        }
                    }
                }

                if (key.Equals(SwitchVehicleSeats_KEY))
                {
                    if (GamePlayer.CurrentVehicle != null)
                    {
                        if (GamePlayer.CurrentVehicle.Exists() && GamePlayer.CurrentVehicle.IsAlive)
                        {
                            // Shuffle failures are logged and swallowed, so the rest of the
                            // dispatch still runs for this key.
                            try
                            {
                                GamePlayer.Task.ShuffleToNextVehicleSeat(GamePlayer.CurrentVehicle);
                                Log("Player Shuffeling Vehicle Seats");
                            }
                            catch (Exception ex)
                            {
                                Log("Error Shuffeling Seats: " + ex.ToString());
                            }
                        }
                    }

                }

                // Opening rebuilds the whole menu tree: a new pool, cleared MenuUpdater entries
                // and a cleared main menu, then one submenu per managed vehicle, then keybinds and
                // configurations. The first vehicle from GetVehicles(true) is labelled Current,
                // the same one the key actions below act on. While any menu is open, this key does
                // nothing here.
                if (key.Equals(ToggleVehicleMenu_KEY))
                {
                    if (!_menuPool.IsAnyMenuOpen())
                    {
                        _menuPool = new MenuPool();
                        _menuPool.Add(mainMenu);
                        MenuUpdater.Clear();
                        mainMenu.Clear();
                        int i = 0;
                        foreach (VehicleState vehicleState in VehicleManager.GetVehicles(true))
                        {


                            // The string this native returns for the vehicle is shown in red
                            // parentheses after the display name.
                            string numberPlate = Function.Call<string>((Hash)0x7CE1CCB9B293020E, vehicleState.vehicle);
                            // The counter only marks the first entry; after that every vehicle
                            // gets a plain label.
                            if (i == 0)
                            {
                                i++;
                                MENU_Vehicles(mainMenu, "~s~" + vehicleState.vehicle.DisplayName + "(~r~" + numberPlate + "~s~)~g~ *Current*", vehicleState.vehicle);
                            }
                            else
                            {
                                MENU_Vehicles(mainMenu, "~s~" + vehicleState.vehicle.DisplayName + "(~r~" + numberPlate + "~s~)", vehicleState.vehicle);
                            }
                        }
                        MENU_Keybinds(mainMenu, "~s~Modify Keybinds");
                        MENU_Configurations(mainMenu, "~s~Configurations");
                        mainMenu.RefreshIndex();
                        mainMenu.Visible = !mainMenu.Visible;
                    }
                }

                // Every remaining action targets entry 0 of GetVehicles(true). With no managed
                // vehicles they all do nothing.
                List<VehicleState> VehicleList = VehicleManager.GetVehicles(true);
                if (VehicleList.Count > 0)
                {
                    VehicleState currentVehicleState = VehicleManager.GetVehicles(true)[0];
                    Vehicle currentVehicle = currentVehicleState.vehicle;
                    if (key.Equals(CallCurrentVehicle_KEY))
                    {
                        CallPersonalVehicle(currentVehicle, currentVehicleState);
                    }

                    // The hand brake works only on cars and bikes. The state flag and the forced
                    // handbrake are flipped together so they stay in step.
                    if (key.Equals(ToggleVehicleHandBrake_KEY))
                    {
                        if (currentVehicle.Model.IsCar || currentVehicle.Model.IsBike)
                        {
                            if (currentVehicleState.HandbrakeOn)
                            {
                                currentVehicleState.HandbrakeOn = false;
                                currentVehicle.IsHandbrakeForcedOn = false;

                                ShowNotify("~s~Vehicle's Hand Brakes ~g~Released~s~!");
                            }
                            else
                            {
                                currentVehicleState.HandbrakeOn = true;
                                currentVehicle.IsHandbrakeForcedOn = true;

                                ShowNotify("~s~Vehicle's Hand Brakes ~r~Pulled~s~!");
                            }
                        }
                        
                    }

                    // The new engine state is the opposite of the real engine and is written to
                    // the VehicleState, not to the vehicle. The notification and sound use the old
                    // value, so a running engine reports OFF with the open sound. Nothing happens
                    // while engine control is off.
                    if (key.Equals(ToggleVehicleEngine_KEY))
                    {
                        if (EngineControlEnabled)
                        {
                            bool currentState = currentVehicle.IsEngineRunning;
                            currentVehicleState.IsEngineRunning = !currentState;
                            if (currentState)
                            {
                                ShowNotify("~s~Vehicle's Engine ~r~OFF~s~!");
                                PlaySoundFromEntity(-1, "Remote_Control_Open",
                                    currentVehicle, "PI_Menu_Sounds", GamePlayer, true);
                            }
                            else
                            {
                                ShowNotify("~s~Vehicle's Engine ~g~ON~s~!");
                                PlaySoundFromEntity(-1, "Remote_Control_Close",
                                    currentVehicle, "PI_Menu_Sounds", GamePlayer, true);
                            
                            }
                        }
                    }

                    // Hazards, both indicators and the interior light only flip flags on the
                    // VehicleState; this method never touches the lamps directly.
                    if (key.Equals(ToggleVehicleHazards_KEY))
                    {
                        if (!currentVehicleState.HazardLightsEnabled)
                        {
                            ShowNotify("~s~Vehicle's Hazard Lights ~g~ON~s~!");
                            currentVehicleState.HazardLightsEnabled = true;
                        }
                        else
                        {
                            ShowNotify("~s~Vehicle's Hazard Lights ~r~OFF~s~!");
                            currentVehicleState.HazardLightsEnabled = false;
                        }
                    }

                    if (key.Equals(ToggleVehicleLeftIndicator_KEY))
                    {
                        if (!currentVehicleState.LeftLightSignalEnabled)
                        {
                            ShowNotify("~s~Vehicle's Left Indicator ~g~ON~s~!");
                            currentVehicleState.LeftLightSignalEnabled = true;
                        }
                        else
                        {
                            ShowNotify("~s~Vehicle's Left Indicator ~r~OFF~s~!");
                            currentVehicleState.LeftLightSignalEnabled = false;
                        }
                    }

                    if (key.Equals(ToggleVehicleRightIndicator_KEY))
                    {
                        if (!currentVehicleState.RightLightSignalEnabled)
                        {
                            ShowNotify("~s~Vehicle's Right Indicator ~g~ON~s~!");
                            currentVehicleState.RightLightSignalEnabled = true;
                        }
                        else
                        {
                            ShowNotify("~s~Vehicle's Right Indicator ~r~OFF~s~!");
                            currentVehicleState.RightLightSignalEnabled = false;
                        }
                    }

                    if (key.Equals(ToggleVehicleInteriorLight_KEY))
                    {
                        if (!currentVehicleState.InteriorLightEnabled)
                        {
                            ShowNotify("~s~Vehicle's Interior Light ~g~ON~s~!");
                            currentVehicleState.InteriorLightEnabled = true;
                        }
                        else
                        {
                            ShowNotify("~s~Vehicle's Interior Light ~r~OFF~s~!");
                            currentVehicleState.InteriorLightEnabled = false;
                        }
                    }

                    // Hood and trunk read the vehicle's live door state rather than a stored flag,
                    // so the toggle follows the door even if it was moved some other way.
                    if (key.Equals(ToggleVehicleHood_KEY))
                    {
                        if (!currentVehicle.Doors[VehicleDoorIndex.Hood].IsOpen)
                        {
                            currentVehicle.Doors[VehicleDoorIndex.Hood].Open(false, false);
                            ShowNotify("~s~Vehicle's Hood ~g~Opened~s~!");
                            PlaySoundFromEntity(-1, "Remote_Control_Open",
                                currentVehicle, "PI_Menu_Sounds", GamePlayer, true);
                        }
                        else
                        {
                            currentVehicle.Doors[VehicleDoorIndex.Hood].Close(false);
                            ShowNotify("~s~Vehicle's Hood ~r~Closed~s~!");
                            PlaySoundFromEntity(-1, "Remote_Control_Close",
                                currentVehicle, "PI_Menu_Sounds", GamePlayer, true);
                        }
                    }

                    if (key.Equals(ToggleVehicleTrunk_KEY))
                    {
                        if (!currentVehicle.Doors[VehicleDoorIndex.Trunk].IsOpen)
                        {
                            currentVehicle.Doors[VehicleDoorIndex.Trunk].Open(false, false);
                            ShowNotify("~s~Vehicle's Trunk ~g~Opened~s~!");
                            PlaySoundFromEntity(-1, "Remote_Control_Open",
                                currentVehicle, "PI_Menu_Sounds", GamePlayer, true);
                        }
                        else
                        {
                            currentVehicle.Doors[VehicleDoorIndex.Trunk].Close(false);
                            ShowNotify("~s~Vehicle's Trunk ~r~Closed~s~!");
                            PlaySoundFromEntity(-1, "Remote_Control_Close",
                                currentVehicle, "PI_Menu_Sounds", GamePlayer, true);
                        }

                    }

                    // For all doors the VehicleState's AllDoorsOpen flag picks the direction. The
                    // notification and sound play only when CloseAllDoors or OpenAllDoors returns
                    // true.
                    if (key.Equals(ToggleVehicleDoors_KEY))
                    {
                        if (currentVehicleState.AllDoorsOpen)
                        {
                            if (currentVehicleState.CloseAllDoors())
                            {
                                ShowNotify("~s~Vehicle's Doors ~r~Closed~s~!");
                                PlaySoundFromEntity(-1, "Remote_Control_Close",
                                    currentVehicle, "PI_Menu_Sounds", GamePlayer, true);
                            }
                        }
                        else
                        {

                            if (currentVehicleState.OpenAllDoors())
                            {
                                ShowNotify("~s~Vehicle's Doors ~g~Opened~s~!");
                                PlaySoundFromEntity(-1, "Remote_Control_Open",
                                    currentVehicle, "PI_Menu_Sounds", GamePlayer, true);
                            }
                        }
                    }

                    // For windows, AllWindowsOpen picks the direction, and only a true return from
                    // the open or close call produces a notification.
                    if (key.Equals(ToggleVehicleWindows_KEY))
                    {
                        if (!currentVehicleState.AllWindowsOpen())
                        {
                            if (currentVehicleState.OpenAllWindows())
                            {
                                ShowNotify("~s~Vehicle's Windows ~g~Opened~s~!");
                            }
                        }
                        else
                        {
                            if (currentVehicleState.CloseAllWindows())
                            {
                                ShowNotify("~s~Vehicle's Windows ~r~Closed~s~!");
                            }
                        }
                    }

                    if (key.Equals(ToggleVehicleRoof_KEY))
                    {

                        // The roof toggles only on convertibles: a closed or closing roof starts
                        // opening, and any other state starts closing.
                        if (currentVehicle.IsConvertible)
                        {
                            if (currentVehicle.RoofState == VehicleRoofState.Closed || currentVehicle.RoofState == VehicleRoofState.Closing)
                            {
                                currentVehicle.RoofState = VehicleRoofState.Opening;
                                ShowNotify("~s~Vehicle's Roof ~r~Opened~s~!");
                                PlaySoundFromEntity(-1, "Remote_Control_Open",
                                    currentVehicle, "PI_Menu_Sounds", GamePlayer, true);
                            }
                            else
                            {
                                currentVehicle.RoofState = VehicleRoofState.Closing;
                                ShowNotify("~s~Vehicle's Roof ~r~Closed~s~!");
                                PlaySoundFromEntity(-1, "Remote_Control_Close",
                                    currentVehicle, "PI_Menu_Sounds", GamePlayer, true);
                            }
                        }
                    }

                    // Unlocking clears VehicleLockedWhileDriverIn. Locking with the player inside
                    // this vehicle uses StickPlayerInside unless UnlockVehicleAutomaticly is on,
                    // in which case it uses Locked and sets VehicleLockedWhileDriverIn. With the
                    // player outside it uses Locked and clears the flag. CloseDoorsOnVehicleLock
                    // then closes the doors.
                    if (key.Equals(ToggleVehicleLock_KEY))
                    {
                        if (currentVehicleState.IsLocked())
                        {
                            currentVehicle.LockStatus = VehicleLockStatus.Unlocked;
                            ShowNotify("~s~Vehicle ~g~Unlocked~s~!");
                            PlaySoundFromEntity(-1, "Remote_Control_Open",
                                currentVehicle, "PI_Menu_Sounds", GamePlayer, true);
                            currentVehicleState.VehicleLockedWhileDriverIn = false;
                        }
                        else
                        {
                            if(playerVehicle == currentVehicle) {
                                if(!UnlockVehicleAutomaticly)
                                    currentVehicle.LockStatus = VehicleLockStatus.StickPlayerInside;
                                else {
                                    currentVehicleState.VehicleLockedWhileDriverIn = true;
                                    currentVehicle.LockStatus = VehicleLockStatus.Locked;
                                }
                            }
                            else {
                                currentVehicleState.VehicleLockedWhileDriverIn = false;
                                currentVehicle.LockStatus = VehicleLockStatus.Locked;
                            }
                            
                            if(CloseDoorsOnVehicleLock)
                                currentVehicleState.CloseAllDoors();
                            ShowNotify("~s~Vehicle ~r~Locked~s~!");
                            PlaySoundFromEntity(-1, "Remote_Control_Close",
                                currentVehicle, "PI_Menu_Sounds", GamePlayer, true);
                        }

                    }

                }
            }
        }

        //ConfigUpdater
        public void LoadConfigFile(bool ResetLog = true)
        {
            // Loads every setting and binding, writing defaults for absent keys through
            // GetValueCreate. ResetLog true, as on the first tick, truncates the log to a fresh
            // header; reloads from the menu pass false to keep it. Runs on the first tick and
            // again after every binding save, reload and reset.
            if (!Directory.Exists(ConfigDir))
                Directory.CreateDirectory(ConfigDir);
            if(ResetLog)
            CreateLogFile(LogFile);

            // A new SectionScript is built on every load, and the file is created if absent before
            // it is read; the menu handlers later write through this same handle.
            _config = new SectionScript(ConfigFile, null);
            if (!_config.FoundFile())
                _config.CreateFile();

            try {
                _config.Reload();

                //Keyboard Keys
                ToggleVehicleMenu_KEY = MultiComplex<int>.FromString(_config.GetValueCreate("[KeyboardKeys]", "ToggleVehicleMenu", new MultiComplex<int>(new int[] { (int)Keys.B }).ToString()));
                // Each binding is read as text and parsed by MultiComplex.FromString. The default
                // is the string form of a one-key binding, and it is written to the file when the
                // key is absent. Any exception in this block skips the rest of the load.
                ToggleVehicleEngine_KEY = MultiComplex<int>.FromString(_config.GetValueCreate("[KeyboardKeys]", "ToggleVehicleEngine", new MultiComplex<int>(new int[] { (int)Keys.T }).ToString()));
                ToggleVehicleHazards_KEY = MultiComplex<int>.FromString(_config.GetValueCreate("[KeyboardKeys]", "ToggleVehicleHazards", new MultiComplex<int>(new int[] { (int)Keys.K }).ToString()));
                ToggleVehicleLeftIndicator_KEY = MultiComplex<int>.FromString(_config.GetValueCreate("[KeyboardKeys]", "ToggleVehicleLeftIndicator", new MultiComplex<int>(new int[] { (int)Keys.J }).ToString()));
                ToggleVehicleRightIndicator_KEY = MultiComplex<int>.FromString(_config.GetValueCreate("[KeyboardKeys]", "ToggleVehicleRightIndicator", new MultiComplex<int>(new int[] { (int)Keys.L }).ToString()));
                ToggleVehicleInteriorLight_KEY = MultiComplex<int>.FromString(_config.GetValueCreate("[KeyboardKeys]", "ToggleVehicleInteriorLight", new MultiComplex<int>(new int[] { (int)Keys.I }).ToString()));
                ToggleVehicleHood_KEY = MultiComplex<int>.FromString(_config.GetValueCreate("[KeyboardKeys]", "ToggleVehicleHood", new MultiComplex<int>(new int[] { (int)Keys.Y }).ToString()));
                ToggleVehicleTrunk_KEY = MultiComplex<int>.FromString(_config.GetValueCreate("[KeyboardKeys]", "ToggleVehicleTrunk", new MultiComplex<int>(new int[] { (int)Keys.U }).ToString()));
                ToggleVehicleDoors_KEY = MultiComplex<int>.FromString(_config.GetValueCreate("[KeyboardKeys]", "ToggleVehicleDoors", new MultiComplex<int>(new int[] { (int)Keys.X }).ToString()));
                ToggleVehicleWindows_KEY = MultiComplex<int>.FromString(_config.GetValueCreate("[KeyboardKeys]", "ToggleVehicleWindows", new MultiComplex<int>(new int[] { (int)Keys.Z }).ToString()));
                ToggleVehicleHandBrake_KEY = MultiComplex<int>.FromString(_config.GetValueCreate("[KeyboardKeys]", "ToggleVehicleHandBrake", new MultiComplex<int>(new int[] { (int)Keys.Oemcomma }).ToString()));
                ToggleVehicleLock_KEY = MultiComplex<int>.FromString(_config.GetValueCreate("[KeyboardKeys]", "ToggleVehicleLock", new MultiComplex<int>(new int[] { (int)Keys.OemOpenBrackets }).ToString()));
                ToggleVehicleRoof_KEY = MultiComplex<int>.FromString(_config.GetValueCreate("[KeyboardKeys]", "ToggleVehicleRoof", new MultiComplex<int>(new int[] { (int)Keys.OemCloseBrackets }).ToString()));

                EnterVehicleAsPassenger_KEY = MultiComplex<int>.FromString(_config.GetValueCreate("[KeyboardKeys]", "EnterVehicleAsPassenger", new MultiComplex<int>(new int[] { (int)Keys.G }).ToString()));
                SwitchVehicleSeats_KEY = MultiComplex<int>.FromString(_config.GetValueCreate("[KeyboardKeys]", "SwitchVehicleSeats", new MultiComplex<int>(new int[] { (int)Keys.G }).ToString()));
                CallCurrentVehicle_KEY = MultiComplex<int>.FromString(_config.GetValueCreate("[KeyboardKeys]", "CallCurrentVehicle", new MultiComplex<int>(new int[] { (int)Keys.OemQuestion }).ToString()));

                //Controller Keys
                ToggleVehicleMenu_CONTROL = MultiComplex<int>.FromString(_config.GetValueCreate("[ControllerKeys]", "ToggleVehicleMenu", new MultiComplex<int>(new int[] { (int)Control.FrontendDown }).ToString()));
                ToggleVehicleEngine_CONTROL = MultiComplex<int>.FromString(_config.GetValueCreate("[ControllerKeys]", "ToggleVehicleEngine", new MultiComplex<int>(new int[] { (int)Control.FrontendUp }).ToString()));
                ToggleVehicleHazards_CONTROL = MultiComplex<int>.FromString(_config.GetValueCreate("[ControllerKeys]", "ToggleVehicleHazards", new MultiComplex<int>(new int[] { -1 }).ToString()));
                ToggleVehicleLeftIndicator_CONTROL = MultiComplex<int>.FromString(_config.GetValueCreate("[ControllerKeys]", "ToggleVehicleLeftIndicator", new MultiComplex<int>(new int[] { -1 }).ToString()));
                ToggleVehicleRightIndicator_CONTROL = MultiComplex<int>.FromString(_config.GetValueCreate("[ControllerKeys]", "ToggleVehicleRightIndicator", new MultiComplex<int>(new int[] { -1 }).ToString()));
                ToggleVehicleInteriorLight_CONTROL = MultiComplex<int>.FromString(_config.GetValueCreate("[ControllerKeys]", "ToggleVehicleInteriorLight", new MultiComplex<int>(new int[] { -1 }).ToString()));
                ToggleVehicleHood_CONTROL = MultiComplex<int>.FromString(_config.GetValueCreate("[ControllerKeys]", "ToggleVehicleHood", new MultiComplex<int>(new int[] { -1 }).ToString()));
                ToggleVehicleTrunk_CONTROL = MultiComplex<int>.FromString(_config.GetValueCreate("[ControllerKeys]", "ToggleVehicleTrunk", new MultiComplex<int>(new int[] { -1 }).ToString()));
                ToggleVehicleDoors_CONTROL = MultiComplex<int>.FromString(_config.GetValueCreate("[ControllerKeys]", "ToggleVehicleDoors", new MultiComplex<int>(new int[] { -1 }).ToString()));
                ToggleVehicleWindows_CONTROL = MultiComplex<int>.FromString(_config.GetValueCreate("[ControllerKeys]", "ToggleVehicleWindows", new MultiComplex<int>(new int[] { -1 }).ToString()));
                ToggleVehicleHandBrake_CONTROL = MultiComplex<int>.FromString(_config.GetValueCreate("[ControllerKeys]", "ToggleVehicleHandBrake", new MultiComplex<int>(new int[] { -1 }).ToString()));
                ToggleVehicleLock_CONTROL = MultiComplex<int>.FromString(_config.GetValueCreate("[ControllerKeys]", "ToggleVehicleLock", new MultiComplex<int>(new int[] { -1 }).ToString()));
                ToggleVehicleRoof_CONTROL = MultiComplex<int>.FromString(_config.GetValueCreate("[ControllerKeys]", "ToggleVehicleRoof", new MultiComplex<int>(new int[] { -1 }).ToString()));

                EnterVehicleAsPassenger_CONTROL = MultiComplex<int>.FromString(_config.GetValueCreate("[ControllerKeys]", "EnterVehicleAsPassenger", new MultiComplex<int>(new int[] { (int)Control.FrontendX }).ToString()));
                SwitchVehicleSeats_CONTROL = MultiComplex<int>.FromString(_config.GetValueCreate("[ControllerKeys]", "SwitchVehicleSeats", new MultiComplex<int>(new int[] { (int)Control.FrontendX }).ToString()));
                CallCurrentVehicle_CONTROL = MultiComplex<int>.FromString(_config.GetValueCreate("[ControllerKeys]", "CallCurrentVehicle", new MultiComplex<int>(new int[] { (int)Control.FrontendCancel }).ToString()));


                //Configs
                CalledVehicleDrivingStyle = _config.GetValueCreate("[Configs]", "CalledVehicleDrivingStyle", DrivingStyle.AvoidTrafficExtremely);
                EnableBreakingLightsOnStop = _config.GetValueCreate("[Configs]", "EnableBreakingLightsOnStop", true);

                // Values come back typed by the default's type (int, bool, enum). The menu editors
                // apply range limits, but values typed into the file are used as read.
                MaxManagedVehicles = _config.GetValueCreate("[Configs]", "MaxManagedVehicles", 5);
                CalledVehicleSpeed = _config.GetValueCreate("[Configs]", "CalledVehicleSpeed", 50);

                EngineAutoOn = _config.GetValueCreate("[Configs]", "EngineAutoOn", false);
                EngineAutoOff = _config.GetValueCreate("[Configs]", "EngineAutoOff", false);

                EnableNotifications = _config.GetValueCreate("[Configs]", "EnableNotifications", true);
                EnableSounds = _config.GetValueCreate("[Configs]", "EnableSounds", true);

                EngineControlEnabled = _config.GetValueCreate("[Configs]", "EngineControlEnabled", true);
                UnlockVehicleAutomaticly = _config.GetValueCreate("[Configs]", "UnlockVehicleAutomaticly", true);
                CanOpenDoorsOnVehicleLock = _config.GetValueCreate("[Configs]", "CanOpenDoorsOnVehicleLock", false);
                CloseDoorsOnVehicleLock = _config.GetValueCreate("[Configs]", "CloseDoorsOnVehicleLock", true);

                TurnOnLightsOnVehicleHorn = _config.GetValueCreate("[Configs]", "TurnOnLightsOnVehicleHorn", true);


                Log("Thanks For Using Vehicle Control " + VERSION + " By Robin Hale, Configurations Has Been Loaded.");

                // [Advanced] holds the key-down versus key-up choice, both key caps and the edit
                // confirm and cancel keys.
                ReceiveKeyPressOnKeyDown = _config.GetValueCreate("[Advanced]", "ReceiveKeyPressOnKeyDown", false);
                MaxKeyboardKeys = _config.GetValueCreate("[Advanced]", "MaxKeyboardKeys", 3);
                MaxControllerKeys = _config.GetValueCreate("[Advanced]", "MaxControllerKeys", 2);
      
                ModifyKeybindsCancel = _config.GetValueCreate("[Advanced]", "ModifyKeybindsCancel", Keys.Escape);
                ModifyKeybindsConfirm = _config.GetValueCreate("[Advanced]", "ModifyKeybindsConfirm", Keys.Enter);

                Log("Attempting To Gather All Keys To Update Key Manager");
                // Both binding lists are cleared and rebuilt from the full sections, which now
                // include any defaults written above. Each entry keeps its section name so
                // SaveKeys can write back to the right place. Menu indexes map onto these lists by
                // position, so the section order must stay the same between loads.
                KeyboardKeys.Clear();
                ControllerKeys.Clear();

                foreach(Tuple<string,string> tc in _config.GetSectionData("[KeyboardKeys]"))
                {
                    KeyboardKeys.Add(new Tuple<Tuple<string, string>, MultiComplex<int>>(new Tuple<string, string>("[KeyboardKeys]", tc.Item1), MultiComplex<int>.FromString(tc.Item2)));
                }
                foreach (Tuple<string, string> tc in _config.GetSectionData("[ControllerKeys]"))
                {
                    ControllerKeys.Add(new Tuple<Tuple<string, string>, MultiComplex<int>>(new Tuple<string, string>("[ControllerKeys]", tc.Item1), MultiComplex<int>.FromString(tc.Item2)));
                }

                //Reset Vehicles
                foreach (VehicleState vs in VehicleManager.GetVehicles(false))
                {
                    // Each managed vehicle's engine handling is reset against the possibly changed
                    // EngineControlEnabled.
                    vs.ResetEngine(EngineControlEnabled);
                }

                
                Log("All Keys Gathered, Total Keyboard Keys " + KeyboardKeys.Count.ToString() + ", Total Controller Keys " + ControllerKeys.Count.ToString());
            }
            catch(Exception ex)
            {
                // A failed load logs the file path and the exception. Fields assigned before the
                // failure keep their new values, and the rest keep their old ones.
                Log("Failed Loading Config File: " + ConfigFile);
                Log(ex.ToString());
            }
        }


        //GUI
        
        public void MENU_Keybinds(UIMenu menu, string title)
        {
            // Builds Keybinds with Keyboard and Controller submenus, one item per entry in
            // KeyboardKeys and ControllerKeys, each described with its current keys.
            UIMenu sub = _menuPool.AddSubMenu(menu, title);

            sub.RefreshIndex();
            UIMenu keyboard = _menuPool.AddSubMenu(sub, "~s~Keyboard Keybinds");
            UIMenu controller = _menuPool.AddSubMenu(sub, "~s~Controller Keybinds");


            //Keyboard Keys
            KeysConverter kc = new KeysConverter();

            // KeysConverter turns each key value into its name. Names are joined by ~s~+~r~, and
            // the last four characters, +~r~, are trimmed. Example: {T, B} gives T~s~+~r~B~s~+~r~,
            // which becomes T~s~+~r~B~s~.
            foreach (Tuple<Tuple<string, string>, MultiComplex<int>> tc in KeyboardKeys)
            {
                string currentkeys = "";
                foreach (int i in tc.Item2.GetAll())
                {
                    currentkeys += kc.ConvertToString(i) + "~s~+~r~";
                }
                if (currentkeys.Length > 0) currentkeys = currentkeys.Remove(currentkeys.Length - 4);

                var item = new UIMenuItem(GetSpacedString(tc.Item1.Item2), "~s~Click To Change ~b~" + tc.Item1.Item2 
                    + "~s~ Keybinds. Current Keybinds ~r~" + currentkeys);
                
                item.Enabled = true;
                keyboard.AddItem(item);
            }

            //Controller Keys
            foreach (Tuple<Tuple<string, string>, MultiComplex<int>> tc in ControllerKeys)
            {
                string currentkeys = "";
                foreach (int i in tc.Item2.GetAll())
                {
                    // Controller names come from ControllerKeyNames.GetControlName and are trimmed
                    // the same way.
                    currentkeys += ControllerKeyNames.GetControlName(i) + "~s~+~r~";
                }
                if (currentkeys.Length > 0) currentkeys = currentkeys.Remove(currentkeys.Length - 4);

                var item = new UIMenuItem(GetSpacedString(tc.Item1.Item2), "~s~Click To Change ~b~" + tc.Item1.Item2
                    + "~s~ Keybinds. Current Keybinds ~r~" + currentkeys);
                item.Enabled = true;
                controller.AddItem(item);
            }


            // Selecting a keyboard item starts an edit unless one is already running, in which
            // case only the save/cancel hint is shown again. Each edit has its own current set,
            // keyText and keyname, captured by the three handlers below.
            keyboard.OnItemSelect += new ItemSelectEvent((sender, item, index) =>
            {
                string keyname = KeyboardKeys[index].Item1.Item2;
                MultiComplex<int> current = new MultiComplex<int>();
                string keyText = "None";
                Screen.ShowSubtitle("~b~Press " + ModifyKeybindsConfirm.ToString() + " To Save Current Keys, " + ModifyKeybindsCancel.ToString() + " To Cancel!", 5000);
                if (!IsModifingKeyboardKey)
                {
                    
                    // Controls are blocked, the player frozen and the submenu hidden until
                    // SaveKeys or CancelKeys restores them.
                    BlockAllKeys(true);
                    keyboard.Visible = false;

                    // A key already in the set is ignored. A new key is refused with a blinking
                    // notice once MaxKeyboardKeys is reached. Example with the cap of 3: A, B and
                    // C are kept, and D is refused. The subtitle shows the whole set after every
                    // press.
                    eventHandler.RegisterEventHandler("AddKeys", new EventTrigger.EventReceivedHandler((key) =>
                    {
                        if (!current.Contains((int)key))
                        {
                            if (current.Count() >= MaxKeyboardKeys)
                            {
                               ShowNotify("~r~You can only use ~b~" + MaxKeyboardKeys + "~r~ Keys!", true, true);
                            }
                            else
                                current.AddComplex((int)key);
                        }
                        keyText = "";
                        foreach (int i in current.GetAll())
                        {
                            keyText += kc.ConvertToString(i) + "~s~+~r~";
                        }
                        if (keyText.Length > 0) keyText = keyText.Remove(keyText.Length - 4);
                        Screen.ShowSubtitle("~b~Current Keys ~r~" + keyText, 5000);
                    }));

                    // Writes the set to the INI, with an empty set stored as -1, and reloads the
                    // config so the new binding takes effect in the fields and lists. It then
                    // unregisters all three events and leaves edit mode. The entry is found by
                    // index, which assumes the reload kept the same section order.
                    eventHandler.RegisterEventHandler("SaveKeys", new EventTrigger.EventReceivedHandler((key) =>
                    {
                        ShowNotify("~b~" + keyname + " ~s~Keys Changed To~r~ " + keyText + "~s~.", true); 
                        Screen.ShowSubtitle("~b~" + keyname + " ~s~Keys Changed To~r~ " + keyText + "~s~.", 5000);

                        if (current.GetAll().Count == 0) current.AddComplex(-1);
                        _config.SetValue(KeyboardKeys[index].Item1.Item1, KeyboardKeys[index].Item1.Item2, current.ToString());

                        sender.MenuItems[index].Description = "~s~Click To Change ~b~" + KeyboardKeys[index].Item1.Item2
                    + "~s~ Keybinds. Current Keybinds ~r~" + keyText;

                        LoadConfigFile(false);
                        eventHandler.UnregisterEventHandler("AddKeys");
                        eventHandler.UnregisterEventHandler("CancelKeys");
                        eventHandler.UnregisterEventHandler("SaveKeys");

                        keyboard.MenuItems[index].Description = "~s~Click To Change ~b~" + keyname + "~s~ Keybinds. Current Keybinds ~r~" + keyText;

                        // Both edit flags are cleared whichever kind of edit ran, along with
                        // EnterKeyPressed, before controls are unblocked and the submenu shown
                        // again.
                        IsModifingControllerKey = false;
                        IsModifingKeyboardKey = false;
                        EnterKeyPressed = false;
                        BlockAllKeys(false);
                        keyboard.Visible = true;
                    }));

                    // Cancel discards the collected set without touching the file and restores the
                    // same state as a save.
                    eventHandler.RegisterEventHandler("CancelKeys", new EventTrigger.EventReceivedHandler((key) =>
                    {
                        ShowNotify("~b~" + keyname + "~s~ Keybinds Change Canceled.", true); 
                        Screen.ShowSubtitle("~b~" + keyname + "~s~ Keybinds Change Canceled.", 5000);

                        eventHandler.UnregisterEventHandler("AddKeys");
                        eventHandler.UnregisterEventHandler("SaveKeys");
                        eventHandler.UnregisterEventHandler("CancelKeys");

                        IsModifingControllerKey = false;
                        IsModifingKeyboardKey = false;
                        EnterKeyPressed = false;
                        BlockAllKeys(false);
                        keyboard.Visible = true;
                    }));

                    // The flag is set only after all three handlers are registered, so input is
                    // routed to AddKeys only once a handler exists for it.
                    IsModifingKeyboardKey = true;

                }
                else
                {
                    Screen.ShowSubtitle("~r~Press " + ModifyKeybindsConfirm.ToString() + " To Save Current Keys, " + ModifyKeybindsCancel.ToString() + " To Cancel!", 5000);
                }
            });

            // The controller edit works like the keyboard one, but controls arrive through
            // CheckForGamepadKeyPress, OnKeyDown swallows keyboard keys other than confirm and
            // cancel, and saving or cancelling still uses those keyboard keys through OnKeyUp.
            controller.OnItemSelect += new ItemSelectEvent((sender, item, index) =>
            {
                Screen.ShowSubtitle("~b~Press " + ModifyKeybindsConfirm.ToString() + " To Save Current Keys, " + ModifyKeybindsCancel.ToString() + " To Cancel!", 5000);
                string keyname = ControllerKeys[index].Item1.Item2;
                MultiComplex<int> current = new MultiComplex<int>();
                string keyText = "None";

                if (!IsModifingControllerKey)
                {
                    BlockAllKeys(true);
                    controller.Visible = false;

                    // Only the MaxControllerKeys cap applies here (default 2): a third control is
                    // refused with a blinking notice.
                    eventHandler.RegisterEventHandler("AddKeys", new EventTrigger.EventReceivedHandler((key) =>
                    {
                        if (current.Count() >= MaxControllerKeys)
                        {
                            ShowNotify("~r~You can only use ~b~" + MaxControllerKeys + "~r~ Keys!", true, true);
                        }
                        else
                            current.AddComplex((int)key);

                        // Names are joined by " ~s~+~r~" and the last four characters trimmed, so
                        // a trailing " ~s~" remains after the final name.
                        keyText = "";
                        foreach (int i in current.GetAll())
                        {
                            keyText += ControllerKeyNames.GetControlName(i) + " ~s~+~r~";
                        }
                        if (keyText.Length > 0) keyText = keyText.Remove(keyText.Length - 4);
                        Screen.ShowSubtitle("~b~Current Keys ~r~" + keyText, 5000);
                    }));

                    // Same save sequence as the keyboard edit, writing to the [ControllerKeys]
                    // entry at this index and reloading the config.
                    eventHandler.RegisterEventHandler("SaveKeys", new EventTrigger.EventReceivedHandler((key) =>
                    {
                        ShowNotify("~b~" + keyname + " ~s~Keys Changed To~r~ " + keyText + "~s~.", true); 
                        Screen.ShowSubtitle("~b~" + keyname + " ~s~Keys Changed To~r~ " + keyText + "~s~.", 5000);

                        if (current.GetAll().Count == 0) current.AddComplex(-1);
                        _config.SetValue(ControllerKeys[index].Item1.Item1, ControllerKeys[index].Item1.Item2, current.ToString());
                        sender.MenuItems[index].Description = "~s~Click To Change ~b~" + ControllerKeys[index].Item1.Item2
                    + " ~s~Keybinds. Current Keybinds ~r~" + keyText;

                        LoadConfigFile(false);
                        eventHandler.UnregisterEventHandler("AddKeys");
                        eventHandler.UnregisterEventHandler("CancelKeys");
                        eventHandler.UnregisterEventHandler("SaveKeys");

                        controller.MenuItems[index].Description = "~s~Click To Change ~b~" + keyname + "~s~ Keybinds. Current Keybinds ~r~" + keyText;

                        IsModifingControllerKey = false;
                        IsModifingKeyboardKey = false;
                        EnterKeyPressed = false;
                        BlockAllKeys(false);
                        controller.Visible = true;
                    }));

                    eventHandler.RegisterEventHandler("CancelKeys", new EventTrigger.EventReceivedHandler((key) =>
                    {
                        ShowNotify("~b~" + keyname + "~s~ Keybinds Change Canceled.", true); 
                        Screen.ShowSubtitle("~b~" + keyname + "~s~ Keybinds Change Canceled.", 5000);

                        eventHandler.UnregisterEventHandler("AddKeys");
                        eventHandler.UnregisterEventHandler("SaveKeys");
                        eventHandler.UnregisterEventHandler("CancelKeys");

                        IsModifingControllerKey = false;
                        IsModifingKeyboardKey = false;
                        EnterKeyPressed = false;

                        BlockAllKeys(false);
                        controller.Visible = true;
                    }));

                    IsModifingControllerKey = true;
                }
                else
                {
                    Screen.ShowSubtitle("~r~Press " + ModifyKeybindsConfirm.ToString() + " To Save Current Keys, " + ModifyKeybindsCancel.ToString() + " To Cancel!", 5000);
                }

                
            });

            sub.OnCheckboxChange += new CheckboxChangeEvent((sender, item, checked_) =>
            {
                
            });
            
        }

        

        /// <summary>
        /// Builds the Configurations submenu. The checkboxes show the static settings, and each
        /// change is written to the INI and to the static field at once, so it applies without a
        /// reload.
        /// </summary>
        public void MENU_Configurations(UIMenu menu, string title)
        {
            UIMenu sub1 = _menuPool.AddSubMenu(menu, title);

            // The auto engine items are enabled only while engine control is on; the engine
            // control handler, reload and reset keep this in sync.
            UIMenuCheckboxItem engineon = new UIMenuCheckboxItem("~s~Auto Toggle Engine On", EngineAutoOn, "~s~Toggle ~g~On~s~/~r~Off~s~ The Auto Engine Toggling On Mechanisim On Entered Cars.");
            sub1.AddItem(engineon);
            engineon.Enabled = EngineControlEnabled;

            UIMenuCheckboxItem engineoff = new UIMenuCheckboxItem("~s~Auto Toggle Engine Off", EngineAutoOff, "~s~Toggle ~g~On~s~/~r~Off~s~ The Auto Engine Toggling Of Mechanisim When Leaving Cars."); 
            sub1.AddItem(engineoff);
            engineoff.Enabled = EngineControlEnabled;

            UIMenuCheckboxItem breakinglights = new UIMenuCheckboxItem("~s~Breaking Light On Vehicle Stop", EnableBreakingLightsOnStop, "~s~Toggle ~g~On~s~/~r~Off~s~ The Breaking Light On Vehicle Stop.");
            sub1.AddItem(breakinglights);
            breakinglights.Enabled = true;



            UIMenuCheckboxItem enginecontrol = new UIMenuCheckboxItem("~s~Enable Engine Control", EngineControlEnabled, "Toggle ~g~On~s~/~r~Off~s~ The Engine Control.");
            sub1.AddItem(enginecontrol);
            enginecontrol.Enabled = true;
            UIMenuCheckboxItem unlockdoors = new UIMenuCheckboxItem("~s~Unlock Vehicle Automatically", UnlockVehicleAutomaticly, "Toggle ~g~On~s~/~r~Off~s~ The Auto Unlock Vehicle Doors When Player Leaves.");
            sub1.AddItem(unlockdoors);
            unlockdoors.Enabled = true;
            UIMenuCheckboxItem doorsopen = new UIMenuCheckboxItem("~s~Doors Can Open When Vehicle Locked", CanOpenDoorsOnVehicleLock, "Toggle ~g~On~s~/~r~Off~s~ The Vehicle's Doors Ability To Open If The Vehicle Is Locked.");
            sub1.AddItem(doorsopen);
            doorsopen.Enabled = true;
            UIMenuCheckboxItem doorsclose = new UIMenuCheckboxItem("~s~Close Doors On Vehicle Lock", CloseDoorsOnVehicleLock, "Toggle ~g~On~s~/~r~Off~s~ The Vehicle's Doors Closing Mechanism On Vehicle Lock.");
            sub1.AddItem(doorsclose);
            doorsclose.Enabled = true;

            UIMenuCheckboxItem hornLight = new UIMenuCheckboxItem("~s~Turn On Lights On Vehicle Horn", TurnOnLightsOnVehicleHorn, "Toggle ~g~On~s~/~r~Off~s~ The Vehicle's Lights Truning On With Horn Mechanism.");
            sub1.AddItem(hornLight);
            hornLight.Enabled = true;
            
            UIMenuCheckboxItem notifications = new UIMenuCheckboxItem("~s~Enable Notifications", EnableNotifications, "Toggle ~g~On~s~/~r~Off~s~ Notifications Like Door Closes.");
            sub1.AddItem(notifications);
            notifications.Enabled = true;
            UIMenuCheckboxItem sounds = new UIMenuCheckboxItem("~s~Enable Sounds", EnableSounds, "Toggle ~g~On~s~/~r~Off~s~ Sounds Like Vehicle Unlock.");
            sub1.AddItem(sounds);
            sounds.Enabled = true;

            UIMenuItem maxManagedVehs = new UIMenuItem("~s~Max Managed Vehicles ~g~" + MaxManagedVehicles.ToString(), "~s~Change The Max Managed Vehicles Number.");
            maxManagedVehs.Enabled = true;
            sub1.AddItem(maxManagedVehs);

            // Only these six driving styles can be picked here; the current value's position in
            // the list sets the starting index.
            List<dynamic> drivingStyles = new List<dynamic> { DrivingStyle.AvoidTraffic, DrivingStyle.AvoidTrafficExtremely, DrivingStyle.IgnoreLights, DrivingStyle.Normal, DrivingStyle.Rushed, DrivingStyle.SometimesOvertakeTraffic };
            UIMenuListItem style = new UIMenuListItem("~s~Called Vehicle Driving Style", drivingStyles, drivingStyles.IndexOf(CalledVehicleDrivingStyle), "~s~Change The Called Vehicle Driving Style.");
            sub1.AddItem(style);
            style.Enabled = true;

            UIMenuItem calledVehSpeed = new UIMenuItem("~s~Called Vehicle Speed ~g~" + CalledVehicleSpeed.ToString(), "~s~Change The Called Vehicle Speed.");
            calledVehSpeed.Enabled = true;
            sub1.AddItem(calledVehSpeed);

            UIMenuItem reload = new UIMenuItem("~b~Reload Configurations", "~s~Reloads The Config File.");
            reload.Enabled = true; sub1.AddItem(reload);
            UIMenuItem reset = new UIMenuItem("~r~Reset Configurations", "~r~Resets The Config File.");
            reset.Enabled = true; sub1.AddItem(reset);

            sub1.RefreshIndex();

            // Reset needs two selections: the first warns and raises attempts, the second deletes
            // the file and reloads defaults. attempts lives in this closure, so rebuilding the
            // menu starts the count at 0 again.
            int attempts = 0;
            sub1.OnItemSelect += new ItemSelectEvent((sender, item, index) =>
            {
                // The driving style is applied when the list item is selected, not while it is
                // scrolled, and the chosen value is written to the INI.
                if(item == style)
                {
                    CalledVehicleDrivingStyle = drivingStyles[style.Index];
                    _config.SetValue("[Configs]", "CalledVehicleDrivingStyle", CalledVehicleDrivingStyle);
                    ShowNotify("~s~Called Vehicle Driving Style Changed To ~g~" + CalledVehicleDrivingStyle.ToString() + ".", true);

                }
                // Reload rereads the file and then pushes every static value back into the menu
                // items, since the items hold their own copies of those values.
                if (item == reload)
                {
                    LoadConfigFile(false);
                    ShowNotify("~s~Config File Has Been Reloaded.", true);
                    Log("User Requested Configurations Reload.");
                    hornLight.Checked = TurnOnLightsOnVehicleHorn;
                    engineon.Checked = EngineAutoOn;
                    breakinglights.Checked = EnableBreakingLightsOnStop;
                    enginecontrol.Checked = EngineControlEnabled;
                    engineoff.Checked = EngineAutoOff;
                    engineoff.Enabled = EngineControlEnabled;
                    engineon.Enabled = EngineControlEnabled;
                    unlockdoors.Checked = UnlockVehicleAutomaticly;
                    doorsopen.Checked = CanOpenDoorsOnVehicleLock;
                    doorsclose.Checked = CloseDoorsOnVehicleLock;
                    notifications.Checked = EnableNotifications;
                    sounds.Checked = EnableSounds;
                    maxManagedVehs.Text = "~s~Max Managed Vehicles ~g~" + MaxManagedVehicles.ToString();
                    style.Index = drivingStyles.IndexOf(CalledVehicleDrivingStyle);
                    calledVehSpeed.Text = "~s~Called Vehicle Speed ~g~" + CalledVehicleSpeed.ToString();
                    sub1.RefreshIndex();
                }
                if (item == reset)
                {
                    if(attempts > 0)
                    {
                        attempts = 0;
                        // With the file deleted, LoadConfigFile finds none, creates one and fills
                        // it with defaults through GetValueCreate; the items are then refreshed
                        // from the new values.
                        _config.Delete();
                        LoadConfigFile(false);
                        ShowNotify("~s~Config File Has Been Reseted.", true);
                        Log("User Requested Configurations Reset.");

                        hornLight.Checked = TurnOnLightsOnVehicleHorn;
                        engineon.Checked = EngineAutoOn;
                        breakinglights.Checked = EnableBreakingLightsOnStop;
                        enginecontrol.Checked = EngineControlEnabled;
                        engineoff.Checked = EngineAutoOff;
                        engineoff.Enabled = EngineControlEnabled;
                        engineon.Enabled = EngineControlEnabled;
                        unlockdoors.Checked = UnlockVehicleAutomaticly;
                        doorsopen.Checked = CanOpenDoorsOnVehicleLock;
                        doorsclose.Checked = CloseDoorsOnVehicleLock;
                        notifications.Checked = EnableNotifications;
                        sounds.Checked = EnableSounds;
                        maxManagedVehs.Text = "~s~Max Managed Vehicles ~g~" + MaxManagedVehicles.ToString();
                        style.Index = drivingStyles.IndexOf(CalledVehicleDrivingStyle);
                        calledVehSpeed.Text = "~s~Called Vehicle Speed ~g~" + CalledVehicleSpeed.ToString();
                        sub1.RefreshIndex();
                    }
                    else
                    {
                        ShowNotify("~r~Are you sure you want to reset the configs file?", true);
                        attempts++;
                    }

                }
                
                // The value comes from an on-screen text box limited to 2 characters. Unparsable
                // input keeps the old value, and anything below 1 becomes 1, so the range is
                // 1..99. Example: "0" gives 1, and "ab" keeps the current 5.
                if(item == maxManagedVehs)
                {
                    int max = MaxManagedVehicles;
                    if (!int.TryParse(Game.GetUserInput(WindowTitle.FMMC_KEY_TIP10, MaxManagedVehicles.ToString(), 2), out max))
                        max = MaxManagedVehicles;
                    if (max < 1)
                        max = 1;
            
                    MaxManagedVehicles = max;
                    _config.SetValue("[Configs]", "MaxManagedVehicles", MaxManagedVehicles);
                    ShowNotify("~s~Max Managed Vehicles Changed To ~g~" + MaxManagedVehicles.ToString() + ".", true);
                    maxManagedVehs.Text = "~s~Max Managed Vehicles ~g~" + MaxManagedVehicles.ToString();

                }

                // Speed input allows 3 characters and is clamped to 15..200. Example: "250" gives
                // 200, "5" gives 15, and empty or non-numeric input keeps the old speed.
                if(item == calledVehSpeed)
                {
                    int max = CalledVehicleSpeed;
                    if (!int.TryParse(Game.GetUserInput(WindowTitle.FMMC_KEY_TIP10, CalledVehicleSpeed.ToString(), 3), out max))
                        max = CalledVehicleSpeed;
                    if (max > 200)
                        max = 200;
                    if (max < 15)
                        max = 15;

                    CalledVehicleSpeed = max;
                    _config.SetValue("[Configs]", "CalledVehicleSpeed", CalledVehicleSpeed);

                    ShowNotify("~s~Called Vehicle Speed Changed To ~g~" + CalledVehicleSpeed.ToString() + ".", true);
                    calledVehSpeed.Text = "~s~Called Vehicle Speed ~g~" + CalledVehicleSpeed.ToString();
                }
            });

            // Each checkbox change writes the new value to the INI and to the static field.
            // Confirmations pass force, so they show even with notifications off, including when
            // notifications themselves are being turned off.
            sub1.OnCheckboxChange += new CheckboxChangeEvent((sender, item, checked_) =>
            {
                if (item == hornLight)
                {
                    TurnOnLightsOnVehicleHorn = checked_;
                    ShowNotify("~s~Turn On Lights Of Vehicle Horn " + (TurnOnLightsOnVehicleHorn ? "~g~Enabled~s~!" : "~r~Disabled~s~!"), true);
                    _config.SetValue("[Configs]", "TurnOnLightsOnVehicleHorn", TurnOnLightsOnVehicleHorn);
                }

                if (item == doorsclose)
                {
                    CloseDoorsOnVehicleLock = checked_;
                    ShowNotify("~s~Close Doors On Vehicle Lock " + (CloseDoorsOnVehicleLock ? "~g~Enabled~s~!" : "~r~Disabled~s~!"), true);
                    _config.SetValue("[Configs]", "CloseDoorsOnVehicleLock", CloseDoorsOnVehicleLock);
                }
                if (item == doorsopen)
                {
                    CanOpenDoorsOnVehicleLock = checked_;
                    ShowNotify("~s~Open Doors When Vehicle Locked " + (CanOpenDoorsOnVehicleLock ? "~g~Enabled~s~!" : "~r~Disabled~s~!"), true);
                    _config.SetValue("[Configs]", "CanOpenDoorsOnVehicleLock", CanOpenDoorsOnVehicleLock);
                }
                if (item == unlockdoors)
                {
                    UnlockVehicleAutomaticly = checked_;
                    ShowNotify("~s~Unlock Vehicle Automatically " + (UnlockVehicleAutomaticly ? "~g~Enabled~s~!" : "~r~Disabled~s~!"), true);
                    _config.SetValue("[Configs]", "UnlockVehicleAutomaticly", UnlockVehicleAutomaticly);
                }

                if (item == notifications)
                {
                    EnableNotifications = checked_;
                    ShowNotify("~s~Mod Notifications " + (EnableNotifications  ? "~g~Enabled~s~!" : "~r~Disabled~s~!"), true);
                    _config.SetValue("[Configs]", "EnableNotifications", EnableNotifications);
                }

                if (item == engineoff)
                {
                    _config.SetValue("[Configs]", "EngineAutoOff", checked_);
                    EngineAutoOff = checked_;
                    ShowNotify("~s~Vehicle Engine Auto Off " + (EngineAutoOff ? "~g~Enabled~s~!" : "~r~Disabled~s~!"), true);

                }

                if (item == sounds)
                {
                    EnableSounds = checked_;
                    ShowNotify("~s~Mod Sounds " + (EnableSounds ? "~g~Enabled~s~!" : "~r~Disabled~s~!"), true);
                    _config.SetValue("[Configs]", "EnableSounds", EnableSounds);
                }
               

                if (item == engineon)
                {
                    _config.SetValue("[Configs]", "EngineAutoOn", checked_);
                    EngineAutoOn = checked_;
                    ShowNotify("~s~Vehicle Engine Auto On " + (EngineAutoOn ? "~g~Enabled~s~!" : "~r~Disabled~s~!"), true);
                }

                if (item == breakinglights)
                {
                    _config.SetValue("[Configs]", "EnableBreakingLightsOnStop", checked_);
                    EnableBreakingLightsOnStop = checked_;
                    ShowNotify("~s~Vehicle Breaking Light On Stop " + (EnableBreakingLightsOnStop ? "~g~Enabled~s~!" : "~r~Disabled~s~!"), true);

                }

                // Toggling engine control also enables or disables the two auto engine items and
                // resets engine handling on every managed vehicle, as LoadConfigFile does.
                if (item == enginecontrol)
                {
                    _config.SetValue("[Configs]", "EngineControlEnabled", checked_);
                    EngineControlEnabled = checked_;
                    engineoff.Enabled = EngineControlEnabled;
                    engineon.Enabled = EngineControlEnabled;
                    foreach (VehicleState vs in VehicleManager.GetVehicles(false))
                    {
                        vs.ResetEngine(EngineControlEnabled);
                    }
                    ShowNotify("~s~Engine Control " + (EngineControlEnabled ? "~g~Enabled~s~!" : "~r~Disabled~s~!"), true);

                }


            });
        }

        

        /// <summary>
        /// Builds one vehicle's submenu from its live state and its VehicleState: engine, call and
        /// remove, lights, neon, doors, windows, lock, hand brake, persistence, blip, roof, horn,
        /// alarm and radio. Several checkboxes are registered with MenuUpdater together with the
        /// state's reference fields, and every handler closes over this vehicle and its state.
        /// </summary>
        public void MENU_Vehicles(UIMenu menu, string menuName, Vehicle vehicle)
        {
            VehicleState currentVehicleState = VehicleManager.GetVehicleState(vehicle);

            UIMenu sub1 = _menuPool.AddSubMenu(menu, menuName);

            UIMenuCheckboxItem engineCheckbox = new UIMenuCheckboxItem("~s~Engine", vehicle.IsEngineRunning, "~s~Toggle ~g~On~s~/~r~Off~s~ The Vehicle Engine.");
            sub1.AddItem(engineCheckbox);
            engineCheckbox.Enabled = EngineControlEnabled;

           // MenuUpdater pairs the checkbox with the state's engine reference and with
           // EngineControlEnabledReference; MenuUpdater.Update runs every tick from GameLoop.
           MenuUpdater.AddCheckBox(ref engineCheckbox, ref currentVehicleState.IsEngineRunningReference);
           MenuUpdater.AddCheckBoxEnabled(ref engineCheckbox, ref EngineControlEnabledReference);

          
            //Other Functions
            UIMenuItem callButton = new UIMenuItem("~s~Call Vehicle", "~s~Call The Vehicle To Your Position.");
            callButton.Enabled = true;
            UIMenuItem removeButton = new UIMenuItem("~r~Remove Vehicle", "~r~Remove The Vehicle From The Managed Vehicles.");
            removeButton.Enabled = true;
            // Removal needs two selections, counted by attempts in this closure, and the second
            // also requires the vehicle to still be managed.
            int attempts = 0;

            sub1.OnItemSelect += new ItemSelectEvent((sender, item, index) =>
            {
                if(item == removeButton)
                {
                    if(VehicleManager.IsVehicleFound(vehicle) && attempts > 0)
                    {
                        attempts = 0;
                        // After removal the submenu is emptied and closed, and the main menu is
                        // rebuilt in place with the same steps OnKeyReceive uses to open it, so
                        // the removed vehicle's entry disappears.
                        VehicleManager.RemoveVehicle(vehicle);

                        ShowNotify("~r~Vehicle Has Been Removed!", true);
                        sub1.Clear();
                        sub1.GoBack();

                        mainMenu.Clear();
                        int i = 0;
                        foreach (VehicleState vs in VehicleManager.GetVehicles(true))
                        {
                            string numberPlate = Function.Call<string>((Hash)0x7CE1CCB9B293020E, vs.vehicle);
                            if (i == 0)
                            {
                                i++;
                                MENU_Vehicles(mainMenu, "~s~" + vs.vehicle.DisplayName + "(~r~" + numberPlate + "~s~)~g~ *Current*", vs.vehicle);
                            }
                            else
                            {
                                MENU_Vehicles(mainMenu, "~s~" + vs.vehicle.DisplayName + "(~r~" + numberPlate + "~s~)", vs.vehicle);
                            }
                        }
                        MENU_Keybinds(mainMenu, "~s~Modify Keybinds");
                        MENU_Configurations(mainMenu, "~s~Configurations");
                        mainMenu.RefreshIndex();
                    }
                    else if(attempts == 0)
                    {
                        attempts++;
                        ShowNotify("~r~Are You Sure You Want To Remove This Vehicle?", true);
                    }
                }
                if(item == callButton)
                {
                    CallPersonalVehicle(vehicle, currentVehicleState);
                }
            });

            //Toggle Lights
            UIMenu lightsMenu = _menuPool.AddSubMenu(sub1, "~s~Manage Lights");
            // High beams start checked only when both the lights and the high beams are on.
            UIMenuCheckboxItem lowBeamsCheckbox = new UIMenuCheckboxItem("~s~Toggle Low Light Beams", 
                vehicle.AreLightsOn, "~s~Toggle ~g~On~s~/~r~Off~s~ The Vehicle Low Light Beams.");
            UIMenuCheckboxItem highBeamsCheckbox = new UIMenuCheckboxItem("~s~Toggle High Light Beams", 
                vehicle.AreLightsOn && vehicle.AreHighBeamsOn, "~s~Toggle ~g~On~s~/~r~Off~s~ The Vehicle High Light Beams.");
            lightsMenu.AddItem(lowBeamsCheckbox);
            lightsMenu.AddItem(highBeamsCheckbox);

            lightsMenu.OnCheckboxChange += new CheckboxChangeEvent((sender, item, checked_) =>
            {

                // Turning low beams off also unchecks and disables the high-beam item, and turning
                // them on enables it again. Each branch acts only when the vehicle's state
                // differs, so a no-op shows no notification.
                if (item == lowBeamsCheckbox)
                {
                    if (checked_)
                    {
                        if (!vehicle.AreLightsOn)
                        {
                            vehicle.AreLightsOn = true;
                            highBeamsCheckbox.Enabled = true;
                            ShowNotify("~s~You Toggled The Vehicle's Low Light Beams ~g~On~s~!");
                        }
                    }
                    else
                    {
                        if (vehicle.AreLightsOn)
                        {
                            vehicle.AreLightsOn = false;
                            highBeamsCheckbox.Checked = false;
                            highBeamsCheckbox.Enabled = false;
                            ShowNotify("~s~You Toggled The Vehicle's Low Light Beams ~r~Off~s~!");
                        }
                    }
                }

                if (item == highBeamsCheckbox)
                {
                    if (checked_)
                    {
                        if (!vehicle.AreHighBeamsOn)
                        {
                            vehicle.AreHighBeamsOn = true;
                            ShowNotify("~s~You Toggled The Vehicle's High Light Beams ~g~On~s~!");
                        }
                    }
                    else
                    {
                        if (vehicle.AreHighBeamsOn)
                        {
                            vehicle.AreHighBeamsOn = false;
                            ShowNotify("~s~You Toggled The Vehicle's High Light Beams ~r~Off~s~!");
                        }
                    }
                }
            });
            
            //Toggle Neon Lights
            Array NeonLights = Enum.GetValues(typeof(VehicleNeonLight));
            List<UIMenuItem> NeonLightMenuItems = new List<UIMenuItem> { };
            List<VehicleNeonLight> AvailableNeonLights = new List<VehicleNeonLight> { };

            // Only neons the vehicle has get an item, in enum order, and AvailableNeonLights keeps
            // the same order, so an item index names its neon. AllNeonLightsOn starts true and is
            // cleared if any available neon is off.
            Boolean AllNeonLightsOn = true;
            foreach (VehicleNeonLight neon in NeonLights)
            {
                if (vehicle.Mods.HasNeonLight(neon))
                {
                    if(!vehicle.Mods.IsNeonLightsOn(neon))
                        AllNeonLightsOn = false;
                    UIMenuItem item = new UIMenuItem("~s~" + GetSpacedString(neon) + " Neon Light", "~s~Toggle ~g~On~s~/~r~Off~s~ The Vehicle's " + neon.ToString() + " Neon Light.");
                    NeonLightMenuItems.Add(item);
                    AvailableNeonLights.Add(neon);
                }
            }
            if(NeonLightMenuItems.Count > 0)
            {
                UIMenu neonMenu = _menuPool.AddSubMenu(lightsMenu, "~s~Toggle Neon Lights");

                foreach (UIMenuItem item in NeonLightMenuItems)
                {
                    neonMenu.AddItem(item);
                }
                UIMenuItem toggleAll = new UIMenuItem("~s~Toggle All Neon Lights", "~s~Toggle ~g~On~s~/~r~Off~s~ The Vehicle's Neon Lights.");
                // Toggle All is added only with two or more neons and after the single items, so
                // its index equals AvailableNeonLights.Count.
                if (AvailableNeonLights.Count > 1)
                    neonMenu.AddItem(toggleAll);
                neonMenu.RefreshIndex();

                neonMenu.OnItemSelect += new ItemSelectEvent((sender, item, index) =>
                {
                    // An index past the last single neon means Toggle All. Example: with 3 neons
                    // the items are 0..2 and Toggle All is 3, and 3 - 1 < 3 is true. Toggle All
                    // uses the AllNeonLightsOn flag to pick the direction and sets every neon the
                    // same way.
                    if (AvailableNeonLights.Count - 1 < index)
                    {
                        if (!AllNeonLightsOn)
                        {
                            foreach (VehicleNeonLight neon in AvailableNeonLights)
                            {
                                vehicle.Mods.SetNeonLightsOn(neon, true);
                            }
                            ShowNotify("~s~Vehicle's Neon Light ~g~On~s~!");
                            AllNeonLightsOn = true;
                        }
                        else
                        {
                            foreach (VehicleNeonLight neon in AvailableNeonLights)
                            {
                                vehicle.Mods.SetNeonLightsOn(neon, false);
                            }
                            ShowNotify("~s~Vehicle's Neon Light ~r~Off~s~!");
                            AllNeonLightsOn = false;
                        }
                    }
                    else
                    {
                        // A single neon toggles from its live state. Turning one on recomputes
                        // AllNeonLightsOn from every available neon.
                        if (!vehicle.Mods.IsNeonLightsOn(AvailableNeonLights[index]))
                        {
                            vehicle.Mods.SetNeonLightsOn(AvailableNeonLights[index], true);
                            ShowNotify("~s~" + AvailableNeonLights[index].ToString() + " Neon Light ~g~On~s~!");

                            AllNeonLightsOn = true;
                            foreach (VehicleNeonLight neon in AvailableNeonLights)
                            {
                                if (!vehicle.Mods.IsNeonLightsOn(neon))
                                    AllNeonLightsOn = false;
                            }
                        }
                        else
                        {
                            vehicle.Mods.SetNeonLightsOn(AvailableNeonLights[index], false);
                            ShowNotify("~s~" + AvailableNeonLights[index].ToString() + " Neon Light ~r~Off~s~!");
                        }
                    }
                });
            }
            

            // These four checkboxes only write VehicleState flags. Each is paired through
            // MenuUpdater with the matching reference field, the same flags the hazard, indicator
            // and interior light keys flip.
            UIMenu ctrlLights = _menuPool.AddSubMenu(lightsMenu, "~s~Toggle Other Lights");
            UIMenuCheckboxItem interiorCheckbox = new UIMenuCheckboxItem("~s~Toggle Interior Lights", currentVehicleState.InteriorLightEnabled, "~s~Toggle ~g~On~s~/~r~Off~s~ The Vehicle's Interior Lights.");
            interiorCheckbox.Enabled = true; ctrlLights.AddItem(interiorCheckbox);
            MenuUpdater.AddCheckBox(ref interiorCheckbox, ref currentVehicleState.InteriorLightEnabledReference);

            UIMenuCheckboxItem hazardCheckbox = new UIMenuCheckboxItem("~s~Toggle Hazard Lights", currentVehicleState.HazardLightsEnabled, "~s~Toggle ~g~On~s~/~r~Off~s~ The Vehicle's Hazard Lights.");
            hazardCheckbox.Enabled = true; ctrlLights.AddItem(hazardCheckbox);
            MenuUpdater.AddCheckBox(ref hazardCheckbox, ref currentVehicleState.HazardLightsEnabledReference);

            UIMenuCheckboxItem leftSignalCheckbox = new UIMenuCheckboxItem("~s~Toggle Left Indicator Lights", currentVehicleState.LeftLightSignalEnabled, "~s~Toggle ~g~On~s~/~r~Off~s~ The Vehicle's Left Indicator Lights.");
            leftSignalCheckbox.Enabled = true; ctrlLights.AddItem(leftSignalCheckbox);
            MenuUpdater.AddCheckBox(ref leftSignalCheckbox, ref currentVehicleState.LeftLightSignalEnabledReference);

            UIMenuCheckboxItem rightSignalCheckbox = new UIMenuCheckboxItem("~s~Toggle Right Indicator Lights", currentVehicleState.RightLightSignalEnabled, "~s~Toggle ~g~On~s~/~r~Off~s~ The Vehicle's Right Indicator Lights.");
            rightSignalCheckbox.Enabled = true; ctrlLights.AddItem(rightSignalCheckbox);
            MenuUpdater.AddCheckBox(ref rightSignalCheckbox, ref currentVehicleState.RightLightSignalEnabledReference);

            ctrlLights.OnCheckboxChange += new CheckboxChangeEvent((sender, item, checked_) =>
            {

                if (item == hazardCheckbox)
                {
                    if (checked_)
                    {
                        ShowNotify("~s~Vehicle's Hazard Lights ~g~ON~s~!");
                        currentVehicleState.HazardLightsEnabled = true;
                    }
                    else
                    {
                        ShowNotify("~s~Vehicle's Hazard Lights ~r~OFF~s~!");
                        currentVehicleState.HazardLightsEnabled = false;
                    }
                }

                if (item == leftSignalCheckbox)
                {
                    if (checked_)
                    {
                        ShowNotify("~s~Vehicle's Left Indicator ~g~ON~s~!");
                        currentVehicleState.LeftLightSignalEnabled = true;
                    }
                    else
                    {
                        ShowNotify("~s~Vehicle's Left Indicator ~r~OFF~s~!");
                        currentVehicleState.LeftLightSignalEnabled = false;
                    }
                }

                if (item == rightSignalCheckbox)
                {
                    if (checked_)
                    {
                        ShowNotify("~s~Vehicle's Right Indicator ~g~ON~s~!");
                        currentVehicleState.RightLightSignalEnabled = true;
                    }
                    else
                    {
                        ShowNotify("~s~Vehicle's Right Indicator ~r~OFF~s~!");
                        currentVehicleState.RightLightSignalEnabled = false;
                    }
                }

                if (item == interiorCheckbox)
                {
                    if (checked_)
                    {
                        ShowNotify("~s~Vehicle's Interior Light ~g~ON~s~!");
                        currentVehicleState.InteriorLightEnabled = true;
                    }
                    else
                    {
                        ShowNotify("~s~Vehicle's Interior Light ~r~OFF~s~!");
                        currentVehicleState.InteriorLightEnabled = false;
                    }
                }

            });

            lightsMenu.RefreshIndex();
            //ToggleDoors
            Array doors = Enum.GetValues(typeof(VehicleDoorIndex));
            List<UIMenuItem> doorsItemList = new List<UIMenuItem> { };
            List<VehicleDoorIndex> AvailableDoors = new List<VehicleDoorIndex> { };

            // Broken doors are skipped, and the remaining doors decide AllDoorsOpen. That flag is
            // stored on the VehicleState only when at least one door is listed, so the door key
            // and this menu start from the same value.
            bool AllDoorsOpen = true;
            foreach (VehicleDoorIndex door in doors)
            {
                if (!vehicle.Doors[door].IsBroken)
                {
                
                    if (!vehicle.Doors[door].IsOpen)
                        AllDoorsOpen = false;
                    UIMenuItem item = new UIMenuItem("~s~Toogle " + GetSpacedString(door));
                    doorsItemList.Add(item);
                    AvailableDoors.Add(door);
                }
            }

            if (doorsItemList.Count > 0)
            {
                currentVehicleState.AllDoorsOpen = AllDoorsOpen;
                UIMenu doorsMenu = _menuPool.AddSubMenu(sub1, "~s~Manage Doors");

                foreach (UIMenuItem item in doorsItemList)
                {
                    doorsMenu.AddItem(item);
                }
                UIMenuItem toggleAll = new UIMenuItem("~s~Toggle All Doors");
                if (AvailableDoors.Count > 1)
                    doorsMenu.AddItem(toggleAll);
                doorsMenu.RefreshIndex();

                doorsMenu.OnItemSelect += new ItemSelectEvent((sender, item, index) =>
                {
                    // Same index scheme as the neon menu: an index past the last door is Toggle
                    // All. Opening, one door or all, is refused while the vehicle is locked unless
                    // CanOpenDoorsOnVehicleLock is on; closing is always allowed.
                    if (AvailableDoors.Count - 1 < index)
                    {
                        if (!currentVehicleState.AllDoorsOpen)
                        {
                            if (!currentVehicleState.IsLocked() || CanOpenDoorsOnVehicleLock)
                            {
                                foreach (VehicleDoorIndex door in AvailableDoors)
                                {
                                    vehicle.Doors[door].Open(false, false);
                                }
                                ShowNotify("~s~Vehicle's Doors ~g~Opened~s~!");
                                currentVehicleState.AllDoorsOpen = true;
                            }
                           
                        }
                        else
                        {
                            foreach (VehicleDoorIndex door in AvailableDoors)
                            {
                                vehicle.Doors[door].Close(false);
                            }
                            ShowNotify("~s~Vehicle's Doors ~r~Closed~s~!");
                            currentVehicleState.AllDoorsOpen = false;
                        }
                    }
                    else
                    {
                        if (!vehicle.Doors[AvailableDoors[index]].IsOpen)
                        {
                            if (!currentVehicleState.IsLocked() || CanOpenDoorsOnVehicleLock)
                            {
                                vehicle.Doors[AvailableDoors[index]].Open(false, false);
                                ShowNotify("~s~Vehicle's " + AvailableDoors[index].ToString() + " ~g~Opened~s~!");
                            }
                           
                        }
                        else
                        {
                            vehicle.Doors[AvailableDoors[index]].Close(false);
                            ShowNotify("~s~Vehicle's " + AvailableDoors[index].ToString() + " ~r~Closed~s~!");
                        }
                    }
                });
            }

            //ToggleWindows
            Array windows = Enum.GetValues(typeof(VehicleWindowIndex));
            List<UIMenuItem> windowsItemList = new List<UIMenuItem> { };
            List<VehicleWindowIndex> AvailableWindows = new List<VehicleWindowIndex> { };

            foreach (VehicleWindowIndex window in windows)
            {
                // Only intact windows are listed, with the same index scheme and Toggle All rule
                // as doors and neons.
                if (vehicle.Windows[window].IsIntact)
                {
                    UIMenuItem item = new UIMenuItem("~s~Toogle " + GetSpacedString(window));
                    windowsItemList.Add(item);
                    AvailableWindows.Add(window);
                }
            }

            if (windowsItemList.Count > 0)
            {
                UIMenu windowsMenu = _menuPool.AddSubMenu(sub1, "~s~Manage Windows");

                foreach (UIMenuItem item in windowsItemList)
                {
                    windowsMenu.AddItem(item);
                }
                UIMenuItem toggleAll = new UIMenuItem("~s~Toggle All Windows");
                if (AvailableWindows.Count > 1)
                    windowsMenu.AddItem(toggleAll);
                windowsMenu.RefreshIndex();

                windowsMenu.OnItemSelect += new ItemSelectEvent((sender, item, index) =>
                {
                    if (AvailableWindows.Count - 1 < index)
                    {
                        if (!currentVehicleState.AllWindowsOpen())
                        {
                            currentVehicleState.OpenAllWindows();
                            ShowNotify("~s~Vehicle's Windows ~g~Down~s~!");
                        }
                        else
                        {
                            currentVehicleState.CloseAllWindows();
                            ShowNotify("~s~Vehicle's Windows ~r~Up~s~!");
                        }
                    }
                    else
                    {
                        // A single window flips VehicleState.Windows at the enum's integer value,
                        // with true meaning down; the handler changes only that flag.
                        if (!currentVehicleState.Windows[(int)AvailableWindows[index]])
                        {
                            currentVehicleState.Windows[(int)AvailableWindows[index]] = true;
                            ShowNotify("~s~Vehicle's " + AvailableWindows[index].ToString() + " ~g~Down~s~!");
                        }
                        else
                        {
                            currentVehicleState.Windows[(int)AvailableWindows[index]] = false;
                            ShowNotify("~s~Vehicle's " + AvailableWindows[index].ToString() + " ~r~Up~s~!");
                        }
                    }
                });
            }

            
            // The initial value here is replaced further down from VehicleState.IsLocked, and
            // MenuUpdater pairs the checkbox with VehicleLockedReference.
            UIMenuCheckboxItem lockCheckbox = new UIMenuCheckboxItem("~s~Toggle Lock", vehicle.LockStatus == VehicleLockStatus.Locked, "~g~Unlock~s~/~r~Lock~s~ The Vehicle.");
            sub1.AddItem(lockCheckbox);
            lockCheckbox.Enabled = true;
            MenuUpdater.AddCheckBox(ref lockCheckbox, ref currentVehicleState.VehicleLockedReference);

            UIMenuCheckboxItem handbrake = new UIMenuCheckboxItem("~s~Toggle Hand Brake", currentVehicleState.HandbrakeOn, "~g~Release~s~/~r~Pull~s~ The Vehicle Hand Brake.");
            sub1.AddItem(handbrake);
            handbrake.Enabled = true;
            MenuUpdater.AddCheckBox(ref handbrake, ref currentVehicleState.HandbrakeOnReference);

            UIMenuCheckboxItem persistenceCheckbox = new UIMenuCheckboxItem("~s~Toggle Persistence", vehicle.IsPersistent, "~s~Block The Vehicle From Being Removed From The Game.");
            sub1.AddItem(persistenceCheckbox);
            persistenceCheckbox.Enabled = true;

            // Starts unchecked and is set further down: checked only when a blip exists with
            // non-zero alpha, because this code hides blips with alpha 0 instead of removing them.
            UIMenuCheckboxItem blipCheckbox = new UIMenuCheckboxItem("~s~Toggle Vehicle's Blip", false, "~s~Toggle Vehicle's Icon On The Map.");
            sub1.AddItem(blipCheckbox);
            blipCheckbox.Enabled = true;

            // The roof item exists only for convertibles. Otherwise roofCheckbox stays null, and
            // the roof branch in the checkbox handler never matches.
            UIMenuCheckboxItem roofCheckbox = null;
            if (vehicle.IsConvertible)
            {
                Boolean roofOpen = false;
                if (vehicle.RoofState == VehicleRoofState.Opened || vehicle.RoofState == VehicleRoofState.Opening)
                    roofOpen = true;
                roofCheckbox = new UIMenuCheckboxItem("~s~Toggle Vehicle's Roof", roofOpen, "~s~ Toggle The Vehicle's Roof.");
                sub1.AddItem(roofCheckbox);
                roofCheckbox.Enabled = true;
            }

            UIMenuCheckboxItem hornCheckbox = new UIMenuCheckboxItem("~s~Toggle Vehicle's Horn", currentVehicleState.HornActive, "~s~Toggle The Vehicle's Horn.");
            sub1.AddItem(hornCheckbox);
            hornCheckbox.Enabled = true;
            UIMenuCheckboxItem alarmCheckbox = new UIMenuCheckboxItem("~s~Toggle Vehicle's Alarm", vehicle.IsAlarmSounding, "~s~Toggle The Vehicle's Alarm.");
            sub1.AddItem(alarmCheckbox);
            alarmCheckbox.Enabled = true;

            // Keys and display names are copied in one pass, so an index into radioStations names
            // the same station as that index into radioStationsKeys. The list starts on its last
            // entry, which the select handler treats as radio off.
            List<dynamic> radioStations = new List<dynamic> { };
            List<string> radioStationsKeys = new List<string> { };
            foreach (KeyValuePair<string,string> tc in GetRadioStationsNames())
            {
                radioStationsKeys.Add(tc.Key);
                radioStations.Add(tc.Value);
            }


            UIMenuListItem radio = new UIMenuListItem("~s~Radio Station", radioStations, radioStations.Count - 1, "~s~Change The Vehicle's Radio Station.");
            sub1.AddItem(radio);
            radio.Enabled = true;

            sub1.AddItem(callButton);
            sub1.AddItem(removeButton);


            if (currentVehicleState.IsLocked()) lockCheckbox.Checked = true; else lockCheckbox.Checked = false;
            if (vehicle.AttachedBlip != null && vehicle.AttachedBlip.Alpha != 0) blipCheckbox.Checked = true; else blipCheckbox.Checked = false;
            sub1.RefreshIndex();

            // A second OnItemSelect handler on the same submenu. Both handlers run on each
            // selection, and each acts only on its own items.
            sub1.OnItemSelect += new ItemSelectEvent((sender, item, index) =>
            {
                if (item == radio)
                {
                    dynamic currentStation = radioStations[radio.Index];
                    string currentStationKey = radioStationsKeys[radio.Index];
                    // The last index turns the radio off instead of tuning; every other index
                    // tunes through SetVehicleRadioStation with the station's key.
                    if (radio.Index == radioStations.Count - 1)
                    {
                        vehicle.IsRadioEnabled = false;
                        Function.Call(Hash.SET_VEHICLE_RADIO_LOUD, vehicle, false);

                        ShowNotify("~s~Vehicle's Radio Station ~r~Off~s~!");
                    }
                    else
                    {
                        SetVehicleRadioStation(vehicle, currentStation, currentStationKey);
                    }

                }
            });

            sub1.OnCheckboxChange += new CheckboxChangeEvent((sender, item, checked_) =>
            {
                // HornActive is flipped only when it differs from the request. Unchecking also
                // issues START_VEHICLE_HORN for the vehicle with false.
                if (item == hornCheckbox)
                {
                    bool currentState = currentVehicleState.HornActive;
                    if (checked_)
                    {
                        if (!currentState)
                            currentVehicleState.HornActive = true;
                        ShowNotify("~s~Vehicle's Horn ~g~On~s~!");
                    }
                    else
                    {
                        if (currentState)
                            currentVehicleState.HornActive = false;

                        Function.Call(Hash.START_VEHICLE_HORN, vehicle, false);
                        ShowNotify("~s~Vehicle's Horn ~r~Off~s~!");
                    }
                }

                if (item == handbrake)
                {
                    if (checked_)
                    {
                        if (vehicle.Model.IsCar || vehicle.Model.IsBike)
                        {
                            if (!currentVehicleState.HandbrakeOn)
                            {
                                currentVehicleState.HandbrakeOn = true;
                                vehicle.IsHandbrakeForcedOn = true;

                                ShowNotify("~s~Vehicle's Hand Brake ~r~Pulled~s~!");
                            }
                        }
                    }
                    else
                    {
                        if (vehicle.Model.IsCar || vehicle.Model.IsBike)
                        {
                            if (currentVehicleState.HandbrakeOn)
                            {
                                currentVehicleState.HandbrakeOn = false;
                                vehicle.IsHandbrakeForcedOn = false;

                                ShowNotify("~s~Vehicle's Hand Brake ~g~Released~s~!");
                            }
                        }
                    }
                }

                // Lock and unlock follow the same rules as the lock key in OnKeyReceive, but the
                // sound plays without the fob animation.
                if (item == lockCheckbox)
                {
                    if (checked_)
                    {
                        if(playerVehicle == vehicle)
                        {
                            if (!UnlockVehicleAutomaticly)
                                vehicle.LockStatus = VehicleLockStatus.StickPlayerInside;
                            else
                            {
                                currentVehicleState.VehicleLockedWhileDriverIn = true;
                                vehicle.LockStatus = VehicleLockStatus.Locked;
                            }
                        }
                        else
                        {
                            currentVehicleState.VehicleLockedWhileDriverIn = false;
                            vehicle.LockStatus = VehicleLockStatus.Locked;
                        }

                        if(CloseDoorsOnVehicleLock)
                            currentVehicleState.CloseAllDoors();
                        ShowNotify("~s~Vehicle's Doors ~r~Locked~s~!");
                        PlaySoundFromEntity(-1, "Remote_Control_Close",
                            vehicle, "PI_Menu_Sounds");
                    }
                    else
                    {
                        vehicle.LockStatus = VehicleLockStatus.Unlocked;
                        currentVehicleState.VehicleLockedWhileDriverIn = false;
                        ShowNotify("~s~Vehicle's Doors ~g~Unlocked~s~!");
                        PlaySoundFromEntity(-1, "Remote_Control_Open",
                            vehicle, "PI_Menu_Sounds");
                    }
                }

                if (item == persistenceCheckbox)
                {
                    if (checked_)
                    {
                        vehicle.IsPersistent = true;
                        ShowNotify("~s~Vehicle Is Now ~r~Persistent~s~!");
                    }
                    else
                    {
                        vehicle.IsPersistent = false;
                        ShowNotify("~s~Vehicle Is Not ~g~Persistent~s~ Anymore!");
                    }
                }

                if (item == blipCheckbox)
                {
                    // Showing reuses an existing blip at full alpha or adds a red one named after
                    // the vehicle. Bikes and bicycles get the bike sprite and everything else the
                    // car sprite. Hiding sets alpha 0 and keeps the blip.
                    if (checked_)
                    {
                        if (vehicle.AttachedBlip != null)
                        {
                            vehicle.AttachedBlip.Alpha = 255;
                            if (vehicle.Model.IsBike || vehicle.Model.IsBicycle)
                            {
                                if (vehicle.AttachedBlip.Sprite != BlipSprite.PersonalVehicleBike)
                                    vehicle.AttachedBlip.Sprite = BlipSprite.PersonalVehicleBike;
                            }
                            else
                            {
                                if (vehicle.AttachedBlip.Sprite != BlipSprite.PersonalVehicleCar)
                                    vehicle.AttachedBlip.Sprite = BlipSprite.PersonalVehicleCar;
                            }

                        }
                        else
                        {
                            vehicle.AddBlip();
                            if (vehicle.Model.IsBike || vehicle.Model.IsBicycle)
                            {
                                if (vehicle.AttachedBlip.Sprite != BlipSprite.PersonalVehicleBike)
                                    vehicle.AttachedBlip.Sprite = BlipSprite.PersonalVehicleBike;
                            }
                            else
                            {
                                if (vehicle.AttachedBlip.Sprite != BlipSprite.PersonalVehicleCar)
                                    vehicle.AttachedBlip.Sprite = BlipSprite.PersonalVehicleCar;
                            }
                            vehicle.AttachedBlip.Name = vehicle.DisplayName;
                            vehicle.AttachedBlip.Color = BlipColor.Red;
                            vehicle.AttachedBlip.Alpha = 255;
                        }
                        ShowNotify("~s~Vehicle's Blip ~g~On~s~!");

                    }
                    else
                    {
                        if (vehicle.AttachedBlip != null)
                        {
                            vehicle.AttachedBlip.Alpha = 0;
                        }
                        ShowNotify("~s~Vehicle's Blip ~r~Off~s~!");
                    }
                }

                // If engine control was turned off after this menu was built, the change is
                // ignored and the checkbox disabled.
                if (item == engineCheckbox)
                {
                    if (EngineControlEnabled)
                    {
                        if (checked_)
                        {
                            currentVehicleState.IsEngineRunning = true;
                            ShowNotify("~s~Vehicle's Engine ~g~On~s~!");
                            PlaySoundFromEntity(-1, "Remote_Control_Open",
                                vehicle, "PI_Menu_Sounds");
                        }
                        else
                        {
                            currentVehicleState.IsEngineRunning = false;
                            ShowNotify("~s~Vehicle's Engine ~r~Off~s~!");
                            PlaySoundFromEntity(-1, "Remote_Control_Close",
                                vehicle, "PI_Menu_Sounds");
                        }
                    }
                    else
                        engineCheckbox.Enabled = false;
                }

                // Vehicles with a siren toggle the siren, and others arm and start the alarm.
                // Turning the alarm off only disarms it through IsAlarmSet = false.
                if (item == alarmCheckbox)
                {
                    if (checked_)
                    {
                        if (vehicle.HasSiren)
                        {
                            if (!vehicle.IsSirenActive)
                            {
                                vehicle.IsSirenActive = true;
                                ShowNotify("~s~Vehicle's Siren ~g~On~s~!");
                                PlaySoundFromEntity(-1, "Remote_Control_Open",
                                    vehicle, "PI_Menu_Sounds", GamePlayer, true);
                            }
                        }
                        else
                        {
                            if (!vehicle.IsAlarmSounding)
                            {
                                vehicle.IsAlarmSet = true;
                                vehicle.StartAlarm();
                                ShowNotify("~s~Vehicle's Alarm ~g~On~s~!");
                                PlaySoundFromEntity(-1, "Remote_Control_Open",
                                    vehicle, "PI_Menu_Sounds", GamePlayer, true);
                            }
                        }
                    }
                    else
                    {
                        if (vehicle.HasSiren)
                        {
                            if (vehicle.IsSirenActive)
                            {
                                vehicle.IsSirenActive = false;
                                ShowNotify("~s~Vehicle's Siren ~r~Off~s~!");
                                PlaySoundFromEntity(-1, "Remote_Control_Close",
                                    vehicle, "PI_Menu_Sounds", GamePlayer, true);
                            }
                        }
                        else
                        {
                            if (vehicle.IsAlarmSounding)
                            {
                                vehicle.IsAlarmSet = false;
                                ShowNotify("~s~Vehicle's Alarm ~r~Off~s~!");
                                PlaySoundFromEntity(-1, "Remote_Control_Close",
                                    vehicle, "PI_Menu_Sounds", GamePlayer, true);
                            }
                        }
                    }
                }

                // Roof changes only start a transition, and only when the roof is not already at
                // or moving toward the target.
                if (item == roofCheckbox)
                {
                    if (checked_)
                    {
                        if (vehicle.RoofState != VehicleRoofState.Opened && vehicle.RoofState != VehicleRoofState.Opening)
                        {
                            vehicle.RoofState = VehicleRoofState.Opening;
                            ShowNotify("~s~Vehicle's Roof ~g~Opened~s~!");
                            PlaySoundFromEntity(-1, "Remote_Control_Open",
                                vehicle, "PI_Menu_Sounds", GamePlayer, true);
                        }
                    }
                    else
                    {
                        if (vehicle.RoofState != VehicleRoofState.Closed && vehicle.RoofState != VehicleRoofState.Closing)
                        {
                            vehicle.RoofState = VehicleRoofState.Closing;
                            ShowNotify("~s~Vehicle's Roof ~r~Closed~s~!");
                            PlaySoundFromEntity(-1, "Remote_Control_Close",
                                vehicle, "PI_Menu_Sounds", GamePlayer, true);
                        }
                    }
                }

            });
        }

        /// <summary>
        /// Tunes a vehicle's radio whether or not the player is inside. When the player is
        /// elsewhere and no one is driving, an invisible random ped is created at the world origin
        /// and warped into the driver seat for the tuning, then deleted.
        /// </summary>
        public void SetVehicleRadioStation(Vehicle vehicle, string radioStation, string radioStationKey)
        {
            if (!GamePlayer.IsInVehicle(vehicle))
            {
                Ped hiddenDriver = null;
                if (vehicle.Driver == null)
                {
                    hiddenDriver = World.CreateRandomPed(new Vector3(0, 0, 0));
                    hiddenDriver.IsVisible = false;
                    hiddenDriver.Task.ClearAll();
                    hiddenDriver.Task.WarpIntoVehicle(vehicle, VehicleSeat.Driver);
                    // Pauses this script for 100 ms between the warp and the radio calls; no ticks
                    // of this script run meanwhile.
                    Wait(100);
                }
                vehicle.IsRadioEnabled = true;

                Function.Call(Hash.SET_MOBILE_RADIO_ENABLED_DURING_GAMEPLAY, true);
                
                // The radio is made loud and tuned by its internal key, while the notification and
                // log use the display name.
                Function.Call(Hash.SET_VEHICLE_RADIO_LOUD, vehicle, true);
                Function.Call(Hash.SET_VEH_RADIO_STATION, vehicle, radioStationKey);

                ShowNotify("~s~Vehicle's Radio Station Changed To ~b~" + radioStation + "~s~!");

                if (hiddenDriver != null)
                    hiddenDriver.Delete();
                Log("Vehicle's Radio Station Set " + radioStation);
            }
            else
            {
                vehicle.IsRadioEnabled = true;
                Function.Call(Hash.SET_MOBILE_RADIO_ENABLED_DURING_GAMEPLAY, true);

                Function.Call(Hash.SET_VEHICLE_RADIO_LOUD, vehicle, true);
                Function.Call(Hash.SET_VEH_RADIO_STATION, vehicle, radioStationKey);

                ShowNotify("~s~Vehicle's Radio Station Changed To ~b~" + radioStation + "~s~!"); 
                Log("Vehicle's Radio Station Set " + radioStation);

            }
            
        }
        
        /// <summary>
        /// Three outcomes, by distance and call state. Beyond 10 m and not yet called, an AI driver
        /// is spawned and GameLoop takes over. Beyond 10 m and already called, the call ends and
        /// the vehicle is placed on the street near the player. Within 10 m the vehicle is unlocked
        /// and its driver door opened. The player's own current vehicle cannot be called.
        /// </summary>
        public void CallPersonalVehicle(Vehicle currentVehicle, VehicleState currentVehicleState)
        {
            if(currentVehicle != playerVehicle)
            {
                if (currentVehicle.Position.DistanceTo(GamePlayer.Position) > 10)
                {
                    // Before any call the blip is made fully visible with the bike or car sprite,
                    // or created red and named after the vehicle; GameLoop hides it again by alpha
                    // once the player gets in.
                    if (currentVehicle.AttachedBlip != null)
                    {
                        currentVehicle.AttachedBlip.Alpha = 255;
                        if (currentVehicle.Model.IsBike || currentVehicle.Model.IsBicycle)
                        {
                            if (currentVehicle.AttachedBlip.Sprite != BlipSprite.PersonalVehicleBike)
                                currentVehicle.AttachedBlip.Sprite = BlipSprite.PersonalVehicleBike;
                        }
                        else
                        {
                            if (currentVehicle.AttachedBlip.Sprite != BlipSprite.PersonalVehicleCar)
                                currentVehicle.AttachedBlip.Sprite = BlipSprite.PersonalVehicleCar;
                        }
                    }
                    else
                    {
                        currentVehicle.AddBlip();
                        if (currentVehicle.Model.IsBike || currentVehicle.Model.IsBicycle)
                        {
                            if (currentVehicle.AttachedBlip.Sprite != BlipSprite.PersonalVehicleBike)
                                currentVehicle.AttachedBlip.Sprite = BlipSprite.PersonalVehicleBike;
                        }
                        else
                        {
                            if (currentVehicle.AttachedBlip.Sprite != BlipSprite.PersonalVehicleCar)
                                currentVehicle.AttachedBlip.Sprite = BlipSprite.PersonalVehicleCar;
                        }
                        currentVehicle.AttachedBlip.Name = currentVehicle.DisplayName;
                        currentVehicle.AttachedBlip.Color = BlipColor.Red;
                        currentVehicle.AttachedBlip.Alpha = 255;
                    }

                    if (!currentVehicleState.IsCalled)
                    {
                        currentVehicleState.IsCalled = true;
                        // The driver is created on the driver seat from a fixed model. Engine and
                        // hand brake are set on both the VehicleState and the vehicle, the
                        // player's position becomes CalledLocation, and the vehicle is unlocked so
                        // the player can enter on arrival.
                        currentVehicle.CreatePedOnSeat(VehicleSeat.Driver, new Model(68070371));
                        currentVehicleState.IsEngineRunning = true;
                        currentVehicle.IsEngineRunning = true;
                        currentVehicleState.HandbrakeOn = false;
                        currentVehicle.IsHandbrakeForcedOn = false;

                        currentVehicleState.CalledLocation = GamePlayer.Position;
                        currentVehicleState.CloseAllDoors();


                        currentVehicle.LockStatus = VehicleLockStatus.Unlocked;
                        ShowNotify("~s~Your Personal Vehicle Has Been ~g~Called~s~!");
                        Log("Personal vehicle has been called!");
                    }
                    else
                    {
                        //Fail Safe
                        currentVehicleState.IsCalled = false;
                        // Calling again while a call is running ends it. The driver is told to
                        // leave and deleted, the vehicle is teleported to the next street position
                        // from the player and stopped, and its driver door is opened.
                        currentVehicle.Driver.Task.LeaveVehicle();
                        currentVehicle.Driver.Delete();
                        currentVehicleState.HandbrakeOn = false;
                        currentVehicle.IsHandbrakeForcedOn = false;
                        currentVehicleState.CloseAllDoors();
                        currentVehicleState.CallLocationChanged = false;

                        currentVehicle.Doors[VehicleDoorIndex.FrontLeftDoor].Open(false, false);
                        currentVehicle.Position = World.GetNextPositionOnStreet(Game.Player.Character.Position);
                        currentVehicle.Speed = 0;

                        PlaySoundFromEntity(-1, "Remote_Control_Open",
                            currentVehicle, "PI_Menu_Sounds");

                        

                        ShowNotify("~s~Your Personal Vehicle Has ~g~Arrived~s~!");
                        Log("Personal vehicle has been teleported!");
                    }
                }
                else
                {
                    // Close by, nothing is driven. WasCalled is set so GameLoop closes the driver
                    // door and hides the blip once the player gets in.
                    currentVehicleState.HandbrakeOn = false;
                    currentVehicleState.WasCalled = true;
                    currentVehicle.IsHandbrakeForcedOn = false;
                    currentVehicle.Doors[VehicleDoorIndex.FrontLeftDoor].Open(false, false);
                    currentVehicle.LockStatus = VehicleLockStatus.Unlocked;
                    PlaySoundFromEntity(-1, "Remote_Control_Open",
                        currentVehicle, "PI_Menu_Sounds");
                    ShowNotify("~s~Your Personal Vehicle ~g~Unlocked~s~!");
                    Log("Personal vehicle has been Unlocked!");
                }

            }
            else
            {
                ShowNotify("~r~You can't call a vehicle you are already in!");
            }
        }


        /// <summary>
        /// Queries station indexes 0..255. Each internal name is passed to a second native, and
        /// entries whose result is the text NULL are dropped. Duplicate internal names keep their
        /// first display name. An OFF entry labelled Radio Off is added if the loop did not already
        /// produce one.
        /// </summary>
        public static Dictionary<string,string> GetRadioStationsNames()
        {
            Dictionary<string, string> stations = new Dictionary<string, string>();
            for (int i = 0; i < 256; i++)
            {
                string radioName = Function.Call<string>(Hash.GET_RADIO_STATION_NAME, i);
                string radioFriendlyName = Function.Call<string>((Hash)0x7B5280EBA9840C72, radioName);
                if (!radioFriendlyName.Equals("NULL"))
                {
                    if (!stations.ContainsKey(radioName)) {
                        stations.Add(radioName, radioFriendlyName);
                    }
                }
            }

            if(!stations.ContainsKey("OFF"))
                stations.Add("OFF", "Radio Off");

            return stations;
        }
        
        /// <summary>
        /// Plays a sound on an entity when sounds are enabled or force is set, and can also play
        /// the key fob animation. The bitwise | evaluates both flags, which for bools gives the
        /// same result as ||.
        /// </summary>
        public static void PlaySoundFromEntity(int soundID, string sound, Entity entity, string soundRef, Ped ped=null, bool animation = false, bool force = false)
        {
            if(EnableSounds | force)
            Function.Call(Hash.PLAY_SOUND_FROM_ENTITY, soundID, sound, entity, soundRef, 1, 0);
            // The animation runs only for an explicitly passed ped on foot. The prop is created
            // once and the held weapon remembered; later calls while the prop still exists only
            // reattach it. Example: two key presses in quick succession create one prop and keep
            // the weapon from the first.
            if(animation && ped != null && ped.CurrentVehicle == null)
            {
                if (FobKey == null)
                {
                    FobKey = World.CreateProp(new Model("lr_prop_carkey_fob"), ped.Position, true, false);
                    CurrentWeaponHash = ped.Weapons.Current.Hash;
                }
                // The prop is attached at the bone index looked up on the ped from a fixed bone
                // id, with zero offset and rotation.
                Function.Call(Hash.ATTACH_ENTITY_TO_ENTITY, FobKey, ped,
                Function.Call<int>(Hash.GET_PED_BONE_INDEX, ped, 28422),
                0f, 0f, 0f, 0f, 0f, 0f, 1, 0, 0, 0, 2, 1);

                ped.Weapons.Select(WeaponHash.Unarmed);
                Function.Call(Hash.REQUEST_ANIM_DICT, "anim@mp_player_intmenu@key_fob@");
                // Spins with Wait(0), yielding each frame, until the animation dictionary reports
                // loaded.
                while (!Function.Call<bool>(Hash.HAS_ANIM_DICT_LOADED, "anim@mp_player_intmenu@key_fob@"))
                {
                    Wait(0);
                }
                // GameLoop checks this same dictionary and clip to decide when to delete the prop
                // and restore the weapon.
                Function.Call(Hash.TASK_PLAY_ANIM, ped, "anim@mp_player_intmenu@key_fob@",
                "fob_click", 8.0F, (-8.0F), -1, 48, 0.0F, 0, 0, 0);
            }
        }

        /// <summary>
        /// Shows a notification when notifications are enabled or force is set, passing blinking
        /// through.
        /// </summary>
        public static void ShowNotify(string msg, bool force = false, bool blinking = false)
        {
            if(EnableNotifications|force)
            Notification.Show(msg, blinking);
        }

        /// <summary>
        /// Gives the ped a drive task to the target that ends within radius. The task starts with
        /// DrivingStyle.Normal, and the requested style is then set on the ped; for called vehicles
        /// GameLoop reapplies style and speed every tick. visible false hides the driver.
        /// </summary>
        public static void DriveVehicleTo(Ped ped, Vehicle vehicle, Vector3 target, 
            float radius, float speed, DrivingStyle style, bool visible)
        {
            ped.IsVisible = visible;
            if(ped.CurrentVehicle != vehicle)
            {
                // The ped is warped into the driver seat only when it is not already in this
                // vehicle.
                ped.Task.WarpIntoVehicle(vehicle, VehicleSeat.Driver);
            }
            ped.Task.DriveTo(vehicle, target, radius, speed, DrivingStyle.Normal);
            ped.DrivingStyle = style;
        }

        /// <summary>
        /// Creates the file if needed, disposing the stream from File.Create at once so the file is
        /// not held open. It then overwrites the file with one header line carrying the version and
        /// the current time, so any earlier content is lost.
        /// </summary>
        public static void CreateLogFile(string file)
        {
            if (!File.Exists(file))
                File.Create(file).Dispose();
            string[] lines = { "Vehicle Control " + VERSION + 
                    " By Robin Hale @" + DateTime.Now.ToString("dddd, dd MMMM yyyy HH:mm:ss")};
            File.WriteAllLines(file, lines);
        }

        /// <summary>
        /// Appends one timestamped line by reading the whole file, deleting and recreating it, then
        /// writing everything back. Example: a 40-line log is read, a 41st line added and all 41
        /// written. The cost grows with the file. A file that does not exist is first created with
        /// a header.
        /// </summary>
        public static void Log(object value)
        {
            if (!File.Exists(LogFile))
                CreateLogFile(LogFile);

            List<string> fileText = File.ReadAllLines(LogFile).ToList();
            fileText.Add(DateTime.Now.ToString("HH:mm:ss") + ":" + value.ToString());
            // ResetLogFile writes a fresh header, which WriteAllLines then replaces with the saved
            // lines plus the new one, so the original header stays and no second header appears.
            ResetLogFile(LogFile);
            File.WriteAllLines(LogFile, fileText);
        }

        /// <summary>
        /// Does nothing when the file does not exist; otherwise it deletes the file and recreates
        /// it holding only a new header line.
        /// </summary>
        public static void ResetLogFile(string file)
        {
            if (File.Exists(file))
            {
                File.Delete(file);
                CreateLogFile(file);
            }
        }

        /// <summary>
        /// Turns identifiers into labels by inserting a space before each uppercase letter, and
        /// before the first digit of a run, after the first character. Whitespace after the first
        /// character is dropped. Examples: ToggleVehicleHood gives Toggle Vehicle Hood, and Seat12
        /// gives Seat 12.
        /// </summary>
        public static string GetSpacedString(object value)
        {
            string str = "";

            Boolean lastcharwasdigit = false;

            char[] characters = value.ToString().ToCharArray();
            for (int i = 0; i < characters.Length; i++)
            {
                if(i != 0)
                {
                    if (!char.IsWhiteSpace(characters[i]))
                    {
                        if (char.IsUpper(characters[i]) || (char.IsDigit(characters[i]) && !lastcharwasdigit))
                        {
                            str = str + " " + characters[i];
                        }
                        else str += characters[i];
                        // Updated only for non-whitespace characters, so a letter ends a digit run
                        // and the next digit gets its own space: A1B2 gives A 1 B 2.
                        lastcharwasdigit = char.IsDigit(characters[i]);
                    }
                }
                else str += characters[i];
            }

            return str;
        }
    }
}
