using System.Linq;
using UnityEngine;
using UnityEngine.InputSystem;
using Xunit;

/// <summary>
/// The three class kits as Enter World makes them, tried in the hub on its training dummy and a
/// friendly town NPC, then the combat rules they rest on.
/// </summary>
public class CombatTests
{
    /// <summary>Creates a character of the class (null: the default Frost Mage), enters the hub and clicks the Dawn training dummy.</summary>
    static GameObject EnterHub(string classButton, out Health dummy)
    {
        TestGame.Boot();
        TestGame.CreateCharacter(classButton == null ? new string[0] : new[] { classButton });
        TestGame.Click("Enter World");
        GameObject player = GameObject.Find("Player");
        dummy = GameObject.Find("TrainingDummy_Dawn").GetComponent<Health>();
        ClickOn(dummy);
        Assert.Same(dummy, player.GetComponent<TargetingSystem>().CurrentTarget);
        return player;
    }

    static void ClickOn(Health unit)
    {
        Vector3 p = Camera.main.WorldToScreenPoint(LineOfSight.AimPosition(unit.transform, 0.9f));
        InputHost.SetMousePosition(p.x, p.y);
        TestGame.Key("LeftButton");
    }

    /// <summary>Lets time pass in 0.25 s frames: casts, cooldowns, swing timers.</summary>
    static void Wait(float seconds) => EngineHost.Frames(Mathf.CeilToInt(seconds / 0.25f), 0.25f);

    /// <summary>Lets bolts fly and dashes run: frames short enough that a homing bolt cannot step over its hit radius.</summary>
    static void Fly(float seconds) => EngineHost.Frames(Mathf.CeilToInt(seconds / 0.025f), 0.025f);

    static void StandAt(GameObject player, Health unit, float distance)
    {
        Vector3 away = player.transform.position - unit.transform.position;
        away.y = 0f;
        player.transform.position = unit.transform.position + away.normalized * distance;
    }

    static string Hint() => string.Join("|", GUIHost.LastFrame.Where(r => r.Kind == "Label").Select(r => r.Text));

    [Fact]
    public void FrostMage_Kit_OnTheTrainingDummy()
    {
        GameObject player = EnterHub(null, out Health dummy);
        var mage = player.GetComponent<DpsCombat>();
        var mana = player.GetComponent<ManaResource>();
        var cc = dummy.GetComponent<CrowdControl>();
        Assert.Equal(ItemCatalog.NoviceFrostWand.id, player.GetComponent<Equipment>().Get(EquipSlot.Wand).id);

        // With no target Frostbolt is refused with its message, and nothing is spent.
        var targeting = player.GetComponent<TargetingSystem>();
        targeting.ClearTarget();
        Assert.True(mage.TryActivateFromHud(KeybindManager.Action.DpsBolt));
        TestGame.Frames(1);
        Assert.Contains("You have no target.", Hint());
        Assert.Equal(mana.Max, mana.Current);
        targeting.SetTarget(dummy);

        // Frostbolt: mana goes at the start of the 1.5 s cast, the bolt lands after it.
        Assert.True(mage.TryActivateFromHud(KeybindManager.Action.DpsBolt));
        Assert.True(mage.IsCasting);
        Assert.InRange(mana.Current, 86f, 86.5f);
        Wait(1.6f);
        Fly(0.6f);
        Assert.Equal(dummy.Max - 28f, dummy.Current);
        Assert.True(player.GetComponent<CombatPresence>().InCombat);

        // Frost Nova roots the dummy close by; Ice Lance then shatters for five times its damage.
        StandAt(player, dummy, 4f);
        Assert.True(mage.TryActivateFromHud(KeybindManager.Action.DpsNova));
        Assert.True(cc.IsRooted);
        float beforeLance = dummy.Current;
        Wait(0.6f);
        Assert.True(mage.TryActivateFromHud(KeybindManager.Action.DpsLance));
        Fly(0.4f);
        Assert.Equal(beforeLance - 40f, dummy.Current);

        // Polymorph is a cast; the snare bolt's damage breaks it and leaves the slow.
        Wait(0.6f);
        Assert.True(mage.TryActivateFromHud(KeybindManager.Action.DpsPoly));
        Wait(1.6f);
        Assert.True(cc.IsPolymorphed);
        Assert.True(mage.TryActivateFromHud(KeybindManager.Action.DpsSnare));
        Fly(0.4f);
        Assert.False(cc.IsPolymorphed);
        Assert.True(cc.IsSnared);

        // Moving cuts a Frostbolt and gives its mana back; spent mana comes back over time too.
        Wait(0.6f);
        float spent = mana.Current;
        Assert.True(mage.TryActivateFromHud(KeybindManager.Action.DpsBolt));
        InputHost.Hold("W", 2);
        TestGame.Frames(2);
        Assert.False(mage.IsCasting);
        Assert.InRange(mana.Current, spent, spent + 0.1f);
        Wait(3f);
        Assert.True(mana.Current > spent + 1f);

        // Trinket breaks a root on yourself.
        player.GetComponent<CrowdControl>().TryApplyRoot(5f);
        Assert.True(mage.TryActivateFromHud(KeybindManager.Action.DpsTrinket));
        Assert.False(player.GetComponent<CrowdControl>().IsRooted);
    }

    [Fact]
    public void PolymorphedMage_OnlyTheTrinketAnswers_OnTheHudAndTheKeyboard()
    {
        GameObject player = EnterHub(null, out _);
        var mage = player.GetComponent<DpsCombat>();
        var cc = player.GetComponent<CrowdControl>();
        Assert.True(cc.TryApplyPolymorph(6f));
        Assert.False(mage.TryActivateFromHud(KeybindManager.Action.DpsBolt));
        Assert.False(mage.IsCasting);

        // Without the canvas HUD the kit reads the keys itself: T breaks the polymorph.
        HudController.Instance.enabled = false;
        TestGame.Key("T");
        Assert.False(cc.IsPolymorphed);
        Assert.False(mage.TrinketReady);
    }

    [Fact]
    public void Warrior_Kit_OnTheTrainingDummy()
    {
        GameObject player = EnterHub("Warrior", out Health dummy);
        var warrior = player.GetComponent<MeleeCombat>();
        var warpath = player.GetComponent<WarpathResource>();
        var auto = player.GetComponent<AutoAttack>();

        // Out of reach Strike is refused; Charge needs Warpath, which only landed hits give.
        Assert.True(warrior.TryActivateFromHud(KeybindManager.Action.MeleeStrike));
        TestGame.Frames(1);
        Assert.Contains("Out of range.", Hint());
        Assert.True(warrior.TryActivateFromHud(KeybindManager.Action.MeleeCharge));
        TestGame.Frames(1);
        Assert.Contains("Not enough Warpath.", Hint());
        Assert.Equal(dummy.Max, dummy.Current);
        Assert.False(player.GetComponent<CombatAbilityBridge>().TryActivate(KeybindManager.Action.HealWand));
        TestGame.Frames(1);
        Assert.Contains("Need a wand equipped.", Hint());

        // Strike in reach hits, fills Warpath and starts the auto-attack swing timer.
        StandAt(player, dummy, 3f);
        Assert.True(warrior.TryActivateFromHud(KeybindManager.Action.MeleeStrike));
        Assert.Equal(dummy.Max - 22f, dummy.Current);
        Assert.Equal(WarpathResource.GainPerHit, warpath.Current);
        Assert.Equal(AutoAttack.Mode.Melee, auto.CurrentMode);
        Wait(auto.SwingSeconds + 0.1f);
        Assert.Equal(2f * WarpathResource.GainPerHit, warpath.Current);

        // Stun spends Warpath and stuns through CrowdControl.
        warpath.Gain(30f);
        float before = warpath.Current;
        Assert.True(warrior.TryActivateFromHud(KeybindManager.Action.MeleeStun));
        Assert.True(dummy.GetComponent<CrowdControl>().IsStunned);
        Assert.Equal(before - warrior.StunManaCost, warpath.Current);

        // Charge closes a gap of 15 yards.
        auto.StopAttack();
        Wait(1.6f);
        StandAt(player, dummy, 15f);
        Assert.True(warrior.TryActivateFromHud(KeybindManager.Action.MeleeCharge));
        Fly(0.6f);
        Assert.False(warrior.IsCharging);
        Assert.True(Vector3.Distance(player.transform.position, dummy.transform.position) <= CombatRanges.Melee);

        // Trinket breaks a root on yourself.
        player.GetComponent<CrowdControl>().TryApplyRoot(5f);
        Assert.True(warrior.TryActivateFromHud(KeybindManager.Action.MeleeTrinket));
        Assert.False(player.GetComponent<CrowdControl>().IsRooted);
    }

    [Fact]
    public void HolyPriest_Kit_OnAFriendAndAFoe()
    {
        GameObject player = EnterHub("Holy Priest", out Health dummy);
        var priest = player.GetComponent<HealerCombat>();
        var mana = player.GetComponent<ManaResource>();
        var self = player.GetComponent<Health>();
        Health friend = GameObject.Find("GearVendor_Dawn").GetComponent<Health>();
        friend.TakeDamage(100f, null);

        // Holy Stun on the dummy: six seconds through CrowdControl; a heal on a foe lands on yourself.
        Assert.True(priest.TryActivateFromHud(KeybindManager.Action.HealStun));
        Assert.InRange(dummy.GetComponent<CrowdControl>().StunTimeLeft, 5.9f, 6f);
        Assert.Equal(mana.Max - priest.StunManaCost, mana.Current, 0);
        Wait(1.6f);
        self.TakeDamage(50f, null);
        Assert.True(priest.TryActivateFromHud(KeybindManager.Action.HealRenew));
        Assert.True(player.GetComponent<HotBuff>().IsActive);

        // Flash Heal on the friendly Quartermaster, picked on its party frame row: a 1.5 s cast, the heal when it ends.
        Assert.True(UnityEngine.EventSystems.EventSystemHost.Click("frame_party/Unit_1"));
        TestGame.Frames(2);
        Assert.Same(friend, player.GetComponent<TargetingSystem>().CurrentTarget);
        Wait(1.6f);
        Assert.True(priest.TryActivateFromHud(KeybindManager.Action.HealFlash));
        Assert.True(priest.IsCasting);
        Wait(1.6f);
        Assert.False(priest.IsCasting);
        Assert.Equal(135f, friend.Current);
        Assert.True(self.Current > 100f);

        // Cleanse takes the root off the friend; with nothing on it, it is not spent.
        friend.GetComponent<CrowdControl>().TryApplyRoot(5f);
        Assert.True(priest.TryActivateFromHud(KeybindManager.Action.HealCleanse));
        Assert.False(friend.GetComponent<CrowdControl>().IsRooted);
        Assert.True(priest.CleanseCooldownRemaining > 0f);

        // Trinket breaks your own stun; the wand fires on its swing timer.
        player.GetComponent<CrowdControl>().TryApplyStun(4f);
        Assert.True(priest.TryActivateFromHud(KeybindManager.Action.HealTrinket));
        Assert.False(player.GetComponent<CrowdControl>().IsStunned);
        Assert.False(priest.TrinketReady);
        ClickOn(dummy);
        var bridge = player.GetComponent<CombatAbilityBridge>();
        Assert.True(bridge.TryActivate(KeybindManager.Action.HealWand));
        float dummyHp = dummy.Current;
        Wait(player.GetComponent<AutoAttack>().SwingSeconds);
        Fly(0.5f);
        Assert.True(dummy.Current < dummyHp);

        // Without the canvas HUD the kit reads KeybindManager's keys itself: Q is Flash Heal.
        HudController.Instance.enabled = false;
        TestGame.Key("Q");
        Assert.True(priest.IsCasting);
    }

    [Fact]
    public void Loadout_SwitchedBackToWarrior_HasWarpathAgain()
    {
        GameObject player = EnterHub("Warrior", out _);
        var loadout = player.GetComponent<ClassLoadout>();
        loadout.Apply(PlayerClass.Dps, false);
        loadout.Apply(PlayerClass.Melee, false);
        TestGame.Frames(2);
        Assert.True(player.GetComponent<WarpathResource>().enabled);
        Assert.Contains("Warpath", TestGame.Screen());
    }

    /// <summary>A caster enemy built as ArenaBuilder builds one, a few yards in front of the player.</summary>
    static EnemyAI SpawnEnemy(GameObject player, float distance)
    {
        var go = new GameObject("Raider");
        go.transform.position = player.transform.position + player.transform.forward * distance;
        var body = go.AddComponent<CharacterController>();
        body.height = 1.8f;
        body.radius = 0.45f;
        body.center = new Vector3(0f, 0.9f, 0f);
        UnitGhostCollision.Apply(go);
        return go.AddComponent<EnemyAI>();
    }

    [Fact]
    public void Kicks_CutTheCast_LockItsSchool_AndRefundNothing()
    {
        GameObject player = EnterHub(null, out _);
        var mage = player.GetComponent<DpsCombat>();
        var mana = player.GetComponent<ManaResource>();
        EnemyAI enemy = SpawnEnemy(player, 8f);
        Wait(2f);
        Assert.True(enemy.IsCasting);

        // Your Counterspell cuts the enemy's cast and locks its school.
        ClickOn(enemy.GetComponent<Health>());
        Assert.True(mage.TryActivateFromHud(KeybindManager.Action.DpsKick));
        Assert.False(enemy.IsCasting);
        Assert.True(enemy.GetComponent<SchoolLock>().IsLocked(SpellSchool.Arcane));

        // The enemy kicks your Frostbolt back: the mana is gone and Frost is locked.
        float full = mana.Current;
        Assert.True(mage.TryActivateFromHud(KeybindManager.Action.DpsBolt));
        TestGame.Frames(2);
        Assert.False(mage.IsCasting);
        Assert.True(player.GetComponent<SchoolLock>().IsLocked(SpellSchool.Frost));
        Assert.InRange(mana.Current, full - mage.BoltManaCost, full - mage.BoltManaCost + 0.1f);
        Wait(0.6f);
        float before = mana.Current;
        Assert.True(mage.TryActivateFromHud(KeybindManager.Action.DpsLance));
        Assert.Equal(before, mana.Current);
        Assert.False(mage.OnGcd);
    }

    [Fact]
    public void HealerCasts_RefusedSpendNothing_MovingOrEscapeRefund_AKickDoesNot()
    {
        GameObject player = EnterHub("Holy Priest", out Health dummy);
        var priest = player.GetComponent<HealerCombat>();
        var mana = player.GetComponent<ManaResource>();
        var targeting = player.GetComponent<TargetingSystem>();
        float full = mana.Current;

        // No target, a target out of range, a target behind a wall: refused with the reason, nothing spent.
        targeting.ClearTarget();
        Assert.True(priest.TryActivateFromHud(KeybindManager.Action.HealStun));
        TestGame.Frames(1);
        Assert.Contains("You have no target.", Hint());
        targeting.SetTarget(GameObject.Find("TrainingDummy_Dusk").GetComponent<Health>());
        Assert.True(priest.TryActivateFromHud(KeybindManager.Action.HealStun));
        TestGame.Frames(1);
        Assert.Contains("Out of range.", Hint());
        var wall = GameObject.CreatePrimitive(PrimitiveType.Cube);
        wall.transform.position = (player.transform.position + dummy.transform.position) * 0.5f + Vector3.up;
        wall.transform.localScale = new Vector3(3f, 4f, 3f);
        targeting.SetTarget(dummy);
        Assert.True(priest.TryActivateFromHud(KeybindManager.Action.HealStun));
        TestGame.Frames(1);
        Assert.Contains("Target not in line of sight.", Hint());
        Assert.Equal(full, mana.Current);
        Assert.False(priest.OnGcd);
        Assert.Equal(0f, priest.StunCooldownRemaining);

        // A Flash Heal (on yourself, the target being a foe) cut by moving or by Escape gives its mana back.
        Assert.True(priest.TryActivateFromHud(KeybindManager.Action.HealFlash));
        Assert.Equal(full - priest.FlashHealManaCost, mana.Current);
        InputHost.Hold("W", 2);
        TestGame.Frames(2);
        Assert.False(priest.IsCasting);
        Assert.Equal(full, mana.Current);
        Wait(1.5f);
        Assert.True(priest.TryActivateFromHud(KeybindManager.Action.HealFlash));
        TestGame.Key("Escape");
        Assert.False(priest.IsCasting);
        Assert.Equal(full, mana.Current);

        // An enemy's kick does not: it also locks Holy, so Renew is refused while it lasts.
        Wait(1.5f);
        Assert.True(priest.TryActivateFromHud(KeybindManager.Action.HealFlash));
        SpawnEnemy(player, 8f);
        TestGame.Frames(2);
        Assert.False(priest.IsCasting);
        Assert.InRange(mana.Current, full - priest.FlashHealManaCost, full - priest.FlashHealManaCost + 0.1f);
        Assert.True(player.GetComponent<SchoolLock>().IsLocked(SpellSchool.Holy));
        Wait(1.5f);
        Assert.True(priest.TryActivateFromHud(KeybindManager.Action.HealRenew));
        TestGame.Frames(1);
        Assert.Contains("Silenced (Holy)", Hint());
    }

    [Fact]
    public void Health_HandsDamageAndHealingOn()
    {
        TestGame.Boot();
        var attacker = new GameObject("Attacker");
        attacker.AddComponent<TeamMember>().displayName = "Attacker";
        var attackerCombat = attacker.AddComponent<CombatPresence>();
        var stats = attacker.AddComponent<CombatStatsTracker>();
        var warpath = attacker.AddComponent<WarpathResource>();
        var victim = new GameObject("Victim");
        var victimCombat = victim.AddComponent<CombatPresence>();
        var cc = victim.AddComponent<CrowdControl>();
        var health = victim.AddComponent<Health>();
        int died = 0;
        health.Died += _ => died++;
        Assert.True(cc.TryApplyPolymorph(6f));

        // Damage: both sides in combat, the attacker's stats and Warpath, polymorph broken.
        health.TakeDamage(30f, attacker);
        Assert.Equal(70f, health.Current);
        Assert.True(attackerCombat.InCombat && victimCombat.InCombat);
        Assert.Equal(30f, stats.DamageDealt);
        Assert.Equal(WarpathResource.GainPerHit, warpath.Current);
        Assert.False(cc.IsPolymorphed);

        // Healing counts only what it restores; an overkill counts only the HP there was.
        health.Heal(50f, attacker);
        Assert.Equal(health.Max, health.Current);
        Assert.Equal(30f, stats.HealingDone);
        health.TakeDamage(500f, attacker);
        health.TakeDamage(10f, attacker);
        health.Heal(10f, attacker);
        Assert.True(health.IsDead);
        Assert.Equal(1, died);
        Assert.Equal(130f, stats.DamageDealt);
        Assert.Equal(30f, stats.HealingDone);
        RoundCombatLog.Entry row = RoundCombatLog.Snapshot().Single(e => e.name == "Attacker");
        Assert.Equal(130f, row.damage);
        Assert.Equal(30f, row.healing);

        // By default the dead unit is removed at the end of the frame.
        TestGame.Frames(1);
        Assert.True(victim == null);
    }

    [Fact]
    public void DiminishingReturns_HalveThenResist_UntilTheWindowEnds()
    {
        TestGame.Boot();
        var unit = new GameObject("Unit");
        var cc = unit.AddComponent<CrowdControl>();

        // Stun, root and polymorph share one DR: full, half, quarter, then resisted.
        Assert.True(cc.TryApplyStun(6f));
        Assert.Equal(6f, cc.StunTimeLeft, 3);
        cc.BreakHardCc();
        Assert.True(cc.TryApplyRoot(6f));
        Assert.Equal(3f, cc.RootTimeLeft, 3);
        cc.BreakHardCc();
        Assert.True(cc.TryApplyPolymorph(6f));
        Assert.Equal(1.5f, cc.PolyTimeLeft, 3);
        cc.BreakHardCc();
        Assert.False(cc.TryApplyStun(6f));
        Assert.False(cc.IsStunned);

        // Each attempt, a resisted one too, restarts the 18 s window; once it runs out, CC lands in full.
        Wait(17f);
        Assert.False(cc.TryApplyStun(6f));
        Wait(18.5f);
        Assert.True(cc.TryApplyStun(6f));
        Assert.Equal(6f, cc.StunTimeLeft, 3);
    }

    [Fact]
    public void Polymorph_BrokenWhileTheSheepGrowsIn_NextSheepIsFullSize()
    {
        TestGame.Boot();
        var cc = new GameObject("Unit").AddComponent<CrowdControl>();
        Assert.True(cc.TryApplyPolymorph(6f));
        TestGame.Frames(3);
        cc.BreakHardCc();
        Assert.True(cc.TryApplyPolymorph(6f));
        TestGame.Frames(30);
        Assert.Equal(Vector3.one, GameObject.Find("SheepForm").transform.localScale);
    }

    [Fact]
    public void Warpath_FillsOnLandedHits_AndDecaysOutOfCombat()
    {
        TestGame.Boot();
        var warrior = new GameObject("Warrior");
        var warpath = warrior.AddComponent<WarpathResource>();
        var target = new GameObject("Target").AddComponent<Health>();
        target.SetDestroyOnDeath(false);

        target.TakeDamage(10f, warrior);
        target.TakeDamage(10f, warrior);
        Assert.Equal(2f * WarpathResource.GainPerHit, warpath.Current);
        Assert.False(warpath.TrySpend(10f));
        Assert.True(warpath.TrySpend(WarpathResource.GainPerHit));
        warpath.Gain(40f);
        float filled = warpath.Current;

        // It holds while in combat (10 s after the last hit), then drains at 8 a second.
        Wait(9.5f);
        Assert.Equal(filled, warpath.Current);
        Wait(2f);
        Assert.InRange(warpath.Current, 1f, filled - 8f);
        Wait(6f);
        Assert.Equal(0f, warpath.Current);
    }
}
