/*
 * On Awake, puts every Rigidbody on this object and its active children to sleep and sets each
 * one's kinematic flag to SetKinematic.
 */
using UnityEngine;

namespace Velocity.Demo.ASM26
{
    public class OnAwakeSleepChildRigidbodies : MonoBehaviour
    {
        public bool SetKinematic = true;
        
        void Awake()
        {
            Rigidbody[] rigidbodies = GetComponentsInChildren<Rigidbody>();
            
            foreach (Rigidbody rigidbody in rigidbodies)
            {
                rigidbody.Sleep();
                rigidbody.isKinematic = SetKinematic;
            }
        }
    }
}
