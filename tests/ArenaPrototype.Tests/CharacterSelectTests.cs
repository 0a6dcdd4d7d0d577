using UnityEngine;
using Xunit;

/// <summary>The character select screen, booted as the Player boots it.</summary>
public class CharacterSelectTests
{
    [Fact]
    public void CreateForm_SavesTheCharacter_AndEnterWorldLoadsTheHub()
    {
        TestGame.Boot();
        Assert.Contains("No characters yet", TestGame.Screen());

        TestGame.Click("Create New Character");
        TestGame.Type("Aria");
        TestGame.Click("Warrior");
        TestGame.Click("Orc");
        TestGame.Click("Create");

        Assert.Contains("HeroAria", TestGame.Screen());
        EngineHost.ReloadPlayerPrefs();
        CharacterRoster.ReloadFromDisk();
        CharacterSlotData saved = Assert.Single(CharacterRoster.GetAll());
        Assert.Equal(PlayerClass.Melee, saved.Class);
        Assert.Equal(RaceId.Orc, saved.Race);
        Assert.Equal(FactionId.Dusk, saved.Faction);

        TestGame.Click("Enter World");
        Assert.Equal(SceneFlow.HubScene, EngineHost.ActiveSceneName);
    }
}
