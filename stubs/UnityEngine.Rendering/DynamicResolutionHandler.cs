// Stand-in for Unity's DynamicResolutionHandler (UnityEngine.Rendering): keeps the scaler it is given; HDRP's per-frame part sizes the camera targets by it.
namespace UnityEngine.Rendering
{
    public delegate float PerformDynamicRes();

    public enum DynamicResScalePolicyType
    {
        ReturnsPercentage,
    }

    public partial class DynamicResolutionHandler
    {
        private static PerformDynamicRes s_Scaler;

        public static void SetDynamicResScaler(PerformDynamicRes scaler, DynamicResScalePolicyType scalerType) =>
            s_Scaler = scaler;

        /// <summary>The screen fraction (0..1] the scaler asks for this frame; 1 without a scaler.</summary>
        internal static float CurrentScale() =>
            s_Scaler == null ? 1f : Mathf.Clamp(s_Scaler() / 100f, 0.01f, 1f);

        internal static void Reset() => s_Scaler = null;
    }
}
