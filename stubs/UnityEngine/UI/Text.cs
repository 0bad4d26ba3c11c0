// Stand-in for Unity's legacy UI Text (UnityEngine.UI): keeps the text it shows.
namespace UnityEngine.UI
{
    public partial class Text : Graphic
    {
        [SerializeField] private string m_Text = "";

        public virtual string text
        {
            get => m_Text;
            set => m_Text = value;
        }

        public override string ToString() => $"Text \"{m_Text}\" color={color}";
    }
}
