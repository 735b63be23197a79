/*
 * Checks the mod's building blocks on their own, without running Engine: the sectioned settings
 * file, the multi-key MultiComplex, EventTrigger's named handlers, VehicleState's lock test and
 * the name helpers. Each test that touches a file works on a fresh temporary path, which Dispose
 * deletes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using GTA;
using GTA.Math;
using Xunit;

namespace VehicleControl.Tests
{
    public class RuleTests : IDisposable
    {
        /// <summary>
        /// GetTempFileName creates an empty file, so SectionScript starts from an existing file
        /// with no sections.
        /// </summary>
        readonly string path = Path.GetTempFileName();

        public void Dispose() => File.Delete(path);

        [Fact]
        public void SectionScriptWritesSectionsAndReadsThemBack()
        {
            SectionScript file = new SectionScript(path);
            Assert.Equal("5", file.GetValueCreate("[A]", "Max", "5"));
            // GetValueCreate writes the default only when the key is missing, so this second call
            // with 7 still returns the stored 5.
            Assert.Equal("5", file.GetValueCreate("[A]", "Max", "7"));
            file.SetValue("[A]", "Max", 9);
            file.SetValue("[B]", "Name", "two words");
            file.SetValue("[B]", "Style", DrivingStyle.Rushed);
            file.SetValue("[B]", "Speed", "fast");
            file.SetValue("[B]", "Brace", "a}");
            Assert.Equal(new[] { "[A]", "[B]" }, file.GetAllSections());

            // A second instance reads what the first wrote, and each value is parsed back to the
            // type of the default passed in.
            SectionScript read = new SectionScript(path);
            Assert.Equal(9, read.GetValue("[A]", "Max", 0));
            Assert.Equal("two words", read.GetValue("[B]", "Name", ""));
            Assert.Equal(DrivingStyle.Rushed, read.GetValue("[B]", "Style", DrivingStyle.Normal));
            Assert.Equal("a}", read.GetValue("[B]", "Brace", ""));
            // A stored value that does not parse to the default's type gives the default: fast is
            // neither a number nor a DrivingStyle name.
            Assert.Equal(50, read.GetValue("[B]", "Speed", 50));
            Assert.Equal(DrivingStyle.Normal, read.GetValue("[B]", "Speed", DrivingStyle.Normal));
            // The removal made through one instance is seen by the other, which reads the same
            // file.
            read.RemoveValue("[A]", "Max");
            Assert.False(file.DoesIndexExist("[A]", "Max"));
        }

        [Fact]
        public void SectionScriptEncryptsWithAPasswordAndDecrypts()
        {
            SectionScript file = new SectionScript(path);
            file.SetValue("[A]", "Key", "secret");
            file.Encrypt("password");
            Assert.DoesNotContain("secret", File.ReadAllText(path));
            // After a wrong password the file is still readable with the right one, as the next
            // line checks.
            file.Decrypt("wrong");
            Assert.Equal("secret", new SectionScript(path, "password").GetValue("[A]", "Key", ""));
            file.Decrypt("password");
            // Once decrypted, the entry is back in plain key, space, value form.
            Assert.Contains("Key secret", File.ReadAllText(path));
        }

        [Fact]
        public void MultiComplexRoundTripsChecksAndComparesIgnoringOrder()
        {
            MultiComplex<int> keys = MultiComplex<int>.FromString("17 84");
            Assert.Equal("17 84", keys.ToString());
            // Tokens are separated by spaces; one that does not parse, x here, is dropped, and a
            // blank string gives an empty set.
            Assert.Equal("17 84", MultiComplex<int>.FromString("17 x 84").ToString());
            Assert.True(MultiComplex<int>.FromString(" ").IsEmpty());
            Assert.Equal("Hood Trunk", MultiComplex<VehicleDoorIndex>.FromString("Hood Trunk").ToString());
            // Equality ignores order but not count, and the hash code agrees with it, or the
            // HashSet lookup of the reversed pair would fail.
            Assert.True(keys.Equals(new MultiComplex<int>(84, 17)));
            Assert.Contains(new MultiComplex<int>(84, 17), new HashSet<MultiComplex<int>> { keys });
            Assert.False(keys.Equals(new MultiComplex<int>(84)));
            // Check passes when every member is among the given keys, extra keys allowed; 84 alone
            // misses 17, and an empty MultiComplex matches nothing.
            Assert.True(keys.Check(84, 17, 5));
            Assert.False(keys.Check(84));
            Assert.False(new MultiComplex<int>().Check(84));
        }

        [Fact]
        public void EventTriggerCallsOnlyRegisteredHandlers()
        {
            EventTrigger trigger = new EventTrigger();
            object received = null;
            trigger.RegisterEventHandler("AddKeys", args => received = args);
            // Call returns whether a handler was found and passes its argument through; after
            // UnregisterEventHandler, and for a name never registered, it returns false.
            Assert.True(trigger.Call("AddKeys", 84));
            Assert.Equal(84, received);
            trigger.UnregisterEventHandler("AddKeys");
            Assert.False(trigger.Call("AddKeys", 85));
            Assert.False(trigger.Call("SaveKeys"));
        }

        [Fact]
        public void VehicleStateIsLockedForEveryStatusButUnlocked()
        {
            // NewWorld clears the static game and world state other tests may have left behind.
            ScriptHost.NewWorld();
            VehicleState state = new VehicleState(ScriptHost.CreateVehicle("Elegy", "NEON 01", new Vector3(0, 0, 0)));
            foreach (VehicleLockStatus status in Enum.GetValues(typeof(VehicleLockStatus)))
            {
                state.vehicle.LockStatus = status;
                // All six lock states are tried, and only Unlocked counts as not locked.
                Assert.Equal(status != VehicleLockStatus.Unlocked, state.IsLocked());
            }
        }

        [Fact]
        public void ControlNamesAndSpacedStrings()
        {
            // 201 is FrontendAccept and 191 is FrontendRdown in the Control enum; 999 matches no
            // control and gives None.
            Assert.Equal("A", ControllerKeyNames.GetControlName(201));
            Assert.Equal("NA", ControllerKeyNames.GetControlName(191));
            Assert.Equal("None", ControllerKeyNames.GetControlName(999));
            Assert.Equal("Front Left Door", Engine.GetSpacedString(VehicleDoorIndex.FrontLeftDoor));
            // A space goes before each capital and before a run of digits, which stays whole:
            // Window12B becomes Window 12 B.
            Assert.Equal("Window 12 B", Engine.GetSpacedString("Window12B"));
        }
    }
}
