/*
 * Checks the static CharacterRoster that backs the character select screen: creating, finding,
 * listing, selecting and deleting character slots, and reading them back after a reload. Each test
 * starts from an empty data folder and drives the roster only through its public calls. Create is
 * checked for its fallbacks: a blank name takes the class's name, a race is clamped to the
 * faction, and no slot is made past five. Delete is checked for what it removes, which character
 * it selects next, and its result on an unknown id.
 */
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>The character list on the select screen, as saved in PlayerPrefs.</summary>
public class CharacterRosterTests
{
    public CharacterRosterTests()
    {
        // xUnit makes a new instance for every test, so each test starts with an empty roster; the
        // slot counts and Single assertions depend on this.
        TestGame.UseFreshDataFolder();
    }

    [Theory]
    [InlineData(null, PlayerClass.Dps, "Frost Mage")]
    [InlineData("", PlayerClass.Melee, "Warrior")]
    [InlineData("   ", PlayerClass.Healer, "Holy Priest")]
    public void Create_WithBlankName_TakesClassName(string name, PlayerClass cls, string expected)
    {
        // Null, empty and whitespace-only names all fall back to the class's name: Dps gives
        // "Frost Mage" and Healer gives "Holy Priest".
        var slot = CharacterRoster.Create(name, cls, RaceId.Human, FactionId.Dawn);

        Assert.Equal(expected, slot.displayName);
    }

    [Theory]
    [InlineData(RaceId.Orc, FactionId.Dawn, RaceId.Human)]
    [InlineData(RaceId.Human, FactionId.Dusk, RaceId.Orc)]
    public void Create_ClampsRaceToFaction(RaceId race, FactionId faction, RaceId expected)
    {
        // A race that does not belong to the faction is swapped for one that does: Orc under Dawn
        // becomes Human, and Human under Dusk becomes Orc. The faction itself is kept.
        var slot = CharacterRoster.Create("Aria", PlayerClass.Dps, race, faction);

        Assert.Equal(expected, slot.Race);
        Assert.Equal(faction, slot.Faction);
    }

    [Fact]
    public void Create_StopsAtFiveSlots()
    {
        for (int i = 0; i < 5; i++)
            Assert.NotNull(CharacterRoster.Create("Hero" + i, PlayerClass.Dps, RaceId.Human, FactionId.Dawn));

        Assert.False(CharacterRoster.CanCreateMore);
        // At five slots, Create returns null instead of throwing, and the roster stays at five.
        Assert.Null(CharacterRoster.Create("Sixth", PlayerClass.Dps, RaceId.Human, FactionId.Dawn));
        Assert.Equal(5, CharacterRoster.GetAll().Length);
    }

    [Fact]
    public void Delete_RemovesOnlyThatCharacter()
    {
        var a = CharacterRoster.Create("A", PlayerClass.Dps, RaceId.Human, FactionId.Dawn);
        var b = CharacterRoster.Create("B", PlayerClass.Melee, RaceId.Orc, FactionId.Dusk);

        Assert.True(CharacterRoster.Delete(a.id));

        Assert.Null(CharacterRoster.Find(a.id));
        Assert.Equal(new[] { b.id }, CharacterRoster.GetAll().Select(c => c.id));
    }

    [Fact]
    public void Delete_OfSelectedCharacter_SelectsFirstRemaining()
    {
        var a = CharacterRoster.Create("A", PlayerClass.Dps, RaceId.Human, FactionId.Dawn);
        var b = CharacterRoster.Create("B", PlayerClass.Healer, RaceId.Human, FactionId.Dawn);
        // Create selects the newest character, so b is selected here.
        Assert.Equal(b.id, CharacterRoster.LastSelectedId);

        CharacterRoster.Delete(b.id);

        Assert.Equal(a.id, CharacterRoster.LastSelectedId);
    }

    [Fact]
    public void Delete_OfUnknownId_ReturnsFalse()
    {
        CharacterRoster.Create("A", PlayerClass.Dps, RaceId.Human, FactionId.Dawn);

        Assert.False(CharacterRoster.Delete("no-such-id"));
        Assert.Single(CharacterRoster.GetAll());
    }

    [Fact]
    public void Roster_IsReloadedFromSavedPlayerPrefs()
    {
        var created = CharacterRoster.Create("Aria", PlayerClass.Healer, RaceId.Orc, FactionId.Dusk);

        // PlayerPrefs are reloaded first and the roster rebuilt after, so the data comes from what
        // was saved. NotSame shows Find returns a new object rather than the one Create gave.
        EngineHost.ReloadPlayerPrefs();
        CharacterRoster.ReloadFromDisk();

        var loaded = CharacterRoster.Find(created.id);
        Assert.NotSame(created, loaded);
        Assert.Equal("Aria", loaded.displayName);
        Assert.Equal(PlayerClass.Healer, loaded.Class);
        Assert.Equal(RaceId.Orc, loaded.Race);
        Assert.Equal(FactionId.Dusk, loaded.Faction);
        // The selected id is saved along with the slots.
        Assert.Equal(created.id, CharacterRoster.LastSelectedId);
    }
}
