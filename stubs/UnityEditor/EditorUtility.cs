// Stand-in for Unity's EditorUtility (UnityEditor): SetDirty writes an asset made by AssetDatabase.CreateAsset again.
namespace UnityEditor
{
    public static partial class EditorUtility
    {
        public static void SetDirty(UnityEngine.Object target)
        {
            if (target != null && AssetDatabase.s_Paths.TryGetValue(target, out var path))
            {
                AssetDatabase.Write(target, path);
            }
        }
    }
}
