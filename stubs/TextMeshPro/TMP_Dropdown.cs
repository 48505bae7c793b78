// Stand-in for TMPro.TMP_Dropdown (TextMeshPro, with the game's additions: OnShow, OnHide,
// IsExpanded, SelectNext/SelectPrevious/ConfirmSelected, UseBuiltInNavigation, DropdownItem.Index).
// Holds its options and value; setting the value raises onValueChanged and shows the option on
// the caption. Show copies the template into an open list with an item per option and selects
// the current one through the EventSystem; picking an item (its toggle) or ConfirmSelected sets
// the value and closes the list.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace TMPro
{
    /// <summary>
    /// Unlike the package's dropdown, this one handles no click, submit or cancel event, so it
    /// opens only through Show and closes only through Hide, OnDisable, a chosen item or
    /// ConfirmSelected.
    /// </summary>
    public class TMP_Dropdown : Selectable
    {
        /// <summary>
        /// The package's item selects itself when the pointer enters it and closes the list on
        /// cancel; this one handles neither, so hovering does not highlight an item and cancel does
        /// not close the list here.
        /// </summary>
        public class DropdownItem : MonoBehaviour
        {
            [SerializeField] private TMP_Text m_Text;
            [SerializeField] private Toggle m_Toggle;

            public int Index { get; internal set; }

            internal TMP_Text text => m_Text;

            internal Toggle toggle => m_Toggle;
        }

        [Serializable]
        public class OptionData
        {
            [SerializeField] private string m_Text;

            public OptionData()
            {
            }

            public OptionData(string text)
            {
                m_Text = text;
            }

            public string text
            {
                get => m_Text;
                set => m_Text = value;
            }
        }

        [Serializable]
        public class DropdownEvent : UnityEvent<int>
        {
        }

        [SerializeField] private RectTransform m_Template;
        [SerializeField] private TMP_Text m_CaptionText;
        [SerializeField] private TMP_Text m_ItemText;
        [SerializeField] private int m_Value;
        [SerializeField] private List<OptionData> m_Options = new List<OptionData>();
        [SerializeField] private DropdownEvent m_OnValueChanged = new DropdownEvent();
        private readonly List<DropdownItem> items = new List<DropdownItem>();
        private GameObject list;
        private int highlighted;

        public event Action OnShow;

        public event Action OnHide;

        public TMP_Text captionText
        {
            get => m_CaptionText;
            set => m_CaptionText = value;
        }

        public TMP_Text itemText
        {
            get => m_ItemText;
            set => m_ItemText = value;
        }

        public List<OptionData> options
        {
            get => m_Options;
            set
            {
                m_Options = value ?? new List<OptionData>();
                RefreshShownValue();
            }
        }

        public DropdownEvent onValueChanged
        {
            get => m_OnValueChanged;
            set => m_OnValueChanged = value;
        }

        public int value
        {
            get => m_Value;
            set => SetValue(value, true);
        }

        // Whether the engine's own navigation moves between the open list's items; the game turns
        // it off and drives the list with SelectNext, SelectPrevious and ConfirmSelected.
        public bool UseBuiltInNavigation { get; set; } = true;

        public bool IsExpanded { get; private set; }

        private void RefreshShownValue()
        {
            if (m_CaptionText != null)
            {
                m_CaptionText.text = m_Value >= 0 && m_Value < m_Options.Count ? m_Options[m_Value].text ?? "" : "";
            }
        }

        public void Show()
        {
            if (IsExpanded || !IsActive() || !IsInteractable())
            {
                return;
            }
            IsExpanded = true;
            highlighted = Mathf.Clamp(m_Value, 0, Mathf.Max(0, m_Options.Count - 1));
            // No blocker is put behind the list and the list is not faded in, so a click outside
            // it does not close it as it does in the package.
            BuildList();
            OnShow?.Invoke();
            SelectHighlighted();
        }

        public void Hide()
        {
            if (!IsExpanded)
            {
                return;
            }
            IsExpanded = false;
            items.Clear();
            if (list != null)
            {
                // The list is destroyed at once, where the package fades it out and destroys it
                // after a delay.
                Destroy(list);
                list = null;
            }
            Select();
            OnHide?.Invoke();
        }

        public void SelectNext() => MoveHighlight(1);

        public void SelectPrevious() => MoveHighlight(-1);

        public void ConfirmSelected()
        {
            if (!IsExpanded)
            {
                return;
            }
            value = highlighted;
            Hide();
        }

        protected override void Awake()
        {
            base.Awake();
            if (m_Template != null)
            {
                m_Template.gameObject.SetActive(false);
            }
        }

        protected override void OnDisable()
        {
            Hide();
            base.OnDisable();
        }

        private void SetValue(int input, bool sendCallback)
        {
            if (m_Options.Count == 0)
            {
                return;
            }
            var newValue = Mathf.Clamp(input, 0, m_Options.Count - 1);
            if (newValue == m_Value)
            {
                return;
            }
            m_Value = newValue;
            RefreshShownValue();
            if (sendCallback)
            {
                m_OnValueChanged.Invoke(m_Value);
            }
        }

        private void BuildList()
        {
            if (m_Template == null)
            {
                return;
            }
            list = Instantiate(m_Template.gameObject, transform, false);
            list.name = "Dropdown List";
            list.SetActive(true);
            var itemTemplate = list.GetComponentInChildren<DropdownItem>(true);
            if (itemTemplate == null)
            {
                return;
            }
            for (var i = 0; i < m_Options.Count; i++)
            {
                var itemObject = Instantiate(itemTemplate.gameObject, itemTemplate.transform.parent, false);
                itemObject.name = "Item " + i + ": " + m_Options[i].text;
                itemObject.SetActive(true);
                var item = itemObject.GetComponent<DropdownItem>();
                item.Index = i;
                if (item.text != null)
                {
                    item.text.text = m_Options[i].text;
                }
                if (item.toggle != null)
                {
                    var index = i;
                    item.toggle.SetIsOnWithoutNotify(i == m_Value);
                    item.toggle.onValueChanged.AddListener(_ => OnSelectItem(index));
                }
                items.Add(item);
            }
            itemTemplate.gameObject.SetActive(false);
        }

        private void OnSelectItem(int index)
        {
            if (!IsExpanded)
            {
                return;
            }
            value = index;
            Hide();
        }

        private void MoveHighlight(int step)
        {
            if (!IsExpanded || m_Options.Count == 0)
            {
                return;
            }
            highlighted = Mathf.Clamp(highlighted + step, 0, m_Options.Count - 1);
            SelectHighlighted();
        }

        private void SelectHighlighted()
        {
            if (highlighted < items.Count && EventSystem.current != null)
            {
                EventSystem.current.SetSelectedGameObject(items[highlighted].gameObject);
            }
        }
    }
}
