// Stand-in for LitMotion's motion scheduler (LitMotion): advances every running motion once a frame, on the
// player loop's BeforeUpdate with Time.deltaTime; a new scene drops them all.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace LitMotion
{
    internal static partial class MotionScheduler
    {
        private static readonly List<MotionBase> running = new List<MotionBase>(); // in start order
        private static readonly Dictionary<int, MotionBase> byId = new Dictionary<int, MotionBase>();
        private static int lastId;

        static MotionScheduler()
        {
            EngineLoop.BeforeUpdate += Update;
            EngineLoop.SceneReset += Clear;
        }

        internal static MotionHandle Start(MotionBase motion)
        {
            motion.Id = ++lastId;
            // The start value is written at once (unless the motion starts with a skipped delay).
            if (!motion.ApplyAt(0f))
            {
                running.Add(motion);
                byId.Add(motion.Id, motion);
            }
            else
            {
                Finish(motion); // zero duration: ends as it starts
            }
            return new MotionHandle(motion.Id);
        }

        internal static bool IsActive(int id) => byId.ContainsKey(id);

        internal static void Cancel(int id) => Remove(Get(id));

        internal static void Complete(int id)
        {
            var motion = Get(id);
            Remove(motion);
            motion.ApplyEnd();
            Finish(motion);
        }

        internal static void Link(int id, GameObject gameObject)
        {
            if (byId.TryGetValue(id, out var motion)) motion.Link = gameObject;
        }

        private static MotionBase Get(int id)
        {
            if (!byId.TryGetValue(id, out var motion))
                throw new InvalidOperationException("Motion has already ended (completed or canceled).");
            return motion;
        }

        private static void Remove(MotionBase motion)
        {
            byId.Remove(motion.Id);
            running.Remove(motion);
        }

        private static void Finish(MotionBase motion) => motion.OnComplete?.Invoke();

        private static void Update()
        {
            float deltaTime = Time.deltaTime;
            foreach (var motion in running.ToArray())
            {
                if (!byId.ContainsKey(motion.Id)) continue; // ended by an earlier motion's callback
                if (motion.LinkDestroyed)
                {
                    Remove(motion);
                    continue;
                }
                motion.Elapsed += deltaTime;
                try
                {
                    if (motion.ApplyAt(motion.Elapsed))
                    {
                        Remove(motion);
                        Finish(motion);
                    }
                }
                catch (Exception e)
                {
                    // As Unity does for a script's Update: the error is logged and the frame goes on; the motion ends.
                    Remove(motion);
                    Debug.LogError($"{e.GetType().Name}: {e.Message}");
                }
            }
        }

        private static void Clear()
        {
            running.Clear();
            byId.Clear();
        }
    }
}
