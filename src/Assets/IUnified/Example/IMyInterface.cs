/*
 * Declares an example contract with a read-only string property and a parameterless method.
 */
namespace Assets.IUnified.Example
{
    public interface IMyInterface
    {
        string StringProperty { get; }
        void Method();
    }
}
