// Stand-in for FishNet's PreciseTick (a tick value that may be unset).
namespace FishNet.Managing.Timing
{
    /// <summary>A tick; 0 means unset.</summary>
    public struct PreciseTick
    {
        public uint Tick;

        public PreciseTick(uint tick)
        {
            Tick = tick;
        }

        public bool IsValid()
        {
            return Tick != 0;
        }
    }
}
