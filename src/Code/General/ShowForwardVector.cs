/*
 * Copies transform.forward into a serialized field each frame so the current forward vector shows
 * in the inspector.
 */
using System;
using EasyButtons;
using UnityEngine;
using Random = UnityEngine.Random;

namespace Code.General
{
    public class ShowForwardVector : MonoBehaviour
    {
        [SerializeField] private Vector3 _forward;

        void Update()
        {
            _forward = transform.forward;
        }
    }
}
