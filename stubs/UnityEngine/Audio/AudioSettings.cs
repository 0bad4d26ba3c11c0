// Stand-in for Unity's AudioSettings (UnityEngine): the audio device is a stand-in at 48 kHz with 4 buffers of 1024 samples; its DSP clock follows the frame clock.
namespace UnityEngine
{
    public static partial class AudioSettings
    {
        public static int outputSampleRate => 48000;

        /// <summary>Seconds of audio the device has processed: here the time since the program started.</summary>
        public static double dspTime => Time.realtimeSinceStartup;

        public static void GetDSPBufferSize(out int bufferLength, out int numBuffers)
        {
            bufferLength = 1024;
            numBuffers = 4;
        }
    }
}
