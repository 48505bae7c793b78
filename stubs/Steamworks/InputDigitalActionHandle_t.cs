// Stand-in for Steamworks.NET's InputDigitalActionHandle_t (Steam Input): the handle of a digital (button) action. With Steam
// absent every handle the game gets is the empty one (0); handles compare by value.
using System;

namespace Steamworks
{
    public readonly struct InputDigitalActionHandle_t : IEquatable<InputDigitalActionHandle_t>
    {
        private readonly ulong value;

        public bool Equals(InputDigitalActionHandle_t other) => value == other.value;

        public override bool Equals(object obj) => obj is InputDigitalActionHandle_t other && Equals(other);

        public override int GetHashCode() => value.GetHashCode();

        public override string ToString() => value.ToString();
    }
}
