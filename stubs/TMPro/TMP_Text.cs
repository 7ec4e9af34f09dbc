// Stands in for TextMesh Pro's text component (TMPro.TMP_Text): holds its text and shows it on the headless screen.
using System;
using UnityEngine;

namespace TMPro
{
    /// <summary>
    /// A text component. A change of its text is written to standard output as "name: text".
    /// </summary>
    public class TMP_Text : MonoBehaviour
    {
        private string m_text = "";

        public string text
        {
            get { return m_text; }
            set
            {
                if (m_text == (value ?? ""))
                {
                    return;
                }
                m_text = value ?? "";
                Console.WriteLine(name + ": " + m_text);
            }
        }
    }
}
