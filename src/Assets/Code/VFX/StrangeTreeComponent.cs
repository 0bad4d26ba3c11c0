/*
 * Sets a VisualEffect's TurbulenceBias each frame from how far the main camera is from this
 * object.
 */
using Assets.Code.ProceduralStructures;
using Assets.TheDemo.Scripts.SpaceColonization;
using UnityEngine;
using UnityEngine.VFX;

namespace Assets.Code.VFX
{
    internal class StrangeTreeComponent : MonoBehaviour
    {
        [SerializeField] private GameObject _treeVFXObject;

        private VisualEffect _vfx;
        
        private void Awake()
        {
            // The VisualEffect is looked up once, on the object assigned in the inspector.
            _vfx = _treeVFXObject.GetComponent<VisualEffect>();
            
        }

        private void Update()
        {
            // Distances up to 5 give 0 and distances of 55 or more give 1, linear in between; a
            // distance of 30 gives 25/50 = 0.5.
            float turbulenceBias = Mathf.Clamp(Vector3.Distance(Camera.main.transform.position, transform.position) - 5, 0, 50) / 50f;
            _vfx.SetFloat("TurbulenceBias", turbulenceBias);
        }
    }
}
