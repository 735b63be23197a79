/*
 * Keeps a shared, capped list of VehicleState wrappers ordered by recency: AddVehicle appends a
 * new vehicle or moves a known one to the end, and UpdateVehicles updates each vehicle that still
 * exists, disposes and drops those that don't, then removes entries from the front until the cap
 * is met. The query methods filter the list by the IsCalled or WasCalled flags or look up the
 * entry for one vehicle, comparing vehicles with ==. Dispose empties the list and sets it to null;
 * AddVehicle recreates it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GTA;
using GTA.Math;
using GTA.Native;
using NativeUI;


namespace VehicleControl
{
    public class VehicleManager : IDisposable
    {
        /// <summary>
        /// Static, so all instances and static methods share one list; index 0 holds the entry
        /// added or re-added longest ago.
        /// </summary>
        public static List<VehicleState> ManagedVehicles = new List<VehicleState>();

		public bool disposed = false;

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposed)
                return;

            if (disposing)
            {
                // Clean up managed resources here
                ManagedVehicles.Clear();
                ManagedVehicles = null;
            }

            disposed = true;
        }

        public static List<VehicleState> GetCalledVehicles()
        {
            List<VehicleState> list = new List<VehicleState>();
            foreach (VehicleState state in ManagedVehicles.ToList())
            {
                if (state.IsCalled)
                    list.Add(state);
            }
            return list;
        }
        public static List<GTA.Vehicle> GetCalledVehicles2()
        {
            List<GTA.Vehicle> list = new List<GTA.Vehicle>();
            foreach (VehicleState state in ManagedVehicles.ToList())
            {
                if (state.IsCalled)
                    list.Add(state.vehicle);
            }
            return list;
        }

        public static List<VehicleState> GetWasCalledVehicles()
        {
            List<VehicleState> list = new List<VehicleState>();
            foreach (VehicleState state in ManagedVehicles.ToList())
            {
                if (state.WasCalled)
                    list.Add(state);
            }
            return list;
        }

        public static List<GTA.Vehicle> GetWasCalledVehicles2()
        {
            List<GTA.Vehicle> list = new List<GTA.Vehicle>();
            foreach (VehicleState state in ManagedVehicles.ToList())
            {
                if (state.WasCalled)
                    list.Add(state.vehicle);
            }
            return list;
        }

        /// <summary>
        /// Returns the WasCalled flag of the first matching entry, or false when the vehicle is not
        /// managed.
        /// </summary>
        public static bool WasVehicleCalled(GTA.Vehicle vehicle)
        {
            foreach (VehicleState state in ManagedVehicles.ToList())
            {
                if (state.vehicle == vehicle)
                    return state.WasCalled;
            }
            return false;
        }

        /// <summary>
        /// For an unmanaged vehicle this returns a fresh VehicleState that is not added to
        /// ManagedVehicles, so changes to it are not tracked.
        /// </summary>
        public static VehicleState GetVehicleState(GTA.Vehicle vehicle)
        {
            foreach (VehicleState state in ManagedVehicles.ToList())
            {
                if (state.vehicle == vehicle)
                    return state;
            }
            return new VehicleState(vehicle);
        }

        /// <summary>
        /// With sorted true the copy is newest first, otherwise oldest first; e.g. a list [A,B,C]
        /// gives [C,B,A] when sorted.
        /// </summary>
        public static List<VehicleState> GetVehicles(bool sorted)
        {
            List<VehicleState> vehicles = new List<VehicleState>();
            if (sorted)
            {
                for (int i = ManagedVehicles.ToList().Count - 1; i >= 0; i--)
                {
                    vehicles.Add(ManagedVehicles[i]);
                }
            }
            else
            {
                foreach (VehicleState state in ManagedVehicles.ToList())
                {
                    vehicles.Add(state);
                }
            }
            return vehicles;
        }

        public static void AddVehicle(GTA.Vehicle vehicle)
        {
            if (ManagedVehicles == null) ManagedVehicles = new List<VehicleState>();

            // A vehicle already present keeps its existing state but moves to the end, so it
            // becomes the last to be trimmed by UpdateVehicles.
            if (!IsVehicleFound(vehicle))
                ManagedVehicles.Add(new VehicleState(vehicle));
            else
            {
                VehicleState state = ManagedVehicles[GetVehicleIndex(vehicle)];

                ManagedVehicles.RemoveAt(GetVehicleIndex(vehicle));
                ManagedVehicles.Add(state);
            }

        }

        public static void RemoveVehicle(Vehicle vehicle)
        {
            int index = GetVehicleIndex(vehicle);

            if (index == -1)
                return;

            VehicleState state = ManagedVehicles[index];

            ManagedVehicles.Remove(state);

            state.Dispose();
        }

        /// <summary>
        /// The flags after the cap are passed unchanged to each state's Update.
        /// </summary>
        public static void UpdateVehicles(int MaxManagedVehicles = 5, bool CanControlEngine = false, bool CanRepairWindows = false, bool TurnOnLightsOnVehicleHorn = false)
        {
            foreach (VehicleState state in ManagedVehicles.ToList())
            {
                if (state.vehicle.Exists())
                {
                    state.Update(CanControlEngine, CanRepairWindows, TurnOnLightsOnVehicleHorn);
                }
                else
                {
                    // A vehicle that no longer exists in the game is dropped and its state
                    // disposed instead of updated.
                    ManagedVehicles.Remove(state);
                    state.Dispose();
                }
            }
            if (ManagedVehicles.ToList().Count > MaxManagedVehicles)
            {
                // Trims from index 0, the oldest entries; e.g. with the default cap of 5 and 7
                // entries, the first two are removed and disposed.
                while (ManagedVehicles.Count() > MaxManagedVehicles)
                    RemoveVehicle(ManagedVehicles[0].vehicle);
            }
        }

        /// <summary>
        /// Position of the first entry whose vehicle == the argument, or -1 when absent;
        /// RemoveVehicle treats -1 as nothing to remove.
        /// </summary>
        public static int GetVehicleIndex(GTA.Vehicle vehicle)
        {
            int index = 0;

            foreach (VehicleState state in ManagedVehicles.ToList())
            {
                if (state.vehicle == vehicle)
                    return index;
                index++;
            }

            return -1;
        }

        public static bool IsVehicleFound(GTA.Vehicle vehicle)
        {
            foreach (VehicleState state in ManagedVehicles.ToList())
            {
                if (state.vehicle == vehicle)
                    return true;
            }
            return false;
        }
    }
}
