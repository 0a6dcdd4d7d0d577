// Stand-in for UnityEngine.Object: identity, Unity's null rules, Destroy, Instantiate and the Find calls.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum FindObjectsSortMode { None, InstanceID }

    public enum FindObjectsInactive { Exclude, Include }

    [Flags]
    public enum HideFlags
    {
        None = 0,
        HideInHierarchy = 1,
        HideInInspector = 2,
        DontSaveInEditor = 4,
        NotEditable = 8,
        DontSaveInBuild = 16,
        DontUnloadUnusedAsset = 32,
        DontSave = 52,
        HideAndDontSave = 61
    }

    /// <summary>Base of every engine object; destroyed objects compare equal to null.</summary>
    public class Object
    {
        static int _nextId;
        readonly int _id = ++_nextId;
        string _name = "";
        internal bool destroyed;

        /// <summary>A component's name is its GameObject's name, as in Unity.</summary>
        public string name
        {
            get => this is Component c && !ReferenceEquals(c.gameObject, null) ? c.gameObject.name : _name;
            set
            {
                if (this is Component c && !ReferenceEquals(c.gameObject, null))
                    c.gameObject.name = value;
                else
                    _name = value ?? "";
            }
        }

        public HideFlags hideFlags { get; set; }

        public int GetInstanceID() => _id;

        public EntityId GetEntityId() => new EntityId((ulong)_id);

        public override string ToString() => name + " (" + GetType().Name + ")";

        public override bool Equals(object other) => other is Object o ? this == o : other == null && IsNull(this);

        public override int GetHashCode() => _id;

        internal static bool IsNull(Object o) => ReferenceEquals(o, null) || o.destroyed;

        public static bool operator ==(Object a, Object b)
        {
            bool an = IsNull(a), bn = IsNull(b);
            if (an || bn)
                return an && bn;
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) => !(a == b);

        public static implicit operator bool(Object o) => !IsNull(o);

        public static void Destroy(Object obj) => Destroy(obj, 0f);

        public static void Destroy(Object obj, float t)
        {
            if (!IsNull(obj))
                Engine.ScheduleDestroy(obj, t);
        }

        public static void DestroyImmediate(Object obj)
        {
            if (!IsNull(obj))
                Engine.DestroyNow(obj);
        }

        public static void DontDestroyOnLoad(Object target) => Engine.DontDestroyOnLoad(target);

        public static T Instantiate<T>(T original) where T : Object => (T)Engine.Clone(original, null, false, null, null);

        public static T Instantiate<T>(T original, Transform parent) where T : Object =>
            (T)Engine.Clone(original, parent, false, null, null);

        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object =>
            (T)Engine.Clone(original, parent, worldPositionStays, null, null);

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object =>
            (T)Engine.Clone(original, null, true, position, rotation);

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object =>
            (T)Engine.Clone(original, parent, true, position, rotation);

        internal Object ShallowCopy() => (Object)MemberwiseClone();

        internal void ResetIdentityAfterCopy()
        {
            // MemberwiseClone copied the id; a copy is a new object.
            System.Reflection.FieldInfo f = typeof(Object).GetField(nameof(_id),
                System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic);
            f.SetValue(this, ++_nextId);
            destroyed = false;
        }

        /// <summary>
        /// The sortMode argument is ignored in this stub, so the order is whatever Engine.FindAll
        /// returns; Unity sorts the result by instance ID when FindObjectsSortMode.InstanceID is
        /// given.
        /// </summary>
        public static T[] FindObjectsByType<T>(FindObjectsSortMode sortMode) where T : Object =>
            Engine.FindAll<T>(false).ToArray();

        /// <summary>
        /// Here too sortMode is ignored, unlike Unity, which sorts by instance ID for
        /// FindObjectsSortMode.InstanceID.
        /// </summary>
        public static T[] FindObjectsByType<T>(FindObjectsInactive inactive, FindObjectsSortMode sortMode) where T : Object =>
            Engine.FindAll<T>(inactive == FindObjectsInactive.Include).ToArray();

        public static T FindAnyObjectByType<T>() where T : Object => First(Engine.FindAll<T>(false));

        public static T FindAnyObjectByType<T>(FindObjectsInactive inactive) where T : Object =>
            First(Engine.FindAll<T>(inactive == FindObjectsInactive.Include));

        public static T FindFirstObjectByType<T>() where T : Object => First(Engine.FindAll<T>(false));

        public static T FindFirstObjectByType<T>(FindObjectsInactive inactive) where T : Object =>
            First(Engine.FindAll<T>(inactive == FindObjectsInactive.Include));

        static T First<T>(List<T> list) where T : Object => list.Count > 0 ? list[0] : null;
    }
}

namespace UnityEngine
{
    /// <summary>An object's stable identity.</summary>
    public readonly struct EntityId : IEquatable<EntityId>, IComparable<EntityId>
    {
        readonly ulong _value;

        internal EntityId(ulong value) => _value = value;

        public static ulong ToULong(EntityId id) => id._value;

        public bool Equals(EntityId other) => _value == other._value;

        public override bool Equals(object obj) => obj is EntityId e && Equals(e);

        public override int GetHashCode() => _value.GetHashCode();

        public int CompareTo(EntityId other) => _value.CompareTo(other._value);
    }
}
