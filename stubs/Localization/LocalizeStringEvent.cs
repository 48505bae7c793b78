// Stand-in for UnityEngine.Localization.Components.LocalizeStringEvent (Unity Localization): while
// enabled it listens to its LocalizedString and raises OnUpdateString with the text when enabled,
// when given another string, and whenever the string changes.
using System;
using UnityEngine.Events;

namespace UnityEngine.Localization.Components
{
    /// <summary>
    /// Unlike the Localization package's component, this stub has no RefreshString, SetTable or
    /// SetEntry of its own.
    /// </summary>
    public class LocalizeStringEvent : MonoBehaviour
    {
        [SerializeField]
        private LocalizedString m_StringReference = new LocalizedString();

        [SerializeField]
        private UnityEvent<string> m_UpdateString = new UnityEvent<string>();

        [NonSerialized]
        private LocalizedString listenedString;

        public LocalizedString StringReference
        {
            get => m_StringReference;
            set
            {
                StopListening();
                m_StringReference = value;
                if (isActiveAndEnabled)
                {
                    StartListening();
                }
            }
        }

        public UnityEvent<string> OnUpdateString
        {
            get => m_UpdateString;
            set => m_UpdateString = value;
        }

        private void OnEnable() => StartListening();

        private void OnDisable() => StopListening();

        private void StartListening()
        {
            if (m_StringReference == null || listenedString != null)
            {
                return;
            }
            listenedString = m_StringReference;
            listenedString.StringChanged += UpdateString;
        }

        private void StopListening()
        {
            if (listenedString == null)
            {
                return;
            }
            listenedString.StringChanged -= UpdateString;
            listenedString = null;
        }

        private void UpdateString(string value) => m_UpdateString?.Invoke(value);
    }
}
