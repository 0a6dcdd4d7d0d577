// Stand-in for FishNet's IBroadcast (marks a struct as a broadcast message).
namespace FishNet.Broadcast
{
    /// <summary>Implemented by structs sent with RegisterBroadcast/Broadcast.</summary>
    public interface IBroadcast
    {
    }
}
