using UnityEngine;
using UnityEngine.Events;

namespace Assets.TheDemo.Scripts.StrangeAttractors
{
    /// <summary>
    /// A scene component that hands out a configured attractor and tells listeners when its
    /// values change.
    /// </summary>
    public abstract class StrangeAttractorPointCloudProviderBase : MonoBehaviour
    {
        public UnityEvent OnValuesChanged;

        /// <summary>
        /// A new attractor with this component's values, ready to integrate from its start point.
        /// </summary>
        public abstract StrangeAttractorBase GetAttractor();
    }
}
