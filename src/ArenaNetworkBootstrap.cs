/// <summary>
/// Creates the NetworkManager and its arena components when none exists. Declared with the
/// members its callers use; the networking issue writes it.
/// </summary>
public static class ArenaNetworkBootstrap
{
    public static void EnsureNow()
    {
    }
}
