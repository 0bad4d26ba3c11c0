// Stand-in for EasyButtons' ButtonAttribute: marks a method the inspector shows as a button (the host calls it with `:Method`).
using System;

namespace EasyButtons
{
    [AttributeUsage(AttributeTargets.Method)]
    public sealed partial class ButtonAttribute : Attribute
    {
        public ButtonAttribute() { }
        public ButtonAttribute(string name) { }
    }
}
