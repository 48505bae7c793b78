// Stand-in for Steamworks.NET's InputHandle_t (Steam Input): the handle of a connected controller. With Steam
// absent every handle the game gets is the empty one (0); handles compare by value.
using System;

namespace Steamworks
{
    public readonly struct InputHandle_t : IEquatable<InputHandle_t>
    {
        private readonly ulong value;

        public bool Equals(InputHandle_t other) => value == other.value;

        public override bool Equals(object obj) => obj is InputHandle_t other && Equals(other);

        public override int GetHashCode() => value.GetHashCode();

        public override string ToString() => value.ToString();
    }
}
