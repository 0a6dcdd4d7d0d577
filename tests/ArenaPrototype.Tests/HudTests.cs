/*
 * Drives the canvas HUD of a new character in the Hub with real key presses, event-system clicks
 * and drags. It reads back the HUD's text dump, the saved HUD profile and live combat components.
 * Each helper steps frames after its input, so the HUD has redrawn before the screen is read. Slot
 * names are zero-based: Slot_0 carries key 1 and Slot_10 key Q.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using Xunit;

/// <summary>The canvas HUD that ClassLoadout joins to the player the Hub spawns, driven as the Player drives it.</summary>
public class HudTests
{
    /// <summary>A new Frost Mage entering the Hub; its HUD.</summary>
    static HudController EnterHub()
    {
        TestGame.Boot();
        TestGame.Click("Create New Character");
        TestGame.Type("Aria");
        TestGame.Click("Create");
        TestGame.Click("Enter World");
        TestGame.Frames(2);
        // The screen dump is the failure message, so a missing canvas HUD shows what was drawn
        // instead.
        Assert.True(HudController.IsCanvasHudActive, TestGame.Screen());
        return HudController.Instance;
    }

    /// <summary>As the Player's `ui NAME` (button 1 = right).</summary>
    static void Ui(string name, int button = 0)
    {
        // Click returns false when no UI object has that name, and the dump is added to the
        // message.
        Assert.True(EventSystemHost.Click(name, button), "no ui object " + name + "\n" + TestGame.Screen());
        TestGame.Frames(2);
    }

    /// <summary>As the Player's `drag FROM TO`.</summary>
    static void Drag(string from, string to)
    {
        Assert.True(EventSystemHost.Drag(from, to), "cannot drag " + from + " to " + to);
        TestGame.Frames(2);
    }

    /// <summary>Presses key while the modifier is held, as `hold LeftAlt 3` then `key Z`.</summary>
    static void Chord(string modifier, string key)
    {
        // The modifier is held for one frame, so it is down when the key is pressed.
        InputHost.Hold(modifier, 1);
        TestGame.Key(key);
    }

    /// <summary>
    /// The saved ability ids of bar_main, indexed like the Slot_N names.
    /// </summary>
    static string[] MainBar => HudProfile.GetPanel("bar_main").abilityIds;

    static GameObject Player => HudController.Instance.gameObject;

    [Fact]
    public void MainBar_ShowsTheClassAbilitiesAndTheirKeys()
    {
        EnterHub();
        string screen = TestGame.Screen();
        Assert.Contains("Image Slot_0/Icon \"AbilityIcon_dps_bolt\"", screen);
        Assert.Contains("Text Slot_0/Key \"1\"", screen);
        Assert.Contains("Image Slot_8/Icon \"AbilityIcon_melee_attack\"", screen);
        Assert.Contains("Text Slot_10/Key \"Q\"", screen);
        Assert.True(HudController.OwnsAbilityHotkeys);
    }

    [Fact]
    public void SlotKey_AndSlotClick_Cast()
    {
        EnterHub();
        // Key 3 fires Slot_2, the nova, which starts its cooldown and puts cooldown text on that
        // slot.
        TestGame.Key("3");
        Assert.True(Player.GetComponent<DpsCombat>().NovaCooldownRemaining > 0f);
        Assert.Contains("Slot_2/CdText", TestGame.Screen());

        // Clicking Slot_8, the melee attack, switches auto-attack to melee.
        Ui("Slot_8");
        Assert.Equal(AutoAttack.Mode.Melee, Player.GetComponent<AutoAttack>().CurrentMode);
    }

    [Fact]
    public void Spellbook_DragAssigns_SlotToSlotSwaps_OffTheBarClears()
    {
        EnterHub();
        Ui("Spellbook");
        Assert.Contains("spellbook/Title", TestGame.Screen());

        // Dropping the nova icon from the spellbook onto Slot_11 writes it into the profile and
        // redraws that slot.
        Drag("dps_nova/Icon", "Slot_11");
        Assert.Equal("dps_nova", MainBar[11]);
        Assert.Contains("Image Slot_11/Icon \"AbilityIcon_dps_nova\"", TestGame.Screen());

        // Dropping Slot_0 on Slot_3 swaps them, so bolt and snare trade places.
        Drag("Slot_0", "Slot_3");
        Assert.Equal("dps_snare", MainBar[0]);
        Assert.Equal("dps_bolt", MainBar[3]);

        // A drop at 640,650, off the bar, clears the slot; a frame later its icon shows the
        // theme's empty colour.
        Drag("Slot_1", "640,650");
        Assert.True(string.IsNullOrEmpty(MainBar[1]));
        TestGame.Frames(1);
        HudActionSlot cleared = System.Array.Find(Object.FindObjectsByType<HudActionSlot>(FindObjectsSortMode.None),
            slot => slot.BarId == "bar_main" && slot.Index == 1);
        Assert.Equal(HudTheme.Current.slotEmpty, cleared.transform.Find("Icon").GetComponent<UnityEngine.UI.Image>().color);
    }

    [Fact]
    public void AltUOrAltZ_EditMode_DraggedFrameStaysAfterLogoutAndLogin()
    {
        HudController hud = EnterHub();
        Chord("LeftAlt", "U");
        Assert.True(hud.EditMode);
        Assert.Contains("EDIT HUD", TestGame.Screen());

        var frame = (RectTransform)GameObject.Find("frame_target").transform;
        Vector2 start = frame.anchoredPosition;
        // The target frame is dragged to screen point 640,360 and its anchored position must
        // change.
        Drag("frame_target", "640,360");
        Vector2 moved = frame.anchoredPosition;
        Assert.NotEqual(start, moved);
        // Alt+Z with Ctrl+Shift held as well: the extra Ctrl+Shift is a cast modifier, so it still toggles.
        InputHost.Hold("LeftCtrl", 1);
        InputHost.Hold("LeftShift", 1);
        Chord("LeftAlt", "Z");
        Assert.False(hud.EditMode);

        TestGame.Click("Options");
        TestGame.Click("Account");
        TestGame.Click("Logout");
        // A new run reads the layout from the character's file.
        HudProfile.LoadForCharacter(HudProfile.CharacterId);
        TestGame.Click("Enter World");
        TestGame.Frames(2);
        frame = (RectTransform)GameObject.Find("frame_target").transform;
        // After the reload and a fresh Enter World, the frame must come back at exactly the
        // dragged position.
        Assert.Equal(moved, frame.anchoredPosition);
    }

    [Fact]
    public void OptionsKeybinds_RebindResetAndLabels()
    {
        EnterHub();
        TestGame.Click("Options");
        TestGame.Click("Keybinds");
        // Clicking the 3 entry arms a rebind: the next key, T, becomes Slot_2's bind, and pressing
        // T then casts the nova.
        TestGame.Click("3");
        TestGame.Key("T");
        Assert.Contains("Text Slot_2/Key \"T\"", TestGame.Screen());
        TestGame.Key("T");
        Assert.True(Player.GetComponent<DpsCombat>().NovaCooldownRemaining > 0f);

        // Resetting the bar keys puts the default 3 back on Slot_2.
        TestGame.Click("Reset bar keys");
        Assert.Contains("Text Slot_2/Key \"3\"", TestGame.Screen());

        // The label toggle switches Slot_10 from Q to 11, and a second click switches it back.
        TestGame.Click("Show keybind labels");
        Assert.Contains("Text Slot_10/Key \"11\"", TestGame.Screen());
        TestGame.Click("Show keybind labels");
        Assert.Contains("Text Slot_10/Key \"Q\"", TestGame.Screen());
    }

    [Fact]
    public void FramesCastBarChatAndSwingBar_ShowLiveValues()
    {
        EnterHub();
        // Auto-attack starts off; Slot_8 turns it on and the swing bar names the attack.
        Assert.Contains("aa_swing/Label \"AA OFF\"", TestGame.Screen());
        Ui("Slot_8");
        Assert.Contains("— Attack\"", TestGame.Screen());

        // The player frame shows 150 health and 100 mana; a training dummy target shows no
        // resource line.
        Assert.Contains("frame_player/Unit \"HeroAria  150/150\"", TestGame.Screen());
        Assert.Contains("frame_player/Res \"Mana 100/100\"", TestGame.Screen());
        Ui("frame_enemies/Unit_0");
        Assert.Contains("frame_target/Unit \"Training Dummy", TestGame.Screen());
        Assert.DoesNotContain("frame_target/Res", TestGame.Screen());

        // Casting Slot_0 shows the cast bar and drops mana from 100 to 86.
        TestGame.Key("1");
        Assert.Contains("castbar/Label \"Casting", TestGame.Screen());
        Assert.Contains("frame_player/Res \"Mana 86/100\"", TestGame.Screen());

        // Enter opens the chat, and sending /y switches the channel to Yell.
        TestGame.Key("Enter");
        TestGame.Type("/y");
        TestGame.Key("Enter");
        Assert.Contains("Kanaal: Yell", TestGame.Screen());
    }

    [Fact]
    public void NoChordFires_WhileTheChatHasFocus_NorReopensItOnSend()
    {
        HudController hud = EnterHub();
        // With the chat focused, 3 is typed as text, so the nova cooldown stays 0; the next Enter
        // sends and leaves the chat unfocused.
        TestGame.Key("Enter");
        Assert.True(hud.ChatFocused);
        TestGame.Key("3");
        Assert.Equal(0f, Player.GetComponent<DpsCombat>().NovaCooldownRemaining);
        TestGame.Key("Enter");
        Assert.False(hud.ChatFocused);
    }

    [Fact]
    public void ShiftCast_RedirectsToSelf_AndKeepsTheTarget()
    {
        EnterHub();
        // Clicking the first enemy unit frame targets the dummy.
        Ui("frame_enemies/Unit_0");
        TargetingSystem targeting = Player.GetComponent<TargetingSystem>();
        Health dummy = targeting.CurrentTarget;

        // Frostbolt redirected to the caster itself does not start; the dummy stays targeted.
        Chord("LeftShift", "1");
        Assert.False(Player.GetComponent<DpsCombat>().IsCasting);
        Assert.Same(dummy, targeting.CurrentTarget);
        // Without Shift the same key casts at the target.
        TestGame.Key("1");
        Assert.True(Player.GetComponent<DpsCombat>().IsCasting);
    }

    [Fact]
    public void FocusKey_FocusesTheTarget_ShiftFClears()
    {
        EnterHub();
        Ui("frame_enemies/Unit_0");
        // F copies the target into the focus frame, and Shift+F resets it to No Focus.
        TestGame.Key("F");
        Assert.Contains("frame_focus/Unit \"Training Dummy", TestGame.Screen());
        Chord("LeftShift", "F");
        Assert.Contains("frame_focus/Unit \"No Focus\"", TestGame.Screen());
    }

    [Fact]
    public void EditMode_RightClickOnASlot_SavesTheNextChordAsItsBind()
    {
        HudController hud = EnterHub();
        // Alt+Z turns edit mode on; a right-click (button 1) on Slot_4 then waits for the next
        // chord.
        Chord("LeftAlt", "Z");
        Ui("Slot_4", 1);
        TestGame.Key("G");
        Assert.Contains("Text Slot_4/Key \"G\"", TestGame.Screen());
        // G is saved as a bind on slot 4 of bar_main, and edit mode stays on.
        Assert.Contains(HudProfile.Current.binds,
            b => b.target == "slot:bar_main:4" && b.chord.key == Key.G);
        Assert.True(hud.EditMode);
    }
}
