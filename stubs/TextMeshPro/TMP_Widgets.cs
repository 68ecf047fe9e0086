// Stand-in for TextMeshPro (TMPro): the input field and dropdown keep their values and fire onValueChanged.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace TMPro
{
    public class TMP_InputField : Selectable
    {
        [Serializable] public class OnChangeEvent : UnityEvent<string> { }
        public delegate char OnValidateInput(string text, int charIndex, char addedChar);
        string m_Text = "";
        public OnChangeEvent onValueChanged = new OnChangeEvent();
        [NonSerialized] public OnValidateInput onValidateInput;

        public string text
        {
            get => m_Text;
            set { value ??= ""; if (m_Text == value) return; m_Text = value; onValueChanged.Invoke(value); }
        }

        // The host's part (stand-in only): the player types these characters at the end of the text ('\b' erases
        // one). Each goes through onValidateInput; '\0' from it drops the character.
        public void TypeText(string input)
        {
            foreach (var ch in input)
            {
                if (ch == '\b') { if (m_Text.Length > 0) text = m_Text.Substring(0, m_Text.Length - 1); continue; }
                var c = onValidateInput != null ? onValidateInput(m_Text, m_Text.Length, ch) : ch;
                if (c != '\0') text = m_Text + c;
            }
        }
    }

    public class TMP_Dropdown : Selectable
    {
        [Serializable] public class DropdownEvent : UnityEvent<int> { }
        [Serializable] public class OptionData
        {
            public string text;
            public OptionData(string text) { this.text = text; }
        }
        int m_Value;
        public List<OptionData> options = new List<OptionData>();
        // With a placeholder, -1 means nothing chosen.
        public Graphic placeholder;
        public DropdownEvent onValueChanged = new DropdownEvent();

        public int value
        {
            get => m_Value;
            set
            {
                if (value == m_Value || options.Count == 0) return;
                m_Value = Mathf.Clamp(value, placeholder ? -1 : 0, options.Count - 1);
                onValueChanged.Invoke(m_Value);
            }
        }
    }
}
