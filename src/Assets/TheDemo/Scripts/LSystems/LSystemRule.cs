using System;

namespace Assets.TheDemo.Scripts.LSystems
{
    /// <summary>
    /// Structure qui définit une règle de remplacement pour un caractère
    /// </summary>
    [Serializable]
    public struct LSystemRule
    {
        /// <summary>
        /// Variable is a single char, so each rule rewrites one symbol.
        /// </summary>
        public char Variable;  // Caractère à remplacer
        public string Rule;    // Chaîne utilisée pour le remplacement.
    }
}
