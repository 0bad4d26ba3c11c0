/*
 * Instantiates the tree prefab in four rows along Z on Start, 120 copies in all, each turned by a
 * random whole number of degrees about Y.
 */
using UnityEngine;

namespace Assets.Code.VFX
{
    internal class StrangeTreeMassPlacer : MonoBehaviour
    {
        [SerializeField] private GameObject _treePrefab;
        private void Start()
        {
            // Inner rows use the integer Random.Range, so X is exactly ±2 or ±3, spaced 4 apart
            // along Z. Outer rows use a float X between ±4 and ±7, spaced 5 apart.
            for (int i = 0; i < 30; i++)
            {
                Instantiate(_treePrefab, 
                    new Vector3(2 + Random.Range(0, 2), 0.0f, i * 4 + Random.Range(0f, 3f)), 
                    Quaternion.AngleAxis(Random.Range(0, 360), Vector3.up));
                Instantiate(_treePrefab, 
                    new Vector3(-2 - Random.Range(0, 2), 0.0f, i * 4 + Random.Range(0f, 3f)), 
                    Quaternion.AngleAxis(Random.Range(0, 360), Vector3.up));
                
                Instantiate(_treePrefab, 
                    new Vector3(4 + Random.Range(0f, 3f), 0.0f, i * 5 + Random.Range(0f, 4f)), 
                    Quaternion.AngleAxis(Random.Range(0, 360), Vector3.up));
                Instantiate(_treePrefab, 
                    new Vector3(-4 - Random.Range(0f, 3f), 0.0f, i * 5 + Random.Range(0f, 4f)), 
                    Quaternion.AngleAxis(Random.Range(0, 360), Vector3.up));
            }
        }
    }
}
