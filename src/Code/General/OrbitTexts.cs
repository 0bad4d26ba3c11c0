/*
 * Once, on Awake, moves every renderer in this hierarchy to Radius units from Origin along its
 * current direction from Origin, and turns it to face Origin.
 */
using EasyButtons;
using UnityEngine;
using UnityEngine.Serialization;

namespace Code.General
{
    public class OrbitTexts : MonoBehaviour
    {
        [SerializeField] private float Radius = 10;
        [SerializeField] private Transform Origin;

        private Renderer[] _renderers;

        void Awake()
        {
            _renderers = GetComponentsInChildren<Renderer>();

            foreach (Renderer r in _renderers)
            {
                Vector3 dir = (Origin.position - r.transform.position).normalized;
                r.transform.rotation = Quaternion.LookRotation(dir);

                // E.g. with Origin at (0,0,0), a renderer at (0,0,5) and Radius 10, dir is
                // (0,0,-1), so the renderer moves to (0,0,10).
                r.transform.position = Origin.position - dir * Radius;
            }
        }
    }
}
