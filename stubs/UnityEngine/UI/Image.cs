// Stand-in for Unity's UI Image (UnityEngine.UI): keeps its colour, fill amount and fill origin.
namespace UnityEngine.UI
{
    public partial class Image : Graphic
    {
        [SerializeField] private float m_FillAmount = 1f;
        [SerializeField] private int m_FillOrigin;

        public float fillAmount
        {
            get => m_FillAmount;
            set => m_FillAmount = Mathf.Clamp01(value);
        }

        public int fillOrigin
        {
            get => m_FillOrigin;
            set => m_FillOrigin = value;
        }

        public enum OriginHorizontal
        {
            Left = 0,
            Right = 1
        }

        /// <summary>
        /// Unity's ToString gives the object's name and type; this stub prints the colour, fill
        /// amount and fill origin instead.
        /// </summary>
        public override string ToString() => $"Image color={color} fillAmount={m_FillAmount:0.###} fillOrigin={m_FillOrigin}";
    }
}
