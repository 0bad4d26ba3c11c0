// Stand-in for Unity's AssetDatabase (UnityEditor): CreateAsset writes the asset's public data to the file at the path.
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace UnityEditor
{
    public static partial class AssetDatabase
    {
        internal static readonly Dictionary<UnityEngine.Object, string> s_Paths = new();

        static AssetDatabase()
        {
            UnityEngine.EngineLoop.SceneReset += () => s_Paths.Clear();
        }

        private static readonly JsonSerializerOptions s_Json = new()
        {
            IncludeFields = true,
            IgnoreReadOnlyProperties = true,
            NumberHandling = JsonNumberHandling.AllowNamedFloatingPointLiterals,
            WriteIndented = true
        };

        /// <summary>
        /// Like Unity, names the asset after the file and replaces a file already at the path; the
        /// folder must exist.
        /// </summary>
        public static void CreateAsset(UnityEngine.Object asset, string path)
        {
            asset.name = Path.GetFileNameWithoutExtension(path);
            s_Paths[asset] = path;
            Write(asset, path);
        }

        internal static void Write(UnityEngine.Object asset, string path)
        {
            File.WriteAllText(path, JsonSerializer.Serialize(asset, asset.GetType(), s_Json));
        }
    }
}
