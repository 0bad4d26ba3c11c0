/*
 * Supplies points as Vector4 values, capped by a count that defaults to 18000.
 */
using UnityEngine;

using System.Collections.Generic;

namespace Assets.TheDemo.Scripts.Particles
{
    public interface IPointCloudDataProvider
    {
        List<Vector4> GetPoints(int maxNumPoints = 18000);
    }
}
