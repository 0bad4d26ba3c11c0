/*
 * Abstract MonoBehaviour form of the volume-provider contract; subclasses such as the cellular
 * automaton supply GetVolumeInfo.
 */
using UnityEngine;

namespace Assets.TheDemo.Scripts.CellularAutomata
{
    public abstract class RenderVolumeProvider : MonoBehaviour, IRenderVolumeProvider
    {
        public abstract RenderVolumeInfo GetVolumeInfo();
    }
}
