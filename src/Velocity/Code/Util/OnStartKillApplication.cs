using UnityEngine;

namespace Velocity.Code.Util
{
    public class OnStartKillApplication : MonoBehaviour
    {
        // Start is called once before the first execution of Update after the MonoBehaviour is created
        void Start()
        {
            // Quit has no effect in the editor. In a player build it ends the application on the
            // first frame.
            Application.Quit();
        }
    }

}
