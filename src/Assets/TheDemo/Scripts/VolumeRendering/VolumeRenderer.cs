using Assets.TheDemo.Scripts.CellularAutomata;
using UnityEngine;

namespace Assets.TheDemo.Scripts.VolumeRendering
{
    public class VolumeRenderer : MonoBehaviour
    {
        [SerializeField] private RenderVolumeProvider _dataProvider;
        private Renderer _renderer;
        private void Update()
        {
            // The renderer is looked up once; the texture is bound every frame, since the provider
            // can replace it (the simulation makes a new one each time it is enabled).
            if(_renderer == null)
            {
                _renderer=GetComponent<Renderer>();
                if(_renderer == null)
                {
                    return;
                }
            }

            // This sets the texture on sharedMaterial, so it affects every renderer that uses
            // that material.
            _renderer.sharedMaterial.SetTexture("_VolumeTex", _dataProvider.GetVolumeInfo().VolumeTexture);
        }
    }
}
