// Stand-in for UnityEngine.AudioListener (no sound is played).
namespace UnityEngine
{
    /// <summary>The scene's ears; a holder only.</summary>
    public sealed class AudioListener : Behaviour { }
}
