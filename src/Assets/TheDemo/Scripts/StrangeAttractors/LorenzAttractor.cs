using System.Collections.Generic;
using UnityEngine;

namespace Assets.TheDemo.Scripts.StrangeAttractors
{
    /// <summary>
    /// The Lorenz system dx = sigma (y - x), dy = x (rho - z) - y, dz = x y - beta z, integrated
    /// with Euler steps of DeltaTime from Seed. The defaults are the project's (AttractorGenerator).
    /// </summary>
    public class LorenzAttractor : StrangeAttractorBase
    {
        public float Sigma = 10.0f;
        public float Rho = 28.0f;
        public float Beta = 8.0f / 3.0f;
        public float DeltaTime = 0.01f;
        public Vector3 Seed = new Vector3(1, 1, 1);

        private Vector3 _position;

        /// <summary>
        /// Starts the path at Seed.
        /// </summary>
        public void Initialize()
        {
            _position = Seed;
        }

        public override void StrangeAttractors(int count, List<Vector4> points, bool skipInitial, int skipInitialIterations)
        {
            for (int i = skipInitial ? skipInitialIterations : 0; i > 0; i--)
            {
                _position = Step(_position);
            }

            for (int i = 0; i < count; i++)
            {
                points.Add(_position);
                _position = Step(_position);
            }
        }

        private Vector3 Step(Vector3 p)
        {
            Vector3 derivative = new Vector3(Sigma * (p.y - p.x), p.x * (Rho - p.z) - p.y, p.x * p.y - Beta * p.z);
            return p + derivative * DeltaTime;
        }
    }
}
