// Stand-in for Unity's Camera (UnityEngine): nothing is rendered; main is found by tag, the view and projection matrices are computed from the transform and lens.
using System.Linq;

namespace UnityEngine
{
    public partial class Camera : Behaviour
    {
        [SerializeField] private float m_FieldOfView = 60f;
        [SerializeField] private float m_NearClipPlane = 0.3f;
        [SerializeField] private float m_FarClipPlane = 1000f;
        [SerializeField] private float m_Aspect = 16f / 9f;

        /// <summary>The first enabled camera tagged "MainCamera" in the scene, or null.</summary>
        public static Camera main => FindObjectsOfType<Camera>().FirstOrDefault(c => c.isActiveAndEnabled && c.CompareTag("MainCamera"));

        /// <summary>Width over height of the (1920x1080) game view unless set.</summary>
        public float aspect
        {
            get => m_Aspect;
            set => m_Aspect = value;
        }

        /// <summary>World to view space, with the view looking down -z (OpenGL convention).</summary>
        public Matrix4x4 worldToCameraMatrix
        {
            get
            {
                Matrix4x4 view = Matrix4x4.TRS(transform.position, transform.rotation, Vector3.one).inverse;
                view.m20 = -view.m20;
                view.m21 = -view.m21;
                view.m22 = -view.m22;
                view.m23 = -view.m23;
                return view;
            }
        }

        public Matrix4x4 cameraToWorldMatrix => worldToCameraMatrix.inverse;

        /// <summary>The OpenGL-style perspective projection of the lens.</summary>
        public Matrix4x4 projectionMatrix
        {
            get
            {
                float f = 1f / (float)System.Math.Tan(m_FieldOfView * 0.5f * Mathf.Deg2Rad);
                float near = m_NearClipPlane, far = m_FarClipPlane;
                return new Matrix4x4
                {
                    m00 = f / m_Aspect,
                    m11 = f,
                    m22 = -(far + near) / (far - near),
                    m23 = -2f * far * near / (far - near),
                    m32 = -1f
                };
            }
        }

        public override string ToString() =>
            $"Camera tag={gameObject?.tag} fov={m_FieldOfView} aspect={m_Aspect:0.###} clip={m_NearClipPlane}..{m_FarClipPlane}";
    }
}
