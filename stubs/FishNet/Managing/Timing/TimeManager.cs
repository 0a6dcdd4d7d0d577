// Stand-in for FishNet's TimeManager (the network tick).
using System;
using UnityEngine;

namespace FishNet.Managing.Timing
{
    /// <summary>
    /// Counts ticks at a fixed rate in real time while the server or client runs: a server from its
    /// start, a remote client from the server's start (one machine, one clock), so both name the
    /// same moment alike.
    /// </summary>
    public sealed class TimeManager : MonoBehaviour
    {
        private const ushort TickRate = 30;

        /// <summary>The server's start (UTC, DateTime ticks): tick 0; 0 until the network first runs.</summary>
        internal long StartUtcTicks { get; private set; }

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

        /// <summary>A remote client counts from the server's start.</summary>
        internal void SetStart(long startUtcTicks)
        {
            StartUtcTicks = startUtcTicks;
            AdvanceTime();
        }

        /// <summary>Called by the NetworkManager each frame while the network runs.</summary>
        internal void AdvanceTime()
        {
            long now = DateTime.UtcNow.Ticks;
            if (StartUtcTicks == 0)
            {
                StartUtcTicks = now;
            }
            Tick = (uint)((now - StartUtcTicks) / (TimeSpan.TicksPerSecond / TickRate));
            LocalTick = Tick;
        }
    }
}
