/*
 * Normalizes a raw save into a {metadata, content} object stamped with a target version. The
 * version is read from metadata/version, and metadata is rebuilt holding only the target version.
 * Content conversion is handed to the delegate supplied at construction, which receives the source
 * and target versions.
 */
using Newtonsoft.Json.Linq;

namespace NewSaveSystem
{
    public class JsonSaveFileConverter : IJsonSaveFileProcessor
    {
        public delegate JObject ConvertContentMethod(JObject sourceData, int sourceVersion, int targetVersion);
        private readonly ConvertContentMethod convertContent;

        private int CurrentVersion { get; }
        private NewtonsoftJsonUtility.JsonPath<int> VersionPath { get; } = new ("metadata/version");

        public JsonSaveFileConverter(int currentVersion, ConvertContentMethod convertContent)
        {
            this.CurrentVersion = currentVersion;
            this.convertContent = convertContent;
        }
        
        /// Convert to current version.
        public JObject ProcessGameData(JObject sourceGameData)
        {
            return ConvertSave(sourceGameData, CurrentVersion);
        }

        /// Convert to arbitrary version
        public JObject ConvertSave(JObject sourceGameData, int targetVersion)
        {
            // A missing version yields -1, so saves without metadata look older than any real
            // version.
            int sourceVersion = ExtractVersion(sourceGameData);

            // A missing or non-object metadata or content section is treated as empty instead of
            // failing.
            JObject sourceMetadata = (sourceGameData.ContainsKey("metadata") && sourceGameData["metadata"] is JObject)
                ? (JObject)sourceGameData["metadata"]
                : new JObject();
            JObject targetMetadata = ConvertMetadata(sourceMetadata, sourceVersion, targetVersion);
            
            JObject sourceContent = (sourceGameData.ContainsKey("content") && sourceGameData["content"] is JObject)
                ? (JObject)sourceGameData["content"]
                : new JObject();
            JObject targetContent = ConvertContent(sourceContent, sourceVersion, targetVersion);
            
            JObject targetGameData = new JObject();
            targetGameData.Add("metadata", targetMetadata);
            targetGameData.Add("content", targetContent);
            return targetGameData;
        }

        public int ExtractVersion(JObject sourceGameData)
        {
            if (!VersionPath.Exists(sourceGameData)) return -1;

            return VersionPath.GetValue(sourceGameData);
        }

        private JObject ConvertMetadata(JObject sourceMetadata, int sourceVersion, int targetVersion)
        {
            // Source metadata is not copied; only the new version survives conversion.
            JObject targetMetadata = new JObject();
            targetMetadata.Add("version", targetVersion);
            return targetMetadata;
        }

        // Now to the content.
        private JObject ConvertContent(JObject sourceContent, int sourceVersion, int targetVersion)
        {
            return convertContent(sourceContent, sourceVersion, targetVersion);
        }
    }
}
