// Stand-in for TMPro (TextMeshPro): texts print "name: text" to the console when they change. Not the real package.
using System;
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
    public class TMP_Text : MonoBehaviour
    {
        [SerializeField] string m_text = "";
        public float fontSize = 36f;
        public Color color = Color.white;
        public string text
        {
            get => m_text;
            set
            {
                if (m_text == value) return;
                m_text = value;
                Console.WriteLine($"{gameObject.name}: {value}");
            }
        }
    }

    public class TextMeshProUGUI : TMP_Text { }

    public class TMP_InputField : Selectable
    {
        public string text = "";
    }
}
