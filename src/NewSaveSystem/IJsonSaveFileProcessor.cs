/*
 * Declares a save file processing step that turns source game data JSON into a result object.
 */
using Newtonsoft.Json.Linq;

namespace NewSaveSystem
{
    public interface IJsonSaveFileProcessor
    {
        JObject ProcessGameData(JObject sourceGameData);
    }
}
