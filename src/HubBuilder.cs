/*
 * Builds and maintains a two-faction hub under this object: a town on each side of a central road
 * strip, plus ground slabs, buildings, props, NPCs, spawns, an invisible safety floor, lighting
 * and sky. On Start, EnsureReady takes one of three paths: a forced full Build, adopting an
 * existing hierarchy (rebuilding only if a faction spawn is missing), or a single Build when
 * nothing has been built yet. Build wipes the children, recreates the five numbered folders, lays
 * the ground and both towns, then hands off to AlignEverythingToGround, which drops folder
 * contents onto the heights that GroundPlane defines. The folder transforms and cached materials
 * are shared fields that later passes refill by name lookup when they are null, so the child names
 * "01_Ground" to "05_NPCs", "Grass", "WalkFloor" and the "PlayerSpawn_" names tie the passes
 * together. EnsureWalkableGrass and EnsureTrainingDummy run on each path through EnsureReady as
 * repair passes.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;
using UnityEngine.Rendering;

/// <summary>
/// "The Arena" — a dual-faction town. Large islands, building-front buildings, grass only (terrain + prefabs).
/// </summary>
public class HubBuilder : MonoBehaviour
{
    /// <summary>
    /// Checked first in EnsureReady, so when on it overrides both other flags and calls Build,
    /// which destroys every child of this object.
    /// </summary>
    [Tooltip("Always wipe and regenerate on Play (DESTROYS your Hierarchy edits). Leave OFF.")]
    [SerializeField] private bool forceRebuildOnPlay = false;
    /// <summary>
    /// Only read once a hierarchy exists; AlignEverythingToGround then re-plants every folder and,
    /// in the legacy layout, recreates the grass, plaza and path slabs.
    /// </summary>
    [Tooltip("If ON: every Play recreates Grass/Plaza and re-plants all props (undoes manual moves). Leave OFF while editing the Hub.")]
    [SerializeField] private bool realignOnPlay = false;
    /// <summary>
    /// When on and any child exists, the existing hierarchy is adopted instead of rebuilt; when
    /// off, EnsureReady builds once per component lifetime.
    /// </summary>
    [Tooltip("If HubRoot already has children, skip full rebuild on Play so Hierarchy edits stick.")]
    [SerializeField] private bool buildOnlyWhenEmpty = true;

    /// <summary>
    /// Set by Build and AdoptExisting. As a private field without SerializeField it is not saved
    /// with the scene, so it is false again after every load.
    /// </summary>
    private bool _built;
    /// <summary>
    /// Fallback spawn returned by SpawnForFaction when no named faction spawn is found; Build
    /// points it at the Dawn spawn.
    /// </summary>
    private Transform _spawn;
    /// <summary>
    /// Folder transforms are null after a scene load until AdoptExisting, EnsureFolders or the
    /// null-guarded lookups in each pass fill them from child names.
    /// </summary>
    private Transform _ground;
    private Transform _buildings;
    private Transform _nature;
    private Transform _props;
    private Transform _npcs;
    /// <summary>
    /// Filled by CacheMats; null until a build, or a pass that needs grass or cobble, calls it.
    /// </summary>
    private Material _stone;
    private Material _planks;
    private Material _roof;
    private Material _grass;
    private Material _cobble;
    /// <summary>
    /// Static, so every HubBuilder shares the single sky material that ApplyHubSkybox creates.
    /// </summary>
    private static Material _hubSky;

    /// <summary>
    /// Dawn spawn by name, else the cached _spawn; null when neither exists.
    /// </summary>
    public Transform SpawnPoint => SpawnForFaction(FactionId.Dawn) ?? _spawn;

    public Transform SpawnForFaction(FactionId faction)
    {
        // Any faction other than Dusk maps to the Dawn spawn name.
        string name = faction == FactionId.Dusk ? "PlayerSpawn_Dusk" : "PlayerSpawn_Dawn";
        // transform.Find sees direct children only. The loop then searches active descendants,
        // including this object itself, and returns the first one with a matching name.
        Transform t = transform.Find(name);
        if (t != null) return t;
        foreach (Transform x in GetComponentsInChildren<Transform>())
        {
            if (x != null && x.name == name) return x;
        }
        // Null when nothing matches and no spawn was ever cached.
        return _spawn;
    }

    void Start() => EnsureReady();

    public void EnsureReady()
    {
        // Full wipe regardless of buildOnlyWhenEmpty or existing children.
        if (forceRebuildOnPlay)
        {
            Debug.LogWarning("[HubBuilder] forceRebuildOnPlay=ON — wiping Hub hierarchy and regenerating.");
            Build();
            return;
        }

        if (buildOnlyWhenEmpty && transform.childCount > 0)
        {
            AdoptExisting();
            // Both faction spawns must be direct children. A scene from the older single-spawn
            // layout, or one whose spawn was moved under a folder, fails this test and is wiped
            // and rebuilt.
            if (SpawnForFaction(FactionId.Dawn) == null || SpawnForFaction(FactionId.Dusk) == null ||
                transform.Find("PlayerSpawn_Dawn") == null || transform.Find("PlayerSpawn_Dusk") == null)
            {
                Debug.LogWarning("[HubBuilder] Dual-faction towns missing — rebuilding Hub (Dawn / Dusk / no-man's-land).");
                Build();
                return;
            }
            // Slabs and the safety floor are corrected before the optional realign, so any
            // re-planting measures against the corrected ground.
            FixOverlayGroundHeights();
            EnsureWalkableGrass();
            StyleLighting();
            if (realignOnPlay)
            {
                Debug.LogWarning("[HubBuilder] realignOnPlay=ON — re-planting props / recreating ground (manual moves undone).");
                AlignEverythingToGround();
            }
            EnsureTrainingDummy();
            return;
        }

        // Reached only when buildOnlyWhenEmpty is off or the hub has no children. A second call on
        // the same instance skips the build and only realigns if asked.
        if (!_built) Build();
        else if (realignOnPlay) AlignEverythingToGround();

        EnsureWalkableGrass();
        EnsureTrainingDummy();
    }

    /// <summary>Keep your saved Hierarchy; align visuals to terrain (no full wipe).</summary>
    private void AdoptExisting()
    {
        // Marks the hub as built so a later EnsureReady that reaches its last branch does not wipe
        // the adopted hierarchy.
        _built = true;
        // Direct-child lookups; a missing folder leaves its field null, and later passes skip null
        // folders.
        _ground = transform.Find("01_Ground");
        _buildings = transform.Find("02_Buildings");
        _nature = transform.Find("03_Nature");
        _props = transform.Find("04_Props");
        _npcs = transform.Find("05_NPCs");
        Transform dawnSpawn = transform.Find("PlayerSpawn_Dawn");
        Transform duskSpawn = transform.Find("PlayerSpawn_Dusk");
        // Preference order: Dawn, then Dusk, then a bare "PlayerSpawn" child, then the first
        // active descendant named "PlayerSpawn" or starting with "PlayerSpawn_". If none exists,
        // _spawn keeps its previous value.
        if (dawnSpawn != null) _spawn = dawnSpawn;
        else if (duskSpawn != null) _spawn = duskSpawn;
        else
        {
            Transform legacySpawn = transform.Find("PlayerSpawn");
            if (legacySpawn != null) _spawn = legacySpawn;
            else
            {
                foreach (Transform x in GetComponentsInChildren<Transform>())
                {
                    if (x.name == "PlayerSpawn" || x.name.StartsWith("PlayerSpawn_")) { _spawn = x; break; }
                }
            }
        }
        StyleLighting();
        Debug.Log("[HubBuilder] Existing Hub kept (your Hierarchy edits). Save scene with Ctrl+S. Rebuild only via HubRoot → 'Build Hub Now'.");
    }

    /// <summary>Plant every gameplay prop on the terrain; keep AI NPCs and hub scenery readable.</summary>
    private void AlignEverythingToGround()
    {
        // Null-guarded refills let this run straight from AlignGroundNow or after a build without
        // AdoptExisting.
        if (_ground == null) _ground = transform.Find("01_Ground");
        if (_buildings == null) _buildings = transform.Find("02_Buildings");
        if (_nature == null) _nature = transform.Find("03_Nature");
        if (_props == null) _props = transform.Find("04_Props");
        if (_npcs == null) _npcs = transform.Find("05_NPCs");
        // Grass and cobble are needed by the legacy slab recreation below.
        if (_grass == null || _cobble == null) CacheMats();

        if (_ground != null)
        {
            // Legacy single-plaza layout when no faction towns exist.
            if (_ground.Find("Plaza_Dawn") == null && _ground.Find("Plaza_Dusk") == null &&
                transform.Find("PlayerSpawn_Dawn") == null)
            {
                // Legacy grass here is 80 wide; EnsureWalkableGrass, reached through
                // FixOverlayGroundHeights below, widens any grass under 400 to 500.
                GroundPlane.RecreateCube(_ground, "Grass", new Vector3(80f, 1f, 80f), _grass, 0f);
                GroundPlane.RecreateCube(_ground, "Plaza", new Vector3(24f, GroundPlane.OverlayThickness, 24f), _cobble, GroundPlane.OverlayTopY);
                GroundPlane.RecreateCube(_ground, "Path", new Vector3(4.5f, GroundPlane.OverlayThickness, 18f),
                    ArtLibrary.LitMaterial(new Color(0.55f, 0.50f, 0.42f), ArtLibrary.LoadTexture("Arena/Textures/cobblestone"), 0.2f),
                    GroundPlane.RoadTopY);
                // The path keeps its x and y, is moved to z = 1, and is then handed back to
                // PlaceCubeTopAt with RoadTopY and its current scale.
                Transform path = _ground.Find("Path");
                if (path != null) { Vector3 p0 = path.position; p0.z = 1f; path.position = p0; GroundPlane.PlaceCubeTopAt(path, GroundPlane.RoadTopY, path.localScale); }
            }
            FixOverlayGroundHeights();
            for (int i = 0; i < _ground.childCount; i++)
            {
                Transform g = _ground.GetChild(i);
                if (g == null) continue;
                string n = g.name;
                // Grass, overlay slabs and WalkFloor have already been placed by
                // FixOverlayGroundHeights. Only the other ground children are planted.
                if (n == "Grass" || n == HubGround.WalkFloorName || GroundPlane.IsOverlayGroundName(n)) continue;
                // Any remaining ground child is planted with OverlayTopY as its lowest point.
                GroundPlane.PlantMinY(g, GroundPlane.OverlayTopY, 12f);
            }
        }

        // Plant everything that belongs on the ground.
        PlantFolderChildren(_buildings);
        PlantFolderChildren(_nature);
        PlantFolderChildren(_props);
        // Pushes the first pass's moves to physics before the second pass reads the bounds again.
        Physics.SyncTransforms();
        // Second pass — some imports report wrong bounds until physics sync.
        PlantFolderChildren(_buildings);
        PlantFolderChildren(_nature);
        PlantFolderChildren(_props);

        // Counts nature children whose visible bottom lies within 0.02 of GroundY; a tree whose
        // bottom sits 0.015 above counts, while 0.03 above logs a warning. Children with no
        // visible bounds are neither counted nor warned about.
        int natureOk = 0;
        if (_nature != null)
        {
            for (int i = 0; i < _nature.childCount; i++)
            {
                Transform t = _nature.GetChild(i);
                if (t == null) continue;
                if (!GroundPlane.TryGetVisibleBounds(t, out Bounds b)) continue;
                float gap = b.min.y - GroundPlane.GroundY;
                if (Mathf.Abs(gap) > 0.02f) Debug.LogWarning($"[HubBuilder] Still floating after plant: {t.name} gap={gap:0.000}m");
                else natureOk++;
            }
        }

        // AI NPCs stand on the grass plane.
        if (_npcs != null)
        {
            // NPCs get their pivot set straight to GroundY instead of being planted by bounds;
            // PlantFeet is then called on any NetworkPlayerVisualAnchor they carry.
            for (int i = 0; i < _npcs.childCount; i++)
            {
                Transform t = _npcs.GetChild(i);
                if (t == null) continue;
                Vector3 np = t.position;
                np.y = GroundPlane.GroundY;
                t.position = np;
                NetworkPlayerVisualAnchor anchor = t.GetComponent<NetworkPlayerVisualAnchor>();
                if (anchor != null) anchor.PlantFeet();
            }
        }

        // Player spawns — on the grass deck.
        if (_spawn != null)
        {
            // Only the pivot height changes; x, z and rotation stay as authored.
            Vector3 sp = _spawn.position;
            sp.y = GroundPlane.GroundY;
            _spawn.position = sp;
        }
        // The named faction spawns are seated separately, since _spawn may be a different object,
        // such as a bare PlayerSpawn, or null.
        foreach (string sn in new[] { "PlayerSpawn_Dawn", "PlayerSpawn_Dusk" })
        {
            Transform s2 = transform.Find(sn);
            if (s2 == null) continue;
            Vector3 sp2 = s2.position;
            sp2.y = GroundPlane.GroundY;
            s2.position = sp2;
        }

        // Syncs physics with all moves of this pass. The grass top logged below is NaN when there
        // is no Grass child or it has no Renderer.
        Physics.SyncTransforms();
        Transform grassT = (_ground != null) ? _ground.Find("Grass") : null;
        float grassTop = (grassT != null && grassT.GetComponent<Renderer>() != null)
            ? grassT.GetComponent<Renderer>().bounds.max.y
            : float.NaN;
        Debug.Log($"[HubBuilder] Ground aligned. GrassTopY={grassTop:0.000} natureOk={natureOk}");
    }

    /// <summary>
    /// Re-seats Grass at GrassTopY and each overlay slab at the top height for its name, leaving
    /// other ground children alone, then runs the safety-floor pass.
    /// </summary>
    private void FixOverlayGroundHeights()
    {
        if (_ground == null) _ground = transform.Find("01_Ground");
        if (_ground == null) return;
        for (int i = 0; i < _ground.childCount; i++)
        {
            Transform g = _ground.GetChild(i);
            if (g == null) continue;
            string n = g.name;
            if (n == "Grass")
            {
                // The grass keeps its current scale; only its height is corrected.
                GroundPlane.PlaceCubeTopAt(g, GroundPlane.GrassTopY, g.localScale);
                continue;
            }
            if (!GroundPlane.IsOverlayGroundName(n)) continue;
            Vector3 s = g.localScale;
            // Slabs thicker than 0.061 are flattened to OverlayThickness, so a plaza stretched to
            // y = 1 by hand becomes a thin slab again before being placed.
            if (s.y > 0.061f) s.y = GroundPlane.OverlayThickness;
            GroundPlane.PlaceCubeTopAt(g, GroundPlane.TopYForGroundName(n), s);
            // The slab's own collider is turned off; the WalkFloor box from EnsureWalkableGrass
            // supplies the walking surface.
            Collider oldCol = g.GetComponent<Collider>();
            if (oldCol != null) oldCol.enabled = false;
        }
        EnsureWalkableGrass();
    }

    /// <summary>Safety net — large plain grass cube + invisible WalkFloor so players never vanish into void.</summary>
    public void EnsureWalkableGrass()
    {
        // Runs before the folder lookup, so it happens even when there is no ground folder.
        HubGround.RemoveWalkColliderSpam();
        if (_ground == null) _ground = transform.Find("01_Ground");
        if (_ground == null) return;

        Transform grass = _ground.Find("Grass");
        // A missing Grass is recreated at 500 x 500 and then goes through the same sizing below.
        if (grass == null)
        {
            if (_grass == null) CacheMats();
            GroundPlane.RecreateCube(_ground, "Grass", new Vector3(500f, 1f, 500f), _grass, 0f);
            grass = _ground.Find("Grass");
        }
        if (grass != null)
        {
            grass.gameObject.SetActive(true);
            Vector3 gs = grass.localScale;
            // Grass narrower than 400 on x or z is reset to 500 x 1 x 500, so the 80-wide legacy
            // grass becomes 500 wide. Thickness is forced to 1 either way.
            if (gs.x < 400f || gs.z < 400f) gs = new Vector3(500f, 1f, 500f);
            gs.y = 1f;
            GroundPlane.PlaceCubeTopAt(grass, GroundPlane.GrassTopY, gs);
            Collider col = grass.GetComponent<Collider>();
            // Grass is visual only; walking relies on WalkFloor.
            if (col != null) col.enabled = false;
        }

        Transform walk = _ground.Find("WalkFloor");
        // A new WalkFloor is a cube primitive with its renderer removed, so it keeps the cube's
        // collider but is never drawn.
        if (walk == null)
        {
            GameObject wf = GameObject.CreatePrimitive(PrimitiveType.Cube);
            wf.name = "WalkFloor";
            walk = wf.transform;
            walk.SetParent(_ground, false);
            wf.layer = 0;
            MeshRenderer wr = wf.GetComponent<MeshRenderer>();
            if (wr != null) ArtLibrary.DestroyCompat(wr);
        }
        // Reset on every run. With an unscaled ground folder, a 10-tall box centered on y = -5
        // spans y -10 to 0, giving a 500 x 500 floor whose top is at y 0.
        walk.localScale = Vector3.one;
        walk.localRotation = Quaternion.identity;
        walk.position = new Vector3(0f, -5f, 0f);
        // A cube primitive already carries a BoxCollider, so this normally reuses it; AddComponent
        // only covers a WalkFloor made some other way.
        BoxCollider box = walk.GetComponent<BoxCollider>();
        if (box == null) box = walk.gameObject.AddComponent<BoxCollider>();
        box.enabled = true;
        box.isTrigger = false;
        box.size = new Vector3(500f, 10f, 500f);
        box.center = Vector3.zero;
        // The MeshFilter is removed as well, leaving the collider as the only component that
        // matters.
        MeshFilter mf = walk.GetComponent<MeshFilter>();
        if (mf != null) ArtLibrary.DestroyCompat(mf);

        // Landmarks are seated after the floor exists, then physics is synced once for all of it.
        SeatHubLandmarksOnGround();
        Physics.SyncTransforms();
    }

    /// <summary>Post-pass for big imported landmarks — lift Meshy colosseum roots so the floor cannot clip through the mesh.</summary>
    public void SeatHubLandmarksOnGround()
    {
        // Prevents seating the same root twice when both searches below find it.
        HashSet<Transform> seen = new HashSet<Transform>();
        void trySeat(Transform t)
        {
            if (t == null || !seen.Add(t)) return;
            string n = t.name;
            // Matching is a case-insensitive search for either of two name markers; a transform
            // carrying ColosseumHubSetup qualifies regardless of its name.
            bool isMeshy = n.IndexOf("Meshy", StringComparison.OrdinalIgnoreCase) >= 0 || n.IndexOf("Colosseum", StringComparison.OrdinalIgnoreCase) >= 0;
            bool hasSetup = t.GetComponent<ColosseumHubSetup>() != null;
            if (!isMeshy && !hasSetup) return;
            // A match whose parent also matches is skipped, so only the top of a nested matching
            // chain is moved.
            if (t.parent != null)
            {
                string pn = t.parent.name;
                if (pn.IndexOf("Meshy", StringComparison.OrdinalIgnoreCase) >= 0 || pn.IndexOf("Colosseum", StringComparison.OrdinalIgnoreCase) >= 0) return;
            }
            SeatLandmark(t);
        }
        // Includes inactive descendants of the hub.
        foreach (Transform x in GetComponentsInChildren<Transform>(true)) trySeat(x);
        // Also checks active scene roots outside the hub; only parentless objects are tried, and
        // hub children are already in seen.
        foreach (Transform t in UnityEngine.Object.FindObjectsByType<Transform>(FindObjectsInactive.Exclude, FindObjectsSortMode.None))
        {
            if (t != null && t.parent == null) trySeat(t);
        }
    }

    private static void SeatLandmark(Transform root)
    {
        if (root == null) return;
        if (!GroundPlane.TryGetVisibleBounds(root, out Bounds b)) return;
        // Lift is the distance from the visible bottom up to GroundY; a mesh whose bottom is 3.2
        // below GroundY gives lift 3.2 and the root rises by that amount, while a negative lift
        // lowers it.
        float lift = GroundPlane.GroundY - b.min.y;
        // Gaps under 0.05 count as already seated; gaps over 200 are refused, so a root with
        // far-off bounds is not moved wildly.
        if (Mathf.Abs(lift) < 0.05f) return;
        if (Mathf.Abs(lift) > 200f) return;
        root.position += Vector3.up * lift;
        Debug.Log($"[HubBuilder] Seated landmark '{root.name}' by {lift:0.00} on ground.");
    }

    /// <summary>
    /// Drops each eligible folder child onto GroundY by its lowest visible point.
    /// </summary>
    private static void PlantFolderChildren(Transform folder)
    {
        if (folder == null) return;
        int n = folder.childCount;
        // Children are copied first, so the loop walks a fixed list even if planting changes the
        // folder's child list.
        Transform[] snapshot = new Transform[n];
        for (int i = 0; i < n; i++) snapshot[i] = folder.GetChild(i);
        for (int i = 0; i < snapshot.Length; i++)
        {
            Transform t = snapshot[i];
            if (t == null) continue;
            if (ShouldSkipGroundPlant(t.name)) continue;
            // Here t.parent is the folder itself, so "_Visual" children are skipped only when the
            // folder carries a GroundRootMarker.
            if (t.name.EndsWith("_Visual") && t.parent != null && t.parent.GetComponent<GroundRootMarker>() != null) continue;
            GroundPlane.PlantMinY(t, GroundPlane.GroundY, 12f);
        }
    }

    /// <summary>
    /// Null or empty names are skipped. Arch, Banner, Torch, Flame and Fountain pieces are built
    /// with explicit heights, such as an arch top at 4.5, and planting them by their lowest point
    /// would drop them to the ground.
    /// </summary>
    private static bool ShouldSkipGroundPlant(string name)
    {
        if (string.IsNullOrEmpty(name)) return true;
        return name.StartsWith("Arch") || name.StartsWith("Banner") || name.StartsWith("Torch") || name.StartsWith("Flame") || name.StartsWith("Fountain");
    }

    /// <summary>
    /// Also available from the Inspector menu in edit mode, where ClearChildren uses
    /// DestroyImmediate.
    /// </summary>
    [ContextMenu("Build Hub Now")]
    public void Build()
    {
        _built = true;
        // Order matters: children are cleared before folders are made, and materials are cached
        // before the first slab uses _grass.
        ClearChildren();
        EnsureFolders();
        CacheMats();
        StyleLighting();

        GroundPlane.RecreateCube(_ground, "Grass", new Vector3(500f, 1f, 500f), _grass, 0f);
        Material roadMat = ArtLibrary.LitMaterial(new Color(0.42f, 0.36f, 0.28f), ArtLibrary.LoadTexture("Arena/Textures/cobblestone"), 0.2f);
        // Center arterial road + PvP islands (Dawn west / Dusk east).
        GroundPlane.RecreateCube(_ground, "NoMansLand", new Vector3(36f, GroundPlane.OverlayThickness, 70f), roadMat, GroundPlane.OverlayTopY);
        // The 36 x 70 strip sits at the origin, between the town centers at x = ±55. A 24-wide
        // plaza spans x -67 to -43 on the Dawn side, while the strip spans -18 to 18.
        Transform nml = _ground.Find("NoMansLand");
        if (nml != null) { nml.position = new Vector3(0f, 0f, 0f); GroundPlane.PlaceCubeTopAt(nml, GroundPlane.OverlayTopY, nml.localScale); }

        // Dawn lies west with blue banners, Dusk east with red.
        BuildFactionTown(FactionId.Dawn, new Vector3(-55f, 0f, 0f), new Color(0.2f, 0.4f, 0.85f));
        BuildFactionTown(FactionId.Dusk, new Vector3(55f, 0f, 0f), new Color(0.75f, 0.2f, 0.15f));

        // Cross-road linking both towns.
        GroundPlane.RecreateCube(_ground, "CrossRoad", new Vector3(110f, GroundPlane.OverlayThickness, 4.5f),
            ArtLibrary.LitMaterial(new Color(0.5f, 0.45f, 0.38f), ArtLibrary.LoadTexture("Arena/Textures/cobblestone"), 0.2f), GroundPlane.RoadTopY);
        // Its 110 length equals the distance between the two town centers.
        Transform cr = _ground.Find("CrossRoad");
        if (cr != null) GroundPlane.PlaceCubeTopAt(cr, GroundPlane.RoadTopY, cr.localScale);

        // The 40 x 80 PvP volume at the origin encloses the 36 x 70 no-man's-land strip.
        HubPvpZone.Create(transform, Vector3.zero, new Vector3(40f, 20f, 80f));

        // Clear no-man's-land markers (posts / banners) between islands.
        PlaceNmlMarkers();

        // Plaza_Dawn now exists, so the legacy slab branch inside is skipped and only planting
        // happens.
        AlignEverythingToGround();
        EnsureTrainingDummy();
        Debug.Log("[HubBuilder] Dual-faction Hub: Dawn west / Dusk east / no-man's-land center.");
    }

    private void BuildFactionTown(FactionId faction, Vector3 center, Color bannerColor)
    {
        // Turns a town-local x, z offset into a world position at the center's height, so both
        // towns share one layout mirrored only by their center.
        Vector3 O(float x, float z) => center + new Vector3(x, 0f, z);

        // The tag suffixes each town object's name so both towns' objects can sit in the same
        // folders.
        string tag = FactionRules.DisplayName(faction);
        // Central plaza on its own overlay slab
        GroundPlane.RecreateCube(_ground, "Plaza_" + tag, new Vector3(24f, GroundPlane.OverlayThickness, 24f), _cobble, GroundPlane.OverlayTopY);
        Transform plaza = _ground.Find("Plaza_" + tag);
        // The plaza is moved to the town center and then re-seated at OverlayTopY.
        if (plaza != null) { plaza.position = center; GroundPlane.PlaceCubeTopAt(plaza, GroundPlane.OverlayTopY, plaza.localScale); }

        // Each house tries a prefab first; when it cannot be spawned, a primitive house is built
        // slightly closer in, such as z 14 instead of 15 for the main house.
        if (!TrySpawnVillageHouse("Assets/FantasyWillageHouse/Prefabs/house_1.prefab", O(0f, 15f), new Vector3(0f, 180f, 0f), 6.5f))
            BuildHouseFallback(O(0f, 14f), 10f, 6f, 5f, new Vector3(0f, 180f, 0f));
        if (!TrySpawnVillageHouse("Assets/FantasyWillageHouse/Prefabs/house_2.prefab", O(-14f, 4f), new Vector3(0f, 90f, 0f), 5.5f))
            BuildHouseFallback(O(-12f, 4f), 6f, 5f, 4.2f, new Vector3(0f, 90f, 0f));
        if (!TrySpawnVillageHouse("Assets/FantasyWillageHouse/Prefabs/house_3.prefab", O(14f, 4f), new Vector3(0f, -90f, 0f), 5.5f))
            BuildHouseFallback(O(12f, 4f), 6f, 5f, 4.2f, new Vector3(0f, -90f, 0f));
        if (!TrySpawnVillageHouse("Assets/FantasyWillageHouse/Prefabs/house_4.prefab", O(-12f, -10f), new Vector3(0f, 25f, 0f), 5f))
            BuildHouseFallback(O(-10f, -8f), 5f, 4.5f, 3.8f, new Vector3(0f, 25f, 0f));

        PolytopeArt.SpawnScaledToHeight(_buildings, "Assets/FantasyWillageHouse/Prefabs/Well.prefab", O(-5f, 2f), Vector3.zero, 2.2f, true);
        PolytopeArt.SpawnScaledToHeight(_buildings, "Assets/FantasyWillageHouse/Prefabs/gazebo.prefab", O(7f, 9f), new Vector3(0f, -30f, 0f), 4f, true);

        // Pillars 4.4 tall placed at 2.2 stand from 0 to 4.4 if positioned by their centers, as
        // the walls in BuildHouseFallback are; the 0.7-thick top at 4.5 spans 4.15 to 4.85 and
        // rests across them. The "Arch" prefix keeps planting from moving any of the three.
        ArtLibrary.CreateSolid(_buildings, "ArchL_" + tag, O(-2.2f, -10f) + Vector3.up * 2.2f, new Vector3(0.7f, 4.4f, 0.7f), _stone);
        ArtLibrary.CreateSolid(_buildings, "ArchR_" + tag, O(2.2f, -10f) + Vector3.up * 2.2f, new Vector3(0.7f, 4.4f, 0.7f), _stone);
        ArtLibrary.CreateSolid(_buildings, "ArchTop_" + tag, O(0f, -10f) + Vector3.up * 4.5f, new Vector3(5.2f, 0.7f, 0.7f), _stone);

        // The "Fountain" prefix keeps both pieces at these heights during planting.
        ArtLibrary.CreateSolid(_props, "FountainBase_" + tag, O(0f, 0f) + Vector3.up * 0.25f, new Vector3(4.2f, 0.5f, 4.2f), _stone);
        ArtLibrary.CreateSolid(_props, "FountainWater_" + tag, O(0f, 0f) + Vector3.up * 0.85f, new Vector3(2.6f, 0.15f, 2.6f), ArtLibrary.LitMaterial(new Color(0.35f, 0.55f, 0.85f, 0.85f), null, 0.2f));

        CreateBanner(O(-4.5f, 10.5f), bannerColor);
        CreateBanner(O(4.5f, 10.5f), bannerColor);
        CreateTorch(O(-3.2f, 9.5f));
        CreateTorch(O(3.2f, 9.5f));

        PolytopeArt.Spawn(_nature, "Assets/Polytope Studio/Lowpoly_Environments/Prefabs/Trees/PT_Pine_Tree_03_green.prefab", O(-18f, 8f), new Vector3(0f, 20f, 0f), 1.15f, "Arena/tree-large", false);
        PolytopeArt.Spawn(_nature, "Assets/Polytope Studio/Lowpoly_Environments/Prefabs/Trees/PT_Fruit_Tree_01_green.prefab", O(18f, 6f), new Vector3(0f, 80f, 0f), 1.15f, "Arena/tree-large", false);
        PolytopeArt.Spawn(_nature, "Assets/Polytope Studio/Lowpoly_Environments/Prefabs/Trees/PT_Pine_Tree_03_green.prefab", O(-16f, -12f), Vector3.zero, 1.15f, "Arena/tree-large", false);
        PolytopeArt.Spawn(_nature, "Assets/Polytope Studio/Lowpoly_Environments/Prefabs/Rocks/PT_Generic_Rock_01.prefab", O(-10f, -4f), new Vector3(0f, 30f, 0f), 1.4f, null, false);

        // The Arena Master stands just inside the banner and torch pair at z 9.5–10.5.
        SpawnArenaMasterAt(O(0f, 9.5f), tag, faction);
        SpawnGearVendorAt(O(6.5f, 4f), tag, faction);

        // A 48 x 24 x 48 safe zone centered 5 above the town center spans y -7 to 17 and covers
        // the 24-wide plaza with 12 to spare on each side.
        HubSafeZone.Create(transform, faction, center + Vector3.up * 5f, new Vector3(48f, 24f, 48f));

        // The spawn sits 7 south of the center, inside the safe zone. Dawn faces +x (yaw 90) and
        // Dusk faces -x, so both look toward the central strip.
        GameObject spawn = new GameObject(faction == FactionId.Dusk ? "PlayerSpawn_Dusk" : "PlayerSpawn_Dawn");
        spawn.transform.SetParent(transform, false);
        spawn.transform.position = O(0f, -7f);
        float safeYaw = (faction == FactionId.Dawn) ? 90f : -90f;
        spawn.transform.rotation = Quaternion.Euler(0f, safeYaw, 0f);
        // Only the Dawn spawn is cached as the default _spawn.
        if (faction == FactionId.Dawn) _spawn = spawn.transform;
    }

    private void PlaceNmlMarkers()
    {
        // Posts at x = ±18 mark the edges of the 36-wide no-man's-land. They are not in the
        // planting skip list, so alignment re-seats them, while each faction-colored banner stays
        // at its side's post.
        ArtLibrary.CreateSolid(_props, "NmlPostW", new Vector3(-18f, 1.5f, 0f), new Vector3(0.4f, 3f, 0.4f), _stone);
        ArtLibrary.CreateSolid(_props, "NmlPostE", new Vector3(18f, 1.5f, 0f), new Vector3(0.4f, 3f, 0.4f), _stone);
        CreateBanner(new Vector3(-18f, 0f, 3f), new Color(0.2f, 0.4f, 0.85f));
        CreateBanner(new Vector3(18f, 0f, 3f), new Color(0.75f, 0.2f, 0.15f));
    }

    private void SpawnArenaMasterAt(Vector3 pos, string tag, FactionId faction)
    {
        // The "ArenaMaster_" prefix is what EnsureTownNpcsCombat looks for when adding missing AI
        // to older scenes.
        GameObject go = new GameObject("ArenaMaster_" + tag);
        go.transform.SetParent(_npcs, false);
        go.transform.position = pos;
        go.transform.rotation = Quaternion.Euler(0f, 180f, 0f);
        go.AddComponent<UnitVisual>().Apply(UnitVisual.Kit.AllyHealer);
        UnitGhostCollision.Apply(go);
        go.AddComponent<NpcInteract>().Configure("Arena Master (" + tag + ")",
            "Welcome, challenger. The 2v2 pits await. Win to raise your rating — lose and it falls.", NpcInteract.Offer.Arena);
        HubTownNpc.Ensure(go, faction, "Arena Master (" + tag + ")", 220f);
        // The pedestal is a child of the NPC, so it moves whenever the NPC is re-seated.
        ArtLibrary.CreateSolid(go.transform, "Pedestal", new Vector3(0f, 0.05f, 0f), new Vector3(1.8f, 0.12f, 1.8f), ArtLibrary.LitMaterial(new Color(0.45f, 0.4f, 0.35f), null, 0.2f));
    }

    private void SpawnGearVendorAt(Vector3 pos, string tag, FactionId faction)
    {
        // The "GearVendor_" prefix is matched by EnsureTownNpcsCombat in the same way.
        GameObject go = new GameObject("GearVendor_" + tag);
        go.transform.SetParent(_npcs, false);
        go.transform.position = pos;
        go.transform.rotation = Quaternion.Euler(0f, -120f, 0f);
        go.AddComponent<UnitVisual>().Apply(UnitVisual.Kit.PlayerDps);
        UnitGhostCollision.Apply(go);
        go.AddComponent<NpcInteract>().Configure("Quartermaster (" + tag + ")",
            "Armor, weapons, trinkets — coin talks. Bought gear goes in your bags; equip from the Character sheet.", NpcInteract.Offer.Vendor);
        HubTownNpc.Ensure(go, faction, "Quartermaster (" + tag + ")", 200f);
        ArtLibrary.CreateSolid(go.transform, "Pedestal", new Vector3(0f, 0.05f, 0f), new Vector3(1.8f, 0.12f, 1.8f), ArtLibrary.LitMaterial(new Color(0.35f, 0.4f, 0.5f), null, 0.2f));
    }

    // Training dummy: one per faction spawn so both groups can practice.
    private void EnsureTrainingDummy()
    {
        // Creates the NPC folder if it is missing, so dummies always have a parent.
        if (_npcs == null) _npcs = transform.Find("05_NPCs");
        if (_npcs == null) _npcs = Folder("05_NPCs");
        if (_npcs == null) return;

        Transform dawnSpawn = transform.Find("PlayerSpawn_Dawn");
        Transform duskSpawn = transform.Find("PlayerSpawn_Dusk");
        if (dawnSpawn != null)
        {
            // Each dummy is 8.5 east and 4.5 north of its spawn on the ground; the Dawn spawn at
            // (-55, y, -7) puts its dummy at (-46.5, GroundY, -2.5).
            Vector3 p = dawnSpawn.position + new Vector3(8.5f, 0f, 4.5f);
            p.y = GroundPlane.GroundY;
            TrainingDummy.EnsureNamed(_npcs, "TrainingDummy_Dawn", p);
        }
        if (duskSpawn != null)
        {
            Vector3 p2 = duskSpawn.position + new Vector3(8.5f, 0f, 4.5f);
            p2.y = GroundPlane.GroundY;
            TrainingDummy.EnsureNamed(_npcs, "TrainingDummy_Dusk", p2);
        }
        // Runs before the legacy check below, so older town NPCs get their AI whether or not
        // faction spawns exist.
        EnsureTownNpcsCombat();
        // Legacy single hub dummy when no faction spawns exist yet.
        if (dawnSpawn == null && duskSpawn == null && _npcs.GetComponentInChildren<TrainingDummy>() == null)
            TrainingDummy.EnsureNamed(_npcs, "TrainingDummy", new Vector3(8.5f, GroundPlane.GroundY, -2.5f));
    }

    /// <summary>Add HubTownNpc brains to Arena Master / Quartermaster if a scene predates AI support.</summary>
    private void EnsureTownNpcsCombat()
    {
        // Adds a HubTownNpc to town NPCs created without one; NPCs that already have it are left
        // unchanged.
        if (_npcs == null) return;
        foreach (Transform t in _npcs)
        {
            if (t == null) continue;
            string n = t.name;
            if (!n.StartsWith("ArenaMaster_") && !n.StartsWith("GearVendor_")) continue;
            if (t.GetComponent<HubTownNpc>() != null) continue;
            // Faction comes from the name: any case-insensitive "Dusk" means Dusk, anything else
            // Dawn. The label uses the enum name.
            FactionId fid = n.IndexOf("Dusk", StringComparison.OrdinalIgnoreCase) >= 0 ? FactionId.Dusk : FactionId.Dawn;
            string kindLabel = n.StartsWith("ArenaMaster_") ? "Arena Master" : "Quartermaster";
            HubTownNpc.Ensure(t.gameObject, fid, kindLabel + " (" + fid + ")", 200f);
        }
    }

    /// <summary>
    /// Creates a bare "PlayerSpawn" at (0, 0, -7) and caches it, unless a Dawn spawn already
    /// exists.
    /// </summary>
    private void CreateSpawnPoint()
    {
        if (transform.Find("PlayerSpawn_Dawn") != null) return;
        GameObject spawn = new GameObject("PlayerSpawn");
        spawn.transform.SetParent(transform, false);
        spawn.transform.position = new Vector3(0f, 0f, -7f);
        _spawn = spawn.transform;
    }

    /// <summary>Snap ground, buildings, nature, and NPCs onto terrain Y.</summary>
    [ContextMenu("Align Ground Now")]
    public void AlignGroundNow()
    {
        // Adopts and realigns without the missing-spawn rebuild that EnsureReady performs.
        AdoptExisting();
        AlignEverythingToGround();
    }

    private void EnsureFolders()
    {
        // Folder always creates a new object, so this relies on ClearChildren having run first;
        // otherwise duplicates with the same names would appear, and Find would return the first.
        _ground = Folder("01_Ground");
        _buildings = Folder("02_Buildings");
        _nature = Folder("03_Nature");
        _props = Folder("04_Props");
        _npcs = Folder("05_NPCs");
    }

    private Transform Folder(string name)
    {
        GameObject go = new GameObject(name);
        go.transform.SetParent(transform, false);
        return go.transform;
    }

    private void ClearChildren()
    {
        // Walks backwards so the remaining indices stay valid when DestroyImmediate removes
        // children at once in edit mode.
        for (int i = transform.childCount - 1; i >= 0; i--)
        {
            GameObject child = transform.GetChild(i).gameObject;
            // During Play, Destroy takes effect only at the end of the frame, so the old child is
            // taken out of the hierarchy first and the Find calls of the rebuild never meet it.
            if (Application.isPlaying) { child.transform.SetParent(null, false); Destroy(child); }
            else DestroyImmediate(child);
        }
    }

    private void CacheMats()
    {
        _cobble = ArtLibrary.Cobble();
        _planks = ArtLibrary.Planks();
        _stone = ArtLibrary.LitMaterial(new Color(0.58f, 0.55f, 0.50f), ArtLibrary.LoadTexture("Arena/Textures/cobblestonePainted"), 0.2f);
        _roof = ArtLibrary.LitMaterial(new Color(0.55f, 0.28f, 0.22f), ArtLibrary.LoadTexture("Arena/Textures/roof"), 0.2f);
        _grass = ArtLibrary.LitMaterial(new Color(0.32f, 0.48f, 0.28f), null, 0.05f);
    }

    /// <summary>
    /// Sets the sun, sky, ambient, fog and reflection settings for the whole scene, not just the
    /// hub.
    /// </summary>
    private void StyleLighting()
    {
        // The first directional light found is styled; torch point lights are left unchanged.
        Light sun = System.Array.Find(FindObjectsByType<Light>(FindObjectsSortMode.None),
            l => l.type == LightType.Directional);
        // With no directional light in the scene, only the render settings below are applied.
        if (sun != null)
        {
            sun.color = new Color(1f, 0.93f, 0.78f);
            sun.intensity = 1.25f;
            sun.transform.rotation = Quaternion.Euler(42f, -20f, 0f);
            sun.shadows = LightShadows.Soft;
        }
        ApplyHubSkybox();
        // Trilight ambient uses the sky, equator and ground colors set below.
        RenderSettings.ambientMode = AmbientMode.Trilight;
        RenderSettings.ambientSkyColor = new Color(0.55f, 0.68f, 0.92f);
        RenderSettings.ambientEquatorColor = new Color(0.72f, 0.58f, 0.42f);
        RenderSettings.ambientGroundColor = new Color(0.28f, 0.24f, 0.16f);
        RenderSettings.fog = true;
        RenderSettings.fogMode = FogMode.ExponentialSquared;
        // Exponential-squared fog keeps exp(-(0.008·d)²) of the surface color; at d = 100 that is
        // exp(-0.64), about 53%.
        RenderSettings.fogDensity = 0.008f;
        RenderSettings.fogColor = new Color(0.72f, 0.78f, 0.88f);
        RenderSettings.reflectionIntensity = 0.6f;
    }

    /// <summary>Daytime procedural sky for the arena.</summary>
    private static void ApplyHubSkybox()
    {
        // The sky material is made once and reused, so repeated styling does not pile up materials.
        Material day = _hubSky;
        // Built on first use and then reused, so repeated styling does not create new materials.
        if (day == null)
        {
            // If the procedural skybox shader cannot be found, the current skybox is left
            // unchanged.
            Shader shader = Shader.Find("Skybox/Procedural");
            if (shader != null)
            {
                day = _hubSky = new Material(shader);
                day.name = "HubSky_Procedural";
                // Each property is set only if the shader exposes it.
                if (day.HasProperty("_SunSize")) day.SetFloat("_SunSize", 0.045f);
                if (day.HasProperty("_SunSizeConvergence")) day.SetFloat("_SunSizeConvergence", 4f);
                if (day.HasProperty("_AtmosphereThickness")) day.SetFloat("_AtmosphereThickness", 0.95f);
                if (day.HasProperty("_SkyTint")) day.SetColor("_SkyTint", new Color(0.45f, 0.55f, 0.75f));
                if (day.HasProperty("_GroundColor")) day.SetColor("_GroundColor", new Color(0.45f, 0.38f, 0.28f));
                if (day.HasProperty("_Exposure")) day.SetFloat("_Exposure", 1.35f);
            }
        }
        if (day != null)
        {
            RenderSettings.skybox = day;
            // Recomputes environment lighting from the new sky, which Trilight ambient does not
            // use but reflections do.
            DynamicGI.UpdateEnvironment();
        }
    }

    // --- Props ----------------------------------------------------------------
    private bool TrySpawnVillageHouse(string path, Vector3 pos, Vector3 euler, float targetHeight)
    {
        // Success means the prefab spawned; null means the caller builds the primitive fallback.
        return PolytopeArt.SpawnScaledToHeight(_buildings, path, pos, euler, targetHeight, true) != null;
    }

    private void BuildHouseFallback(Vector3 pos, float width, float depth, float height, Vector3 euler)
    {
        // Every fallback house is named "House" and is planted like any other building.
        GameObject house = new GameObject("House");
        house.transform.SetParent(_buildings, false);
        house.transform.position = pos;
        house.transform.rotation = Quaternion.Euler(euler);
        ArtLibrary.CreateSolid(house.transform, "Walls", new Vector3(0f, height * 0.5f, 0f), new Vector3(width, height, depth), _stone);
        // The roof overhangs the walls by 0.6 on each side and is centered 0.9 above the wall top.
        ArtLibrary.CreateSolid(house.transform, "Roof", new Vector3(0f, height + 0.9f, 0f), new Vector3(width + 1.2f, 1.6f, depth + 1.2f), _roof);
        // The door sits just outside the front face; for depth 6 its center is at z -3.12, so the
        // 0.18-thick slab spans -3.21 to -3.03.
        float zDoor = -depth * 0.5f - 0.12f;
        ArtLibrary.CreateSolid(house.transform, "Door", new Vector3(0f, 1.1f, zDoor), new Vector3(1.4f, 2.2f, 0.18f), _planks);
    }

    private void CreateBanner(Vector3 pos, Color cloth)
    {
        // Both pieces start with "Banner", so planting leaves them at these heights.
        ArtLibrary.CreateSolid(_props, "BannerPole", pos + Vector3.up * 2.2f, new Vector3(0.16f, 4.4f, 0.16f), _planks);
        ArtLibrary.CreateSolid(_props, "BannerCloth", pos + new Vector3(0.7f, 2.6f, 0f), new Vector3(1.2f, 1.8f, 0.06f), ArtLibrary.LitMaterial(cloth, null, 0.2f));
    }

    private void CreateTorch(Vector3 pos)
    {
        ArtLibrary.CreateSolid(_props, "Torch", pos + Vector3.up * 1.3f, new Vector3(0.18f, 2.5f, 0.18f), _planks);
        // The light is a child of the flame, so it follows the flame if the flame is moved.
        GameObject flame = ArtLibrary.CreateSolid(_props, "Flame", pos + Vector3.up * 2.7f, new Vector3(0.35f, 0.45f, 0.35f), ArtLibrary.LitMaterial(new Color(1f, 0.55f, 0.15f), null, 0.2f));
        GameObject lightGo = new GameObject("TorchLight");
        lightGo.transform.SetParent(flame.transform, false);
        Light light = lightGo.AddComponent<Light>();
        light.type = LightType.Point;
        light.color = new Color(1f, 0.65f, 0.3f);
        // Warm point light reaching 9 units from the flame.
        light.range = 9f;
        light.intensity = 2f;
    }
}
