// Stand-in for UnityEngine.Localization.Tables.StringTable (Unity Localization): the game's string
// tables are not here, so the string database never holds one; the type names what it would list.
namespace UnityEngine.Localization.Tables
{
    public class StringTable : ScriptableObject
    {
        [SerializeField]
        private string tableCollectionName = "";

        public string TableCollectionName => tableCollectionName;
    }
}
