// Stand-in for Steamworks.NET's InputActionSetHandle_t (Steam Input): the handle of an action set or action set layer. With Steam
// absent every handle the game gets is the empty one (0); handles compare by value.
using System;

namespace Steamworks
{
    public readonly struct InputActionSetHandle_t : IEquatable<InputActionSetHandle_t>
    {
        private readonly ulong value;

        public bool Equals(InputActionSetHandle_t other) => value == other.value;

        public override bool Equals(object obj) => obj is InputActionSetHandle_t other && Equals(other);

        public override int GetHashCode() => value.GetHashCode();

        public override string ToString() => value.ToString();

        public static bool operator ==(InputActionSetHandle_t a, InputActionSetHandle_t b) => a.value == b.value;

        public static bool operator !=(InputActionSetHandle_t a, InputActionSetHandle_t b) => a.value != b.value;
    }
}
