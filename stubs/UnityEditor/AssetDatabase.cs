// Stand-in for Unity's AssetDatabase (UnityEditor): CreateAsset writes the asset's public fields (as JSON) to the file at the path.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Text.Json.Serialization.Metadata;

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
            // Fields only, as Unity serializes them (no properties such as name or eulerAngles).
            TypeInfoResolver = new DefaultJsonTypeInfoResolver
            {
                Modifiers =
                {
                    info =>
                    {
                        foreach (var p in info.Properties.Where(p => p.AttributeProvider is PropertyInfo).ToList())
                        {
                            info.Properties.Remove(p);
                        }
                    }
                }
            },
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
