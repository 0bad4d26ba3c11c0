/*
 * Quits the application from Start, on this component's first active frame.
 */
using UnityEngine;

namespace Assets.TheDemo.Scripts.General
{
    class OnStartKillApplication : MonoBehaviour
    {
        void Start()
        {
            Application.Quit();
        }
    }
}
