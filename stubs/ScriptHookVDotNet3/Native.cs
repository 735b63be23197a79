// Stand-in for GTA V and ScriptHookVDotNet v3: the game's natives that the mod calls, answered from the world in memory.
using System;
using System.Collections.Generic;
using System.Linq;

namespace GTA.Native
{
    /// <summary>
    /// Imitates the game's natives. Function.Call unwraps each InputArgument and answers a few
    /// hashes by reading or setting fields of the Vehicle or Model passed first. The enum is
    /// numbered in sequence, not by the game's native hashes.
    /// </summary>
    public enum Hash : ulong
    {
        ATTACH_ENTITY_TO_ENTITY = 1,
        DISABLE_ALL_CONTROL_ACTIONS,
        ENABLE_ALL_CONTROL_ACTIONS,
        GET_IS_TASK_ACTIVE,
        GET_IS_VEHICLE_ENGINE_RUNNING,
        GET_PED_BONE_INDEX,
        GET_RADIO_STATION_NAME,
        HAS_ANIM_DICT_LOADED,
        IS_ENTITY_PLAYING_ANIM,
        IS_HORN_ACTIVE,
        IS_THIS_MODEL_A_PLANE,
        PLAY_SOUND_FROM_ENTITY,
        REQUEST_ANIM_DICT,
        SET_MOBILE_RADIO_ENABLED_DURING_GAMEPLAY,
        SET_VEH_RADIO_STATION,
        SET_VEHICLE_ENGINE_ON,
        SET_VEHICLE_INDICATOR_LIGHTS,
        SET_VEHICLE_INTERIORLIGHT,
        SET_VEHICLE_JET_ENGINE_ON,
        SET_VEHICLE_RADIO_LOUD,
        START_VEHICLE_HORN,
        TASK_PLAY_ANIM
    }

    public sealed class InputArgument
    {
        internal readonly object Value;

        InputArgument(object value)
        {
            Value = value;
        }

        public static implicit operator InputArgument(bool value) => new InputArgument(value);
        public static implicit operator InputArgument(int value) => new InputArgument(value);
        public static implicit operator InputArgument(float value) => new InputArgument(value);
        public static implicit operator InputArgument(string value) => new InputArgument(value);
        public static implicit operator InputArgument(Entity value) => new InputArgument(value);
        public static implicit operator InputArgument(Model value) => new InputArgument(value);
    }

    public static class Function
    {
        const Hash GET_LABEL_TEXT = (Hash)0x7B5280EBA9840C72;
        const Hash GET_VEHICLE_NUMBER_PLATE_TEXT = (Hash)0x7CE1CCB9B293020E;

        // A few of the game's radio stations: label, then its text.
        static readonly Dictionary<string, string> RadioStations = new Dictionary<string, string>
        {
            { "RADIO_01_CLASS_ROCK", "Los Santos Rock Radio" },
            { "RADIO_02_POP", "Non-Stop-Pop FM" },
            { "RADIO_03_HIPHOP_NEW", "Radio Los Santos" }
        };

        public static void Call(Hash hash, params InputArgument[] arguments)
        {
            Invoke(hash, arguments);
        }

        public static T Call<T>(Hash hash, params InputArgument[] arguments)
        {
            object result = Invoke(hash, arguments);
            return result == null ? default(T) : (T)result;
        }

        static object Invoke(Hash hash, InputArgument[] arguments)
        {
            object[] a = arguments.Select(argument => argument.Value).ToArray();
            Vehicle vehicle = a.FirstOrDefault() as Vehicle;
            string text;
            switch (hash)
            {
                case Hash.GET_IS_VEHICLE_ENGINE_RUNNING:
                    return vehicle.IsEngineRunning;
                case Hash.SET_VEHICLE_ENGINE_ON:
                case Hash.SET_VEHICLE_JET_ENGINE_ON:
                    vehicle.IsEngineRunning = (bool)a[1];
                    return null;
                case Hash.IS_THIS_MODEL_A_PLANE:
                    return ((Model)a[0]).Kind == ModelKind.Plane;
                case Hash.IS_HORN_ACTIVE:
                    return vehicle.IsHornActive;
                case Hash.START_VEHICLE_HORN:
                    vehicle.IsHornActive = (bool)a[1];
                    return null;
                case Hash.SET_VEHICLE_INDICATOR_LIGHTS:
                    if ((bool)a[1]) vehicle.IsLeftIndicatorLightOn = (bool)a[2];
                    else vehicle.IsRightIndicatorLightOn = (bool)a[2];
                    return null;
                case Hash.SET_VEHICLE_INTERIORLIGHT:
                    vehicle.IsInteriorLightOn = (bool)a[1];
                    return null;
                case Hash.GET_RADIO_STATION_NAME:
                    return RadioStations.Keys.ElementAtOrDefault((int)a[0]);
                case GET_LABEL_TEXT:
                    return a[0] != null && RadioStations.TryGetValue((string)a[0], out text) ? text : "NULL";
                case Hash.SET_VEH_RADIO_STATION:
                    vehicle.RadioStation = (string)a[1];
                    return null;
                case GET_VEHICLE_NUMBER_PLATE_TEXT:
                    return vehicle.NumberPlate;
                case Hash.PLAY_SOUND_FROM_ENTITY:
                    Console.WriteLine("[sound] " + a[1]);
                    return null;
                // This always gives true, whereas the game gives true only after a dictionary
                // requested with REQUEST_ANIM_DICT has loaded.
                case Hash.HAS_ANIM_DICT_LOADED:
                    return true;
                case Hash.IS_ENTITY_PLAYING_ANIM:
                case Hash.GET_IS_TASK_ACTIVE:
                    return false;
                case Hash.GET_PED_BONE_INDEX:
                    return 0;
                // Unlisted natives, such as TASK_PLAY_ANIM or DISABLE_ALL_CONTROL_ACTIONS, do
                // nothing in this stub.
                default:
                    return null;
            }
        }
    }
}
