// Stand-in for UnityEngine's QueryTriggerInteraction.
namespace UnityEngine
{
    /// <summary>Whether a query hits trigger colliders (UseGlobal hits them, the default setting).</summary>
    public enum QueryTriggerInteraction
    {
        UseGlobal = 0,
        Ignore = 1,
        Collide = 2
    }
}
