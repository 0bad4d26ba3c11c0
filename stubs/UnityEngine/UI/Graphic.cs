// Stand-in for Unity's UI Graphic (UnityEngine.UI): the base of Image and Text, with its tint colour; nothing is drawn.
namespace UnityEngine.UI
{
    public abstract partial class Graphic : MonoBehaviour
    {
        [SerializeField] private Color m_Color = Color.white;

        public virtual Color color
        {
            get => m_Color;
            set => m_Color = value;
        }
    }
}
