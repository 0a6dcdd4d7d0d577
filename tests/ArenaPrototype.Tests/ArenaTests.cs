/*
 * Drives the 2v2 arena through a booted test game, checking scenes, on-screen text and the rating
 * saved to disk. EnterArena boots the game, creates a character and puts it in the arena, either
 * through the hub's Arena Master or by applying the character and calling SceneFlow directly. It
 * can then wait out the start grace. Teleport, Kill, SavedRating and ScoreRow are shared helpers:
 * they move a fighter, kill one by name, read the stored rating back from disk, and rebuild one
 * scoreboard row from the last drawn GUI frame.
 */
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>The 2v2 arena: entered from the Arena Master, fought to a round end, rated and left.</summary>
public class ArenaTests
{
    /// <summary>
    /// A new character in the arena, through the hub's Arena Master when viaHub, else straight from
    /// character select; past the round's start grace unless told otherwise.
    /// </summary>
    static GameObject EnterArena(bool viaHub = false, bool pastGrace = true)
    {
        // Boot comes first; the one character created here is the one SavedRating later expects to
        // be alone in the roster.
        TestGame.Boot();
        TestGame.CreateCharacter();
        if (viaHub)
        {
            TestGame.Click("Enter World");
            // Stand beside the Dawn Arena Master (walking there is the hub's own job).
            Teleport(GameObject.Find("Player"), new Vector3(-55f, 0f, 6f));
            // The frames pass at the new spot before E is pressed, so the player is beside the
            // Arena Master when the key is read.
            TestGame.Frames(2);
            TestGame.Key("E");
            TestGame.Click("Enter 2v2 Arena");
        }
        else
        {
            // The hub path is skipped, so the first roster entry is applied to the session before
            // SelectedClass is read on the next line.
            GameSession.Ensure().ApplyCharacter(CharacterRoster.GetAll()[0]);
            SceneFlow.EnterArena(GameSession.Instance.SelectedClass);
            TestGame.Frames(2);
        }
        // Past the grace both sides have been seen alive.
        if (pastGrace)
            TestGame.Seconds(1f);
        return GameObject.Find("Player");
    }

    static void Teleport(GameObject go, Vector3 position)
    {
        var cc = go.GetComponent<CharacterController>();
        // The controller is off while the transform is written, since an enabled
        // CharacterController would keep its own position.
        cc.enabled = false;
        go.transform.position = position;
        cc.enabled = true;
    }

    /// <summary>
    /// 1000 damage outweighs a fighter's health here. Naming the attacker credits the damage and
    /// the kill to that fighter.
    /// </summary>
    static void Kill(string name, GameObject by) => GameObject.Find(name).GetComponent<Health>().TakeDamage(1000f, by);

    static int SavedRating()
    {
        // Both stores are reloaded from disk, so the rating read is the one that was saved, not
        // the value held in memory.
        EngineHost.ReloadPlayerPrefs();
        CharacterRoster.ReloadFromDisk();
        return Assert.Single(CharacterRoster.GetAll()).elo;
    }

    /// <summary>The scoreboard row that starts with the fighter's name: name, damage, healing, side.</summary>
    static string ScoreRow(string fighter)
    {
        // Labels within half a pixel of the name's y form the row. Grouping x by tens merges each
        // label's outline copies: copies at x 200 and 201 both round to 20.
        GUIRecord name = GUIHost.LastFrame.FirstOrDefault(r => r.Kind == "Label" && r.Text == fighter);
        Assert.True(name != null, "no scoreboard row for " + fighter + ":\n" + TestGame.Screen());
        // Each outlined label is drawn five times, its copies a pixel apart.
        return string.Join(" ", GUIHost.LastFrame
            .Where(r => r.Kind == "Label" && Mathf.Abs(r.Rect.y - name.Rect.y) < 0.5f)
            .GroupBy(r => Mathf.Round(r.Rect.x / 10f)).Select(g => g.First().Text));
    }

    [Fact]
    public void ArenaMaster_RoundToVictory_SavesRating_AndLeavesToTheHub()
    {
        // Entering through the hub lets the test check that leaving returns the player to the
        // Arena Master's spot.
        GameObject player = EnterArena(viaHub: true);

        Assert.Equal(SceneFlow.ArenaScene, EngineHost.ActiveSceneName);
        Assert.NotNull(GameObject.Find("Floor"));
        Assert.NotNull(GameObject.Find("Cover_Mid"));
        Assert.True(Vector3.Distance(new Vector3(0f, 0f, -10f), player.transform.position) < 0.01f);
        Assert.True(player.GetComponent<DpsCombat>().enabled);
        Assert.NotNull(GameObject.Find("Healer").GetComponent<HealerAI>());
        Assert.NotNull(GameObject.Find("Enemy DPS").GetComponent<EnemyAI>());
        Assert.NotNull(GameObject.Find("Enemy Healer").GetComponent<HealerAI>());

        // Health and Heal calls credited to named fighters feed the scoreboard. The healer's 25
        // and the Enemy DPS's 40 below come straight from these two calls.
        player.GetComponent<Health>().TakeDamage(40f, GameObject.Find("Enemy DPS"));
        player.GetComponent<Health>().Heal(25f, GameObject.Find("Healer"));
        GameObject.Find("Enemy Healer").GetComponent<Health>().TakeDamage(30f, player);
        Kill("Enemy DPS", player);
        TestGame.Frames(2);
        // One enemy down is not yet a win; the round ends only once both enemies are dead.
        Assert.DoesNotContain("VICTORY", TestGame.Screen());
        Kill("Enemy Healer", player);
        TestGame.Frames(2);

        string screen = TestGame.Screen();
        Assert.Contains("VICTORY", screen);
        // A win from a rating of 0 gives +16, and SavedRating confirms it was written to disk.
        Assert.Contains("2v2 Rating  0  →  16  (+16)", screen);
        Assert.Equal("Hero (You) 220 0 Ally", ScoreRow("Hero (You)"));
        Assert.Equal("Healer 0 25 Ally", ScoreRow("Healer"));
        Assert.Equal("Enemy DPS 40 0 Enemy", ScoreRow("Enemy DPS"));
        Assert.Equal("Enemy Healer 0 0 Enemy", ScoreRow("Enemy Healer"));
        Assert.Equal(16, SavedRating());

        // The hub position checked below is the spot the player was teleported to before talking
        // to the Arena Master.
        TestGame.Click("Leave Arena → World");
        Assert.Equal(SceneFlow.HubScene, EngineHost.ActiveSceneName);
        Assert.True(GameSession.Instance.IsInHub);
        Assert.True(Vector3.Distance(new Vector3(-55f, 0f, 6f), GameObject.Find("Player").transform.position) < 0.01f);
        Assert.Contains("2v2 Rating: 16", TestGame.Screen());
    }

    [Fact]
    public void AllyHealer_FollowsThePlayer()
    {
        GameObject player = EnterArena();
        Transform healer = GameObject.Find("Healer").transform;
        Teleport(player, new Vector3(15f, 0f, 3f));
        // Facing is reset so the healer's slot behind the player has a known direction.
        player.transform.rotation = Quaternion.identity;
        Assert.True(Vector3.Distance(player.transform.position, healer.position) > 20f);

        // The slot lies about 6.0 from the player, the root of 5.5² + 2.4², inside the 5 to 7 band
        // checked.
        TestGame.Seconds(5f);
        // It keeps to its slot behind the player: 5.5 back, 2.4 aside.
        Assert.InRange(Vector3.Distance(player.transform.position, healer.position), 5f, 7f);
    }

    [Fact]
    public void DeathSpectates_WipeIsDefeat_AndTheRatingIsAppliedOnce()
    {
        GameObject player = EnterArena();
        GameObject enemy = GameObject.Find("Enemy DPS");

        // The player dies while the ally healer lives, so the round goes on and the player only
        // spectates.
        Kill("Player", enemy);
        TestGame.Frames(2);
        Assert.Contains("YOU DIED — spectating until the round ends", TestGame.Screen());
        Assert.False(player.GetComponent<PlayerMove>().enabled);
        Assert.False(player.GetComponent<DpsCombat>().enabled);
        Assert.False(player.GetComponent<RoundManager>().HasEnded);

        // With both allies dead the side is wiped, which is a defeat worth −16.
        Kill("Healer", enemy);
        TestGame.Frames(2);
        string screen = TestGame.Screen();
        Assert.Contains("DEFEAT", screen);
        Assert.DoesNotContain("YOU DIED", screen);
        Assert.Equal(-16, SavedRating());

        // A second EndRound, even with won set, leaves the saved rating and the DEFEAT screen as
        // they were.
        player.GetComponent<RoundManager>().EndRound(won: true);
        TestGame.Frames(2);
        Assert.Equal(-16, SavedRating());
        Assert.Contains("DEFEAT", TestGame.Screen());
    }

    [Fact]
    public void SideKilledBeforeItWasSeenAlive_DoesNotEndTheRound()
    {
        GameObject player = EnterArena(pastGrace: false);
        // Both enemies die inside the start grace, before they were seen alive. Even after a
        // second the round does not end and the rating stays 0.
        Kill("Enemy DPS", player);
        Kill("Enemy Healer", player);

        TestGame.Seconds(1f);
        Assert.False(player.GetComponent<RoundManager>().HasEnded);
        Assert.Equal(0, SavedRating());
    }

    [Fact]
    public void RestartRound_RebuildsTheArena_AndResetsThePlayer()
    {
        GameObject player = EnterArena();
        GameObject oldEnemy = GameObject.Find("Enemy DPS");
        // Stun, frost lock, spent mana and the deaths below are all things the restart must clear.
        player.GetComponent<CrowdControl>().TryApplyStun(10f);
        player.GetComponent<SchoolLock>().LockSchool(SpellSchool.Frost, 10f);
        player.GetComponent<ManaResource>().TrySpend(50f);
        Kill("Player", oldEnemy);
        Kill("Healer", oldEnemy);
        TestGame.Frames(2);
        Assert.Contains("DEFEAT", TestGame.Screen());

        GameRestart.Instance.RestartRound();
        TestGame.Frames(2);

        // The old enemy's object was destroyed by the restart, so it compares equal to null, and a
        // new Enemy DPS stands at full health.
        Assert.True(oldEnemy == null);
        Assert.Equal(100f, GameObject.Find("Enemy DPS").GetComponent<Health>().Current);
        Assert.True(Vector3.Distance(new Vector3(0f, 0f, -10f), player.transform.position) < 0.01f);
        Assert.Equal(player.GetComponent<Health>().Max, player.GetComponent<Health>().Current);
        Assert.Equal(player.GetComponent<ManaResource>().Max, player.GetComponent<ManaResource>().Current);
        Assert.False(player.GetComponent<CrowdControl>().IsStunned);
        Assert.False(player.GetComponent<SchoolLock>().IsLocked(SpellSchool.Frost));
        Assert.False(player.GetComponent<PlayerDeath>().IsDeadScreen);
        Assert.True(player.GetComponent<PlayerMove>().enabled);
        Assert.True(player.GetComponent<DpsCombat>().enabled);
        // Only the class's DPS combat component is enabled again; the melee and healer components
        // stay off.
        Assert.False(player.GetComponent<MeleeCombat>().enabled);
        Assert.False(player.GetComponent<HealerCombat>().enabled);
        Assert.False(player.GetComponent<RoundManager>().HasEnded);
        Assert.DoesNotContain("DEFEAT", TestGame.Screen());
        Assert.Equal(1f, Time.timeScale);
    }

    [Fact]
    public void EnemyKick_PassesACasterOutOfReach_ForOneInReach()
    {
        GameObject player = EnterArena(pastGrace: false);
        Transform enemy = GameObject.Find("Enemy DPS").transform;
        // The Frost Mage casts on the enemy from 20 yards, beyond its 18 yard kick.
        Teleport(player, new Vector3(14f, 0f, -4f));
        player.GetComponent<TargetingSystem>().SetTarget(enemy.GetComponent<Health>());
        var mage = player.GetComponent<DpsCombat>();
        Assert.True(mage.TryActivateFromHud(KeybindManager.Action.DpsBolt));
        Assert.True(mage.IsCasting);
        // A priest 5 yards from the enemy casts Flash Heal.
        var priestGo = new GameObject("Priest");
        priestGo.transform.position = enemy.position + new Vector3(3f, 0f, -4f);
        priestGo.AddComponent<Health>();
        priestGo.AddComponent<ManaResource>();
        var priest = priestGo.AddComponent<HealerCombat>();
        Assert.True(priest.TryActivateFromHud(KeybindManager.Action.HealFlash));
        Assert.True(priest.IsCasting);

        // Within two frames the kick lands on the priest: its cast stops and Holy is locked, while
        // the mage's cast goes on.
        TestGame.Frames(2);
        Assert.False(priest.IsCasting);
        Assert.True(priestGo.GetComponent<SchoolLock>().IsLocked(SpellSchool.Holy));
        Assert.True(mage.IsCasting);
    }

    [Fact]
    public void TrimArt_CopiedUnderResources_SpawnsFromItsAssetsPath()
    {
        // The rock prefab copied under Resources as a build holds it (a blank placeholder: no art ships).
        string copied = System.IO.Path.Combine(System.AppContext.BaseDirectory, "Resources", "Polytope Studio");
        string rock = System.IO.Path.Combine(copied, "Lowpoly_Environments", "Prefabs", "Rocks", "PT_Generic_Rock_01.prefab");
        System.IO.Directory.CreateDirectory(System.IO.Path.GetDirectoryName(rock));
        // An empty file stands in for the prefab at the copied path.
        System.IO.File.WriteAllBytes(rock, new byte[0]);
        try
        {
            EnterArena(pastGrace: false);
            // Eight rocks under 04_Trim show the prefab was found under Resources by its assets
            // path.
            Assert.Equal(8, GameObject.Find("04_Trim").transform.Cast<Transform>().Count(t => t.name == "PT_Generic_Rock_01"));
        }
        finally
        {
            // The copied folder is removed even if the test fails, so later tests do not find it.
            System.IO.Directory.Delete(copied, true);
        }
    }

    [Fact]
    public void ArenaStartedWithoutTheSession_GoesToCharacterSelect()
    {
        // A fresh data folder has no session or characters. Booting straight into the arena scene
        // must send the game to character select without building the arena or a player.
        TestGame.UseFreshDataFolder();
        EngineHost.Boot(typeof(SceneFlow).Assembly, SceneTable.Build, SceneFlow.ArenaScene);
        TestGame.Frames(2);

        Assert.Equal(SceneFlow.CharacterSelectScene, EngineHost.ActiveSceneName);
        Assert.Null(Object.FindAnyObjectByType<ArenaBuilder>());
        Assert.Null(Object.FindAnyObjectByType<PlayerMove>());
        Assert.Contains("Create New Character", TestGame.Screen());
    }
}
