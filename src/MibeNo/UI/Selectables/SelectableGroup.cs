/*
 * Makes a list of elements act as one exclusive choice. When an element raises OnSelected, every
 * other listed element is unselected, Selected is set to it and the group's OnSelected callback
 * fires. Listed elements are subscribed in Awake, and Add subscribes elements added later.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace MibeNo.UI.Selectables
{
    public class SelectableGroup : MonoBehaviour
    {
        [SerializeField] private List<SelectableElement> selectables;

        /// <summary>
        /// Null until an element first raises OnSelected.
        /// </summary>
        public SelectableElement Selected { get; private set; }
        public Action OnSelected { get; set; }
        
        protected virtual void Awake()
        {
            foreach (SelectableElement selectable in selectables)
            {
                // Subscriptions for listed elements are made once in Awake; elements added later
                // through Add subscribe there.
                selectable.OnSelected += () => OnSelectableSelected(selectable);
            }
        }

        private void OnSelectableSelected(SelectableElement selectedSelectable)
        {
            // Others are unselected before Selected changes and before the group callback runs, so
            // listeners already see the final state.
            UnselectOthers(selectedSelectable);
            Selected = selectedSelectable;
            OnSelected?.Invoke();
        }

        private void UnselectOthers(SelectableElement selectedSelectable)
        {
            foreach (SelectableElement selectable in selectables)
            {
                if (selectable == selectedSelectable)
                {
                    continue;
                }
                
                selectable.Unselect();
            }
        }
        
        public void Add(SelectableElement selectable)
        {
            selectables.Add(selectable);
            selectable.OnSelected += () => OnSelectableSelected(selectable);
        }

        public void Remove(SelectableElement selectable)
        {
            selectables.Remove(selectable);
        }
    }
}
