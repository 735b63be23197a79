/*
 * Keeps a wanted state for one game vehicle and pushes it onto that vehicle each time Update runs.
 * The wanted state covers engine, handbrake, horn, windows, lock, indicator and interior lights.
 * Callers set the public flags or call the open/close helpers. Update checks that the vehicle
 * still exists, runs the per-part methods in a fixed order, then copies the resulting flags into
 * ReferenceContainer values. The per-part methods test the IsAlive and Exists fields, not the live
 * vehicle, so they depend on the constructor or Update having set those. Several branches read the
 * static Engine members to tell whether the player has just left this vehicle.
 */
using System;
using GTA;
using GTA.Math;
using GTA.Native;

namespace VehicleControl
{
    public class VehicleState : IDisposable
    {
        /// <summary>
        /// The game vehicle this state drives; Dispose sets it to null, after which Update marks
        /// the state as neither alive nor existing.
        /// </summary>
        public Vehicle vehicle;

        /// <summary>
        /// Set only by OpenAllDoors and CloseAllDoors; it records the last call and is not read
        /// back from the doors.
        /// </summary>
        public bool AllDoorsOpen = false;
        /// <summary>
        /// Update refreshes this from IsLocked, so it counts every status IsLocked treats as
        /// locked, not just Locked.
        /// </summary>
        public ReferenceContainer<bool> VehicleLockedReference = new ReferenceContainer<bool>(false);

        private bool isEngineRunning = false;
        public ReferenceContainer<bool> IsEngineRunningReference = new ReferenceContainer<bool>(false);
        public bool IsEngineRunning
        {
            get
            {
                return isEngineRunning;
            }
            set
            {
                // Writing the property, even with the same value, arms UpdateVehicleEngine:
                // IsEngineStateSet stays true from then on, and IsEngineStateUpdated asks for one
                // native engine write that is cleared once applied.
                IsEngineStateSet = true;
                isEngineRunning = value;
                IsEngineStateUpdated = true;
                
            }
        }
        public bool IsEngineStateSet = false;
        public bool IsEngineStateUpdated = false;
        public bool HandbrakeOn = false;
        public ReferenceContainer<bool> HandbrakeOnReference = new ReferenceContainer<bool>(false);

        public bool IsAlive = false;
        public bool Exists = false;

        /// <summary>
        /// One wanted open/closed flag per VehicleWindowIndex value, indexed by the enum's integer
        /// value; true means rolled down. UpdateVehicleWindows enforces these on every update.
        /// </summary>
        public bool[] Windows = new bool[Enum.GetValues(typeof(VehicleWindowIndex)).Length];
        public bool IsConvertible = false;

        /// <summary>
        /// While true, UpdateVehicleHorn restarts the horn whenever the game reports it silent, so
        /// the horn keeps sounding until this is cleared.
        /// </summary>
        public bool HornActive = false;

        /// <summary>
        /// Set when IsCalled goes from true to false; nothing in this class clears it.
        /// </summary>
        public bool WasCalled = false;

        public bool HazardLightsEnabled = false;
        public bool LeftLightSignalEnabled = false;
        public bool RightLightSignalEnabled = false;
        public bool InteriorLightEnabled = false;

        public ReferenceContainer<bool> HazardLightsEnabledReference = new ReferenceContainer<bool>(false);
        public ReferenceContainer<bool> LeftLightSignalEnabledReference = new ReferenceContainer<bool>(false);
        public ReferenceContainer<bool> RightLightSignalEnabledReference = new ReferenceContainer<bool>(false);
        public ReferenceContainer<bool> InteriorLightEnabledReference = new ReferenceContainer<bool>(false);

        /// <summary>
        /// Latches for the automatic engine-off on exit: AutoEngineOff stops it from firing again
        /// while the player stays out, and is cleared once the player is back in this vehicle.
        /// </summary>
        public bool WasEngineAffectedByAutoEngineOn = false;
        public bool WasEngineAffectedByAutoEngineOff = false;

        /// <summary>
        /// Starts at (-1,-1,-1); any assignment through the property raises CallLocationChanged.
        /// </summary>
        private Vector3 calledLocation = new Vector3(-1, -1, -1);
        public Vector3 CalledLocation
        {
            get
            {
                return calledLocation;
            }
            set
            {
                calledLocation = value;
                CallLocationChanged = true;
            }
        }

        /// <summary>
        /// Marks a lock applied by the automatic relock, so UpdateVehicleLockState may undo it once
        /// the vehicle is left.
        /// </summary>
        public bool VehicleLockedWhileDriverIn = false;

        /// <summary>
        /// Low-beam and high-beam states saved when horn flashing began; TurnOnVehicleLights
        /// restores them when flashing stops.
        /// </summary>
        public Tuple<bool, bool> OldLightsState = new Tuple<bool, bool>(false, false);
        public bool FlashVehicleLights = false;

        public bool CallLocationChanged = false;
        private bool isCalled = false;
        public bool IsCalled
        {
            get
            {
                return isCalled;
            }
            set
            {
                // Only a true-to-false change sets WasCalled. Every assignment clears
                // CallLocationChanged, so a location set before calling is treated as already
                // seen.
                if (isCalled && !value) WasCalled = true;
                isCalled = value;
                CallLocationChanged = false;
            }
        }

        public bool disposed = false;
        public VehicleState(Vehicle vehicle)
        {
            this.vehicle = vehicle;

            // IsAlive and Exists start false and become true only when a live, existing vehicle is
            // given.
            if (vehicle != null && vehicle.IsAlive && vehicle.Exists())
            {
                IsAlive = true;
                Exists = true;

            }
        }

        public void Update(bool CanControlEngine = false, bool CanRepairWindows = false, bool TurnOnLightsOnVehicleHorn = false)
        {
            // The order matters for the copied flags: the engine step may switch IsEngineRunning
            // off, and that new value is what reaches IsEngineRunningReference below.
            if (vehicle != null && vehicle.IsAlive && vehicle.Exists())
            {
                UpdateVehicleHandBrake();
                UpdateVehicleEngine(CanControlEngine);
                UpdateVehicleHorn(TurnOnLightsOnVehicleHorn);
                UpdateVehicleWindows(CanRepairWindows);
                UpdateVehicleLockState();
                UpdateLights();

                IsAlive = true;
                IsEngineRunningReference.Value = IsEngineRunning;
                HandbrakeOnReference.Value = HandbrakeOn;
                VehicleLockedReference.Value = IsLocked();
                HazardLightsEnabledReference.Value = HazardLightsEnabled;
                InteriorLightEnabledReference.Value = InteriorLightEnabled;
                RightLightSignalEnabledReference.Value = RightLightSignalEnabled;
                LeftLightSignalEnabledReference.Value = LeftLightSignalEnabled;
            }
            else
            {
                IsAlive = false;
                Exists = false;
            }
        }

        public void UpdateVehicleLockState()
        {
            // Acts only when this vehicle is the player's last vehicle but not the one the player
            // is in now, meaning the player has left it.
            if (IsAlive && Exists)
            {
                if (Engine.GamePlayer != null && Engine.playerLastVehicle != null && Engine.playerLastVehicle.Exists() && Engine.playerLastVehicle.IsAlive && Engine.playerLastVehicle == vehicle && vehicle != Engine.playerVehicle)
                {
                    if (vehicle.LockStatus == VehicleLockStatus.Locked)
                    {
                        // Unlocks only when the lock came from the StickPlayerInside branch; locks
                        // set in any other way are left alone.
                        if (VehicleLockedWhileDriverIn)
                        {
                            VehicleLockedWhileDriverIn = false;
                            vehicle.LockStatus = VehicleLockStatus.Unlocked;
                        }
                    }
                    else if (vehicle.LockStatus == VehicleLockStatus.StickPlayerInside)
                    {
                        // Turns the stick-inside lock into a plain lock when the player leaves, if
                        // Engine.UnlockVehicleAutomaticly allows it.
                        if (Engine.UnlockVehicleAutomaticly)
                        {
                            vehicle.LockStatus = VehicleLockStatus.Locked;
                            VehicleLockedWhileDriverIn = Engine.playerVehicle == vehicle;

                        }
                    }
                    else if (vehicle.LockStatus == VehicleLockStatus.Unlocked)
                    {
                        VehicleLockedWhileDriverIn = false;
                    }
                }
            }
        }

        public void UpdateVehicleHorn(bool TurnOnLightsOnVehicleHorn = false)
        {
            if (IsAlive && Exists)
            {
                // Reads the game's horn state live. HornActive is the wanted state, so the lights
                // follow either one.
                bool now = Function.Call<bool>(Hash.IS_HORN_ACTIVE, vehicle);

                if (TurnOnLightsOnVehicleHorn)
                {
                    // Flashing stops only when both the game horn and HornActive are off. It
                    // starts when either is on, so a forced horn also flashes.
                    if (FlashVehicleLights)
                    {
                        if (!now && !HornActive)
                        {
                            TurnOnVehicleLights(false);
                        }
                    }
                    else
                    {
                        if (now || HornActive)
                        {
                            TurnOnVehicleLights(true);
                        }
                    }
                }

                if (!now && HornActive)
                {
                    Function.Call(Hash.START_VEHICLE_HORN, vehicle, true);
                }
            }
        }

        public void TurnOnVehicleLights(bool flash)
        {
            // Uses the non-short-circuit &, which gives the same result here. Only the first start
            // saves the light state, so repeated calls while flashing never save the forced-on
            // lights over the real ones.
            if (!FlashVehicleLights & flash)
            {
                bool lightsOn = vehicle.AreLightsOn;
                bool highbeamsOn = vehicle.AreHighBeamsOn;

                FlashVehicleLights = true;

                OldLightsState = new Tuple<bool, bool>(lightsOn, highbeamsOn);

                vehicle.AreLightsOn = true;
                vehicle.AreHighBeamsOn = true;
            }
            else if (!flash && FlashVehicleLights)
            {
                FlashVehicleLights = false;
                vehicle.AreLightsOn = OldLightsState.Item1;
                vehicle.AreHighBeamsOn = OldLightsState.Item2;
            }
        }

        public void UpdateVehicleWindows(bool repair = false)
        {
            if (IsAlive && Exists)
            {
                // Rolls every window to its flag on each call, which undoes any change made
                // outside this class. With repair true, broken windows are also fixed.
                foreach (VehicleWindowIndex window in Enum.GetValues(typeof(VehicleWindowIndex)))
                {
                    if (Windows[(int)window]) vehicle.Windows[window].RollDown();
                    else vehicle.Windows[window].RollUp();

                    if (repair && !vehicle.Windows[window].IsIntact) vehicle.Windows[window].Repair();
                }
            }
        }

        public void UpdateVehicleEngine(bool update = false)
        {
            // Does nothing until IsEngineRunning has been assigned at least once and the caller
            // passes true.
            if (IsAlive && Exists && IsEngineStateSet && update)
            {
                // On the first update after the player leaves, the wanted engine state is switched
                // off if Engine.EngineAutoOff is set. The AutoEngineOff latch stops this from
                // repeating until the player is back in this vehicle.
                if (Engine.GamePlayer != null && Engine.playerLastVehicle != null && Engine.playerLastVehicle.Exists() && Engine.playerLastVehicle.IsAlive && Engine.playerLastVehicle == vehicle && vehicle != Engine.playerVehicle && !WasEngineAffectedByAutoEngineOff)
                {
                    WasEngineAffectedByAutoEngineOn = false;
                    if (Engine.EngineAutoOff)
                    {
                        IsEngineRunning = false;
                        WasEngineAffectedByAutoEngineOff = true;
                    }
                }
                if (vehicle == Engine.playerVehicle)
                {
                    WasEngineAffectedByAutoEngineOff = false;
                }

                // The engine state the game reports now, compared below with the wanted state.
                bool was = Function.Call<bool>(Hash.GET_IS_VEHICLE_ENGINE_RUNNING, vehicle);

                // A moving vehicle whose engine should be off is forced off on every update,
                // through the jet-engine native for planes and the regular one otherwise.
                if (vehicle.Speed > 0 && !IsEngineRunning)
                {
                    bool isPlane = Function.Call<bool>(Hash.IS_THIS_MODEL_A_PLANE, vehicle.Model);
                    if (isPlane) Function.Call(Hash.SET_VEHICLE_JET_ENGINE_ON, vehicle, IsEngineRunning);
                    else Function.Call(Hash.SET_VEHICLE_ENGINE_ON, vehicle, IsEngineRunning, false, true);
                }
                else
                {
                    bool isTaskActive = Function.Call<bool>(Hash.GET_IS_TASK_ACTIVE, Engine.GamePlayer, 2);
                    // The direct property write is used when this is the player's last vehicle and
                    // either the player is out of it or the game task checked above is active, and
                    // only if the game state differs from the wanted one. The | evaluates both
                    // sides.
                    if (Engine.playerLastVehicle != null && Engine.playerLastVehicle == vehicle && (Engine.playerLastVehicle != Engine.playerVehicle | isTaskActive) && was != IsEngineRunning)
                    {
                        vehicle.IsEngineRunning = IsEngineRunning;
                        vehicle.IsEngineRunning = IsEngineRunning;
                    }
                    else
                    {
                        // In other cases the wanted state is written through the native once per
                        // change. The last argument is the one ResetEngine fills from noAutoTurn.
                        if (IsEngineStateUpdated)
                        {
                            bool isPlane = Function.Call<bool>(Hash.IS_THIS_MODEL_A_PLANE, vehicle.Model);
                            if (isPlane) Function.Call(Hash.SET_VEHICLE_JET_ENGINE_ON, vehicle, IsEngineRunning);
                            else Function.Call(Hash.SET_VEHICLE_ENGINE_ON, vehicle, IsEngineRunning, false, true);

                            Engine.Log("Vehicle Engine State Chaning");
                            IsEngineStateUpdated = false;
                        }
                    }
                }
            }
        }

        public void ResetEngine(bool noAutoTurn = false)
        {
            // Writes back the engine's current running state, only changing the final native
            // argument to noAutoTurn. The vehicle is used without the existence check.
            bool was = Function.Call<bool>(Hash.GET_IS_VEHICLE_ENGINE_RUNNING, vehicle);
            Function.Call(Hash.SET_VEHICLE_ENGINE_ON, vehicle, was, false, noAutoTurn);
        }

        public void UpdateLights()
        {
            if (IsAlive && Exists)
            {
                Function.Call(Hash.SET_VEHICLE_INTERIORLIGHT, vehicle, InteriorLightEnabled);

                // Hazards override the single indicators without changing LeftLightSignalEnabled
                // or RightLightSignalEnabled, so those come back when hazards are switched off.
                // The second argument picks the side: true goes with the left flag, false with the
                // right.
                if (HazardLightsEnabled)
                {
                    Function.Call(Hash.SET_VEHICLE_INDICATOR_LIGHTS, vehicle, true, true);
                    Function.Call(Hash.SET_VEHICLE_INDICATOR_LIGHTS, vehicle, false, true);
                }
                else
                {
                    Function.Call(Hash.SET_VEHICLE_INDICATOR_LIGHTS, vehicle, true, LeftLightSignalEnabled);
                    Function.Call(Hash.SET_VEHICLE_INDICATOR_LIGHTS, vehicle, false, RightLightSignalEnabled);
                }
            }
        }

        public void UpdateVehicleHandBrake()
        {
            // Writes only when HandbrakeOn is true. With it false, nothing is written here and the
            // forced handbrake keeps whatever value it last had.
            if (HandbrakeOn && IsAlive && Exists) vehicle.IsHandbrakeForcedOn = HandbrakeOn;
        }

        public bool OpenAllDoors()
        {
            if (IsAlive && Exists)
            {
                // A locked vehicle keeps its doors shut unless Engine.CanOpenDoorsOnVehicleLock
                // allows it. The result is false then, and also when the vehicle is gone.
                if (!IsLocked() || Engine.CanOpenDoorsOnVehicleLock)
                {
                    foreach (VehicleDoorIndex door in Enum.GetValues(typeof(VehicleDoorIndex)))
                    {
                        vehicle.Doors[door].Open();
                    }

                    AllDoorsOpen = true;

                    return true;
                }
                else
                {
                    return false;
                }
            }
            else return false;
        }

        public bool IsLocked()
        {
            // Five lock statuses count as locked, StickPlayerInside among them. Any other status,
            // such as Unlocked, gives false.
            return (vehicle.LockStatus == VehicleLockStatus.Locked || vehicle.LockStatus == VehicleLockStatus.CanBeBrokenInto ||
                vehicle.LockStatus == VehicleLockStatus.CanBeBrokenIntoPersist || vehicle.LockStatus == VehicleLockStatus.LockedForPlayer)
                || vehicle.LockStatus == VehicleLockStatus.StickPlayerInside;
        }

        public bool CloseAllDoors()
        {
            if (IsAlive && Exists)
            {
                foreach (VehicleDoorIndex door in Enum.GetValues(typeof(VehicleDoorIndex)))
                {
                    vehicle.Doors[door].Close(false);
                }

                AllDoorsOpen = false;

                return true;
            }
            else return false;
        }

        public bool AllWindowsOpen()
        {
            // Checks only the wanted flags, not the game windows. It is true only when every entry
            // is true.
            foreach (bool wind in Windows)
            {
                if (!wind) return false;
            }

            return true;
        }

        public bool OpenAllWindows()
        {
            if (IsAlive && Exists)
            {
                // Rolls the windows at once and records the flags, so the next
                // UpdateVehicleWindows keeps them down. CloseAllWindows does the same with the
                // windows rolled up.
                foreach (VehicleWindowIndex window in Enum.GetValues(typeof(VehicleWindowIndex)))
                {
                    vehicle.Windows[window].RollDown();
                    Windows[(int)window] = true;
                }

                return true;
            }
            else return false;
        }

        public bool CloseAllWindows()
        {
            if (IsAlive && Exists)
            {
                foreach (VehicleWindowIndex window in Enum.GetValues(typeof(VehicleWindowIndex)))
                {
                    vehicle.Windows[window].RollUp();
                    Windows[(int)window] = false;
                }

                return true;
            }
            else return false;
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        // Dispose() calls Dispose(true)
        protected virtual void Dispose(bool disposing)
        {
            // Guarded by disposed, so later calls do nothing. Only the vehicle reference is
            // dropped; the game vehicle itself is left as it is.
            if (disposed) return;

            if (disposing)
            {
                // Free any other managed objects here.
                vehicle = null;
            }

            disposed = true;
        }
    }
}
