using System;
using System.IO;
using UnityEngine;
using Xunit;

/// <summary>
/// Points the game's data folder (ARENA_DATA_DIR) at a temp folder for the tests that save, and
/// gives each test a fresh, empty folder inside it.
/// </summary>
public sealed class SavesFixture : IDisposable
{
    private readonly string _root = Path.Combine(Path.GetTempPath(), "arena-tests-" + Guid.NewGuid().ToString("N"));

    /// <summary>Switches to a new empty data folder and drops every save held in memory.</summary>
    public void UseFreshDataFolder()
    {
        string dir = Path.Combine(_root, Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(dir);
        Environment.SetEnvironmentVariable("ARENA_DATA_DIR", dir);
        EngineHost.ReloadPlayerPrefs();
        CharacterRoster.ReloadFromDisk();
    }

    public void Dispose()
    {
        if (Directory.Exists(_root))
            Directory.Delete(_root, true);
    }
}

/// <summary>Tests that touch PlayerPrefs share the data folder setting, so they run one at a time.</summary>
[CollectionDefinition("Saves")]
public sealed class SavesCollection : ICollectionFixture<SavesFixture>
{
}
