// Stand-in for Steamworks.NET's AppId_t: a Steam application id.
namespace Steamworks
{
    public readonly struct AppId_t
    {
        private readonly uint value;

        public AppId_t(uint value)
        {
            this.value = value;
        }

        public override string ToString() => value.ToString();
    }
}
