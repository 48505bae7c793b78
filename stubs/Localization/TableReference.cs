// Stand-in for UnityEngine.Localization.Tables.TableReference (Unity Localization): names a string
// table collection; a string converts to it.
using System;

namespace UnityEngine.Localization.Tables
{
    [Serializable]
    public struct TableReference
    {
        [SerializeField]
        private string m_TableCollectionName;

        public string TableCollectionName => m_TableCollectionName ?? "";

        internal bool IsEmpty => string.IsNullOrEmpty(m_TableCollectionName);

        public static implicit operator TableReference(string tableCollectionName) =>
            new TableReference { m_TableCollectionName = tableCollectionName };

        public override string ToString() => TableCollectionName;
    }
}
