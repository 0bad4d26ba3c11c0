/*
 * On each enable, puts one Rigidbody to sleep: the first found on this object or its children, or
 * only this object's own.
 */
using UnityEngine;

namespace Velocity.Demo.ASM26
{
    public class OnEnableSleepRigidbody : MonoBehaviour
    {
        [SerializeField] private bool IncludeChildren = true;
        
        void OnEnable()
        {
            if (IncludeChildren)
            {
                GetComponentInChildren<Rigidbody>().Sleep();
                return;
            }
            
            GetComponent<Rigidbody>().Sleep();
        }
    }
}
