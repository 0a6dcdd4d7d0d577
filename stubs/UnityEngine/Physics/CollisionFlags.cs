// Stand-in for UnityEngine's CollisionFlags (what CharacterController.Move touched).
namespace UnityEngine
{
    /// <summary>Sides of the character controller that touched something during a Move.</summary>
    [System.Flags]
    public enum CollisionFlags
    {
        None = 0,
        Sides = 1,
        Above = 2,
        Below = 4
    }
}
