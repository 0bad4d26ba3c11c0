/*
 * Bundles a RenderTexture reference with three integer extents. Because it is a struct, copies
 * duplicate the sizes but share the same texture.
 */
using UnityEngine;

namespace Assets.TheDemo.Scripts.CellularAutomata
{
    public struct RenderVolumeInfo
    {
        public RenderVolumeInfo(RenderTexture volume, int width, int height, int depth)
        {
            VolumeTexture = volume;
            Width = width;
            Height = height;
            Depth = depth;
        }

        public RenderTexture VolumeTexture;
        public int Width;
        public int Height;
        public int Depth;
    }
}
