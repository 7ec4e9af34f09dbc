// Stands in for TextMesh Pro's input field (TMPro.TMP_InputField): holds the typed text and shows it on the headless screen.
using System;
using UnityEngine;
using UnityEngine.Events;

namespace TMPro
{
    /// <summary>
    /// An input field. A change of its text is written to standard output as "name: text".
    /// </summary>
    public class TMP_InputField : MonoBehaviour
    {
        public bool readOnly;
        public bool onFocusSelectAll = true;

        /// <summary>
        /// Raised with the text when the user ends editing (the host calls it after typing).
        /// </summary>
        public UnityEvent<string> onEndEdit = new UnityEvent<string>();

        private string m_Text = "";

        public string text
        {
            get { return m_Text; }
            set
            {
                if (m_Text == (value ?? ""))
                {
                    return;
                }
                m_Text = value ?? "";
                Console.WriteLine(name + ": " + m_Text);
            }
        }
    }
}
