/*
 * Makes this object's PlayableDirector follow a parent director's time each frame, minus a fixed
 * offset, by driving it manually.
 */
using UnityEngine;
using UnityEngine.Playables;

namespace Velocity.Demo.ASM26
{
    public class SyncDirectorToParent : MonoBehaviour
    {
        [SerializeField]
        private PlayableDirector _parentDirector;

        [SerializeField]
        public double _offsetSeconds = 0.0;

        private PlayableDirector _thisDirector;

        void Awake()
        {
            _thisDirector = GetComponent<PlayableDirector>();
            // Manual mode stops the director advancing by itself; it moves only through
            // LateUpdate.
            _thisDirector.timeUpdateMode = DirectorUpdateMode.Manual;
        }

        void LateUpdate()
        {
            // Exact sync, optional offset
            _thisDirector.time = _parentDirector.time - _offsetSeconds;

            // In manual mode, setting time alone applies nothing; Evaluate shows the timeline at
            // that time, e.g. parent at 10 s with offset 2 gives 8 s.
            _thisDirector.Evaluate();
        }
    }
}
