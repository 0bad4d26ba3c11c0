/*
 * ScriptableObject asset holding a list of SCNode instances.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Assets.TheDemo.Scripts.SpaceColonization
{
    public class SCNodeGraphAsset : ScriptableObject
    {
        public List<SCNode> Nodes;
    }
}
