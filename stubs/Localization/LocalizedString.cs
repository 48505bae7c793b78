// Stand-in for UnityEngine.Localization.LocalizedString (Unity Localization). The game's string
// tables are not here, so the text of an entry is its key, with SmartFormat-style placeholders
// ({Name}, {0}) filled from the string's variables and the given arguments where the key has any.
// StringChanged gives the text to a listener when it subscribes, and again when a variable or the
// selected locale changes.
using System;
using System.Collections.Generic;
using UnityEngine.Localization.Settings;
using UnityEngine.Localization.SmartFormat.PersistentVariables;
using UnityEngine.Localization.Tables;

namespace UnityEngine.Localization
{
    [Serializable]
    public class LocalizedString
    {
        [SerializeField]
        private TableReference m_TableReference;

        [SerializeField]
        private TableEntryReference m_TableEntryReference;

        [SerializeField]
        private List<NamedVariable> m_LocalVariables = new List<NamedVariable>();

        [NonSerialized]
        private List<ChangeHandler> handlers;

        [NonSerialized]
        private HashSet<IVariableValueChanged> watchedVariables;

        public LocalizedString()
        {
        }

        public LocalizedString(TableReference tableReference, TableEntryReference entryReference)
        {
            m_TableReference = tableReference;
            m_TableEntryReference = entryReference;
        }

        public delegate void ChangeHandler(string value);

        public TableReference TableReference
        {
            get => m_TableReference;
            set => m_TableReference = value;
        }

        public TableEntryReference TableEntryReference
        {
            get => m_TableEntryReference;
            set => m_TableEntryReference = value;
        }

        public bool IsEmpty => m_TableReference.IsEmpty || m_TableEntryReference.IsEmpty;

        // Subscribing gives the current text at once (nothing while the reference is empty).
        public event ChangeHandler StringChanged
        {
            // Here the new handler gets the text at once, during the subscription. The real class
            // hands it over when the table operation completes, which may come later.
            add
            {
                if (value == null)
                {
                    return;
                }
                handlers ??= new List<ChangeHandler>();
                if (handlers.Count == 0)
                {
                    LocalizationSettings.SelectedLocaleChanged += OnSelectedLocaleChanged;
                }
                handlers.Add(value);
                WatchVariables();
                if (!IsEmpty)
                {
                    value(GetLocalizedString());
                }
            }
            remove
            {
                if (handlers == null || !handlers.Remove(value))
                {
                    return;
                }
                if (handlers.Count == 0)
                {
                    LocalizationSettings.SelectedLocaleChanged -= OnSelectedLocaleChanged;
                }
            }
        }

        public void Add(string name, IVariable variable)
        {
            if (string.IsNullOrEmpty(name))
            {
                throw new ArgumentException("A variable needs a name.", nameof(name));
            }
            if (m_LocalVariables.Exists(x => x.name == name))
            {
                throw new ArgumentException($"A variable named {name} is already in this string.", nameof(name));
            }
            m_LocalVariables.Add(new NamedVariable { name = name, variable = variable });
            WatchVariables();
            RefreshString();
        }

        public string GetLocalizedString() => GetLocalizedString(null);

        public string GetLocalizedString(params object[] arguments)
        {
            if (IsEmpty)
            {
                return "";
            }
            // Here the text is the entry's key with its placeholders filled in. The real class
            // formats the entry found in the selected locale's string table, so the two differ
            // wherever the key is not the translation.
            return PlaceholderFormatter.Format(m_TableEntryReference.Key, m_LocalVariables, arguments);
        }

        // Gives the text again to every listener.
        public bool RefreshString()
        {
            if (handlers == null || handlers.Count == 0 || IsEmpty)
            {
                return false;
            }
            var text = GetLocalizedString();
            foreach (var handler in handlers.ToArray())
            {
                try
                {
                    handler(text);
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }
            return true;
        }

        public override string ToString() => $"{m_TableReference.TableCollectionName}/{m_TableEntryReference.Key}";

        private void OnSelectedLocaleChanged(Locale locale) => RefreshString();

        // Variables that came with a copy of the string are watched once it is used.
        private void WatchVariables()
        {
            watchedVariables ??= new HashSet<IVariableValueChanged>();
            foreach (var named in m_LocalVariables)
            {
                if (named.variable is IVariableValueChanged changing && watchedVariables.Add(changing))
                {
                    changing.ValueChanged += OnVariableChanged;
                }
            }
        }

        private void OnVariableChanged(IVariable variable) => RefreshString();

        [Serializable]
        internal class NamedVariable
        {
            [SerializeField]
            internal string name;

            [SerializeReference]
            internal IVariable variable;
        }
    }
}
