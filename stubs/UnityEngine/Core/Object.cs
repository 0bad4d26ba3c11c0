// Stand-in for Unity's Object (UnityEngine): identity, name, `== null` after Destroy, Destroy / Instantiate / FindObjectOfType.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    /// <summary>
    /// Unity's HideFlags also has HideInHierarchy, HideInInspector, NotEditable, HideAndDontSave
    /// and the other flags that make up DontSave. This stub keeps only None and DontSave.
    /// </summary>
    public enum HideFlags { None = 0, DontSave = 52 }

    public partial class Object
    {
        private static int s_NextInstanceID;
        private int m_InstanceID;
        private string m_Name;
        internal bool m_Destroyed;

        public Object()
        {
            m_InstanceID = ++s_NextInstanceID;
            EngineLoop.Register(this);
        }

        public string name
        {
            get => this is Component c && c.gameObject is { } go && !ReferenceEquals(go, this) ? go.name : m_Name ?? "";
            set { if (this is Component c && c.gameObject != null) c.gameObject.name = value; else m_Name = value; }
        }

        public HideFlags hideFlags { get; set; }

        public int GetInstanceID() => m_InstanceID;

        public override string ToString() => $"{name} ({GetType().Name})";

        public override bool Equals(object other) => other is Object o ? this == o : other == null && !IsAlive(this);
        public override int GetHashCode() => m_InstanceID;

        private static bool IsAlive(Object o) => !ReferenceEquals(o, null) && !o.m_Destroyed;

        public static bool operator ==(Object x, Object y)
        {
            bool xNull = !IsAlive(x), yNull = !IsAlive(y);
            if (xNull || yNull) return xNull && yNull;
            return ReferenceEquals(x, y);
        }

        public static bool operator !=(Object x, Object y) => !(x == y);
        public static implicit operator bool(Object exists) => IsAlive(exists);

        public static void Destroy(Object obj) { if (IsAlive(obj)) EngineLoop.QueueDestroy(obj); }
        public static void DestroyImmediate(Object obj) { if (IsAlive(obj)) EngineLoop.DestroyNow(obj); }

        /// <summary>
        /// This is the only Instantiate overload in this stub. Unity also has overloads without a
        /// position, with a parent, and so on.
        /// </summary>
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
            => (T)EngineLoop.Clone(original, position, rotation);

        public static T FindObjectOfType<T>() where T : Object => FindObjectsOfType<T>().FirstOrDefault();
        public static T[] FindObjectsOfType<T>() where T : Object => EngineLoop.FindObjects(typeof(T)).Cast<T>().ToArray();
    }
}
