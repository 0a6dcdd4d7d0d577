using UnityEngine;

/// <summary>
/// Holy Priest player combat: Flash Heal, Holy Stun, Renew, Cleanse and Trinket. Declared with
/// the members its callers use; the combat issue writes it.
/// </summary>
public class HealerCombat : MonoBehaviour
{
    public float FlashHealManaCost => 0f;
    public float StunManaCost => 0f;
    public float RenewManaCost => 0f;
    public float CleanseManaCost => 0f;

    public float HealCooldown => 1.5f;
    public float StunCooldown => 30f;
    public float RenewCooldown => 8f;
    public float CleanseCooldown => 20f;
    public float TrinketCooldown => 120f;
    public float GlobalCooldown => 1.5f;

    public float HealCooldownRemaining => 0f;
    public float StunCooldownRemaining => 0f;
    public float RenewCooldownRemaining => 0f;
    public float CleanseCooldownRemaining => 0f;
    public float TrinketCooldownRemaining => 0f;
    public float GcdRemaining => 0f;

    public bool OnGcd => false;
    public bool TrinketReady => true;
    public bool IsCasting => false;
    public float CastProgress => 0f;
    public float ActiveCastDuration => 0f;

    public bool TryActivateFromHud(KeybindManager.Action action)
    {
        return false;
    }

    public bool TryReceiveKick(SpellSchool school, float lockSeconds)
    {
        return false;
    }

    public void CancelActiveCast(bool refund)
    {
    }

    public void ResetCombatState()
    {
    }
}
