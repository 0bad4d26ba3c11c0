// Stand-in for Unity's Input and KeyCode (UnityEngine): GetKeyDown is true during the frame after the host presses the key.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum KeyCode { Space = 32, RightArrow = 275, LeftArrow = 276 }

    public static partial class Input
    {
        internal static readonly HashSet<KeyCode> s_Pressed = new();
        internal static readonly HashSet<KeyCode> s_Down = new();

        public static bool GetKeyDown(KeyCode key) => s_Down.Contains(key);
    }
}
