/// <summary>Kind of instance a session is in: none (the hub) or an arena match.</summary>
public enum InstanceType
{
    None,
    Arena
}
