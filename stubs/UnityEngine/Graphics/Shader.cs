// Stand-in for Unity's Shader (UnityEngine): any name gives a blank placeholder shader; property ids and global textures are kept.
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed partial class Shader : Object
    {
        private static readonly Dictionary<string, int> IdsByName = new Dictionary<string, int>();
        private static readonly List<string> NamesById = new List<string>();
        private static readonly Dictionary<int, Texture> GlobalTextures = new Dictionary<int, Texture>();

        static Shader()
        {
            EngineLoop.SceneReset += () => GlobalTextures.Clear();
        }

        internal Shader()
        {
        }

        /// <summary>The shaders are missing art: every name gives a blank placeholder of that name.</summary>
        public static Shader Find(string name) => new Shader { name = name };

        public static int PropertyToID(string name)
        {
            lock (IdsByName)
            {
                if (!IdsByName.TryGetValue(name, out int id))
                {
                    id = NamesById.Count;
                    NamesById.Add(name);
                    IdsByName[name] = id;
                }

                return id;
            }
        }

        internal static string IdToName(int nameID)
        {
            lock (IdsByName)
                return nameID >= 0 && nameID < NamesById.Count ? NamesById[nameID] : $"#{nameID}";
        }

        /// <summary>Set by the render pipeline (HDRP sets _ScramblingTexture, for one).</summary>
        public static void SetGlobalTexture(int nameID, Texture value) => GlobalTextures[nameID] = value;

        public static Texture GetGlobalTexture(int nameID) =>
            GlobalTextures.TryGetValue(nameID, out var texture) ? texture : null;

        public override string ToString() => $"Shader '{name}'";
    }
}
