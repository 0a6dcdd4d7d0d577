/*
 * Plays the offline Hub end to end as a player would: boot, create a character, Enter World, then
 * feed keys, pointer moves and clicks through the test input host and step frames before
 * asserting. The helpers turn drawn IMGUI labels and world points into pointer positions, so
 * clicks land on what is actually on screen. Each test boots on its own. Assertions read live
 * components, the recorded GUI frame or the saved character roster.
 */
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.Playables;
using Xunit;

/// <summary>The Hub, entered offline from character select as the Player enters it.</summary>
public class HubTests
{
    /// <summary>Boot, create a character (optionally an Orc), Enter World; returns the spawned player.</summary>
    static GameObject EnterHub(bool orc = false)
    {
        TestGame.Boot();
        // Orc is the only creation option passed; without it the character is created with no
        // options.
        TestGame.CreateCharacter(orc ? new[] { "Orc" } : new string[0]);
        TestGame.Click("Enter World");
        TestGame.Frames(3);
        GameObject player = GameObject.Find("Player");
        Assert.NotNull(player);
        return player;
    }

    /// <summary>
    /// Throws if no object has that name, since GameObject.Find then returns null.
    /// </summary>
    static T Named<T>(string name) where T : Component => GameObject.Find(name).GetComponent<T>();

    /// <summary>Moves the pointer onto the centre of the last drawn IMGUI label with this text (GUI y is top-down).</summary>
    static void PointAtLabel(string text, int skip = 0)
    {
        // Skip picks the nth distinct spot, so a skip of 1 finds the second label with the same
        // text, such as the second ring slot.
        GUIRecord label = GUIHost.LastFrame.Where(r => r.Kind == "Label" && r.Text == text).Distinct(new SameRect()).Skip(skip).First();
        // Screen y runs bottom-up, so the label centre's top-down GUI y is flipped against
        // Screen.height; a label at y 100 with height 20 on a 720-high screen puts the pointer at
        // 610.
        InputHost.SetMousePosition(label.Rect.x + label.Rect.width * 0.5f, Screen.height - (label.Rect.y + label.Rect.height * 0.5f));
        // One frame lets the new pointer position be read before the next input.
        TestGame.Frames(1);
    }

    /// <summary>Outlined labels draw five times a pixel apart; one per distinct spot.</summary>
    class SameRect : System.Collections.Generic.IEqualityComparer<GUIRecord>
    {
        /// <summary>
        /// Records within 2 pixels on both axes count as one spot, which absorbs the outline copies
        /// drawn a pixel apart.
        /// </summary>
        public bool Equals(GUIRecord a, GUIRecord b) => Mathf.Abs(a.Rect.x - b.Rect.x) <= 2f && Mathf.Abs(a.Rect.y - b.Rect.y) <= 2f;
        /// <summary>
        /// Every record hashes alike, so Distinct compares each pair with Equals; a hash built from
        /// the position could split rects that Equals treats as the same.
        /// </summary>
        public int GetHashCode(GUIRecord r) => 0;
    }

    static void PointAtWorld(Vector3 world)
    {
        // WorldToScreenPoint already gives bottom-up pixels, the same convention as the mouse, so
        // no flip is needed.
        Vector3 sp = Camera.main.WorldToScreenPoint(world);
        InputHost.SetMousePosition(sp.x, sp.y);
        TestGame.Frames(1);
    }

    /// <summary>Puts the player three steps south of the named NPC, within talking range, as walking there would.</summary>
    static void StandNear(GameObject player, string npc)
    {
        player.transform.position = GameObject.Find(npc).transform.position + new Vector3(0f, 0f, -3f);
        TestGame.Frames(2);
    }

    [Fact]
    public void Town_HasBothFactionTowns_AndThePlayerStandsOnTheGroundAtItsFactionSpawn()
    {
        GameObject player = EnterHub(orc: true);
        // Both faction copies of each landmark and NPC must exist; the Orc character is then
        // checked against the Dusk spawn.
        foreach (string name in new[] { "Plaza_Dawn", "Plaza_Dusk", "NoMansLand", "NoMansLand_PvP", "ArenaMaster_Dawn", "ArenaMaster_Dusk",
                     "GearVendor_Dawn", "GearVendor_Dusk", "SafeZone_Dawn", "SafeZone_Dusk", "TrainingDummy_Dawn", "TrainingDummy_Dusk" })
            Assert.True(GameObject.Find(name) != null, name + " missing");

        // Thirty frames let the player settle before its x, z and height are compared with the
        // spawn and the ground top.
        TestGame.Frames(30);
        Vector3 spawn = GameObject.Find("PlayerSpawn_Dusk").transform.position;
        Vector3 at = player.transform.position;
        Assert.Equal(spawn.x, at.x, 2);
        Assert.Equal(spawn.z, at.z, 2);
        Assert.Equal(GroundPlane.TopY, at.y, 2);
        Assert.True(player.GetComponent<PlayerMove>().IsGrounded);
    }

    [Fact]
    public void Keys_MoveRelativeToTheCamera_AndSpaceJumpsBackOntoTheGround()
    {
        GameObject player = EnterHub();
        Vector3 start = player.transform.position;
        Vector3 forward = Camera.main.transform.forward;
        // W is held for 30 frames and 31 are stepped, so the hold has ended before the distance,
        // which must exceed 2.5 units, is measured.
        InputHost.Hold("W", 30);
        TestGame.Frames(31);
        Vector3 moved = player.transform.position - start;
        Assert.True(moved.magnitude > 2.5f);
        // A dot product above 0.99 means the walk follows the camera's forward flattened onto the
        // ground, to within about 8 degrees.
        Assert.True(Vector3.Dot(moved.normalized, new Vector3(forward.x, 0f, forward.z).normalized) > 0.99f);

        TestGame.Key("Space");
        // Eight frames into the jump the player is above 0.8; forty more bring it back down to the
        // ground top.
        TestGame.Frames(8);
        Assert.True(player.transform.position.y > 0.8f);
        TestGame.Frames(40);
        Assert.Equal(GroundPlane.TopY, player.transform.position.y, 2);
    }

    [Fact]
    public void Feet_StandOnARaisedFloor_UnderALowCeiling()
    {
        GameObject player = EnterHub();
        Vector3 at = player.transform.position;
        var floor = GameObject.CreatePrimitive(PrimitiveType.Cube);
        // The 1-unit-thick floor centred at 0.5 has its top at 1.0; the 0.4-thick ceiling at 3.5
        // spans 3.3 to 3.7, leaving 2.3 units of headroom.
        floor.transform.position = new Vector3(at.x, 0.5f, at.z);
        floor.transform.localScale = new Vector3(6f, 1f, 6f);
        var ceiling = GameObject.CreatePrimitive(PrimitiveType.Cube);
        ceiling.transform.position = new Vector3(at.x, 3.5f, at.z);
        ceiling.transform.localScale = new Vector3(6f, 0.4f, 6f);
        // The player starts at floor height under the ceiling, so it must settle on the floor top
        // and not on the ceiling above.
        player.transform.position = new Vector3(at.x, 1f, at.z);

        // The feet are planted again a moment after the spawn, now on the floor under the ceiling.
        TestGame.Seconds(0.6f);
        Assert.Equal(1f, player.transform.position.y, 2);
        // The visual's feet, not just the root transform, must sit within 0.05 of the floor top.
        Assert.InRange(CharacterVisualCatalog.GetFeetWorldY(player.transform.Find("Visual").gameObject), 0.95f, 1.05f);
    }

    [Fact]
    public void Dance_PlaysOn_AfterTheAnimationDriverIsDisabledAndEnabledAgain()
    {
        GameObject player = EnterHub();
        var anim = player.GetComponent<UnitAnimDriver>();
        // TryPlayDance must start an emote before the driver is toggled off and on.
        Assert.True(anim.TryPlayDance());
        anim.enabled = false;
        TestGame.Frames(1);
        anim.enabled = true;
        TestGame.Frames(2);
        Assert.True(anim.IsEmoting);
        // The private _graph is read by reflection; a destroyed graph would report IsValid as
        // false.
        var graph = (PlayableGraph)typeof(UnitAnimDriver).GetField("_graph", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(anim);
        Assert.True(graph.IsValid());
    }

    [Fact]
    public void RightDrag_OrbitsTheCamera_AndTheWheelZooms()
    {
        GameObject player = EnterHub();
        Transform cam = Camera.main.transform;
        float yaw = cam.eulerAngles.y;
        float distance = Vector3.Distance(cam.position, player.transform.position);

        // The pointer is placed and a frame stepped before the button goes down, so the drag
        // starts from 640,360.
        InputHost.SetMousePosition(640f, 360f);
        TestGame.Frames(1);
        // RightButton is held for four frames; the next frame registers the press before the
        // pointer moves.
        InputHost.Hold("RightButton", 4);
        TestGame.Frames(1);
        InputHost.SetMousePosition(740f, 360f);
        TestGame.Frames(4);
        // A 100-pixel move to the right turns the camera yaw by 15 degrees, checked to one
        // decimal.
        Assert.Equal(yaw + 15f, cam.eulerAngles.y, 1);

        // One wheel step, given 30 frames, must bring the camera more than 1.5 units closer to the
        // player.
        InputHost.Scroll(1f);
        TestGame.Frames(30);
        Assert.True(Vector3.Distance(cam.position, player.transform.position) < distance - 1.5f);

        // A wall two steps behind the head: the camera stops in front of it.
        Vector3 pivot = player.transform.position + Vector3.up * 1.4f;
        var wall = GameObject.CreatePrimitive(PrimitiveType.Cube);
        // Turned like the camera and 10 × 10 wide, the wall blocks the view back from the pivot.
        // Its front face, half of 0.5 in front of its centre, lies 1.75 from the pivot, so the
        // camera must stop between 1 and 1.75.
        wall.transform.SetPositionAndRotation(pivot - cam.forward * 2f, cam.rotation);
        wall.transform.localScale = new Vector3(10f, 10f, 0.5f);
        TestGame.Frames(2);
        Assert.InRange(Vector3.Distance(cam.position, pivot), 1f, 1.75f);
    }

    [Fact]
    public void Tab_Click_AndX_SetAndClearTheTarget_AndTheMarkerFollowsIt()
    {
        GameObject player = EnterHub();
        TargetingSystem targeting = player.GetComponent<TargetingSystem>();
        // Tab picks a target and a second Tab must pick a different one; the marker sits exactly
        // on each target's position.
        TestGame.Key("Tab");
        Health first = targeting.CurrentTarget;
        Assert.NotNull(first);
        Assert.Equal(first.transform.position, GameObject.Find("TargetMarker").transform.position);
        TestGame.Key("Tab");
        Assert.NotEqual(first, targeting.CurrentTarget);
        Assert.Equal(targeting.CurrentTarget.transform.position, GameObject.Find("TargetMarker").transform.position);

        Transform dummy = GameObject.Find("TrainingDummy_Dawn").transform;
        // Pointing one unit above the dummy's origin aims at its body, and the left click then
        // targets it.
        PointAtWorld(dummy.position + Vector3.up);
        TestGame.Key("LeftButton");
        Assert.Equal(dummy, targeting.CurrentTarget.transform);
        Assert.Equal(dummy.position, GameObject.Find("TargetMarker").transform.position);

        // X clears the target, and no active TargetMarker object is left to find.
        TestGame.Key("X");
        Assert.Null(targeting.CurrentTarget);
        Assert.Null(GameObject.Find("TargetMarker"));
    }

    [Fact]
    public void Quartermaster_BrowseGear_BuysIntoTheBagForGold_AndLeaveCloses()
    {
        GameObject player = EnterHub();
        Equipment equipment = player.GetComponent<Equipment>();
        StandNear(player, "GearVendor_Dawn");
        // StandNear puts the player within talking range, so the talk prompt shows and E opens the
        // dialogue.
        Assert.Contains("[E] Talk to Quartermaster (Dawn)", TestGame.Screen());
        TestGame.Key("E");
        TestGame.Click("Browse Gear");
        Assert.Contains("Gear Vendor", TestGame.Screen());

        int bag = equipment.Bag.Count;
        // The 20g button buys an item: the saved gold ends at 130, 20 below the start, and the bag
        // grows by one.
        TestGame.Click("20g");
        CharacterSlotData slot = CharacterRoster.Find(GameSession.Instance.ActiveCharacterId);
        Assert.Equal(130, slot.gold);
        Assert.Equal(bag + 1, equipment.Bag.Count);
        Assert.Contains("Bought", TestGame.Screen());

        // Close shuts the vendor window; E reopens the NPC dialogue, and Leave closes it so Browse
        // Gear is gone.
        TestGame.Click("Close");
        TestGame.Key("E");
        TestGame.Click("Leave");
        Assert.DoesNotContain("Browse Gear", TestGame.Screen());
    }

    [Fact]
    public void Vendor_GreysOutWhatTheGoldCannotPay_AndEverythingWhenTheBagIsFull()
    {
        GameObject player = EnterHub();
        CharacterSlotData slot = CharacterRoster.Find(GameSession.Instance.ActiveCharacterId);
        slot.gold = 20;
        // The gold is written back through UpdateSlot so the vendor reads 20.
        CharacterRoster.UpdateSlot(slot);
        VendorUI.Instance.Open();
        TestGame.Frames(2);
        GUIRecord[] prices = GUIHost.LastFrame.Where(r => r.Kind == "Button" && r.Text.EndsWith("g")).ToArray();
        // Each price button is enabled exactly when its price is at most 20, and at least one must
        // be greyed out.
        Assert.All(prices, p => Assert.Equal(int.Parse(p.Text.TrimEnd('g')) <= 20, p.Enabled));
        Assert.Contains(prices, p => !p.Enabled);

        // A full bag greys out everything, whatever the gold.
        slot.gold = 1000;
        CharacterRoster.UpdateSlot(slot);
        Equipment equipment = player.GetComponent<Equipment>();
        // Cloth caps are added until TryAddToBag refuses, which leaves the bag full.
        while (equipment.TryAddToBag(ItemDef.Clone(ItemCatalog.ClothCap)))
        {
        }
        TestGame.Frames(1);
        // Even with 1000 gold, no price button stays enabled.
        Assert.DoesNotContain(GUIHost.LastFrame, r => r.Kind == "Button" && r.Text.EndsWith("g") && r.Enabled);
    }

    [Fact]
    public void Equipment_SwapsIntoATakenSlot_RefusesWhatDoesNotFit_AndKeepsGearWhenTheBagIsFull()
    {
        Equipment equipment = EnterHub().GetComponent<Equipment>();
        ItemDef oldCap = equipment.Get(EquipSlot.Head);
        int count = equipment.Bag.Count;
        // The first head item in the bag is equipped over the worn cap.
        int cap = equipment.Bag.ToList().FindIndex(i => i.slot == EquipSlot.Head);
        ItemDef newCap = equipment.Bag[cap];
        Assert.True(equipment.EquipFromBag(cap));
        Assert.Same(newCap, equipment.Get(EquipSlot.Head));
        // The swap appends the old cap at the end of the bag, so the bag keeps its count.
        Assert.Same(oldCap, equipment.Bag[count - 1]);

        int ring = equipment.Bag.ToList().FindIndex(i => i.id == "ring_copper");
        // The ring is refused for the head slot and accepted into Ring2.
        Assert.False(equipment.TryEquipFromBagToSlot(ring, EquipSlot.Head));
        Assert.True(equipment.TryEquipFromBagToSlot(ring, EquipSlot.Ring2));

        while (equipment.TryAddToBag(ItemDef.Clone(ItemCatalog.ClothCap)))
        {
        }
        // Once full, the bag holds exactly BagSlots items.
        Assert.Equal(Equipment.BagSlots, equipment.Bag.Count);
        // Unequipping needs room in the bag, so it fails and the new cap stays on.
        Assert.False(equipment.UnequipToBag(EquipSlot.Head));
        Assert.Same(newCap, equipment.Get(EquipSlot.Head));
    }

    [Fact]
    public void CharacterSheet_RightClickEquipsAndUnequips_DragEquips_AndTheGearIsSaved()
    {
        GameObject player = EnterHub();
        Equipment equipment = player.GetComponent<Equipment>();
        TestGame.Key("I");
        string screen = TestGame.Screen();
        Assert.Contains("2v2 Rating: 0", screen);
        Assert.Contains("Equipment", screen);
        Assert.Contains("Bags", screen);

        // Right-click the Copper Band in the bag: it goes to the first ring slot.
        PointAtLabel("Ring");
        // The first Ring label is the Ring1 slot; its pointer position is kept for the right-click
        // that follows.
        Vector2 ring1 = Mouse.current.position.ReadValue();
        PointAtLabel("Copper Band");
        // Right-clicking a bag item equips it, here into Ring1, and removes it from the bag.
        TestGame.Key("RightButton");
        Assert.Equal("ring_copper", equipment.Get(EquipSlot.Ring1)?.id);
        Assert.DoesNotContain(equipment.Bag, i => i.id == "ring_copper");

        // Right-click the equipped ring slot: back to the bag.
        InputHost.SetMousePosition(ring1.x, ring1.y);
        TestGame.Key("RightButton");
        Assert.Null(equipment.Get(EquipSlot.Ring1));
        Assert.Contains(equipment.Bag, i => i.id == "ring_copper");

        // Drag it from the bag onto the second ring slot.
        PointAtLabel("Copper Band");
        // The left button is held for three frames; after one, the pointer moves to the second
        // Ring label, the Ring2 slot, where the drop lands.
        InputHost.Hold("LeftButton", 3);
        TestGame.Frames(1);
        PointAtLabel("Ring", 1);
        TestGame.Frames(3);
        Assert.Equal("ring_copper", equipment.Get(EquipSlot.Ring2)?.id);

        // Reloading prefs and the roster from disk shows the drag was saved; equippedIds is
        // indexed by the EquipSlot value.
        EngineHost.ReloadPlayerPrefs();
        CharacterRoster.ReloadFromDisk();
        CharacterSlotData saved = CharacterRoster.Find(GameSession.Instance.ActiveCharacterId);
        Assert.Equal("ring_copper", saved.equippedIds[(int)EquipSlot.Ring2]);
        Assert.DoesNotContain("ring_copper", saved.bagIds);
    }

    [Fact]
    public void TrainingDummy_DiesAndRevivesAfterTwoAndAHalfSeconds()
    {
        GameObject player = EnterHub();
        Health dummy = Named<Health>("TrainingDummy_Dawn");
        // A first hit of 100 leaves Max minus 100; a hit of Max then kills.
        dummy.TakeDamage(100f, player);
        Assert.Equal(dummy.Max - 100f, dummy.Current);
        dummy.TakeDamage(dummy.Max, player);
        Assert.True(dummy.IsDead);
        // Long frames (the engine's longest, 1/3 s) make the wait short: 2.33 s, then 2.67 s.
        EngineHost.Frames(7, Time.maximumDeltaTime);
        Assert.True(dummy.IsDead);
        EngineHost.Frames(1, Time.maximumDeltaTime);
        Assert.False(dummy.IsDead);
        Assert.Equal(dummy.Max, dummy.Current);
    }

    [Fact]
    public void TownNpcs_OfTheOtherFactionAreHostile_YoursAreNot()
    {
        GameObject player = EnterHub();
        // For the character created without options, the Dusk NPCs count as hostile for both
        // damage and targeting, and the Dawn ones do not.
        Assert.True(PvpRules.CanDamage(player, Named<Health>("ArenaMaster_Dusk")));
        Assert.False(PvpRules.CanDamage(player, Named<Health>("ArenaMaster_Dawn")));
        Assert.True(TargetingSystem.IsHostileTo(player, Named<Health>("GearVendor_Dusk")));
        Assert.False(TargetingSystem.IsHostileTo(player, Named<Health>("GearVendor_Dawn")));
    }

    [Fact]
    public void Options_LayoutTab_LocksUnlocksAndResetsTheHud()
    {
        EnterHub();
        TestGame.Click("Options");
        TestGame.Click("UI Layout");
        // Unlocking must turn on both the stored layout setting and the live HUD's edit mode, and
        // locking must turn both off.
        TestGame.Click("Unlock UI Layout");
        Assert.True(GameUiSettings.LayoutEditMode);
        Assert.True(HudController.Instance.EditMode);
        TestGame.Click("Lock UI Layout");
        Assert.False(GameUiSettings.LayoutEditMode);
        Assert.False(HudController.Instance.EditMode);
        TestGame.Click("Reset this character's HUD");
        Assert.Contains("HUD layout reset for this character.", TestGame.Screen());
    }

    [Fact]
    public void Options_Account_SavesThePose_LogsOut_AndEnteringAgainRestoresIt()
    {
        GameObject player = EnterHub();
        // Walking 20 frames takes the player off the spawn, so a restored pose differs from a
        // fresh spawn.
        InputHost.Hold("W", 20);
        TestGame.Frames(21);
        Vector3 pose = player.transform.position;
        TestGame.Click("Options");
        TestGame.Click("Account");
        TestGame.Click("Save position now");
        Assert.Contains("Logout position saved.", TestGame.Screen());
        // The roster entry holds the x the player had at the moment of saving.
        Assert.Equal(pose.x, CharacterRoster.Find(GameSession.Instance.ActiveCharacterId).HubPosition.x, 2);

        TestGame.Click("Switch Character / Logout");
        // Logout leaves the Hub for character select; Enter World from there must bring back the
        // saved x and z.
        Assert.Equal(SceneFlow.CharacterSelectScene, EngineHost.ActiveSceneName);
        TestGame.Click("Enter World");
        TestGame.Frames(3);
        Vector3 back = GameObject.Find("Player").transform.position;
        Assert.Equal(pose.x, back.x, 2);
        Assert.Equal(pose.z, back.z, 2);
    }

    [Fact]
    public void Escape_ClosesTheOpenWindow_AndWithNothingOpenClearsTheTarget()
    {
        GameObject player = EnterHub();
        TargetingSystem targeting = player.GetComponent<TargetingSystem>();
        NpcInteract vendor = Named<NpcInteract>("GearVendor_Dawn");
        StandNear(player, "GearVendor_Dawn");
        // A target is set first, to show it survives the presses that close windows.
        TestGame.Key("Tab");

        TestGame.Key("E");
        TestGame.Click("Browse Gear");
        // Each Escape closes the window on top: vendor, then sheet, options and dialogue, with the
        // target kept throughout.
        TestGame.Key("Escape");
        Assert.False(VendorUI.Instance.IsOpen);
        TestGame.Key("I");
        TestGame.Key("Escape");
        Assert.False(player.GetComponent<CharacterSheetUI>().IsOpen);
        TestGame.Click("Options");
        TestGame.Key("Escape");
        Assert.False(OptionsMenu.Instance.IsOpen);
        TestGame.Key("E");
        Assert.True(vendor.IsDialogueOpen);
        TestGame.Key("Escape");
        Assert.False(vendor.IsDialogueOpen);
        Assert.NotNull(targeting.CurrentTarget);

        // With nothing open, Escape clears the target.
        TestGame.Key("Escape");
        Assert.Null(targeting.CurrentTarget);
    }
}
