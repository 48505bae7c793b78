/*
 * Declares a typed save, load and clear context, with Save returning a bool.
 */
namespace NewSaveSystem
{
    public interface ISerializationContext<T> where T : class
    {
        bool Save(T objectToSave);
        T Load();
        void Clear();
    }
}
