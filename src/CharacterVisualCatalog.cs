/*
 * Builds a player's on-screen body from a race and class. It maps the pair to a Resources path,
 * instantiates that model under a parent, strips physics components and prepares the animator and
 * skinned renderers. Attach then runs the fitting steps in a fixed order: orient upright, scale to
 * a target height, drop the feet onto the parent's height, swap materials to URP Lit with a
 * matching albedo, and turn shadows off. Each step measures renderer bounds or baked skin
 * vertices, so it reads the pose and size left by the step before. PlantFeetOnParent and the feet
 * queries are public so a visual can be re-grounded later.
 */
using System;
using UnityEngine;
using UnityEngine.Rendering;

/// <summary>
/// Hub player visual = FBX mesh (upright), not BIP001 (diagnostics only).
/// </summary>
public static class CharacterVisualCatalog
{
    public static string ResourcePath(RaceId race, PlayerClass playerClass)
    {
        // Any race other than Orc maps to Human, so those races share the Human models.
        string r = race == RaceId.Orc ? "Orc" : "Human";
        string c = ClassKey(playerClass);
        // Example: Orc with Healer gives "Characters/Orc_Priest".
        return $"Characters/{r}_{c}";
    }

    /// <summary>
    /// Several classes share one model key: Melee and Rogue use Warrior, Healer and Paladin use
    /// Priest, and Warlock and every unlisted class use Mage. SearchKey reuses this mapping, so the
    /// model and the texture lookup always agree.
    /// </summary>
    private static string ClassKey(PlayerClass playerClass)
    {
        switch (playerClass)
        {
            case PlayerClass.Melee: return "Warrior";
            case PlayerClass.Healer: return "Priest";
            case PlayerClass.Paladin: return "Priest";
            case PlayerClass.Rogue: return "Warrior";
            case PlayerClass.Warlock: return "Mage";
            default: return "Mage";
        }
    }

    public static GameObject LoadPrefab(RaceId race, PlayerClass playerClass)
    {
        string path = ResourcePath(race, playerClass);
        // Resources.Load gives null when nothing is at the path; the warning is logged and callers
        // receive that null.
        GameObject prefab = Resources.Load<GameObject>(path);
        if (prefab == null)
        {
            Debug.LogWarning($"[CharacterVisualCatalog] Missing Resources/{path} (FBX).");
        }
        return prefab;
    }

    public static GameObject Attach(Transform parent, RaceId race, PlayerClass playerClass, float targetHeight = 1.8f)
    {
        // A missing prefab makes Attach return null without touching the parent.
        GameObject prefab = LoadPrefab(race, playerClass);
        if (prefab == null)
        {
            return null;
        }

        // Local position, rotation and scale are reset so every fitting step starts from the
        // parent's frame, whatever the prefab root held.
        GameObject visual = UnityEngine.Object.Instantiate(prefab, parent, false);
        visual.name = "Visual";
        visual.transform.localPosition = Vector3.zero;
        visual.transform.localRotation = Quaternion.identity;
        visual.transform.localScale = Vector3.one;

        // Colliders and rigidbodies are removed, inactive children included, so the visual adds no
        // physics of its own beside the parent's.
        foreach (Collider col in visual.GetComponentsInChildren<Collider>(true))
        {
            ArtLibrary.DestroyCompat(col);
        }
        foreach (Rigidbody rb in visual.GetComponentsInChildren<Rigidbody>(true))
        {
            ArtLibrary.DestroyCompat(rb);
        }

        // Root motion is off so animation cannot drift the visual away from the parent.
        // AlwaysAnimate keeps posing while off-screen, and Rebind plus Update(0) puts the skeleton
        // in a defined pose before anything is measured.
        Animator animator = visual.GetComponentInChildren<Animator>(true);
        if (animator != null)
        {
            animator.applyRootMotion = false;
            animator.cullingMode = AnimatorCullingMode.AlwaysAnimate;
            animator.Rebind();
            animator.Update(0f);
        }

        SkinnedMeshRenderer[] skinned = visual.GetComponentsInChildren<SkinnedMeshRenderer>(true);
        foreach (SkinnedMeshRenderer smr in skinned)
        {
            // Off-screen updating keeps renderer bounds following the animated pose, which the
            // bounds-based measurements below read.
            smr.updateWhenOffscreen = true;
            // Fallback root bone is the hips for a humanoid rig, else the visual root; the next
            // check also catches a humanoid whose hips lookup returned null.
            if (smr.rootBone == null && animator != null)
            {
                smr.rootBone = animator.isHuman ? animator.GetBoneTransform(HumanBodyBones.Hips) : visual.transform;
            }
            if (smr.rootBone == null)
            {
                smr.rootBone = visual.transform;
            }

            smr.forceMatrixRecalculationPerRender = false;
            smr.enabled = true;
        }

        // Orientation decides which axis is height, so it must run before scaling; ScaleToHeight
        // plants the feet last so the final position matches the final size.
        StandUpright(visual);

        ScaleToHeight(visual, parent, targetHeight);
        ApplyUrpTextures(visual, race, playerClass);

        foreach (Renderer r in visual.GetComponentsInChildren<Renderer>(true))
        {
            if (r == null)
            {
                continue;
            }

            r.shadowCastingMode = ShadowCastingMode.Off;
            r.receiveShadows = false;
        }

        // With the default target this logs about "h≈1.80m" once fitting succeeded.
        Bounds b = GetWorldBounds(visual);
        Debug.Log($"[CharacterVisualCatalog] Attached {ResourcePath(race, playerClass)} h≈{b.size.y:0.00}m");
        return visual;
    }

    /// <summary>Mixamo FBX is often Z-up; rotate so mesh height (Y) is tall like a character.</summary>
    private static void StandUpright(GameObject visual)
    {
        // Resetting first makes the check measure the prefab's own orientation, not an earlier
        // attempt.
        visual.transform.localRotation = Quaternion.identity;
        visual.transform.localScale = Vector3.one;

        Bounds b = GetWorldBounds(visual);
        // Counts as upright when height is at least 75% of both width and depth; e.g. 1.8 tall,
        // 0.5 wide and 0.3 deep returns at once with no rotation.
        if (b.size.y >= b.size.z * 0.75f && b.size.y >= b.size.x * 0.75f)
        {
            return;
        }

        visual.transform.localRotation = Quaternion.Euler(-90f, 0f, 0f);
        Bounds tryZUp = GetWorldBounds(visual);
        if (tryZUp.size.y < b.size.z * 0.5f)
        {
            visual.transform.localRotation = Quaternion.Euler(90f, 0f, 0f);
            tryZUp = GetWorldBounds(visual);
        }

        // Pick whichever makes the tallest upright silhouette
        visual.transform.localRotation = Quaternion.Euler(-90f, 0f, 0f);
        // Both tilts of 90° about X are measured and the taller result is kept, with ties going to
        // -90°.
        float yA = GetWorldBounds(visual).size.y;
        visual.transform.localRotation = Quaternion.Euler(90f, 0f, 0f);
        float yB = GetWorldBounds(visual).size.y;
        visual.transform.localRotation = yA >= yB ? Quaternion.Euler(-90f, 0f, 0f) : Quaternion.Euler(90f, 0f, 0f);
    }

    private static void ScaleToHeight(GameObject visual, Transform parent, float targetHeight)
    {
        // Starting from unit scale makes the measured height the mesh's own size in the parent's
        // units.
        visual.transform.localScale = Vector3.one;
        Bounds bounds = GetWorldBounds(visual);
        // The 0.001 floor keeps a flat or empty visual from dividing by zero below.
        float height = Mathf.Max(bounds.size.y, 0.001f);

        // FBX often imports cm/inches — normalize to sane height first (do NOT shrink 768cm meshes to 7m).
        if (height > 50f)
        {
            // Example: a 180-unit import becomes 1.8 at 0.01 scale; a 0.018-unit import becomes
            // 1.8 at 100. Heights from 0.15 to 50 skip this pre-step.
            visual.transform.localScale = Vector3.one * 0.01f;
            bounds = GetWorldBounds(visual);
            height = Mathf.Max(bounds.size.y, 0.001f);
        }
        else if (height < 0.15f)
        {
            visual.transform.localScale = Vector3.one * 100f;
            bounds = GetWorldBounds(visual);
            height = Mathf.Max(bounds.size.y, 0.001f);
        }

        // Final factor is target over measured height and multiplies any pre-scale; e.g. 1.8 / 1.2
        // = 1.5. The clamp bounds it to 0.0001–100.
        float scale = targetHeight / height;
        scale = Mathf.Clamp(scale, 0.0001f, 100f);
        visual.transform.localScale = visual.transform.localScale * scale;

        PlantFeetOnParent(visual, parent);
        bounds = GetWorldBounds(visual);
        // After grounding the body is measured again; if it is still over 3.5 tall it is rescaled
        // once from that new height and grounded again.
        if (bounds.size.y > 3.5f)
        {
            float fine = targetHeight / bounds.size.y;
            visual.transform.localScale *= fine;
            PlantFeetOnParent(visual, parent);
        }
    }

    /// <summary>Aligns the lowest world point of the mesh skin to playerRoot Y.</summary>
    public static void PlantFeetOnParent(GameObject visual, Transform parent, float? floorY = null)
    {
        if (visual == null)
        {
            return;
        }

        // Same animator setup as Attach; Update(0) refreshes the pose so the baked vertices match
        // what is drawn.
        Animator animator = visual.GetComponentInChildren<Animator>(true);
        if (animator != null)
        {
            animator.applyRootMotion = false;
            animator.cullingMode = AnimatorCullingMode.AlwaysAnimate;
            animator.Update(0f);
        }

        foreach (SkinnedMeshRenderer smr in visual.GetComponentsInChildren<SkinnedMeshRenderer>(true))
        {
            if (smr == null)
            {
                continue;
            }

            smr.updateWhenOffscreen = true;
            // Unlike Attach, a non-humanoid rig goes straight to the visual root here.
            if (smr.rootBone == null && animator != null && animator.isHuman)
            {
                smr.rootBone = animator.GetBoneTransform(HumanBodyBones.Hips);
            }
            if (smr.rootBone == null)
            {
                smr.rootBone = visual.transform;
            }
        }

        // Rest pose: clear any Animator pose offset before measuring feet.
        visual.transform.localPosition = Vector3.zero;
        if (animator != null)
        {
            animator.Update(0f);
        }

        // Floor comes from the explicit floorY first, then the parent's world Y, then 0.
        float floor = floorY ?? (parent != null ? parent.position.y : 0f);
        // Up to five passes measure the lowest vertex and shift by the gap, clamped to ±2 per pass
        // so one bad reading cannot throw the visual far; within 2 mm it stops. Example: feet at
        // -0.3 over floor 0 move up 0.3 and the next pass ends; a gap of 5 takes three passes.
        for (int i = 0; i < 5; i++)
        {
            if (animator != null)
            {
                animator.Update(0f);
            }

            float feet = GetAccurateLowestWorldY(visual);
            float delta = Mathf.Clamp(floor - feet, -2f, 2f);
            if (Mathf.Abs(delta) < 0.002f)
            {
                break;
            }

            // The shift is applied in world space, so parent scale does not distort it.
            Vector3 wp = visual.transform.position;
            wp.y += delta;
            visual.transform.position = wp;
        }
    }

    public static float GetFeetWorldY(GameObject visual)
    {
        return GetAccurateLowestWorldY(visual);
    }

    /// <summary>Lowest point of visible mesh skin — ignores BIP001 bone bounds.</summary>
    public static float GetAccurateLowestWorldY(GameObject visual)
    {
        // Starting at infinity lets any vertex lower it; if it stays infinite, nothing was
        // measured.
        float minY = float.PositiveInfinity;
        if (visual == null)
        {
            return 0f;
        }

        SkinnedMeshRenderer[] skinned = visual.GetComponentsInChildren<SkinnedMeshRenderer>(true);
        // One temporary mesh is reused for every skinned renderer, cleared between bakes, and
        // destroyed afterwards, with DestroyImmediate when not in play mode.
        Mesh bakeMesh = null;
        for (int s = 0; s < skinned.Length; s++)
        {
            SkinnedMeshRenderer smr = skinned[s];
            // Disabled renderers and ones without a mesh are skipped, matching what is actually
            // drawn.
            if (smr == null || !smr.enabled || smr.sharedMesh == null)
            {
                continue;
            }

            if (bakeMesh == null)
            {
                bakeMesh = new Mesh();
            }
            else
            {
                bakeMesh.Clear();
            }

            // Baked without the renderer's scale, which localToWorldMatrix then applies once.
            smr.BakeMesh(bakeMesh, false);
            Vector3[] verts = bakeMesh.vertices;
            Matrix4x4 l2w = smr.localToWorldMatrix;
            for (int i = 0; i < verts.Length; i++)
            {
                // Each baked vertex is moved to world space and only its height is kept.
                float y = l2w.MultiplyPoint3x4(verts[i]).y;
                if (y < minY)
                {
                    minY = y;
                }
            }
        }

        if (bakeMesh != null)
        {
            if (Application.isPlaying)
            {
                UnityEngine.Object.Destroy(bakeMesh);
            }
            else
            {
                UnityEngine.Object.DestroyImmediate(bakeMesh);
            }
        }

        MeshRenderer[] meshes = visual.GetComponentsInChildren<MeshRenderer>(true);
        for (int m = 0; m < meshes.Length; m++)
        {
            if (meshes[m] == null || !meshes[m].enabled)
            {
                continue;
            }

            // Static meshes use their renderer's world bounds minimum instead of their vertices.
            minY = Mathf.Min(minY, meshes[m].bounds.min.y);
        }

        // With no usable renderer, the combined bounds decide, which for no enabled renderers is
        // the root's position.
        if (float.IsInfinity(minY))
        {
            return GetWorldBounds(visual).min.y;
        }

        return minY;
    }

    /// <summary>
    /// Union of the world bounds of enabled renderers, inactive children included in the search;
    /// with none enabled it is a zero-size box at the root's position.
    /// </summary>
    private static Bounds GetWorldBounds(GameObject root)
    {
        Renderer[] renderers = root.GetComponentsInChildren<Renderer>(true);
        if (renderers == null || renderers.Length == 0)
        {
            return new Bounds(root.transform.position, Vector3.zero);
        }

        bool init = false;
        Bounds bounds = new Bounds(root.transform.position, Vector3.zero);
        foreach (Renderer r in renderers)
        {
            if (r == null || !r.enabled)
            {
                continue;
            }
            if (!init)
            {
                bounds = r.bounds;
                init = true;
            }
            else
            {
                bounds.Encapsulate(r.bounds);
            }
        }

        return bounds;
    }

    /// <summary>Meshy PBR on URP Lit — albedo from Resources/Characters PNG.</summary>
    private static void ApplyUrpTextures(GameObject visual, RaceId race, PlayerClass playerClass)
    {
        // Albedo may be null; materials are still replaced, just untextured white.
        Texture2D albedo = FindAlbedo(race, playerClass);
        Shader urpLit = Shader.Find("Universal Render Pipeline/Lit");
        // If the URP Lit shader cannot be found, the prefab's own materials are left in place.
        if (urpLit == null)
        {
            return;
        }

        foreach (Renderer r in visual.GetComponentsInChildren<Renderer>(true))
        {
            if (r == null)
            {
                continue;
            }

            // The old materials supply only the slot count and names; each slot gets a new
            // material.
            Material[] mats = r.sharedMaterials;
            if (mats == null || mats.Length == 0)
            {
                continue;
            }

            Material[] next = new Material[mats.Length];
            for (int i = 0; i < mats.Length; i++)
            {
                // A new material per slot and per renderer, so nothing is shared between
                // renderers.
                Material m = new Material(urpLit);
                m.name = (mats[i] != null ? mats[i].name : "Meshy") + "_URP";
                // Base color is white on both properties so the albedo shows untinted.
                m.SetColor("_BaseColor", Color.white);
                m.color = Color.white;
                m.SetFloat("_Smoothness", 0.2f);
                m.SetFloat("_Metallic", 0f);
                if (albedo != null)
                {
                    m.SetTexture("_BaseMap", albedo);
                    m.mainTexture = albedo;
                }

                next[i] = m;
            }

            r.materials = next;
        }

        if (albedo == null)
        {
            Debug.LogWarning($"[CharacterVisualCatalog] No albedo PNG found for {race} {playerClass}");
        }
    }

    private static Texture2D FindAlbedo(RaceId race, PlayerClass playerClass)
    {
        string search = SearchKey(race, playerClass);
        // Every texture under Characters is loaded on each call and filtered by name.
        Texture2D[] all = Resources.LoadAll<Texture2D>("Characters");
        if (all == null)
        {
            return null;
        }

        Texture2D fallback = null;
        foreach (Texture2D tex in all)
        {
            if (tex == null)
            {
                continue;
            }

            // Both names are lowercased, so matching ignores case; the search key looks like
            // "orc_priest".
            string name = tex.name.ToLowerInvariant();
            if (!name.Contains(search))
            {
                continue;
            }

            // Normal, metallic, roughness and emission maps are skipped by name, so only a color
            // map can match.
            if (name.Contains("normal") || name.Contains("metallic") || name.Contains("roughness") || name.Contains("emit") || name.Contains("emission"))
            {
                continue;
            }

            // The first name ending in "_texture" or "_texture_0", or containing "biped_texture",
            // wins at once; otherwise the last other match is returned. Example:
            // "Orc_Priest_texture" beats "orc_priest_albedo".
            if (name.EndsWith("_texture") || name.EndsWith("_texture_0") || name.Contains("biped_texture"))
            {
                return tex;
            }

            fallback = tex;
        }

        return fallback;
    }

    private static string SearchKey(RaceId race, PlayerClass playerClass)
    {
        string r = race == RaceId.Orc ? "orc" : "human";
        string c = ClassKey(playerClass).ToLowerInvariant();
        return r + "_" + c;
    }
}
