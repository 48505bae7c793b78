/*
 * Enumerates serialization methods: Prefs or File.
 */
namespace MibeNo.Serialization
{
    public enum SerializationMethod
    {
        Prefs,
        File
    }
}
