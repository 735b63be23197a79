// Stand-in for GTA V and ScriptHookVDotNet v3: positions, and the game's screen printed on standard output.
using System;
using System.Text.RegularExpressions;

namespace GTA.Math
{
    public struct Vector3
    {
        public float X;
        public float Y;
        public float Z;

        public Vector3(float x, float y, float z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        public float DistanceTo(Vector3 position)
        {
            float x = position.X - X, y = position.Y - Y, z = position.Z - Z;
            return (float)System.Math.Sqrt(x * x + y * y + z * z);
        }

        public static bool operator ==(Vector3 left, Vector3 right) => left.X == right.X && left.Y == right.Y && left.Z == right.Z;

        public static bool operator !=(Vector3 left, Vector3 right) => !(left == right);

        public override bool Equals(object obj) => obj is Vector3 && (Vector3)obj == this;

        public override int GetHashCode() => X.GetHashCode() ^ Y.GetHashCode() ^ Z.GetHashCode();

        /// <summary>
        /// Prints (x, y, z) with at most one decimal, e.g. (2, 0, 0) or (1.5, 30, 0);
        /// ScriptHookVDotNet's Vector3 prints X:, Y: and Z: labels instead.
        /// </summary>
        public override string ToString() => "(" + X.ToString("0.#") + ", " + Y.ToString("0.#") + ", " + Z.ToString("0.#") + ")";
    }
}

namespace GTA.UI
{
    public enum Font { ChaletLondon }

    public static class Notification
    {
        public static void Show(string message, bool blinking = false)
        {
            Console.WriteLine("[notification] " + Screen.Plain(message));
        }
    }

    public static class Screen
    {
        public static void ShowSubtitle(string message, int duration)
        {
            Console.WriteLine("[subtitle] " + Plain(message));
        }

        // The game's ~x~ colour codes, which a console can't show.
        internal static string Plain(string text) => Regex.Replace(text, "~.~", "");
    }
}
