/*
 * Routes the required Button's click to Select, which raises the inspector event before the
 * OnSelected delegate assigned in code. Unselect only raises the inspector event and can be
 * overridden.
 */
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace MibeNo.UI.Selectables
{
    [RequireComponent(typeof(Button))]
    public class SelectableElement : MonoBehaviour
    {
        [SerializeField]
        private UnityEvent onSelected;
        [SerializeField]
        private UnityEvent onUnselected;
        public Action OnSelected { get; set; }

        private void Awake()
        {
            GetComponent<Button>().onClick.AddListener(Select);
        }

        public void Select()
        {
            onSelected?.Invoke();
            OnSelected?.Invoke();
        }

        public virtual void Unselect()
        {
            onUnselected?.Invoke();
        }
    }
}
