// Stand-in for TextMesh Pro's TMP_Text and TextMeshProUGUI (TMPro): keeps the text they show.
using UnityEngine;

namespace TMPro
{
    public abstract partial class TMP_Text : MonoBehaviour
    {
        [SerializeField] protected string m_text = "";

        public virtual string text
        {
            get => m_text;
            set => m_text = value;
        }

        public override string ToString() => $"{GetType().Name} \"{m_text}\"";
    }

    public partial class TextMeshProUGUI : TMP_Text
    {
    }
}
