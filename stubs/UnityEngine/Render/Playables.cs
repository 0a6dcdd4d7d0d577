// Stand-in for UnityEngine.Playables (PlayableGraph, Playable, DirectorUpdateMode): holders of graph wiring, weights, times and speeds.
using System.Collections.Generic;

namespace UnityEngine.Playables
{
    /// <summary>Which clock a playable graph follows.</summary>
    public enum DirectorUpdateMode
    {
        GameTime = 1,
        UnscaledGameTime = 2
    }

    /// <summary>The state behind a playable handle: its inputs, their weights, and its time and speed.</summary>
    internal class PlayableNode
    {
        internal readonly PlayableGraph.GraphState graph;
        internal readonly List<PlayableNode> inputs = new List<PlayableNode>();
        internal readonly List<float> weights = new List<float>();
        internal AnimationClip clip;
        internal double time;
        internal double speed = 1d;
        internal bool playing = true;
        internal bool applyFootIK = true;
        internal bool destroyed;

        internal PlayableNode(PlayableGraph.GraphState graph, int inputCount)
        {
            this.graph = graph;
            for (int i = 0; i < inputCount; i++)
            {
                inputs.Add(null);
                weights.Add(0f);
            }
            graph.nodes.Add(this);
        }

        internal bool IsValid => !destroyed && !graph.destroyed;
    }

    /// <summary>A generic handle to a node of a playable graph; the default value is invalid.</summary>
    public struct Playable
    {
        internal readonly PlayableNode node;

        internal Playable(PlayableNode node)
        {
            this.node = node;
        }

        public bool IsValid() => node != null && node.IsValid;

        public void Destroy()
        {
            if (node != null)
                node.destroyed = true;
        }
    }

    /// <summary>A graph of playables; holds its nodes, time mode and whether it plays. The default value is invalid.</summary>
    public struct PlayableGraph
    {
        internal class GraphState
        {
            internal readonly string name;
            internal readonly List<PlayableNode> nodes = new List<PlayableNode>();
            internal DirectorUpdateMode timeUpdateMode = DirectorUpdateMode.GameTime;
            internal bool playing;
            internal bool destroyed;

            internal GraphState(string name)
            {
                this.name = name;
            }
        }

        internal readonly GraphState state;

        PlayableGraph(GraphState state)
        {
            this.state = state;
        }

        public static PlayableGraph Create(string name) => new PlayableGraph(new GraphState(name));

        public bool IsValid() => state != null && !state.destroyed;

        public void SetTimeUpdateMode(DirectorUpdateMode value) => state.timeUpdateMode = value;

        public void Play() => state.playing = true;

        public void Destroy()
        {
            state.destroyed = true;
            foreach (PlayableNode node in state.nodes)
                node.destroyed = true;
        }

        /// <summary>Plugs source into the destination's input port.</summary>
        public bool Connect(Playable source, int sourceOutputPort, Playable destination, int destinationInputPort)
        {
            destination.node.inputs[destinationInputPort] = source.node;
            return true;
        }

        /// <summary>Empties the input port of the given playable.</summary>
        public void Disconnect(Playable input, int inputPort)
        {
            input.node.inputs[inputPort] = null;
        }
    }
}
