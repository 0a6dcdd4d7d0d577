using System;
using System.Collections.Generic;
using System.Reflection;
using System.Text.RegularExpressions;
using UnityEngine;
using Xunit;

/// <summary>
/// One dedicated server and three clients in its hub, shared by the network tests: Ann (Human
/// Holy Priest) and Bo (Human Frost Mage) stand together at the Dawn spawn, Cy (Orc Warrior)
/// at the Dusk spawn, 110 m away.
/// </summary>
public sealed class NetworkWorld : IDisposable
{
    /// <summary>
    /// A port that was free when asked, passed to the server and to each client.
    /// </summary>
    public readonly int Port = PlayerProcess.FreePort();
    public readonly PlayerProcess Server;
    public readonly PlayerProcess Ann;
    public readonly PlayerProcess Bo;
    public readonly PlayerProcess Cy;

    public NetworkWorld()
    {
        string port = Port.ToString();
        Server = new PlayerProcess("server", "-startmode", "server", "-port", port);
        // Clients are started only after the server reports it is online.
        Server.WaitFor("Dedicated world ONLINE", 30);
        Ann = new PlayerProcess("ann", "-port", port);
        Bo = new PlayerProcess("bo", "-port", port);
        Cy = new PlayerProcess("cy", "-port", port);
        // All three enter the world before any is waited on, so their joins overlap.
        Ann.EnterWorld("Ann", "Holy Priest");
        Bo.EnterWorld("Bo");
        Cy.EnterWorld("Cy", "Warrior", "Orc");
        Ann.WaitInWorld();
        Bo.WaitInWorld();
        Cy.WaitInWorld();
    }

    /// <summary>Ann targets the player standing with her (Bo) by clicking him on screen.</summary>
    public void AnnTargetsBo()
    {
        // Bo stands beside Ann, so a click at 640,380 on her screen lands on him.
        Ann.Send("mouse 640 380", "key LeftButton");
        Ann.Until("frame_target/Unit \"HeroBo");
    }

    /// <summary>A healer's Tab goes through every player; pressed until the named one is the target.</summary>
    public void AnnTabsTo(string name)
    {
        // At most 12 Tab presses, with the screen checked after each; the test fails if the name
        // never comes up.
        for (int i = 0; i < 12; i++)
        {
            Ann.Send("key Tab");
            if (Regex.IsMatch(Ann.Screen(), "frame_target/Unit \"Hero" + name))
                return;
        }
        Assert.Fail("Tab never reached " + name);
    }

    public void Dispose()
    {
        // Clients close before the server; ?. skips any that was never set.
        Cy?.Dispose();
        Bo?.Dispose();
        Ann?.Dispose();
        Server?.Dispose();
    }
}

/// <summary>The networked hub's jobs, each with the real server and client processes on 127.0.0.1.</summary>
public class NetworkTests : IClassFixture<NetworkWorld>
{
    readonly NetworkWorld _world;

    /// <summary>
    /// xUnit builds the NetworkWorld once for this class and hands the same instance to each test.
    /// </summary>
    public NetworkTests(NetworkWorld world) => _world = world;

    [Fact]
    public void DedicatedServerBootsTheHubGloballyAndWaits()
    {
        PlayerProcess server = _world.Server;
        // Patterns are regexes, so literal brackets and dots are escaped.
        server.WaitFor("laad Hub \\(global\\)");
        server.WaitFor("Dedicated world ONLINE — clients Enter World → 127\\.0\\.0\\.1:" + _world.Port);
        Assert.Contains("scene: Hub", server.Screen());
    }

    [Fact]
    public void EnterWorldSpawnsAtTheFactionSpawnAndOthersSeeThePlayerMove()
    {
        // Dawn spawns at x -55 and Dusk at x 55, both at z -7, which puts them 110 m apart; -?0.00
        // also accepts a negative zero height.
        Assert.Matches("^★ YOU \\(Player\\) at \\(-55\\.00, -?0\\.00, -7\\.00\\)", _world.Ann.Where("★ YOU (Player)"));
        Assert.Matches("^★ YOU \\(Player\\) at \\(55\\.00, -?0\\.00, -7\\.00\\)", _world.Cy.Where("★ YOU (Player)"));

        _world.AnnTabsTo("Cy");
        _world.Ann.Chat("/inspect");
        _world.Ann.Until("Orc  ·  Warrior  \\(DPS\\)");
        string panel = _world.Ann.Screen();
        Assert.Contains("Faction  Dusk", panel);
        Assert.Contains("Afstand  110.0m", panel);

        _world.Cy.Send("hold W 60");
        // Once Cy walks, the distance must read a three-digit value other than 110.0m; the
        // lookahead rejects the old reading.
        _world.Ann.Until("Afstand  (?!110\\.0m)1\\d\\d\\.\\dm");
        // Closing the panel keeps the shared world ready for the next test.
        _world.Ann.Send("click Close");
    }

    [Fact]
    public void ChatReachesEachChannelsRangeWithABubbleForSayAndYell()
    {
        // Say, yell and global go out in that order, so when the global line arrives the earlier
        // lines have had their chance to arrive.
        _world.Bo.Chat("/s near-say");
        _world.Bo.Chat("/y near-yell");
        _world.Bo.Chat("/g to-all");
        _world.Ann.Until("\\[1\\] \\[HeroBo\\]: to-all");
        string ann = _world.Ann.Screen();
        Assert.Contains("[Say] [HeroBo]: near-say", ann);
        Assert.Contains("[Yell] [HeroBo]: near-yell", ann);
        // The yell also shows as a label bubble.
        Assert.Matches("\\[Label\\] .* near-yell", ann);

        // Cy, 110 m away, gets the global line but neither the say nor the yell.
        _world.Cy.Until("\\[1\\] \\[HeroBo\\]: to-all");
        string cy = _world.Cy.Screen();
        Assert.DoesNotContain("near-say", cy);
        Assert.DoesNotContain("near-yell", cy);
    }

    [Fact]
    public void PartyInviteIsAskedAndAcceptedOrDeclinedAndOtherFactionsAreRefused()
    {
        _world.AnnTargetsBo();
        _world.Ann.Chat("/invite");
        _world.Bo.Until("HeroAnn nodigt je uit voor een party");
        // An N pressed while typing in the chat is text, not the answer.
        _world.Bo.Send("key Enter", "key N", "key Enter");
        // The first N went into the chat text, so nothing is declined yet; the next N, outside the
        // chat, declines.
        Assert.DoesNotContain("Party-invite geweigerd", _world.Bo.Screen());
        _world.Bo.Send("key N");
        _world.Bo.Until("Party-invite geweigerd");

        // Right-clicking Bo opens a context menu with Invite to Party, and Bo accepts with the
        // Accept button.
        _world.Ann.Send("mouse 640 380", "key RightButton");
        _world.Ann.Until("\\[Button\\] .* Invite to Party");
        _world.Ann.Send("click Invite to Party");
        _world.Bo.Until("\\[Button\\] .* Accept \\(Y\\)");
        _world.Bo.Send("click Accept (Y)");
        _world.Ann.Until("HeroBo is bij de party gekomen");

        // Party chat reaches Ann, and /leave takes Bo out with a notice to her.
        _world.Bo.Chat("/p party-only");
        _world.Ann.Until("\\[Party\\] \\[HeroBo\\]: party-only");
        _world.Bo.Chat("/leave");
        _world.Ann.Until("HeroBo heeft de party verlaten");

        // An invite to Cy, of the other faction, is refused, and Cy never saw the party line.
        _world.AnnTabsTo("Cy");
        _world.Ann.Chat("/invite");
        _world.Ann.Until("Party alleen met dezelfde faction");
        Assert.DoesNotContain("party-only", _world.Cy.Screen());
    }

    [Fact]
    public void DuelCountsDownWithAFlagAndForfeitEndsIt()
    {
        _world.AnnTargetsBo();
        _world.Ann.Chat("/duel");
        _world.Bo.Until("HeroAnn daagt je uit tot een duel");
        _world.Bo.Send("key Y");
        // The countdown's start is in the chat log; the label counts it down on the server's clock.
        _world.Ann.Until("start in 3s!");
        // The countdown number on the label is read once and must be between 1 and 3.
        Assert.InRange(int.Parse(Regex.Match(_world.Bo.Until("DUEL \\d+"), "DUEL (\\d+)").Groups[1].Value), 1, 3);
        // The duel flag is planted at the Dawn spawn's x.
        Assert.Matches("^DuelFlag at \\(-55\\.00, ", _world.Bo.Where("DuelFlag"));
        _world.Bo.Until("Duel — FIGHT!");

        _world.Bo.Chat("/forfeit");
        _world.Ann.Until("Duel beëindigd \\(opgegeven\\)");
        _world.Bo.Until("Duel beëindigd \\(opgegeven\\)");
        // After the forfeit, no duel flag object is active in Ann's world.
        Assert.StartsWith("where: no active object", _world.Ann.Where("DuelFlag"));
    }

    [Fact]
    public void DuelEndsForTheOtherWhenTheLowerIdDuellistLeaves()
    {
        string port = _world.Port.ToString();
        // Fay and Gus are extra clients disposed at the end of the test, so the three shared
        // clients stay as they were.
        using var fay = new PlayerProcess("fay", "-port", port);
        fay.EnterWorld("Fay", "Holy Priest");
        fay.WaitInWorld();
        using var gus = new PlayerProcess("gus", "-port", port);
        gus.EnterWorld("Gus", "Holy Priest");
        gus.WaitInWorld();

        // Gus presses Tab until Fay is targeted, at most 12 times.
        for (int i = 0; i < 12 && !gus.Screen().Contains("frame_target/Unit \"HeroFay"); i++)
            gus.Send("key Tab");
        gus.Chat("/duel");
        fay.Until("HeroGus daagt je uit tot een duel");
        fay.Send("key Y");
        gus.Until("start in 3s!");

        // Fay joined first, so hers is the lower client id.
        fay.Send("quit");
        gus.Until("Duel beëindigd \\(opponent left\\)");
        // Gone from Ann's world before the next test clicks the players at this spawn.
        gus.Send("quit");
        // Polls up to 50 times at 100 ms, 5 s in all, until Ann's world no longer has an active
        // object for Gus.
        for (int i = 0; i < 50 && !_world.Ann.Where("NetPlayer_HeroGus").StartsWith("where: no active object"); i++)
            System.Threading.Thread.Sleep(100);
    }

    [Fact]
    public void InspectFromTheContextMenuShowsTheOtherPlayer()
    {
        // Right-clicking Bo on Ann's screen opens the context menu with Inspect.
        _world.Ann.Send("mouse 640 380", "key RightButton");
        _world.Ann.Until("\\[Button\\] .* Inspect");
        _world.Ann.Send("click Inspect");
        _world.Ann.Until("Human  ·  Frost Mage  \\(DPS\\)");
        string panel = _world.Ann.Screen();
        Assert.Contains("HeroBo", panel);
        Assert.Contains("Faction  Dawn", panel);
        _world.Ann.Send("click Close");
    }

    [Fact]
    public void DanceIsSeenWithin25mAndRefusedInCombat()
    {
        _world.Bo.Chat("/dance");
        // Ann, beside Bo, sees the emote; Bo's later global line reaches Cy at 110 m, and the
        // dance message has not reached him by then.
        _world.Ann.Until("HeroBo dances\\.");
        _world.Bo.Chat("/g after-dance");
        _world.Cy.Until("\\[HeroBo\\]: after-dance");
        Assert.DoesNotContain("HeroBo dances.", _world.Cy.Screen());

        // A frostbolt on the Dawn training dummy (the first one Tab finds) puts Bo in combat.
        for (int i = 0; i < 12 && !_world.Bo.Screen().Contains("frame_target/Unit \"Training Dummy"); i++)
            _world.Bo.Send("key Tab");
        _world.Bo.Send("key Digit1");
        // Waits until the dummy's health reads something other than 50000, so the bolt has hit and
        // Bo is in combat.
        _world.Bo.Until("frame_target/Unit \"Training Dummy  (?!50000/)\\d+/");
        _world.Bo.Chat("/dance");
        _world.Bo.Until("You can't do that while in combat\\.");
    }

    [Fact]
    public void MeleeProbeIsJudgedByTheServer()
    {
        // F6 asks for a melee check, and without a selected player it is refused.
        _world.Bo.Send("key F6");
        _world.Bo.Until("Melee probe: select a player first");

        _world.AnnTargetsBo();
        _world.Ann.Send("key F6");
        // Bo, beside Ann, is in range; Cy at 110 m is not, and the server logs the miss.
        _world.Ann.Until("Melee: hit\\.");
        _world.AnnTabsTo("Cy");
        _world.Ann.Send("key F6");
        _world.Ann.Until("Melee: out of range\\.");
        _world.Server.WaitFor("\\[MeleeAuth\\] MISS HeroCy");
    }

    [Fact]
    public void F3OpensTheDebugNetPanel()
    {
        _world.Bo.Send("key F3");
        _world.Bo.Until("Debug Net \\(F3 = close\\)");
        string panel = _world.Bo.Screen();
        foreach (string button in new[] { "Dedicated Server", "Debug Host", "Client", "Stop", "Select My Player" })
            Assert.Matches("\\[Button\\] .* " + Regex.Escape(button), panel);
        // Mark notes the current output, so WaitFor matches only lines that come after it.
        int mark = _world.Bo.Mark();
        _world.Bo.Send("click Select My Player");
        _world.Bo.WaitFor("Local player: '★ YOU \\(Player\\)'", 15, mark);
        // F3 closes the panel again for the later tests.
        _world.Bo.Send("key F3");
    }

    [Fact]
    public void LogoutSavesThePositionOnTheCharacter()
    {
        using var di = new PlayerProcess("di", "-port", _world.Port.ToString());
        di.EnterWorld("Di");
        di.WaitInWorld();
        // Sixty frames of W, with ninety frames stepped, move Di off the spawn.
        di.Send("hold W 60", "frames 90");
        // Groups 1 and 2 are x and z; the height is matched but not captured.
        Match pose = Regex.Match(di.Where("★ YOU (Player)"), "at \\((-?[\\d.]+), [-\\d.]+, (-?[\\d.]+)\\)");
        // Both are rounded to whole numbers: -48.7 and -7.2 give "-49, -7", which must differ from
        // the spawn's "-55, -7".
        string spot = Round(pose.Groups[1].Value) + ", " + Round(pose.Groups[2].Value);
        Assert.NotEqual("-55, -7", spot);

        di.Send("click Options", "click Account", "click Logout");
        // The logout screen must offer to resume near that rounded spot.
        di.Until("Resume near logout spot \\(" + Regex.Escape(spot) + "\\)");
    }

    static string Round(string value)
    {
        // The invariant culture keeps the dot as the decimal separator on any machine, and format
        // 0 prints no decimals.
        return double.Parse(value, System.Globalization.CultureInfo.InvariantCulture)
            .ToString("0", System.Globalization.CultureInfo.InvariantCulture);
    }
}

/// <summary>Enter World with no server: the join is tried, the hub runs offline, then the game says so.</summary>
public class OfflineEnterWorldTests
{
    [Fact]
    public void EnterWorldWithNoServerPlaysTheHubOfflineAndSaysTheServerIsUnreachable()
    {
        var log = new List<string>();
        Action<string> sink = EngineHost.LogSink;
        // Log lines are captured into a list; the old sink is put back in finally.
        EngineHost.LogSink = log.Add;
        try
        {
            TestGame.Boot();
            TestGame.Click("Create New Character");
            TestGame.Type("Olly");
            TestGame.Click("Create");

            // The launcher's config asset points the join at a port where no server listens.
            ArenaNetworkBootstrap.EnsureNow();
            // A fresh config with a free port is written into the launcher's private config field
            // by reflection.
            var config = ScriptableObject.CreateInstance<ArenaNetworkConfig>();
            config.port = (ushort)PlayerProcess.FreePort();
            typeof(ArenaNetworkLauncher).GetField("config", BindingFlags.NonPublic | BindingFlags.Instance)
                .SetValue(UnityEngine.Object.FindAnyObjectByType<ArenaNetworkLauncher>(), config);

            TestGame.Click("Enter World");
            // One second after Enter World the hub already runs offline with a player, while the
            // join is still being tried.
            TestGame.Seconds(1f);
            Assert.Equal("Hub", EngineHost.ActiveSceneName);
            Assert.NotNull(UnityEngine.Object.FindAnyObjectByType<PlayerMove>());
            Assert.Contains(log, l => l.Contains("Connecting to dedicated 127.0.0.1:" + config.port));

            // The join gives up after a minute of tries, in quarter-second frames.
            EngineHost.Frames(300, 0.25f);
            Assert.Contains(log, l => l.Contains("Dedicated server niet bereikbaar (127.0.0.1:" + config.port + ")"));
            // The client is no longer started, and the offline player remains.
            Assert.False(FishNet.InstanceFinder.IsClientStarted);
            Assert.NotNull(UnityEngine.Object.FindAnyObjectByType<PlayerMove>());
        }
        finally
        {
            EngineHost.LogSink = sink;
        }
    }
}

/// <summary>The server's lag compensation, on a server started in this process.</summary>
public class LagCompensationTests
{
    [Fact]
    public void ABufferDisabledWhileRewoundGetsItsPoseAndControllerBack()
    {
        TestGame.Boot();
        ArenaNetworkBootstrap.EnsureNow();
        FishNet.Managing.NetworkManager nm = FishNet.InstanceFinder.NetworkManager;
        // A free port keeps this in-process server apart from any other.
        nm.TransportManager.Transport.SetPort((ushort)PlayerProcess.FreePort());
        nm.ServerManager.StartConnection();
        try
        {
            var target = new GameObject("Target");
            var cc = target.AddComponent<CharacterController>();
            var buffer = target.AddComponent<LagCompensationBuffer>();
            // Record stores the pose at the origin, and the current tick is read straight after.
            buffer.Record();
            uint tick = nm.TimeManager.Tick;
            // The controller is off while the position is written directly, then turned on again.
            cc.enabled = false;
            target.transform.position = new Vector3(4f, 0f, 0f);
            cc.enabled = true;

            // The target dies inside the rewind window, say, and its buffer goes off.
            LagCompensation.Rollback(tick);
            // Rolling back to the recorded tick puts the target back at the origin.
            Assert.Equal(Vector3.zero, target.transform.position);
            buffer.enabled = false;
            // Return must still restore the 4,0,0 pose and leave the controller enabled, although
            // the buffer is now disabled.
            LagCompensation.Return();

            Assert.Equal(new Vector3(4f, 0f, 0f), target.transform.position);
            Assert.True(cc.enabled);
        }
        finally
        {
            // The server is stopped whatever the outcome.
            nm.ServerManager.StopConnection(true);
        }
    }
}
