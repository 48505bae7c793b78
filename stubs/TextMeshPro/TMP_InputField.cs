// Stand-in for TMPro.TMP_InputField (TextMeshPro): the text, checked character by character with
// onValidateInput and cut to characterLimit, shown on the text component and raising its
// OnChangeEvent when it changes. There is no keyboard here: selecting the field (EventSystem)
// starts editing, OnSubmit stands for the Enter key (onSubmit, then onEndEdit) and OnDeselect
// ends editing (onEndEdit if still editing, then onDeselect).
using System;
using System.Text;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace TMPro
{
    public class TMP_InputField : Selectable, ISelectHandler, IDeselectHandler, ISubmitHandler
    {
        /// <summary>
        /// Only IntegerNumber is declared, with the value 1 where the package numbers it 2 after
        /// Standard and Autocorrected, and no property here takes a content type, so only
        /// onValidateInput filters characters.
        /// </summary>
        public enum ContentType
        {
            IntegerNumber = 1
        }

        public delegate char OnValidateInput(string text, int charIndex, char addedChar);

        [Serializable]
        public class SubmitEvent : UnityEvent<string>
        {
        }

        [Serializable]
        public class OnChangeEvent : UnityEvent<string>
        {
        }

        [Serializable]
        public class SelectionEvent : UnityEvent<string>
        {
        }

        [SerializeField] private TMP_Text m_TextComponent;
        [SerializeField] private string m_Text = "";
        [SerializeField] private int m_CharacterLimit;
        [SerializeField] private SubmitEvent m_OnEndEdit = new SubmitEvent();
        [SerializeField] private SubmitEvent m_OnSubmit = new SubmitEvent();
        [SerializeField] private SelectionEvent m_OnDeselect = new SelectionEvent();
        /// <summary>
        /// The package exposes this event as onValueChanged; here there is no such property, so
        /// listeners reach it only through serialized wiring.
        /// </summary>
        [SerializeField] private OnChangeEvent m_OnValueChanged = new OnChangeEvent();
        private bool editing;

        public TMP_Text textComponent
        {
            get => m_TextComponent;
            set => m_TextComponent = value;
        }

        public OnValidateInput onValidateInput { get; set; }

        public int characterLimit
        {
            get => m_CharacterLimit;
            set => m_CharacterLimit = Math.Max(0, value);
        }

        public SubmitEvent onEndEdit
        {
            get => m_OnEndEdit;
            set => m_OnEndEdit = value;
        }

        public SubmitEvent onSubmit
        {
            get => m_OnSubmit;
            set => m_OnSubmit = value;
        }

        public SelectionEvent onDeselect
        {
            get => m_OnDeselect;
            set => m_OnDeselect = value;
        }

        public string text
        {
            get => m_Text;
            set => SetText(value, true);
        }

        public void SetTextWithoutNotify(string input) => SetText(input, false);

        public virtual void OnSelect(BaseEventData eventData)
        {
            if (IsActive() && IsInteractable())
            {
                editing = true;
            }
        }

        public virtual void OnSubmit(BaseEventData eventData)
        {
            if (!IsActive() || !IsInteractable())
            {
                return;
            }
            m_OnSubmit.Invoke(m_Text);
            EndEdit();
        }

        public virtual void OnDeselect(BaseEventData eventData)
        {
            EndEdit();
            m_OnDeselect.Invoke(m_Text);
        }

        private void EndEdit()
        {
            if (!editing)
            {
                return;
            }
            editing = false;
            m_OnEndEdit.Invoke(m_Text);
        }

        private void SetText(string value, bool sendCallback)
        {
            value ??= "";
            string newText;
            if (onValidateInput != null)
            {
                var builder = new StringBuilder();
                foreach (var c in value)
                {
                    if (m_CharacterLimit > 0 && builder.Length >= m_CharacterLimit)
                    {
                        break;
                    }
                    var accepted = onValidateInput(builder.ToString(), builder.Length, c);
                    if (accepted != '\0')
                    {
                        builder.Append(accepted);
                    }
                }
                newText = builder.ToString();
            }
            else
            {
                newText = m_CharacterLimit > 0 && value.Length > m_CharacterLimit ? value.Substring(0, m_CharacterLimit) : value;
            }
            if (newText == m_Text)
            {
                return;
            }
            m_Text = newText;
            if (m_TextComponent != null)
            {
                m_TextComponent.text = newText;
            }
            if (sendCallback)
            {
                m_OnValueChanged.Invoke(newText);
            }
        }
    }
}
