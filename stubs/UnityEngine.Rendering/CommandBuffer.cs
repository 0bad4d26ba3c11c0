// Stand-in for Unity's CommandBuffer (UnityEngine.Rendering): records the commands it is given (the GPU is a stand-in).
using System.Collections.Generic;

namespace UnityEngine.Rendering
{
    /// <summary>
    /// Records each command as a line. ToString lists them, and the material values (and property
    /// block) as they were at the last draw.
    /// </summary>
    public partial class CommandBuffer
    {
        internal readonly List<string> commands = new List<string>();
        internal RTHandle colorTarget;
        private string _lastDrawState;
        private string _lastMaterialName;

        public string name { get; set; } = "";

        internal void RecordTarget(RTHandle color, RTHandle depth)
        {
            colorTarget = color;
            commands.Add("SetRenderTarget " + Describe(color) + (depth != null ? " depth " + Describe(depth) : ""));
        }

        internal void RecordDraw(string what, Material material, MaterialPropertyBlock properties, int pass, RTHandle target)
        {
            // The material is named when it differs from the previous draw's.
            string materialName = material == null ? "null" : material.name;
            commands.Add(what + (materialName != _lastMaterialName ? " '" + materialName + "'" : "") + " pass " + pass + " -> " + Describe(target));
            _lastMaterialName = materialName;
            _lastDrawState = (material == null ? "null" : material.ToString()) + (properties != null ? " block " + properties : "");
        }

        internal void RecordBlit(RTHandle source, RTHandle destination) =>
            commands.Add("Blit " + Describe(source) + " -> " + Describe(destination));

        internal static string Describe(RTHandle handle) => handle == null ? "null" : handle.Describe();

        public override string ToString() =>
            "CommandBuffer '" + name + "' [" + string.Join("; ", commands) + "]" +
            (_lastDrawState != null ? " last draw: " + _lastDrawState : "");
    }
}
