// Stand-in for Unity's ITimeControl (UnityEngine.Timeline): what a control track calls on a component it drives.
namespace UnityEngine.Timeline
{
    public interface ITimeControl
    {
        void SetTime(double time);
        void OnControlTimeStart();
        void OnControlTimeStop();
    }
}
