using UnityEngine;

/// <summary>
/// Polytope Studio asset paths under <c>Assets/</c>.
/// </summary>
public static class PolytopeArt
{
    public const string PineGreen =
        "Assets/Polytope Studio/Lowpoly_Environments/Prefabs/Trees/PT_Pine_Tree_03_green.prefab";

    public const string FruitGreen =
        "Assets/Polytope Studio/Lowpoly_Environments/Prefabs/Trees/PT_Fruit_Tree_01_green.prefab";

    public const string ShrubGreen =
        "Assets/Polytope Studio/Lowpoly_Environments/Prefabs/Shrubs/PT_Generic_Shrub_01_green.prefab";

    public const string Grass =
        "Assets/Polytope Studio/Lowpoly_Environments/Prefabs/Plants/PT_Grass_02.prefab";

    public const string Poppy =
        "Assets/Polytope Studio/Lowpoly_Environments/Prefabs/Flowers/PT_Poppy_02.prefab";

    public const string Rock =
        "Assets/Polytope Studio/Lowpoly_Environments/Prefabs/Rocks/PT_Generic_Rock_01.prefab";

    public const string RockPile =
        "Assets/Polytope Studio/Lowpoly_Environments/Prefabs/Rocks/PT_River_Rock_Pile_02.prefab";

    public const string Menhir =
        "Assets/Polytope Studio/Lowpoly_Environments/Prefabs/Rocks/PT_Menhir_Rock_02.prefab";

    public const string Fence =
        "Assets/Polytope Studio/Lowpoly_Village/Prefabs/Modular/Fence/PT_Modular_Fence_Wood_01.prefab";

    /// <summary>Village house, well, gazebo and fence prefabs.</summary>
    public const string House1 = "Assets/FantasyWillageHouse/Prefabs/house_1.prefab";
    public const string House2 = "Assets/FantasyWillageHouse/Prefabs/house_2.prefab";
    public const string House3 = "Assets/FantasyWillageHouse/Prefabs/house_3.prefab";
    public const string House4 = "Assets/FantasyWillageHouse/Prefabs/house_4.prefab";
    public const string Well = "Assets/FantasyWillageHouse/Prefabs/Well.prefab";
    public const string Gazebo = "Assets/FantasyWillageHouse/Prefabs/gazebo.prefab";
    public const string VillageFence = "Assets/FantasyWillageHouse/Prefabs/Fence.prefab";

    /// <summary>Blink “Free Swords” — equip-able melee meshes (bundled in <c>Resources/Weapons/</c>).</summary>
    public const string SwordSilver =
        "Assets/Blink/Art/Weapons/LowPoly/FreeSwords/Prefabs/Sword1_Silver.prefab";

    public const string SwordIron =
        "Assets/Blink/Art/Weapons/LowPoly/FreeSwords/Prefabs/Sword15_Iron.prefab";

    public static GameObject LoadPrefab(string assetPath)
    {
        // Null or empty path returns null without trying to load.
        if (string.IsNullOrEmpty(assetPath))
            return null;

        // Paths without the Assets/ prefix are treated as Resources paths. An Assets/ path loads
        // from the same place under Resources, without "Assets/" and the extension, where the art
        // is copied for builds (no AssetDatabase), e.g. "Assets/A/B.prefab" loads "A/B".
        var go = Resources.Load<GameObject>(assetPath.StartsWith("Assets/", System.StringComparison.Ordinal)
            ? System.IO.Path.ChangeExtension(assetPath.Substring("Assets/".Length), null)
            : assetPath);
        if (go != null)
            return go;

        // Blink “Free Swords” — copied into Assets/Resources/Weapons/*.prefab for builds (no AssetDatabase).
        var key = System.IO.Path.GetFileNameWithoutExtension(assetPath);
        // Fallback by file name, e.g. ".../Sword15_Iron.prefab" loads "Weapons/Sword15_Iron". Any
        // prefab with a matching name in that folder loads.
        if (!string.IsNullOrEmpty(key))
        {
            var via = Resources.Load<GameObject>("Weapons/" + key);
            if (via != null)
                return via;
        }

        return null;
    }

    public static GameObject Spawn(
        Transform parent,
        string assetPath,
        Vector3 worldPos,
        Vector3 euler,
        float uniformScale = 1f,
        string kenneyFallback = null,
        bool upgradeMaterialsToUrp = false)
    {
        var prefab = LoadPrefab(assetPath);
        // The fallback is used only when the prefab fails to load; it skips Rigidbody removal and
        // URP upgrade.
        if (prefab == null && !string.IsNullOrEmpty(kenneyFallback))
            return ArtLibrary.SpawnProp(parent, kenneyFallback, worldPos, euler, uniformScale);
        if (prefab == null)
            return null;

        // Named after the prefab without the "(Clone)" suffix.
        var root = Object.Instantiate(prefab, parent);
        root.name = prefab.name;
        root.transform.SetPositionAndRotation(worldPos, Quaternion.Euler(euler));
        root.transform.localScale = Vector3.one * uniformScale;

        // Rigidbodies are removed so spawned props stay static scenery.
        foreach (var rb in root.GetComponentsInChildren<Rigidbody>())
            ArtLibrary.DestroyCompat(rb);

        if (upgradeMaterialsToUrp)
            ArtLibrary.UpgradeMaterialsToUrp(root);

        return root;
    }

    /// <summary>
    /// Instantiate then uniform-scale so <paramref name="targetHeight"/> matches renderer AABB height;
    /// <paramref name="worldPos"/> is the <b>visual feet</b> world Y.
    /// </summary>
    public static GameObject SpawnScaledToHeight(
        Transform parent,
        string assetPath,
        Vector3 worldPos,
        Vector3 euler,
        float targetHeight,
        bool upgradeMaterialsToUrp = true)
    {
        // GroundRootMarker owns feet contact — spawn at XZ only, then root Y lands with terrain.
        var groundXz = new Vector3(worldPos.x, 0f, worldPos.z);
        var root = Spawn(
            parent,
            assetPath,
            groundXz,
            euler,
            1f,
            null,
            upgradeMaterialsToUrp);
        if (root == null)
            return null;

        if (GroundPlane.TryGetVisibleBounds(root.transform, out var b))
        {
            // Height is clamped to 0.01 so a flat or empty bounds cannot divide by zero.
            var h = Mathf.Max(0.01f, b.size.y);
            root.transform.localScale = Vector3.one * (targetHeight / h);
        }

        // Scale must come before planting, since it changes the renderer bounds used to find the
        // lowest point.
        GroundPlane.PlantMinY(root.transform, 0f, 12f);

        // Lift by the requested feet height — do not reset global root.y to 0 (sunk feet on marker child).
        var plantRoot = root.transform;
        // If a GroundRootMarker parent exists, that parent is lifted and returned instead of the
        // instance.
        if (plantRoot.parent != null && plantRoot.parent.GetComponent<GroundRootMarker>() != null)
            plantRoot = plantRoot.parent;
        else if (root.GetComponent<GroundRootMarker>() != null)
            plantRoot = root.transform;

        // Offsets under 0.01 are ignored, leaving the object planted at ground height.
        if (Mathf.Abs(worldPos.y) > 0.01f)
            plantRoot.position += Vector3.up * worldPos.y;
        return plantRoot.gameObject;
    }
}
