using System.Linq;
using UnityEngine;
using UnityEngine.InputSystem;
using Xunit;

/// <summary>The character select screen, booted as the Player boots it.</summary>
public class CharacterSelectTests
{
    /// <summary>Opens the create form and holds Backspace until its name field ("Hero") is empty.</summary>
    static void CreateFormWithEmptyName()
    {
        TestGame.Click("Create New Character");
        Assert.True(InputHost.Hold("Backspace", 4));
        TestGame.Frames(5);
    }

    [Fact]
    public void CreateForm_SavesTheCharacter_AndEnterWorldLoadsTheHub()
    {
        TestGame.Boot();
        Assert.Contains("No characters yet", TestGame.Screen());

        CreateFormWithEmptyName();
        TestGame.Type("Aria");
        TestGame.Click("Warrior");
        TestGame.Click("Orc");
        TestGame.Click("Create");

        EngineHost.ReloadPlayerPrefs();
        CharacterRoster.ReloadFromDisk();
        CharacterSlotData saved = Assert.Single(CharacterRoster.GetAll());
        Assert.Equal("Aria", saved.displayName);
        Assert.Equal(PlayerClass.Melee, saved.Class);
        Assert.Equal(RaceId.Orc, saved.Race);
        Assert.Equal(FactionId.Dusk, saved.Faction);

        // A blank name gets the class's name.
        CreateFormWithEmptyName();
        TestGame.Click("Create");
        Assert.Equal(new[] { "Aria", "Frost Mage" }, CharacterRoster.GetAll().Select(c => c.displayName).OrderBy(n => n));

        TestGame.Click("Enter World");
        Assert.Equal(SceneFlow.HubScene, EngineHost.ActiveSceneName);
    }

    [Fact]
    public void MouseClickOnDel_DeletesThatRow()
    {
        TestGame.Boot();
        TestGame.CreateCharacter();
        TestGame.CreateCharacter("Warrior");

        // The first row's Del button is at (326,116,56,32) in GUI space (origin top-left).
        InputHost.SetMousePosition(354f, UnityEngine.Screen.height - 132f);
        TestGame.Key("LeftButton");

        Assert.Equal(PlayerClass.Melee, Assert.Single(CharacterRoster.GetAll()).Class);
    }
}
