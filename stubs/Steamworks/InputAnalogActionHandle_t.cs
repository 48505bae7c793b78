// Stand-in for Steamworks.NET's InputAnalogActionHandle_t (Steam Input): the handle of an analog (stick) action. With Steam
// absent every handle the game gets is the empty one (0); handles compare by value.
using System;

namespace Steamworks
{
    public readonly struct InputAnalogActionHandle_t : IEquatable<InputAnalogActionHandle_t>
    {
        private readonly ulong value;

        public bool Equals(InputAnalogActionHandle_t other) => value == other.value;

        public override bool Equals(object obj) => obj is InputAnalogActionHandle_t other && Equals(other);

        public override int GetHashCode() => value.GetHashCode();

        public override string ToString() => value.ToString();
    }
}
