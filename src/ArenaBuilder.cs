/*
 * Builds a walled practice arena procedurally under this object and, in Play, adds three AI
 * combatants around the player. EnsureReady picks one of three paths: rebuild every call when
 * forceRebuildOnPlay is set, reuse an existing child hierarchy, or build once when the arena is
 * empty. Build and RebuildImmediate run the same sequence: clear the children, remove stray
 * combatants, cache materials, build contents, then style lighting. CacheMats must run before
 * BuildContents, because every build step reads the cached material fields. The five folder
 * transforms are shared state: BuildContents fills them first, and every later step parents its
 * pieces into them.
 */
using UnityEngine;

/// <summary>
/// 2v2 practice arena — original procedural set dressing (floor, keep walls, cover, trim).
/// Player + enemies spawn at Play.
/// Editor workflow: sculpt once in Scene view, then leave BuildOnlyWhenEmpty on so Artist edits
/// persist across Play instead of being wiped on every run.
/// </summary>
public class ArenaBuilder : MonoBehaviour
{
    /// <summary>
    /// Side length of the inner square. The build steps work from half of it, so the default 36
    /// places the walls at ±18.5.
    /// </summary>
    [SerializeField] float arenaSize = 36f;
    [SerializeField] float wallHeight = 4.5f;
    [Tooltip("If Arena already has children, skip rebuild on Play so Hierarchy edits stick.")]
    [SerializeField] bool buildOnlyWhenEmpty = true;
    /// <summary>
    /// Controls only the spawning of combatants. It has no effect outside Play mode.
    /// </summary>
    [SerializeField] bool spawnPracticeEnemies = true;
    [Tooltip("Always wipe and regenerate on Play.")]
    [SerializeField] bool forceRebuildOnPlay;

    /// <summary>
    /// Set by every build path, so EnsureReady builds or spawns teams at most once per instance
    /// unless forceRebuildOnPlay is on.
    /// </summary>
    bool _builtOnce;

    Material _cobble, _planks, _stone, _stoneDark, _apron;
    Material _accentDawn, _accentDusk;

    /// <summary>
    /// _folderTeams can be null on the reuse path when no child is named "05_Teams"; SpawnTeams
    /// then parents combatants to the arena itself.
    /// </summary>
    Transform _folderGround, _folderWalls, _folderCover, _folderTrim, _folderTeams;

    void Start()
    {
        EnsureReady();
    }

    /// <summary>Call from ArenaSceneBootstrap before players spawn.</summary>
    public void EnsureReady()
    {
        // This check comes first, so it overrides buildOnlyWhenEmpty and ignores _builtOnce, and
        // every call wipes and regenerates.
        if (forceRebuildOnPlay)
        {
            RebuildImmediate();
            return;
        }

        if (buildOnlyWhenEmpty && transform.childCount > 0)
        {
            // An existing hierarchy counts as built, but the lighting is still applied because it
            // lives in RenderSettings, not in the children. The combatants, which only Play
            // spawns, are added once for this session's class.
            if (!_builtOnce && spawnPracticeEnemies && Application.isPlaying)
            {
                // The folder is looked up by name; if the child was renamed or deleted, the result
                // is null.
                _folderTeams = transform.Find("05_Teams");
                SpawnTeams(arenaSize * 0.5f);
            }
            _builtOnce = true;
            StyleLighting();
            Debug.Log("[ArenaBuilder] Using existing Arena hierarchy (edits preserved).");
            return;
        }

        // When buildOnlyWhenEmpty is off and the arena has children but has not been built, this
        // path wipes those children.
        if (!_builtOnce)
            Build();
    }

    /// <summary>
    /// Exposes Build in the component's context menu, so it can be run in edit mode.
    /// </summary>
    [ContextMenu("Build Arena Now")]
    public void Build()
    {
        _builtOnce = true;

        // Both branches remove children at once: in edit mode ClearChildren itself falls back to
        // DestroyImmediate. The old folders are therefore gone before the new ones are created.
        if (Application.isPlaying)
            ClearChildrenImmediate();
        else
            ClearChildren();
        CleanupStrayCombatants();
        CacheMats();
        BuildContents();
        StyleLighting();
    }

    public void RebuildImmediate()
    {
        _builtOnce = true;
        ClearChildrenImmediate();
        CleanupStrayCombatants();
        CacheMats();
        BuildContents();
        StyleLighting();
    }

    /// <summary>Safe defaults for artists after sculpting.</summary>
    public void ApplySafeEditDefaults()
    {
        // Sets the pair so that the next Play reuses an existing hierarchy instead of regenerating
        // it.
        buildOnlyWhenEmpty = true;
        forceRebuildOnPlay = false;
    }

    /// <summary>
    /// Each call creates fresh materials, so a rebuild never reuses the previous build's instances.
    /// </summary>
    void CacheMats()
    {
        _cobble = ArtLibrary.Cobble();
        _planks = ArtLibrary.Planks();
        _stone = ArtLibrary.LitMaterial(
            new Color(0.55f, 0.52f, 0.48f),
            ArtLibrary.LoadTexture("Arena/Textures/cobblestonePainted"), 0.2f);
        _stoneDark = ArtLibrary.LitMaterial(
            new Color(0.38f, 0.36f, 0.34f),
            ArtLibrary.LoadTexture("Arena/Textures/cobblestone"), 0.2f);
        _apron = ArtLibrary.LitMaterial(new Color(0.32f, 0.38f, 0.28f), null, 0.05f);
        _accentDawn = ArtLibrary.LitMaterial(new Color(0.2f, 0.35f, 0.75f), null, 0.2f);
        _accentDusk = ArtLibrary.LitMaterial(new Color(0.72f, 0.18f, 0.14f), null, 0.2f);
    }

    void ClearChildren()
    {
        // Iterates from the last child down, because each immediate destroy removes a child and
        // shifts the indices of those after it.
        for (int i = transform.childCount - 1; i >= 0; i--)
        {
            var go = transform.GetChild(i).gameObject;
            if (Application.isPlaying)
                Destroy(go);
            else
                DestroyImmediate(go);
        }
    }

    void ClearChildrenImmediate()
    {
        for (int i = transform.childCount - 1; i >= 0; i--)
            DestroyImmediate(transform.GetChild(i).gameObject);
    }

    /// <summary>
    /// In Play, destroys every TeamMember object that is outside this arena and has no PlayerMove,
    /// such as combatants parented elsewhere by an earlier build. The player survives.
    /// </summary>
    void CleanupStrayCombatants()
    {
        if (!Application.isPlaying) return;

        var strays = FindObjectsByType<TeamMember>(FindObjectsSortMode.None);
        foreach (var tm in strays)
        {
            // Skips entries already destroyed, which Unity's overloaded == reports as null.
            if (tm == null) continue;
            if (tm.GetComponent<PlayerMove>() != null) continue;
            if (tm.transform.IsChildOf(transform)) continue;
            DestroyImmediate(tm.gameObject);
        }
    }

    Transform Folder(string name)
    {
        var go = new GameObject(name);
        // worldPositionStays is false, so each folder sits at the arena's local origin and the
        // build offsets are relative to the arena.
        go.transform.SetParent(transform, false);
        return go.transform;
    }

    void BuildContents()
    {
        // With the default 36, half is 18, and the walls, towers, trim and enemy spawns are
        // derived from it. The cover layout uses fixed coordinates and does not scale.
        float half = arenaSize * 0.5f;
        _folderGround = Folder("01_Ground");
        _folderWalls = Folder("02_Walls");
        _folderCover = Folder("03_Cover");
        _folderTrim = Folder("04_Trim");
        _folderTeams = Folder("05_Teams");

        BuildFloor(half);
        BuildPerimeter(half);
        BuildCornerTowers(half);
        BuildCover();
        BuildTrim(half);
        // Combatants are spawned only in Play, so an edit-mode build bakes none into the scene.
        if (spawnPracticeEnemies && Application.isPlaying) SpawnTeams(half);
    }

    void BuildFloor(float half)
    {
        // The floor is centred at -0.5 with height 1, so its top is y = 0. It is arenaSize + 4
        // wide (40 by default), reaching under the walls. The apron's top is at -0.13, just below,
        // and it is 50 wide, giving ground for the outer trim.
        ArtLibrary.CreateSolid(_folderGround, "Floor", new Vector3(0f, -0.5f, 0f),
            new Vector3(arenaSize + 4f, 1f, arenaSize + 4f), _cobble);
        ArtLibrary.CreateSolid(_folderGround, "Apron", new Vector3(0f, -0.58f, 0f),
            new Vector3(arenaSize + 14f, 0.9f, arenaSize + 14f), _apron);

        // The ring's top is about 0.08 and the pad's about 0.085. Their colliders are stripped, so
        // they are decoration only and units stand on the floor.
        var ring = ArtLibrary.CreateSolid(_folderGround, "CenterRing", new Vector3(0f, 0.06f, 0f),
            new Vector3(11f, 0.04f, 11f), _planks);
        StripCollider(ring);

        var pad = ArtLibrary.CreateSolid(_folderGround, "CenterPad", new Vector3(0f, 0.07f, 0f),
            new Vector3(5.5f, 0.03f, 5.5f), _stoneDark);
        StripCollider(pad);
    }

    void BuildPerimeter(float half)
    {
        // Each wall is centred at half + 0.5 with thickness wt, so with the defaults the inner
        // face is at 17.825. Walls are arenaSize + 4 long, so they overlap at the corners.
        // Centring at h * 0.5 puts each base at y = 0.
        float h = wallHeight;
        float wt = 1.35f;
        ArtLibrary.CreateSolid(_folderWalls, "Wall_N", new Vector3(0f, h * 0.5f, half + 0.5f),
            new Vector3(arenaSize + 4f, h, wt), _stone);
        ArtLibrary.CreateSolid(_folderWalls, "Wall_S", new Vector3(0f, h * 0.5f, -half - 0.5f),
            new Vector3(arenaSize + 4f, h, wt), _stone);
        ArtLibrary.CreateSolid(_folderWalls, "Wall_E", new Vector3(half + 0.5f, h * 0.5f, 0f),
            new Vector3(wt, h, arenaSize + 4f), _stone);
        ArtLibrary.CreateSolid(_folderWalls, "Wall_W", new Vector3(-half - 0.5f, h * 0.5f, 0f),
            new Vector3(wt, h, arenaSize + 4f), _stone);

        // Battlements sit on the wall tops at y = h, along each wall's centre line.
        PlaceBattlements(new Vector3(0f, h, half + 0.5f), alongX: true, arenaSize);
        PlaceBattlements(new Vector3(0f, h, -half - 0.5f), alongX: true, arenaSize);
        PlaceBattlements(new Vector3(half + 0.5f, h, 0f), alongX: false, arenaSize);
        PlaceBattlements(new Vector3(-half - 0.5f, h, 0f), alongX: false, arenaSize);

        // Gate arches are placed just inside the north and south walls, at z = ±17.8 by default.
        CreateGateArch(new Vector3(0f, 0f, half - 0.2f));
        CreateGateArch(new Vector3(0f, 0f, -half + 0.2f));
    }

    void PlaceBattlements(Vector3 center, bool alongX, float length)
    {
        float spacing = 2.4f;
        // Blocks are placed from -length/2 + 1.2 toward length/2 - 1.2 in steps of 2.4. With
        // length 36 that runs from -16.8 toward 16.8. The y offset of 0.35 (half of the 0.7
        // height) rests each block on the wall top.
        float start = -length * 0.5f + 1.2f;
        float end = length * 0.5f - 1.2f;
        for (float t = start; t <= end; t += spacing)
        {
            Vector3 p = alongX
                ? new Vector3(t, center.y + 0.35f, center.z)
                : new Vector3(center.x, center.y + 0.35f, t);
            var b = ArtLibrary.CreateSolid(_folderWalls, "Battlement", p,
                alongX ? new Vector3(1.1f, 0.7f, 1.5f) : new Vector3(1.5f, 0.7f, 1.1f), _stoneDark);
            StripCollider(b);
        }
    }

    void BuildCornerTowers(float half)
    {
        // Towers sit 0.2 outside each corner, where two walls meet. The base spans y 0 to 0.8, the
        // shaft 0.4 to 6.0, and the cap about 5.9 to 6.5. Only the cap loses its collider.
        Vector3[] bases =
        {
            new Vector3(half + 0.2f, 0f, half + 0.2f),
            new Vector3(half + 0.2f, 0f, -half - 0.2f),
            new Vector3(-half - 0.2f, 0f, half + 0.2f),
            new Vector3(-half - 0.2f, 0f, -half - 0.2f)
        };
        foreach (var c in bases)
        {
            ArtLibrary.CreateSolid(_folderWalls, "TowerBase", c + Vector3.up * 0.4f,
                new Vector3(3.2f, 0.8f, 3.2f), _stoneDark);
            ArtLibrary.CreateSolid(_folderWalls, "Tower", c + Vector3.up * 3.2f,
                new Vector3(2.6f, 5.6f, 2.6f), _stone);
            var cap = ArtLibrary.CreateSolid(_folderWalls, "TowerTop", c + Vector3.up * 6.2f,
                new Vector3(3.4f, 0.55f, 3.4f), _stoneDark);
            StripCollider(cap);
        }
    }

    void BuildCover()
    {
        // The mid wall is 1.8 tall, and its slightly wider cap sits on top, spanning 1.8 to 2.1.
        ArtLibrary.CreateSolid(_folderCover, "Cover_Mid", new Vector3(0f, 0.9f, 0f),
            new Vector3(7.2f, 1.8f, 1.5f), _stone);
        ArtLibrary.CreateSolid(_folderCover, "Cover_MidCap", new Vector3(0f, 1.95f, 0f),
            new Vector3(7.6f, 0.3f, 1.9f), _stoneDark);

        // The four clusters mirror each other at (±9, ±7); the letter only names the pieces.
        PlaceStoneCluster(new Vector3(-9f, 0f, -7f), "A");
        PlaceStoneCluster(new Vector3(9f, 0f, -7f), "B");
        PlaceStoneCluster(new Vector3(-9f, 0f, 7f), "C");
        PlaceStoneCluster(new Vector3(9f, 0f, 7f), "D");

        // Each pillar is 3 tall with its base at y = 0. The cap above it has no collider.
        SpawnPillar(new Vector3(-12f, 0f, 0f));
        SpawnPillar(new Vector3(12f, 0f, 0f));
        SpawnPillar(new Vector3(0f, 0f, -12f));
        SpawnPillar(new Vector3(0f, 0f, 12f));

        ArtLibrary.CreateSolid(_folderCover, "Wing_E", new Vector3(5.5f, 0.55f, 0f),
            new Vector3(1.2f, 1.1f, 4.5f), _stoneDark);
        ArtLibrary.CreateSolid(_folderCover, "Wing_W", new Vector3(-5.5f, 0.55f, 0f),
            new Vector3(1.2f, 1.1f, 4.5f), _stoneDark);
    }

    void PlaceStoneCluster(Vector3 center, string tag)
    {
        ArtLibrary.CreateSolid(_folderCover, "Cluster_" + tag + "_Block",
            center + new Vector3(0f, 1.1f, 0f), new Vector3(2.6f, 2.2f, 2.6f), _stone);
        ArtLibrary.CreateSolid(_folderCover, "Cluster_" + tag + "_Low",
            center + new Vector3(1.8f, 0.55f, 1.2f), new Vector3(1.8f, 1.1f, 1.4f), _stoneDark);
        ArtLibrary.CreateSolid(_folderCover, "Cluster_" + tag + "_Pillar",
            center + new Vector3(-1.4f, 1.4f, -1.1f), new Vector3(1f, 2.8f, 1f), _stone);
    }

    void SpawnPillar(Vector3 pos)
    {
        ArtLibrary.CreateSolid(_folderCover, "Pillar", pos + Vector3.up * 1.5f,
            new Vector3(1.15f, 3f, 1.15f), _stone);
        var cap = ArtLibrary.CreateSolid(_folderCover, "PillarCap", pos + Vector3.up * 3.15f,
            new Vector3(1.45f, 0.3f, 1.45f), _stoneDark);
        StripCollider(cap);
    }

    void BuildTrim(float half)
    {
        // Trim sits outside the walls on the apron: off is 23.5 by default, within the apron's
        // half-width of 25.
        float off = half + 5.5f;
        Vector3[] anchors =
        {
            new Vector3(off, 0f, 6f), new Vector3(off, 0f, -8f),
            new Vector3(-off, 0f, 4f), new Vector3(-off, 0f, -6f),
            new Vector3(7f, 0f, off), new Vector3(-5f, 0f, off),
            new Vector3(4f, 0f, -off), new Vector3(-8f, 0f, -off)
        };
        for (int i = 0; i < anchors.Length; i++)
        {
            Vector3 a = anchors[i];
            // Even anchors get a pine and odd anchors a fruit tree. The rotations i * 37, i * 51
            // and i * 23 vary the yaw per anchor, so repeated prefabs don't line up.
            string tree = i % 2 == 0
                ? "Assets/Polytope Studio/Lowpoly_Environments/Prefabs/Trees/PT_Pine_Tree_03_green.prefab"
                : "Assets/Polytope Studio/Lowpoly_Environments/Prefabs/Trees/PT_Fruit_Tree_01_green.prefab";
            PolytopeArt.Spawn(_folderTrim, tree, a, new Vector3(0f, i * 37f, 0f), 1.1f, null, false);
            PolytopeArt.Spawn(_folderTrim,
                "Assets/Polytope Studio/Lowpoly_Environments/Prefabs/Shrubs/PT_Generic_Shrub_01_green.prefab",
                a + new Vector3(2f, 0f, 1f), new Vector3(0f, i * 51f, 0f), 1f, null, false);
            PolytopeArt.Spawn(_folderTrim,
                "Assets/Polytope Studio/Lowpoly_Environments/Prefabs/Rocks/PT_Generic_Rock_01.prefab",
                a + new Vector3(-2f, 0f, -1.5f), new Vector3(0f, i * 23f, 0f), 1.2f, null, false);
        }

        // The spectate pad lies inside the south wall, at z = -14.8 by default, with railings at x
        // = ±5.2.
        var pad = ArtLibrary.CreateSolid(_folderTrim, "SpectatePad", new Vector3(0f, 0.2f, -half + 3.2f),
            new Vector3(10f, 0.4f, 3.2f), _planks);
        StripCollider(pad);
        ArtLibrary.CreateSolid(_folderTrim, "SpectateRailL", new Vector3(-5.2f, 1.1f, -half + 2.2f),
            new Vector3(0.2f, 1.4f, 2.8f), _planks);
        ArtLibrary.CreateSolid(_folderTrim, "SpectateRailR", new Vector3(5.2f, 1.1f, -half + 2.2f),
            new Vector3(0.2f, 1.4f, 2.8f), _planks);

        // Dusk cloth goes on the west side and dawn cloth on the east, near both the north and
        // south walls.
        CreateArenaBanner(new Vector3(-half + 3f, 0f, -half + 2f), _accentDusk);
        CreateArenaBanner(new Vector3(half - 3f, 0f, -half + 2f), _accentDawn);
        CreateArenaBanner(new Vector3(-half + 3f, 0f, half - 2f), _accentDusk);
        CreateArenaBanner(new Vector3(half - 3f, 0f, half - 2f), _accentDawn);

        CreateArenaTorch(new Vector3(-6f, 0f, -half + 2.5f));
        CreateArenaTorch(new Vector3(6f, 0f, -half + 2.5f));
        CreateArenaTorch(new Vector3(-6f, 0f, half - 2.5f));
        CreateArenaTorch(new Vector3(6f, 0f, half - 2.5f));
    }

    void CreateGateArch(Vector3 pos)
    {
        ArtLibrary.CreateSolid(_folderWalls, "GateL", pos + new Vector3(-2.6f, 2.4f, 0f),
            new Vector3(0.9f, 4.8f, 1.4f), _stoneDark);
        ArtLibrary.CreateSolid(_folderWalls, "GateR", pos + new Vector3(2.6f, 2.4f, 0f),
            new Vector3(0.9f, 4.8f, 1.4f), _stoneDark);
        ArtLibrary.CreateSolid(_folderWalls, "GateTop", pos + new Vector3(0f, 5.1f, 0f),
            new Vector3(6.2f, 0.9f, 1.4f), _stone);
    }

    void CreateArenaBanner(Vector3 pos, Material clothMat)
    {
        ArtLibrary.CreateSolid(_folderTrim, "BannerPole", pos + Vector3.up * 2.2f,
            new Vector3(0.18f, 4.4f, 0.18f), _planks);
        ArtLibrary.CreateSolid(_folderTrim, "BannerCloth", pos + new Vector3(0.7f, 2.6f, 0f),
            new Vector3(1.2f, 1.8f, 0.06f), clothMat);
    }

    void CreateArenaTorch(Vector3 pos)
    {
        ArtLibrary.CreateSolid(_folderTrim, "Torch", pos + Vector3.up * 1.3f,
            new Vector3(0.2f, 2.6f, 0.2f), _planks);
        // Each flame gets its own new material. Its collider is kept, unlike the other decorative
        // caps.
        var flame = ArtLibrary.CreateSolid(_folderTrim, "Flame", pos + Vector3.up * 2.7f,
            new Vector3(0.4f, 0.5f, 0.4f), ArtLibrary.LitMaterial(new Color(1f, 0.5f, 0.12f), null, 0.2f));
        var lightChild = new GameObject("TorchLight");
        // worldPositionStays is false, so the point light sits at the flame's centre and moves
        // with it.
        lightChild.transform.SetParent(flame.transform, false);
        var light = lightChild.AddComponent<Light>();
        light.type = LightType.Point;
        light.color = new Color(1f, 0.6f, 0.25f);
        light.range = 10f;
        light.intensity = 2.2f;
    }

    static void StripCollider(GameObject go)
    {
        if (go == null) return;
        // GetComponentsInChildren includes the object's own colliders as well as those of its
        // children.
        var cols = go.GetComponentsInChildren<Collider>();
        for (int i = 0; i < cols.Length; i++)
            ArtLibrary.DestroyCompat(cols[i]);
    }

    void StyleLighting()
    {
        // The first directional Light found is styled; point lights such as the torches are left
        // unchanged.
        Light sun = System.Array.Find(FindObjectsByType<Light>(FindObjectsSortMode.None),
            l => l.type == LightType.Directional);
        if (sun != null)
        {
            sun.color = new Color(1f, 0.86f, 0.65f);
            sun.intensity = 1.5f;
            sun.transform.rotation = Quaternion.Euler(36f, -45f, 0f);
            sun.shadows = LightShadows.Soft;
        }

        // Three-colour ambient light plus squared-exponential fog. At density 0.018, an object 36
        // units away keeps exp(-(0.018 × 36)²) ≈ 0.66 of its colour.
        RenderSettings.ambientMode = UnityEngine.Rendering.AmbientMode.Trilight;
        RenderSettings.ambientSkyColor = new Color(0.38f, 0.42f, 0.55f);
        RenderSettings.ambientEquatorColor = new Color(0.58f, 0.4f, 0.28f);
        RenderSettings.ambientGroundColor = new Color(0.18f, 0.14f, 0.1f);
        RenderSettings.fog = true;
        RenderSettings.fogMode = FogMode.ExponentialSquared;
        RenderSettings.fogDensity = 0.018f;
        RenderSettings.fogColor = new Color(0.48f, 0.38f, 0.3f);
    }

    void SpawnTeams(float half)
    {
        var session = GameSession.Ensure();
        // The ally fills whichever role the player lacks: a healer-role player gets an ally DPS,
        // and any other class gets an ally healer.
        bool healerRole = PlayerClassInfo.IsHealerRole(session.SelectedClass);
        FactionId myFaction = session.Faction;
        // The ally's race is the session race, clamped to the player's faction. The enemies use
        // the opposite faction's default race.
        RaceId allyRace = FactionRules.ClampRaceToFaction(session.Race, myFaction);
        FactionId enemyFaction = FactionRules.Opposite(myFaction);
        RaceId enemyRace = FactionRules.DefaultRace(enemyFaction);

        var parent = _folderTeams != null ? _folderTeams : transform;

        if (healerRole)
        {
            CreateCombatant(parent, "Ally DPS", new Vector3(-3.5f, 0f, -8f), TeamId.Ally,
                allyRace, PlayerClass.Dps, "Ally DPS");
        }
        else
        {
            CreateCombatant(parent, "Healer", new Vector3(-3.5f, 0f, -8f), TeamId.Ally,
                allyRace, PlayerClass.Healer, "Healer");
        }

        // Enemy spawns depend on half: with the default 18 they are at z = 11 and z = 9, opposite
        // the ally at z = -8.
        CreateCombatant(parent, "Enemy DPS", new Vector3(0f, 0f, half - 7f), TeamId.Enemy,
            enemyRace, PlayerClass.Dps, "Enemy DPS");
        CreateCombatant(parent, "Enemy Healer", new Vector3(-6f, 0f, half - 9f), TeamId.Enemy,
            enemyRace, PlayerClass.Healer, "Enemy Healer");
    }

    void CreateCombatant(Transform parent, string unitName, Vector3 position, TeamId team,
        RaceId race, PlayerClass playerClass, string displayName)
    {
        var go = new GameObject(unitName);
        go.transform.SetParent(parent, false);
        // y is forced to 0 so the feet rest on the floor top, whatever y is passed in or what the
        // parent's height is.
        go.transform.position = new Vector3(position.x, 0f, position.z);

        var cc = go.AddComponent<CharacterController>();
        // A 1.8-tall capsule centred at 0.9 puts its bottom at the object's pivot. minMoveDistance
        // of 0 lets even tiny moves be applied.
        cc.height = 1.8f;
        cc.radius = 0.45f;
        cc.center = new Vector3(0, 0.9f, 0f);
        cc.skinWidth = 0.08f;
        cc.minMoveDistance = 0f;
        UnitGhostCollision.Apply(go);

        go.AddComponent<UnitVisual>().Apply(race, playerClass);
        bool healerRole = PlayerClassInfo.IsHealerRole(playerClass);
        if (healerRole)
        {
            // Healer-role units get 120 max HP and a mana pool configured with 300 and 2. Other
            // units keep Health's defaults.
            var hp = go.AddComponent<Health>();
            hp.SetMaxHp(120f, true);
            var mana = go.AddComponent<ManaResource>();
            mana.Configure(300f, 2f, true);
        }
        else
        {
            go.AddComponent<Health>();
        }
        go.AddComponent<CrowdControl>();
        go.AddComponent<SchoolLock>();
        go.AddComponent<DiminishingReturns>();

        var tm = go.AddComponent<TeamMember>();
        tm.team = team;
        tm.role = PlayerClassInfo.ToRole(playerClass);
        tm.displayName = displayName;

        NetworkPlayerClickVolume.Ensure(go);
        CombatStatsTracker.Ensure(go);

        if (healerRole) go.AddComponent<HealerAI>();
        else go.AddComponent<EnemyAI>();

        // Fetches the Health added in either branch above. Turning off destroy-on-death leaves the
        // unit in the scene when it dies.
        var hpDeath = go.GetComponent<Health>();
        if (hpDeath != null) hpDeath.SetDestroyOnDeath(false);
    }
}
