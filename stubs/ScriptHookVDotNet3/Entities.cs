// Stand-in for GTA V and ScriptHookVDotNet v3: the peds, vehicles and props of the small world in memory.
using System;
using System.Collections.Generic;
using System.Linq;
using GTA.Math;

namespace GTA
{
    public struct Model
    {
        public Model(int hash) : this(hash.ToString(), ModelKind.None)
        {
        }

        public Model(string name) : this(name, ModelKind.None)
        {
        }

        public Model(string name, ModelKind kind)
        {
            Name = name;
            Kind = kind;
        }

        public string Name { get; }
        public ModelKind Kind { get; }
        /// <summary>
        /// The kind comes only from the constructor, so a Model made from a name or hash alone has
        /// kind None and all three checks are false, whereas ScriptHookVDotNet asks the game about
        /// the model.
        /// </summary>
        public bool IsCar => Kind == ModelKind.Car;
        public bool IsBike => Kind == ModelKind.Bike;
        public bool IsBicycle => Kind == ModelKind.Bicycle;
    }

    public sealed class Blip
    {
        public int Alpha { get; set; } = 255;
        public BlipSprite Sprite { get; set; }
        public string Name { get; set; }
        public BlipColor Color { get; set; }
    }

    public abstract class Entity
    {
        bool exists = true;

        protected Entity(Model model)
        {
            Model = model;
            IsVisible = true;
            World.Entities.Add(this);
        }

        public virtual Vector3 Position { get; set; }
        public float Speed { get; set; }
        /// <summary>
        /// Here IsAlive only tells whether the entity still exists; in ScriptHookVDotNet it is
        /// false for a dead entity, which this world has no way to make.
        /// </summary>
        public bool IsAlive => exists;
        public bool IsPersistent { get; set; }
        public bool IsVisible { get; set; }
        public bool IsPositionFrozen { get; set; }
        public Model Model { get; }
        public Blip AttachedBlip { get; private set; }

        public bool Exists() => exists;

        public void Delete()
        {
            exists = false;
            World.Entities.Remove(this);
        }

        public Blip AddBlip() => AttachedBlip = new Blip();

        // What the game does to the entity in a frame.
        internal virtual void Update()
        {
        }
    }

    public sealed class Prop : Entity
    {
        internal Prop(Model model) : base(model)
        {
        }
    }

    public sealed class Ped : Entity
    {
        Vehicle vehicle;
        internal VehicleSeat Seat;
        internal Func<bool> PendingTask;

        internal Ped(Model model) : base(model)
        {
            Task = new PedTasks(this);
        }

        public override Vector3 Position
        {
            get { return CurrentVehicle != null ? CurrentVehicle.Position : base.Position; }
            set { if (CurrentVehicle != null) CurrentVehicle.Position = value; else base.Position = value; }
        }

        public Vehicle CurrentVehicle => vehicle != null && vehicle.Exists() ? vehicle : null;
        public Vehicle LastVehicle { get; private set; }
        public bool IsOnFoot => CurrentVehicle == null;
        public PedTasks Task { get; }
        public WeaponCollection Weapons { get; } = new WeaponCollection();
        public float DrivingSpeed { get; set; }
        public DrivingStyle DrivingStyle { get; set; }

        public bool IsInVehicle(Vehicle vehicle) => vehicle != null && CurrentVehicle == vehicle;

        // Seats the ped, or takes it out where the vehicle stands when vehicle is null.
        internal void SitIn(Vehicle vehicle, VehicleSeat seat)
        {
            if (CurrentVehicle != null) base.Position = CurrentVehicle.Position;
            this.vehicle = vehicle;
            Seat = seat;
            if (vehicle != null) LastVehicle = vehicle;
        }

        internal override void Update()
        {
            if (PendingTask != null && PendingTask()) PendingTask = null;
        }
    }

    // A ped's tasks: all but a warp take effect in the frames after they are asked for, as the game's do.
    public sealed class PedTasks
    {
        readonly Ped ped;

        internal PedTasks(Ped ped)
        {
            this.ped = ped;
        }

        public void EnterVehicle(Vehicle vehicle, VehicleSeat seat)
        {
            ped.PendingTask = () =>
            {
                VehicleSeat? free = seat == VehicleSeat.Any ? vehicle.FreeSeatAfter(VehicleSeat.RightRear)
                    : vehicle.GetPedOnSeat(seat) == null ? seat : (VehicleSeat?)null;
                if (free != null && vehicle.Exists()) ped.SitIn(vehicle, free.Value);
                return true;
            };
        }

        public void LeaveVehicle()
        {
            ped.PendingTask = () =>
            {
                ped.SitIn(null, ped.Seat);
                return true;
            };
        }

        public void ShuffleToNextVehicleSeat(Vehicle vehicle)
        {
            ped.PendingTask = () =>
            {
                VehicleSeat? free = vehicle.FreeSeatAfter(ped.Seat);
                if (free != null && ped.IsInVehicle(vehicle)) ped.Seat = free.Value;
                return true;
            };
        }

        public void WarpIntoVehicle(Vehicle vehicle, VehicleSeat seat)
        {
            ped.PendingTask = null;
            ped.SitIn(vehicle, seat);
        }

        public void ClearAll()
        {
            ped.PendingTask = null;
        }

        // Each frame moves the vehicle toward the target by speed times the frame time, until it is within radius.
        public void DriveTo(Vehicle vehicle, Vector3 target, float radius, float speed, DrivingStyle style)
        {
            ped.PendingTask = () =>
            {
                float distance = vehicle.Position.DistanceTo(target);
                if (distance <= radius || !ped.IsInVehicle(vehicle))
                {
                    vehicle.Speed = 0;
                    return true;
                }
                // The vehicle moves in a straight line and style is ignored, unlike the game's
                // driving task, which follows the roads. With speed 20 each frame covers 2 units;
                // once the distance is below that, part is 1 and the vehicle lands on the target,
                // then stops on the next frame.
                float part = System.Math.Min(speed * ScriptHost.FrameTime, distance) / distance;
                Vector3 from = vehicle.Position;
                vehicle.Position = new Vector3(from.X + (target.X - from.X) * part, from.Y + (target.Y - from.Y) * part, from.Z + (target.Z - from.Z) * part);
                vehicle.Speed = speed;
                return false;
            };
        }
    }

    public sealed class Weapon
    {
        public WeaponHash Hash { get; internal set; }
    }

    public sealed class WeaponCollection
    {
        public Weapon Current { get; } = new Weapon();

        public void Select(WeaponHash hash)
        {
            Current.Hash = hash;
        }
    }

    public sealed class VehicleDoor
    {
        public bool IsOpen { get; private set; }
        public bool IsBroken { get; internal set; }

        public void Open() => IsOpen = true;

        /// <summary>
        /// loose and instantly are ignored, here and in Close: the door counts as open or shut at
        /// once, where the game swings it unless told to be instant.
        /// </summary>
        public void Open(bool loose, bool instantly) => IsOpen = true;

        public void Close(bool instantly) => IsOpen = false;
    }

    public sealed class VehicleDoorCollection
    {
        readonly VehicleDoor[] doors = Enum.GetValues(typeof(VehicleDoorIndex)).Cast<object>().Select(index => new VehicleDoor()).ToArray();

        public VehicleDoor this[VehicleDoorIndex index] => doors[(int)index];
    }

    public sealed class VehicleWindow
    {
        public bool IsRolledDown { get; private set; }
        public bool IsIntact { get; internal set; } = true;

        public void RollDown() => IsRolledDown = true;

        public void RollUp() => IsRolledDown = false;

        public void Repair() => IsIntact = true;
    }

    public sealed class VehicleWindowCollection
    {
        readonly VehicleWindow[] windows = Enum.GetValues(typeof(VehicleWindowIndex)).Cast<object>().Select(index => new VehicleWindow()).ToArray();

        public VehicleWindow this[VehicleWindowIndex index] => windows[(int)index];
    }

    public sealed class VehicleModCollection
    {
        internal bool NeonLightsFitted;
        readonly HashSet<VehicleNeonLight> neonLightsOn = new HashSet<VehicleNeonLight>();

        public bool HasNeonLight(VehicleNeonLight light) => NeonLightsFitted;

        public bool IsNeonLightsOn(VehicleNeonLight light) => neonLightsOn.Contains(light);

        public void SetNeonLightsOn(VehicleNeonLight light, bool on)
        {
            if (!NeonLightsFitted) return;
            if (on) neonLightsOn.Add(light);
            else neonLightsOn.Remove(light);
        }
    }

    public sealed class Vehicle : Entity
    {
        bool isAlarmSet;

        internal Vehicle(Model model, string displayName, string numberPlate) : base(model)
        {
            DisplayName = displayName;
            NumberPlate = numberPlate;
        }

        public string DisplayName { get; }
        public string NumberPlate { get; }
        public Ped Driver => GetPedOnSeat(VehicleSeat.Driver);
        public bool IsEngineRunning { get; set; }
        public bool AreLightsOn { get; set; }
        public bool AreHighBeamsOn { get; set; }
        public bool AreBrakeLightsOn { get; set; }
        public bool IsHandbrakeForcedOn { get; set; }
        public bool IsLeftIndicatorLightOn { get; internal set; }
        public bool IsRightIndicatorLightOn { get; internal set; }
        public bool IsInteriorLightOn { get; internal set; }
        public bool IsHornActive { get; internal set; }
        public VehicleLockStatus LockStatus { get; set; }
        public bool IsConvertible { get; internal set; }
        public VehicleRoofState RoofState { get; set; }
        public bool IsAlarmSounding { get; private set; }
        public bool HasSiren { get; internal set; }
        public bool IsSirenActive { get; set; }
        public bool IsRadioEnabled { get; set; }
        public string RadioStation { get; internal set; }
        public VehicleDoorCollection Doors { get; } = new VehicleDoorCollection();
        public VehicleWindowCollection Windows { get; } = new VehicleWindowCollection();
        public VehicleModCollection Mods { get; } = new VehicleModCollection();

        public bool IsAlarmSet
        {
            get { return isAlarmSet; }
            set { isAlarmSet = value; IsAlarmSounding &= value; }
        }

        public void StartAlarm() => IsAlarmSounding = isAlarmSet;

        public Ped CreatePedOnSeat(VehicleSeat seat, Model model)
        {
            Ped ped = new Ped(model);
            ped.SitIn(this, seat);
            return ped;
        }

        internal Ped GetPedOnSeat(VehicleSeat seat) => World.Entities.OfType<Ped>().FirstOrDefault(ped => ped.IsInVehicle(this) && ped.Seat == seat);

        // The first free seat after the given one, going round the four seats from the driver's.
        internal VehicleSeat? FreeSeatAfter(VehicleSeat seat)
        {
            for (int i = 1; i <= 4; i++)
            {
                VehicleSeat next = (VehicleSeat)(((int)seat + 1 + i) % 4 - 1);
                if (GetPedOnSeat(next) == null) return next;
            }
            return null;
        }

        internal override void Update()
        {
            // A roof that is opening or closing finishes in the next frame here, where the game
            // takes the length of its roof animation.
            if (RoofState == VehicleRoofState.Opening) RoofState = VehicleRoofState.Opened;
            else if (RoofState == VehicleRoofState.Closing) RoofState = VehicleRoofState.Closed;
        }
    }
}
