// Stand-in for GTA V and ScriptHookVDotNet v3: the enums the mod names, with the values it relies on.
namespace GTA
{
    public enum Control
    {
        MoveUpDown = 31,
        FrontendDown = 187,
        FrontendUp = 188,
        FrontendLeft = 189,
        FrontendRight = 190,
        FrontendRdown = 191,
        FrontendRup = 192,
        FrontendRleft = 193,
        FrontendRright = 194,
        FrontendAxisX = 195,
        FrontendAxisY = 196,
        FrontendRightAxisX = 197,
        FrontendRightAxisY = 198,
        FrontendPause = 199,
        FrontendPauseAlternate = 200,
        FrontendAccept = 201,
        FrontendCancel = 202,
        FrontendX = 203,
        FrontendY = 204,
        FrontendLb = 205,
        FrontendRb = 206,
        FrontendLt = 207,
        FrontendRt = 208,
        FrontendLs = 209,
        FrontendRs = 210,
        FrontendSelect = 217
    }

    public enum InputMethod { MouseAndKeyboard, GamePad }

    public enum WindowTitle { FMMC_KEY_TIP10 }

    // The seats of a vehicle, Driver first; Any asks for a free one.
    public enum VehicleSeat { Any = -2, Driver = -1, Passenger = 0, LeftRear = 1, RightRear = 2 }

    public enum VehicleDoorIndex { FrontLeftDoor, FrontRightDoor, BackLeftDoor, BackRightDoor, Hood, Trunk }

    public enum VehicleWindowIndex { FrontLeftWindow, FrontRightWindow, BackLeftWindow, BackRightWindow }

    public enum VehicleNeonLight { Left, Right, Front, Back }

    public enum VehicleLockStatus { Unlocked, Locked, LockedForPlayer, StickPlayerInside, CanBeBrokenInto, CanBeBrokenIntoPersist }

    public enum VehicleRoofState { Closed, Opening, Opened, Closing }

    public enum DrivingStyle { Normal, IgnoreLights, SometimesOvertakeTraffic, Rushed, AvoidTraffic, AvoidTrafficExtremely }

    public enum WeaponHash { Unarmed }

    public enum BlipSprite { PersonalVehicleCar, PersonalVehicleBike }

    public enum BlipColor { Red }

    // What a model is, as the game knows it of its models; the host gives it to the vehicles it creates.
    public enum ModelKind { None, Car, Bike, Bicycle, Plane }
}

namespace GTA.NaturalMotion
{
    // The mod imports this namespace and uses nothing in it.
    public static class Euphoria
    {
    }
}
