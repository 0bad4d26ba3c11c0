/*
 * Empty component with no fields or methods; adding it to an object changes no behaviour.
 */
using EasyButtons;
using UnityEngine;

namespace Code.General
{
    public class OnEnableStartRecording : MonoBehaviour
    {
        
    }
}
