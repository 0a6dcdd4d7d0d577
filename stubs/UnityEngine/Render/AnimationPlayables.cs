// Stand-in for UnityEngine.Animations' clip, mixer and output playables: holders of clip, weights, time and speed.
using UnityEngine.Playables;

namespace UnityEngine.Animations
{
    /// <summary>Plays one clip; holds its time, speed and whether it plays. The default value is invalid.</summary>
    public struct AnimationClipPlayable
    {
        readonly PlayableNode _node;

        AnimationClipPlayable(PlayableNode node)
        {
            _node = node;
        }

        public static AnimationClipPlayable Create(PlayableGraph graph, AnimationClip clip) =>
            new AnimationClipPlayable(new PlayableNode(graph.state, 0) { clip = clip });

        public static implicit operator Playable(AnimationClipPlayable playable) => new Playable(playable._node);

        public bool IsValid() => _node != null && _node.IsValid;

        public void SetApplyFootIK(bool value) => _node.applyFootIK = value;

        public void SetTime(double value) => _node.time = value;

        public double GetTime() => _node.time;

        public void SetSpeed(double value) => _node.speed = value;

        public void Play() => _node.playing = true;
    }

    /// <summary>Blends its inputs by weight; holds the weights. The default value is invalid.</summary>
    public struct AnimationMixerPlayable
    {
        readonly PlayableNode _node;

        AnimationMixerPlayable(PlayableNode node)
        {
            _node = node;
        }

        public static AnimationMixerPlayable Create(PlayableGraph graph, int inputCount) =>
            new AnimationMixerPlayable(new PlayableNode(graph.state, inputCount));

        public static implicit operator Playable(AnimationMixerPlayable playable) => new Playable(playable._node);

        public bool IsValid() => _node != null && _node.IsValid;

        public void SetInputWeight(int inputIndex, float weight) => _node.weights[inputIndex] = weight;

        /// <summary>The playable plugged into that input; an invalid one when the input is empty.</summary>
        public Playable GetInput(int inputPort) => new Playable(_node.inputs[inputPort]);
    }

    /// <summary>Sends a graph's result to an Animator; holds the target and its source playable.</summary>
    public struct AnimationPlayableOutput
    {
        sealed class OutputState
        {
            internal string name;
            internal Animator target;
            internal PlayableNode source;
        }

        readonly OutputState _state;

        AnimationPlayableOutput(OutputState state)
        {
            _state = state;
        }

        public static AnimationPlayableOutput Create(PlayableGraph graph, string name, Animator target) =>
            new AnimationPlayableOutput(new OutputState { name = name, target = target });

        public void SetSourcePlayable(Playable value) => _state.source = value.node;
    }
}
