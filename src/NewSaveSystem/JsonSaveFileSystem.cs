/*
 * Connects one save file to typed game data through a JSON document shaped {metadata, content}.
 * Load reads and parses the file, runs it through the processor and keeps the result as gameData,
 * then hands its content object to the deserializer. Save lets the serializer write into that same
 * kept content object and writes the whole document back. Because of this shared state, Load must
 * run before Save on each instance. The non-generic JsonSaveFileSystem wraps the generic one with
 * object as the type argument.
 */
using System;
using Newtonsoft.Json.Linq;

namespace NewSaveSystem
{
    public class JsonSaveFileSystem
    {
        private readonly JsonSaveFileSystem<object> parametrizedJsonSaveFileSystem;

        public JsonSaveFileSystem(
            string directory, 
            string fileName, 
            Action<JObject> serializeContent,
            Action<JObject> deserializeContent,
            IJsonSaveFileProcessor processor
            )
        {
            // The inner serializer ignores the saved object and the inner deserializer always
            // returns null, so callers of this wrapper work only on the JObject.
            parametrizedJsonSaveFileSystem = new JsonSaveFileSystem<object>(
                                                                            directory,
                                                                            fileName,
                                                                            (jObject, _) => serializeContent(jObject),
                                                                            (jObject) =>
                                                                            {
                                                                                deserializeContent(jObject);
                                                                                return null;
                                                                            },
                                                                            processor
                                                                            );
        }

        public void Save()
        {
            parametrizedJsonSaveFileSystem.Save(null);
        }

        public void Load()
        {
            parametrizedJsonSaveFileSystem.Load();
        }

        public void Clear()
        {
            parametrizedJsonSaveFileSystem.Clear();
        }

        public static void Clear(string directory, string fileName)
        {
            JsonSaveFileSystem<object>.Clear(directory, fileName);
        }

        public string GetSaveAsString()
        {
            return parametrizedJsonSaveFileSystem.GetSaveAsString();
        }
    }

    public class JsonSaveFileSystem<TSavedObject>
    {
        public IJsonSaveFileProcessor processor { get; }
        private readonly Action<JObject, TSavedObject> serializeContent;
        private readonly Func<JObject, TSavedObject> deserializeContent;
        
        private ISerializationContext<string> serializationContext;
        
        // What got deserialized
        private JObject gameData;

        public JsonSaveFileSystem(
            string directory,
            string fileName,
            Action<JObject, TSavedObject> serializeContent,
            Func<JObject, TSavedObject> deserializeContent, 
            IJsonSaveFileProcessor processor
            )
        {
            this.serializationContext = CreateSerializationContext(directory, fileName);
            
            this.serializeContent = serializeContent;
            this.deserializeContent = deserializeContent;
            this.processor = processor;
        }

        private static TextFileSerializationContext CreateSerializationContext(string directory, string fileName)
        {
            return new TextFileSerializationContext(directory, $"{fileName}.json");
        }

        public void Save(TSavedObject objectToSave)
        {
            // Requires an earlier Load, because gameData is only assigned there; the serializer
            // edits its content object in place before the whole document is saved.
            serializeContent((JObject)gameData["content"], objectToSave);
            serializationContext.Save(GetSaveAsString());
        }

        public TSavedObject Load(bool clean = false)
        {
            // The file is read even when clean is set, and its text is then ignored.
            string saveRaw = serializationContext.Load();

            JObject sourceGameData;
            if (clean)
            {
                sourceGameData = new JObject();
            }
            else
            {
                // Unparsable text becomes an empty object, which the processor then treats as a
                // save with no version.
                try
                {
                    sourceGameData = JObject.Parse(saveRaw);
                }
                catch
                {
                    sourceGameData = new JObject();
                }
            }
            
            JObject processedGameData = ProcessGameData(sourceGameData);

            // Kept so that a later Save and GetSaveAsString work on the converted document rather
            // than the raw file.
            gameData = processedGameData;

            // Assumes the processor returned an object whose content key holds a JObject, as
            // JsonSaveFileConverter always does.
            return deserializeContent((JObject)gameData["content"]);
        }

        public void Clear()
        {
            serializationContext.Clear();
        }

        public static void Clear(string directory, string fileName)
        {
            // Builds a throwaway context for the same path, so a file can be cleared without an
            // instance.
            var serializationContext = CreateSerializationContext(directory, fileName);
            serializationContext.Clear();
        }

        //
        // Common
        //

        private JObject ProcessGameData(JObject sourceGameData)
        {
            return processor.ProcessGameData(sourceGameData);
        }

        public string GetSaveAsString()
        {
            return Utils.GetJObjectAsPrettyString(gameData);
        }
    }

    public static class Utils
    {
        public static string GetJObjectAsPrettyString(JObject jObject)
        {
            // A null document, such as one from before any Load, prints as the text null.
            if (jObject == null) return "null";

            // Invariant culture keeps number formatting independent of the machine's locale;
            // output is indented by four spaces.
            using var stringWriter = new System.IO.StringWriter(System.Globalization.CultureInfo.InvariantCulture);
            var jsonTextWriter = new Newtonsoft.Json.JsonTextWriter(stringWriter);
            jsonTextWriter.Formatting = Newtonsoft.Json.Formatting.Indented;
            jsonTextWriter.Indentation = 4;
            jObject.WriteTo(jsonTextWriter);
            return stringWriter.ToString();
        }
    }
}
