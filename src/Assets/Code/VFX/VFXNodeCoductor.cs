/*
 * Defines the per-connection struct a VFX Graph reads from a GraphicsBuffer, and a component that
 * fills such a buffer at Start. The component converts a node graph asset with
 * NodeGraphToGraphicsBuffer, binds the buffer to the effect's "NodeConnections" property, and
 * releases it on destroy.
 */
using Assets.Code.ProceduralStructures;
using Assets.TheDemo.Scripts.SpaceColonization;
using UnityEngine;
using UnityEngine.VFX;

namespace Assets.Code.VFX
{
    [VFXType(VFXTypeAttribute.Usage.GraphicsBuffer)]
    public struct VFXNodeConnection
    {
        public Vector3 Start;
        public Vector3 End;
        public float StartMaxThickness;
        public float EndMaxThickness;
        public float StartCurrentThickness;
        public float EndCurrentThickness;
        public uint IsLeafNow;
        public uint IsLeafFinal;
        public Color Color;
        
        /// <summary>
        /// The stride counts sixteen 4-byte values: two Vector3 (6), four floats, two uints and a
        /// Color (4).
        /// </summary>
        public static int GetSize()
        {
            return sizeof(float) * 16;
        }
    }

    internal class VFXNodeDataProvider : MonoBehaviour
    {
        [SerializeField] private SCNodeGraphAsset _graphAsset;

        [SerializeField] private VisualEffect _vfx;
        
        private NodeGraphToGraphicsBuffer _nodeGraphToGraphicsBuffer;
        private GraphicsBuffer _nodeConnectionBuffer;
        void Start()
        {
            _nodeGraphToGraphicsBuffer = new NodeGraphToGraphicsBuffer();
            _nodeConnectionBuffer = _nodeGraphToGraphicsBuffer.LoadVFXNodes(_graphAsset);
            
            _vfx.SetGraphicsBuffer("NodeConnections", _nodeConnectionBuffer);
        }

        private void OnDestroy()
        {
            // The buffer is created in Start and released here, so the VFX must not use it after
            // this object is destroyed.
            _nodeConnectionBuffer.Release();
        }

        /// <summary>
        /// Returns null until Start has run.
        /// </summary>
        public GraphicsBuffer GetNodeConnectionBuffer()
        {
            return _nodeConnectionBuffer;
        }
    }
}
