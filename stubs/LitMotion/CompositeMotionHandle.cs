// Stand-in for LitMotion's CompositeMotionHandle (LitMotion): a group of handles ended together.
using System.Collections.Generic;

namespace LitMotion
{
    public partial class CompositeMotionHandle
    {
        private readonly List<MotionHandle> handles = new List<MotionHandle>();

        internal void Add(MotionHandle handle) => handles.Add(handle);

        // Cancels the motions still running; those already ended are skipped.
        public void Cancel()
        {
            foreach (var handle in handles)
            {
                if (handle.IsActive()) handle.Cancel();
            }
            handles.Clear();
        }

        // Completes the motions still running; those already ended are skipped.
        public void Complete()
        {
            foreach (var handle in handles)
            {
                if (handle.IsActive()) handle.Complete();
            }
            handles.Clear();
        }
    }
}
