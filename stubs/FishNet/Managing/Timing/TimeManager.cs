// Stand-in for FishNet's TimeManager (the network tick).
using System;
using UnityEngine;

namespace FishNet.Managing.Timing
{
    /// <summary>Counts ticks at a fixed rate while the server or client runs.</summary>
    public sealed class TimeManager : MonoBehaviour
    {
        private const ushort TickRate = 30;

        private double _elapsed;

        /// <summary>The server's tick (on a client, its estimate of it).</summary>
        public uint Tick { get; private set; }

        /// <summary>This process's own tick.</summary>
        public uint LocalTick { get; private set; }

        /// <summary>Seconds per tick.</summary>
        public double TickDelta => 1d / TickRate;

        public PreciseTick GetPreciseTick(uint tick)
        {
            return new PreciseTick(tick);
        }

        /// <summary>Whole ticks in the given seconds, rounded up.</summary>
        public uint TimeToTicks(double time)
        {
            return (uint)Math.Ceiling(time / TickDelta);
        }

        /// <summary>A remote client starts counting from the server's tick, so both name the same moment alike.</summary>
        internal void SetTick(uint tick)
        {
            Tick = tick;
            LocalTick = tick;
            _elapsed = 0d;
        }

        /// <summary>Called by the NetworkManager each frame while the network runs.</summary>
        internal void AdvanceTime(double deltaTime)
        {
            _elapsed += deltaTime;
            while (_elapsed >= TickDelta)
            {
                _elapsed -= TickDelta;
                Tick++;
                LocalTick++;
            }
        }
    }
}
