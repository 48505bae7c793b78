// Stand-in for UnityEngine.Localization.Tables.TableEntryReference (Unity Localization): names an
// entry of a string table by its key; a string converts to it.
using System;

namespace UnityEngine.Localization.Tables
{
    [Serializable]
    public struct TableEntryReference
    {
        [SerializeField]
        private string m_Key;

        public string Key => m_Key ?? "";

        internal bool IsEmpty => string.IsNullOrEmpty(m_Key);

        public static implicit operator TableEntryReference(string key) => new TableEntryReference { m_Key = key };

        public override string ToString() => Key;
    }
}
