// Stand-in for FishNet's Channel (how a message is sent).
namespace FishNet.Transporting
{
    /// <summary>Delivery channel of a message.</summary>
    public enum Channel : byte
    {
        Reliable = 0,
        Unreliable = 1
    }
}
