/*
 * Holds five core attributes and derives mana regeneration from spirit plus a gear bonus. Property
 * setters clamp to zero. ApplyClassDefaults overwrites all five attributes with a class preset and
 * resets the gear bonus.
 */
using UnityEngine;

/// <summary>
/// Core RPG attributes.
/// </summary>
public class CharacterStats : MonoBehaviour
{
	[SerializeField]
	private float spirit = 10f;

	[SerializeField]
	private float intellect = 10f;

	[SerializeField]
	private float stamina = 10f;

	[SerializeField]
	private float strength = 10f;

	[SerializeField]
	private float agility = 10f;

	public float Spirit
	{
		get => spirit;
		// Negative assignments become 0; this clamp applies only through the property, not through
		// serialized values.
		set => spirit = Mathf.Max(0f, value);
	}

	public float Intellect
	{
		get => intellect;
		set => intellect = Mathf.Max(0f, value);
	}

	public float Stamina
	{
		get => stamina;
		set => stamina = Mathf.Max(0f, value);
	}

	public float Strength
	{
		get => strength;
		set => strength = Mathf.Max(0f, value);
	}

	public float Agility
	{
		get => agility;
		set => agility = Mathf.Max(0f, value);
	}

	/// <summary>Extra mana per 5s from gear.</summary>
	public float GearManaRegenPer5 { get; set; } = 0f;

	/// <summary>
	/// Base 3 plus a tenth of spirit plus gear: the Healer preset (spirit 14, no gear) gives 3 +
	/// 1.4 = 4.4 per 5s.
	/// </summary>
	public float ManaRegenPer5
	{
		get
		{
			float spiritBonus = spirit * 0.10f;
			return 3f + spiritBonus + GearManaRegenPer5;
		}
	}

	/// <summary>
	/// Per-second rate is the per-5s value divided by 5, so 4.4 becomes 0.88.
	/// </summary>
	public float ManaRegenPerSecond => ManaRegenPer5 / 5f;

	public void ApplyClassDefaults(PlayerClass cls)
	{
		switch (cls)
		{
			case PlayerClass.Healer:
				spirit = 14f;
				intellect = 14f;
				stamina = 10f;
				strength = 4f;
				agility = 6f;
				break;
			case PlayerClass.Melee:
				spirit = 6f;
				intellect = 4f;
				stamina = 14f;
				strength = 16f;
				agility = 10f;
				break;
			// Every class other than Healer and Melee receives this preset.
			default:
				spirit = 12f;
				intellect = 16f;
				stamina = 10f;
				strength = 4f;
				agility = 6f;
				break;
		}

		// The gear bonus is zeroed, so gear regen must be reapplied after a class change.
		GearManaRegenPer5 = 0f;
	}
}
