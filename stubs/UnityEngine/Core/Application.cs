// Stand-in for Unity's Application (UnityEngine): isPlaying while the host runs; Quit ends the host's run after the frame.
namespace UnityEngine
{
    public static partial class Application
    {
        public static bool isPlaying { get; internal set; }
        internal static bool s_QuitRequested;

        public static void Quit() => s_QuitRequested = true;
    }
}
