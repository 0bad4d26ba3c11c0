// Stand-in for LitMotion's LoopType and DelayType (LitMotion): how a motion repeats and when its delay applies.
namespace LitMotion
{
    public enum LoopType
    {
        Restart,     // every loop runs fromValue -> toValue
        Incremental, // every loop starts where the last one ended (shifted by toValue - fromValue)
        Yoyo,        // odd loops run back from toValue to fromValue
    }

    public enum DelayType
    {
        FirstLoop, // the delay comes once, before the first loop
    }
}
