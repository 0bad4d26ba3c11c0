/*
 * Makes every Rigidbody on this object and its active children non-kinematic, so physics starts
 * moving them, when a collider tagged EnablerTag enters this trigger.
 */
using UnityEngine;

public class BoxVolumeRigidbodyEnablerTrigger : MonoBehaviour
{
    public string EnablerTag;
    private void OnTriggerEnter(Collider other)
    {
        if (other.CompareTag(EnablerTag))
        {
            var rigidbodies = GetComponentsInChildren<Rigidbody>();
            foreach (var rigidbody in rigidbodies)
            {
                rigidbody.isKinematic = false;
            }
        }
    }
}
