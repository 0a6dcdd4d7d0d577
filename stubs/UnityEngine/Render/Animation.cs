// Stand-in for UnityEngine's legacy Animation, AnimationState and AnimationClip: holders of clips and play state.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>What a clip does when it reaches its end.</summary>
    public enum WrapMode
    {
        Default = 0,
        Loop = 2
    }

    /// <summary>A clip of animation; only its name, length and flags are held (no curves).</summary>
    public class AnimationClip : Object
    {
        /// <summary>Length in seconds.</summary>
        public float length { get; internal set; }

        public bool legacy { get; set; }

        public WrapMode wrapMode { get; set; }
    }

    /// <summary>One clip inside an Animation component, with its play position.</summary>
    public class AnimationState
    {
        internal bool playing;

        internal AnimationState(AnimationClip clip, string name)
        {
            this.clip = clip;
            this.name = name;
        }

        public AnimationClip clip { get; }

        public string name { get; }

        public float normalizedTime { get; set; }
    }

    /// <summary>Legacy clip player: holds its clips and which one plays; poses nothing.</summary>
    public class Animation : Behaviour, IEnumerable
    {
        List<AnimationState> _states = new List<AnimationState>();

        public bool playAutomatically { get; set; } = true;

        public WrapMode wrapMode { get; set; }

        public AnimationState this[string name] => _states.Find(s => s.name == name);

        public AnimationClip GetClip(string name) => this[name]?.clip;

        public void AddClip(AnimationClip clip, string newName)
        {
            _states.RemoveAll(s => s.name == newName);
            _states.Add(new AnimationState(clip, newName));
        }

        /// <summary>Plays the named clip alone; false when there is no such clip.</summary>
        public bool Play(string animation)
        {
            AnimationState state = this[animation];
            if (state == null)
                return false;
            foreach (AnimationState s in _states)
                s.playing = s == state;
            return true;
        }

        public void Stop()
        {
            foreach (AnimationState s in _states)
            {
                s.playing = false;
                s.normalizedTime = 0f;
            }
        }

        /// <summary>Nothing to apply: no pose is computed here.</summary>
        public void Sample()
        {
        }

        public IEnumerator GetEnumerator() => _states.ToArray().GetEnumerator();

        internal override void OnComponentAdded()
        {
            // A copied component gets its own states.
            _states = _states.ConvertAll(s => new AnimationState(s.clip, s.name));
        }
    }
}
