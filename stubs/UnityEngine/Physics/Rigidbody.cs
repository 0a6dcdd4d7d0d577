// Stand-in for UnityEngine's Rigidbody (the game only finds and removes them; a body makes its colliders raise triggers).
namespace UnityEngine
{
    /// <summary>Physics body marker; colliders under it raise trigger messages.</summary>
    public class Rigidbody : Component
    {
    }
}
