// Stand-in for Unity's SpriteRenderer (UnityEngine): keeps the sprite tint colour.
namespace UnityEngine
{
    public partial class SpriteRenderer : Renderer
    {
        public Color color { get; set; } = Color.white;

        public override string ToString() => $"{base.ToString()} color={color}";
    }
}
