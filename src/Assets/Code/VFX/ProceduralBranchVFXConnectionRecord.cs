/*
 * GPU-facing record for one branch connection, holding each endpoint's position, generation step,
 * depth from root, subtree mass and supported demand, for storage in a VFX Graph graphics buffer.
 */
using System;
using Assets.Code.ProceduralStructures;
using UnityEngine;
using UnityEngine.VFX;

namespace Assets.Code.VFX
{
    [Serializable]
    [VFXType(VFXTypeAttribute.Usage.GraphicsBuffer)]
    public struct ProceduralBranchVFXConnectionRecord
    {
        public Vector3 StartPosition;
        public Vector3 EndPosition;
        public int StartGenerationStep;
        public int EndGenerationStep;
        public int StartDepthFromRoot;
        public int EndDepthFromRoot;
        public float StartSubtreeMass;
        public float EndSubtreeMass;
        public float StartSupportedDemand;
        public float EndSupportedDemand;

        public static int GetSize()
        {
            // Two Vector3s (6 floats) plus four float fields make 10 floats, and four ints add 16
            // bytes: 56 bytes in all.
            return sizeof(float) * 10 + sizeof(int) * 4;
        }
    }
}
