/*
 * Component that only stores an inspector-editable .asset path string.
 */
using UnityEngine;

namespace Assets.TheDemo.Scripts.General
{
    public class MeshSaver : MonoBehaviour
    {
        [SerializeField]
        private string _savePath = "Assets/GeneratedMesh.asset";
    }
}
