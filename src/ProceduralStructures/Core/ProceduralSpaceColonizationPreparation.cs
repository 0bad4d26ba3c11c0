/*
 * Prepares space-colonization inputs in two ways. It converts an area or a volume and a density
 * into a sample count. It also turns root descriptions into a flat list of seed nodes. Each root
 * adds a node at its position, and when it has a usable initial direction and segment length, it
 * also adds a child one segment away along that direction, linked by parent index.
 */
using System;
using System.Collections.Generic;

namespace ProceduralStructures.Core
{
    public static class ProceduralSpaceColonizationPreparation
    {
        public static int CalculateSurfaceSampleCount(float surfaceArea, float densityPerSquareUnit)
        {
            // Zero or negative input yields no samples rather than a negative count.
            if (surfaceArea <= 0f || densityPerSquareUnit <= 0f)
            {
                return 0;
            }

            // Halves round away from zero, so area 2.5 at density 1 gives 3 samples and 2.4 gives
            // 2.
            return (int)Math.Round(surfaceArea * densityPerSquareUnit, MidpointRounding.AwayFromZero);
        }

        public static int CalculateVolumeSampleCount(float volume, float densityPerCubicUnit)
        {
            if (volume <= 0f || densityPerCubicUnit <= 0f)
            {
                return 0;
            }

            return (int)Math.Round(volume * densityPerCubicUnit, MidpointRounding.AwayFromZero);
        }

        public static List<ProceduralSpaceColonizationSeedNodeData> BuildSeedNodes(
            IReadOnlyList<ProceduralSpaceColonizationRootData> roots)
        {
            var seedNodes = new List<ProceduralSpaceColonizationSeedNodeData>();
            if (roots == null)
            {
                return seedNodes;
            }

            for (int rootIndex = 0; rootIndex < roots.Count; rootIndex++)
            {
                ProceduralSpaceColonizationRootData root = roots[rootIndex];
                // This is read before the root node is added, so it is that node's index in the
                // flat list, which its child then references.
                int parentNodeIndex = seedNodes.Count;

                seedNodes.Add(new ProceduralSpaceColonizationSeedNodeData
                {
                    Position = root.Position,
                    ParentIndex = -1,
                    Depth = 0
                });

                float initialDirectionLength = GetLength(root.InitialDirection);
                // A root with no segment length or a near-zero direction keeps only its root node.
                if (root.InitialSegmentLength <= 0f || initialDirectionLength <= 0.0001f)
                {
                    continue;
                }

                // Direction (0,3,4) has length 5 and normalizes to (0,0.6,0.8). With segment
                // length 2 from the origin, the child lands at (0,1.2,1.6).
                Float3 direction = Normalize(root.InitialDirection, initialDirectionLength);
                seedNodes.Add(new ProceduralSpaceColonizationSeedNodeData
                {
                    Position = new Float3(
                        root.Position.X + direction.X * root.InitialSegmentLength,
                        root.Position.Y + direction.Y * root.InitialSegmentLength,
                        root.Position.Z + direction.Z * root.InitialSegmentLength),
                    ParentIndex = parentNodeIndex,
                    Depth = 1
                });
            }

            return seedNodes;
        }

        private static float GetLength(Float3 value)
        {
            return (float)Math.Sqrt(
                value.X * value.X +
                value.Y * value.Y +
                value.Z * value.Z);
        }

        private static Float3 Normalize(Float3 value, float length)
        {
            // Tiny lengths return the zero vector instead of dividing by almost zero.
            if (length <= 0.0001f)
            {
                return new Float3(0f, 0f, 0f);
            }

            return new Float3(
                value.X / length,
                value.Y / length,
                value.Z / length);
        }
    }
}
