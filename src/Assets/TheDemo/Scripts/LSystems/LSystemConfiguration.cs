/*
 * Serializable settings for string rewriting: the starting string, the rewrite rules and how many
 * rewrite passes LSystemGenerator.Generate runs, all shown and saved in the Unity inspector.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Assets.TheDemo.Scripts.LSystems
{
    [Serializable]
    public class LSystemConfiguration
    {
        [Tooltip("Axiom is initial state / function for starting generating the full l-system")]
        [SerializeField]
        public string Axiom = "X";

        [Tooltip("Rules describe conversion rules for given variables as part of the l-system generation")]
        [SerializeField]
        public List<LSystemRule> Rules = new List<LSystemRule>();

        /// <summary>
        /// Zero or a negative count makes Generate return Axiom unchanged.
        /// </summary>
        [Tooltip("Number of iterations that are run for simulating this l-system")]
        [SerializeField]
        public int Iterations = 3;
    }
}
