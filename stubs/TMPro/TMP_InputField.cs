// Stand-in for TMPro (TextMeshPro): input field and dropdown, with their values and events.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace TMPro
{
    public class TMP_InputField : Selectable, ISelectHandler, IDeselectHandler
    {
        public class OnChangeEvent : UnityEvent<string>
        {
        }

        public class SubmitEvent : UnityEvent<string>
        {
        }

        public class SelectionEvent : UnityEvent<string>
        {
        }

        [SerializeField] private string m_Text = "";

        public OnChangeEvent onValueChanged = new OnChangeEvent();
        public SubmitEvent onEndEdit = new SubmitEvent();
        public SelectionEvent onSelect = new SelectionEvent();

        [NonSerialized] private int caret;
        [NonSerialized] private int selectionFocus;
        [NonSerialized] private bool focused;

        public bool isFocused => focused;

        public string text
        {
            get => m_Text;
            set => SetText(value, true);
        }

        public int caretPosition
        {
            get => caret;
            set => caret = Mathf.Clamp(value, 0, m_Text.Length);
        }

        public int selectionFocusPosition
        {
            get => selectionFocus;
            set => selectionFocus = Mathf.Clamp(value, 0, m_Text.Length);
        }

        public void SetTextWithoutNotify(string input) => SetText(input, false);

        private void SetText(string input, bool notify)
        {
            input ??= "";
            if (input == m_Text)
                return;
            m_Text = input;
            caret = Mathf.Min(caret, m_Text.Length);
            selectionFocus = Mathf.Min(selectionFocus, m_Text.Length);
            if (notify)
                onValueChanged.Invoke(m_Text);
        }

        /// <summary>
        /// Focus is set at once in this stub; TextMeshPro's input field only marks itself for
        /// activation, and isFocused turns true on its next update.
        /// </summary>
        public void ActivateInputField()
        {
            if (IsActive() && IsInteractable())
                focused = true;
        }

        /// <summary>
        /// Empty in this stub, unlike TextMeshPro's input field, which rebuilds its displayed text
        /// at once.
        /// </summary>
        public void ForceLabelUpdate()
        {
        }

        public void MoveTextEnd(bool shift)
        {
            caret = m_Text.Length;
            if (!shift)
                selectionFocus = caret;
        }

        internal void EndEdit()
        {
            if (!focused)
                return;
            focused = false;
            onEndEdit.Invoke(m_Text);
        }

        public void OnSelect(BaseEventData eventData)
        {
            ActivateInputField();
            onSelect.Invoke(m_Text);
        }

        public void OnDeselect(BaseEventData eventData)
        {
            EndEdit();
        }

        private void OnDisable()
        {
            focused = false;
        }
    }

    public class TMP_Dropdown : Selectable
    {
        public class OptionData
        {
            private OptionData()
            {
            }

            public OptionData(string text)
            {
                this.text = text;
            }

            public string text { get; set; }
        }

        public class DropdownEvent : UnityEvent<int>
        {
        }

        [SerializeField] private int m_Value;

        public List<OptionData> options { get; set; } = new List<OptionData>();
        public DropdownEvent onValueChanged = new DropdownEvent();

        public int value
        {
            get => m_Value;
            set => Set(value, true);
        }

        public void SetValueWithoutNotify(int input) => Set(input, false);

        private void Set(int input, bool notify)
        {
            // With no options TextMeshPro's dropdown leaves its value as it is, while this stub
            // moves it to 0.
            var next = options.Count == 0 ? 0 : Mathf.Clamp(input, 0, options.Count - 1);
            if (next == m_Value)
                return;
            m_Value = next;
            if (notify)
                onValueChanged.Invoke(next);
        }

        public void ClearOptions()
        {
            options.Clear();
            m_Value = 0;
        }

        public void AddOptions(List<OptionData> newOptions)
        {
            options.AddRange(newOptions);
        }
    }
}
