// Stand-in for LitMotion's MotionHandle (LitMotion): refers to one started motion.
using UnityEngine;

namespace LitMotion
{
    public partial struct MotionHandle
    {
        private readonly int id; // 0: the default handle, never active

        internal MotionHandle(int id) => this.id = id;

        public bool IsActive() => MotionScheduler.IsActive(id);

        // Stops the motion where it is; OnComplete is not called. Throws once the motion has ended.
        public void Cancel() => MotionScheduler.Cancel(id);

        // Jumps to the end value of the last loop and calls OnComplete. Throws once the motion has ended.
        public void Complete() => MotionScheduler.Complete(id);

        // The motion is canceled when gameObject is destroyed.
        public MotionHandle AddTo(GameObject gameObject)
        {
            MotionScheduler.Link(id, gameObject);
            return this;
        }

        public MotionHandle AddTo(CompositeMotionHandle handles)
        {
            handles.Add(this);
            return this;
        }
    }
}
