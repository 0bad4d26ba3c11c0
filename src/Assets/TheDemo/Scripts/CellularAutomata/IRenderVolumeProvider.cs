/*
 * Contract for anything that hands out a 3D render volume with its width, height and depth.
 */
namespace Assets.TheDemo.Scripts.CellularAutomata
{
    public interface IRenderVolumeProvider
    {
        RenderVolumeInfo GetVolumeInfo();
    }
}
