/*
 * Copies its inspector fields into a new LorenzAttractor and sets it at its seed, so each
 * GetAttractor call starts a fresh path. OnValidate, which runs on each inspector or host member
 * edit, raises OnValuesChanged.
 */
using UnityEngine;

namespace Assets.TheDemo.Scripts.StrangeAttractors
{
    /// <summary>
    /// Provides a Lorenz attractor with the values set in the inspector; an edit raises
    /// OnValuesChanged.
    /// </summary>
    public class LorenzPointCloudProvider : StrangeAttractorPointCloudProviderBase
    {
        public float sigma = 10.0f;
        public float rho = 28.0f;
        public float beta = 8.0f / 3.0f;
        public float deltaTime = 0.01f;
        public Vector3 seedPosition = new Vector3(1, 1, 1);

        public override StrangeAttractorBase GetAttractor()
        {
            var attractor = new LorenzAttractor
            {
                Sigma = sigma,
                Rho = rho,
                Beta = beta,
                DeltaTime = deltaTime,
                Seed = seedPosition
            };
            // Without this the path would start at the zero vector rather than at seedPosition.
            attractor.Initialize();
            return attractor;
        }

        private void OnValidate()
        {
            OnValuesChanged?.Invoke();
        }
    }
}
