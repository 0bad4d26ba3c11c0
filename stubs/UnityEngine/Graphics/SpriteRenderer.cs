// Stand-in for Unity's SpriteRenderer (UnityEngine): keeps the sprite tint colour.
namespace UnityEngine
{
    public partial class SpriteRenderer : Renderer
    {
        [SerializeField] private Color m_Color = Color.white;

        public Color color
        {
            get => m_Color;
            set => m_Color = value;
        }

        public override string ToString() => $"{base.ToString()} color={m_Color}";
    }
}
