using System;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using Xunit;

// The engine stand-in is one process-wide player, so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>Starts the game as the Player does, with its own data folder, and drives it frame by frame.</summary>
public static class TestGame
{
    static readonly string Root = Path.Combine(Path.GetTempPath(), "arena-tests-" + Environment.ProcessId);

    /// <summary>Points the data folder (ARENA_DATA_DIR) at a new empty folder and drops saves held in memory.</summary>
    public static void UseFreshDataFolder()
    {
        string dir = Path.Combine(Root, Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(dir);
        Environment.SetEnvironmentVariable("ARENA_DATA_DIR", dir);
        EngineHost.ReloadPlayerPrefs();
        CharacterRoster.ReloadFromDisk();
    }

    /// <summary>A fresh data folder, then boot into character select and run the first frame.</summary>
    public static void Boot()
    {
        UseFreshDataFolder();
        SceneTable.Boot();
        EngineHost.Frame();
    }

    /// <summary>Creates a character through the form, clicking the given class/race/faction buttons first.</summary>
    public static void CreateCharacter(params string[] formButtons)
    {
        Click("Create New Character");
        foreach (string button in formButtons)
            Click(button);
        Click("Create");
    }

    public static void Frames(int count) => EngineHost.Frames(count);

    public static void Seconds(float seconds) => EngineHost.Frames(Mathf.CeilToInt(seconds / EngineHost.DefaultFrameTime));

    /// <summary>Clicks the IMGUI button whose text contains text, as the Player's `click`.</summary>
    public static void Click(string text)
    {
        GUIHost.QueueClick(text);
        EngineHost.Frames(2);
        Assert.True(GUIHost.LastClickFound, "no button '" + text + "' on screen:\n" + Screen());
    }

    public static void Type(string text)
    {
        Assert.True(GUIHost.TypeText(text) || EventSystemHost.TypeText(text), "no focused text field");
        EngineHost.Frames(2);
    }

    public static void Key(string name)
    {
        Assert.True(InputHost.Press(name));
        EngineHost.Frames(2);
    }

    /// <summary>The texts drawn last frame (IMGUI) and the active uGUI texts, one a line.</summary>
    public static string Screen() =>
        string.Join("\n", GUIHost.LastFrame.Select(r => r.Kind + " " + r.Text).Concat(EventSystemHost.DescribeActiveUi()));
}
