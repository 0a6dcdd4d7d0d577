/*
 * Stores a unit's team, role and display name for targeting.
 */
using UnityEngine;

public class TeamMember : MonoBehaviour
{
    public TeamId team;
    public ClassRole role;
    public bool IsAlly => team == TeamId.Ally;
    public bool IsEnemy => team == TeamId.Enemy;
    public string displayName = "Unit";
}
