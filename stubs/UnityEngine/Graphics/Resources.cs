// Stand-in for Unity's Resources (UnityEngine): finds the blank placeholder files shipped under a Resources folder (copied beside the program), typed by extension; null when there is none, as in Unity.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    public static partial class Resources
    {
        private static readonly Dictionary<string, Object> Loaded = new Dictionary<string, Object>();
        private static List<string> s_Files;

        static Resources()
        {
            EngineLoop.SceneReset += () => Loaded.Clear();
        }

        public static T Load<T>(string path) where T : Object => Load(path) as T;

        /// <summary>path is relative to any Resources folder, without the extension.</summary>
        public static Object Load(string path)
        {
            if (Loaded.TryGetValue(path, out var cached) && cached != null)
                return cached;

            foreach (string file in PlaceholderFiles())
            {
                string relative = file.Substring(file.LastIndexOf(Sep + "Resources" + Sep, StringComparison.Ordinal) + 11);
                string withoutExtension = Path.ChangeExtension(relative, null).Replace(Path.DirectorySeparatorChar, '/');
                if (withoutExtension != path)
                    continue;

                Object asset = Path.GetExtension(file) switch
                {
                    ".compute" => new ComputeShader(),
                    _ => null
                };
                if (asset == null)
                    continue;
                asset.name = Path.GetFileNameWithoutExtension(file);
                Loaded[path] = asset;
                return asset;
            }

            return null;
        }

        private static readonly string Sep = Path.DirectorySeparatorChar.ToString();

        private static List<string> PlaceholderFiles() =>
            s_Files ??= Directory.EnumerateFiles(AppContext.BaseDirectory, "*", SearchOption.AllDirectories)
                .Where(f => f.Contains(Sep + "Resources" + Sep, StringComparison.Ordinal))
                .ToList();
    }
}
