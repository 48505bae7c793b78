// Stand-in for Steamworks.NET's Callback<T>: a registration for a Steam callback. Steam is absent, so
// no callback is ever dispatched and the handler is never called.
namespace Steamworks
{
    public sealed class Callback<T>
    {
        public delegate void DispatchDelegate(T param);

        private Callback()
        {
        }

        public static Callback<T> Create(DispatchDelegate func)
        {
            return new Callback<T>();
        }
    }
}
