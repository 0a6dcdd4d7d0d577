/*
 * Loads models and textures from Resources, builds lit materials that work under either URP Lit or
 * the built-in Standard shader, and places models in the scene. AttachVisual is the main path: it
 * instantiates a prefab under a parent, strips colliders, prepares animations, picks a texture
 * through ApplyRuntimeTextures, then rescales and grounds the model with FitFeetToGround.
 * SpawnProp is a shorter path for scenery, and UpgradeMaterialsToUrp converts existing materials
 * in place. Destruction goes through DestroyCompat so the same calls work in edit mode and play
 * mode.
 */
using System;
using UnityEngine;

public static class ArtLibrary
{
    /// <summary>
    /// Object.Destroy is meant for play mode, so outside play mode DestroyImmediate is used and
    /// editor-time setup can still remove components; null input is ignored.
    /// </summary>
    public static void DestroyCompat(UnityEngine.Object obj)
    {
        if (obj == null) return;
        if (Application.isPlaying) UnityEngine.Object.Destroy(obj);
        else UnityEngine.Object.DestroyImmediate(obj);
    }

    /// <summary>
    /// Paths are relative to a Resources folder and have no file extension; a missing asset gives
    /// null, which AttachVisual and SpawnProp check before instantiating.
    /// </summary>
    public static GameObject LoadModel(string resourcesPath)
    {
        return Resources.Load<GameObject>(resourcesPath);
    }

    public static Texture2D LoadTexture(string resourcesPath)
    {
        return Resources.Load<Texture2D>(resourcesPath);
    }

    /// <summary>
    /// Builds a new material on every call and writes color, texture and smoothness under both the
    /// URP names (_BaseColor, _BaseMap, _Smoothness) and the built-in ones (color, mainTexture,
    /// _Glossiness), so the result looks the same whichever shader was found; HasProperty guards
    /// skip names the chosen shader lacks.
    /// </summary>
    public static Material LitMaterial(Color color, Texture2D tex = null, float smoothness = 0.2f)
    {
        // Falls back to the built-in Standard shader when URP Lit is not available.
        var shader = Shader.Find("Universal Render Pipeline/Lit") ?? Shader.Find("Standard");
        var mat = new Material(shader);
        if (mat.HasProperty("_BaseColor")) mat.SetColor("_BaseColor", color);
        mat.color = color;
        if (tex != null)
        {
            mat.mainTexture = tex;
            if (mat.HasProperty("_BaseMap")) mat.SetTexture("_BaseMap", tex);
        }
        if (mat.HasProperty("_Smoothness")) mat.SetFloat("_Smoothness", smoothness);
        if (mat.HasProperty("_Glossiness")) mat.SetFloat("_Glossiness", smoothness);
        return mat;
    }

    /// <summary>
    /// If the texture asset is missing, tex is null and LitMaterial skips the texture step, giving
    /// a plain tinted material.
    /// </summary>
    public static Material Cobble()
    {
        var tex = LoadTexture("Arena/Textures/cobblestone");
        return LitMaterial(new Color(0.75f, 0.73f, 0.7f), tex, 0.2f);
    }

    public static Material Planks()
    {
        var tex = LoadTexture("Arena/Textures/planks");
        return LitMaterial(new Color(0.65f, 0.5f, 0.35f), tex, 0.2f);
    }

    public static Material FallbackLit(Color color)
    {
        return LitMaterial(color, null, 0.2f);
    }

    /// <summary>Instantiates a model as a child with colliders removed.</summary>
    public static GameObject AttachVisual(
        Transform parent,
        string resourcesPath,
        float targetHeight = 1.8f)
    {
        var prefab = LoadModel(resourcesPath);
        if (prefab == null) return null;

        // Renamed to Visual and placed at the parent's origin with identity rotation and unit
        // scale; FitFeetToGround later resets and rescales it again.
        var instance = UnityEngine.Object.Instantiate(prefab, parent);
        instance.name = "Visual";
        instance.transform.localPosition = Vector3.zero;
        instance.transform.localRotation = Quaternion.identity;
        instance.transform.localScale = Vector3.one;

        // Every collider in the model hierarchy is destroyed, so the visual adds no collision of
        // its own.
        foreach (var col in instance.GetComponentsInChildren<Collider>())
            DestroyCompat(col);

        GlbCharacterLoader.PrepareAnimations(instance);
        ApplyRuntimeTextures(instance, resourcesPath);
        FitFeetToGround(instance, targetHeight);

        return instance;
    }

    /// <summary>
    /// Applies a texture matching the resource path to every renderer of the model.
    /// </summary>
    public static void ApplyRuntimeTextures(GameObject root, string resourcesPath)
    {
        if (root == null) return;

        Texture2D tex = null;

        // Character bodies — map model names to texture names.
        if (resourcesPath.StartsWith("Characters/character-"))
        {
            // Example: Characters/character-a gives suffix a and loads
            // Characters/Textures/texture-a.
            string suffix = resourcesPath.Replace("Characters/character-", "");
            tex = LoadTexture("Characters/Textures/texture-" + suffix);
        }
        // Arena props — pick a texture by model name
        else if (resourcesPath.StartsWith("Arena/"))
        {
            // Arena props are matched by the root GameObject's name rather than the path, so the
            // caller's naming decides the texture; checks run in order, so a name holding both
            // tree and wood gets the tree texture, and any unmatched name falls to cobblestone.
            var name = root.name.ToLowerInvariant();
            if (name.Contains("tree"))   tex = LoadTexture("Arena/Textures/tree");
            else if (name.Contains("wood") || name.Contains("crate") || name.Contains("barrel") ||
                     name.Contains("fence") || name.Contains("column-wood") || name.Contains("plank"))
                tex = LoadTexture("Arena/Textures/planks");
            else if (name.Contains("roof"))   tex = LoadTexture("Arena/Textures/roof");
            else if (name.Contains("detail")) tex = LoadTexture("Arena/Textures/details");
            else                              tex = LoadTexture("Arena/Textures/cobblestone");
        }

        // Paths outside both prefixes, or a texture that fails to load, leave the model's existing
        // materials untouched.
        if (tex == null) return;

        // One white-tinted material is created and shared by every renderer, so the texture shows
        // unmodified and any later edit to this material changes the whole model.
        var mat = LitMaterial(Color.white, tex, 0.2f);
        foreach (var r in root.GetComponentsInChildren<Renderer>())
        {
            if (r == null) continue;
            r.sharedMaterial = mat;
        }
    }

    /// <summary>Scales a model so feet sit on the parent's plane (y = 0 in parent space).</summary>
    public static void FitFeetToGround(GameObject visual, float targetHeight)
    {
        if (visual == null) return;

        // Animators and legacy Animation components are disabled, and legacy clips stopped, so
        // measuring happens with animation halted; their enabled flags are saved in parallel
        // arrays and restored on both later return paths through RestoreAnims.
        var animators = visual.GetComponentsInChildren<Animator>(true);
        var animations = visual.GetComponentsInChildren<Animation>(true);
        var animWas = new bool[animators.Length];
        var legWas = new bool[animations.Length];
        for (int i = 0; i < animators.Length; i++)
        {
            animWas[i] = animators[i].enabled;
            animators[i].enabled = false;
        }
        for (int i = 0; i < animations.Length; i++)
        {
            legWas[i] = animations[i].enabled;
            animations[i].enabled = false;
            animations[i].Stop();
        }

        // Resetting the transform makes the first bounds reflect the model at unit scale at the
        // parent's origin.
        visual.transform.localScale = Vector3.one;
        visual.transform.localPosition = Vector3.zero;
        visual.transform.localRotation = Quaternion.identity;

        var skinned = visual.GetComponentsInChildren<SkinnedMeshRenderer>();
        // Skinned renderers are preferred when present; other renderers are measured only for
        // models with no skinned mesh.
        var rends = skinned.Length > 0
            ? Array.ConvertAll(skinned, s => (Renderer)s)
            : visual.GetComponentsInChildren<Renderer>();
        if (rends == null || rends.Length == 0)
        {
            RestoreAnims(animators, animWas, animations, legWas);
            return;
        }

        foreach (var sr in skinned)
        {
            // Makes skinned bounds follow the current pose instead of a cached box, so measurement
            // and later rendering use current extents.
            sr.updateWhenOffscreen = true;
            sr.forceMatrixRecalculationPerRender = true;
        }

        var bounds = Encapsulate(rends);
        // Height is floored at 0.01 to avoid dividing by zero. Example: targetHeight 1.8 and a
        // measured height of 0.9 give scale 2.0; a height of 10 gives 0.18, clamped up to 0.45.
        var height = Mathf.Max(0.01f, bounds.size.y);
        var scale = Mathf.Clamp(targetHeight / height, 0.45f, 2.2f);
        visual.transform.localScale = Vector3.one * scale;

        // Force uniform scale on every child.
        foreach (var t in visual.GetComponentsInChildren<Transform>(true))
        {
            // The loop includes the visual itself, whose scale is already uniform. Any axis at or
            // below 0.001 resets the whole scale to one; otherwise axes differing by more than
            // 0.05 are replaced by their mean, so (1, 2, 3) becomes (2, 2, 2).
            var ls = t.localScale;
            if (ls.x <= 0.001f || ls.y <= 0.001f || ls.z <= 0.001f)
            {
                t.localScale = Vector3.one;
                continue;
            }
            if (Mathf.Abs(ls.x - ls.y) > 0.05f || Mathf.Abs(ls.y - ls.z) > 0.05f)
            {
                var u = (ls.x + ls.y + ls.z) / 3f;
                t.localScale = Vector3.one * u;
            }
        }

        // Bounds are measured again because the child rescaling above can change the extents.
        bounds = Encapsulate(rends);
        var groundWorld = visual.transform.parent != null
            ? visual.transform.parent.position.y
            : 0f;
        // Moves in world space so the lowest rendered point meets the parent's world height, or y
        // 0 without a parent; for example a parent at y 3 and bounds.min.y of 2.4 moves the model
        // up 0.6.
        visual.transform.position += Vector3.up * (groundWorld - bounds.min.y);
        RestoreAnims(animators, animWas, animations, legWas);
    }

    /// <summary>
    /// Index i of each bool array matches the component array it was built from; destroyed
    /// components are skipped, and legacy clips stopped earlier are not restarted here.
    /// </summary>
    private static void RestoreAnims(Animator[] animators, bool[] animWas, Animation[] legacies, bool[] legWas)
    {
        for (int i = 0; i < animators.Length; i++)
            if (animators[i] != null) animators[i].enabled = animWas[i];
        for (int i = 0; i < legacies.Length; i++)
            if (legacies[i] != null) legacies[i].enabled = legWas[i];
    }

    /// <summary>
    /// The caller must pass a non-empty array; the result is the world-space box covering every
    /// renderer.
    /// </summary>
    private static Bounds Encapsulate(Renderer[] rends)
    {
        var b = rends[0].bounds;
        for (int i = 1; i < rends.Length; i++)
            b.Encapsulate(rends[i].bounds);
        return b;
    }

    public static GameObject SpawnProp(
        Transform parent,
        string resourcesPath,
        Vector3 worldPos,
        Vector3 euler,
        float uniformScale = 1f)
    {
        var prefab = LoadModel(resourcesPath);
        if (prefab == null) return null;

        // Parented first, then given a world position and rotation; uniformScale is set as local
        // scale, so it multiplies with the parent's scale.
        var go = UnityEngine.Object.Instantiate(prefab, parent);
        go.name = prefab.name;
        go.transform.SetPositionAndRotation(worldPos, Quaternion.Euler(euler));
        go.transform.localScale = Vector3.one * uniformScale;

        // Rigidbodies are removed but colliders kept, unlike AttachVisual, so props do not move
        // under physics yet still collide.
        foreach (var rb in go.GetComponentsInChildren<Rigidbody>())
            DestroyCompat(rb);

        ApplyRuntimeTextures(go, resourcesPath);
        return go;
    }

    public static GameObject CreateSolid(Transform parent, string name, Vector3 localPos, Vector3 scale, Material mat)
    {
        // The cube primitive keeps its default BoxCollider; SetParent with false treats localPos
        // and scale as parent-space values.
        var go = GameObject.CreatePrimitive(PrimitiveType.Cube);
        go.name = name;
        go.transform.SetParent(parent, false);
        go.transform.localPosition = localPos;
        go.transform.localScale = scale;
        var r = go.GetComponent<Renderer>();
        // A null material leaves the primitive's default material in place.
        if (r != null && mat != null) r.sharedMaterial = mat;
        return go;
    }

    /// <summary>
    /// Replaces non-URP materials on every renderer with URP/Lit copies
    /// that keep their color, main texture and normal map.
    /// </summary>
    public static void UpgradeMaterialsToUrp(GameObject root)
    {
        if (root == null) return;

        var urp = Shader.Find("Universal Render Pipeline/Lit");
        // Without the URP Lit shader nothing is converted.
        if (urp == null) return;

        foreach (var renderer in root.GetComponentsInChildren<Renderer>(true))
        {
            if (renderer == null) continue;
            var mats = renderer.sharedMaterials;
            if (mats == null || mats.Length == 0) continue;

            var updated = new Material[mats.Length];
            bool changed = false;

            for (int i = 0; i < mats.Length; i++)
            {
                var src = mats[i];
                if (src == null) { updated[i] = null; continue; }

                var shaderName = src.shader != null ? src.shader.name : "";
                // Any shader whose name mentions Universal Render Pipeline or URP counts as
                // already converted and is kept as is.
                var isUrp = shaderName.Contains("Universal Render Pipeline") || shaderName.Contains("URP");
                if (isUrp)
                {
                    updated[i] = src;
                    continue;
                }

                var mat = new Material(urp);
                mat.name = src.name + "_URP";

                // _BaseColor wins over _Color when the source has both; with neither, white is
                // used.
                Color col = src.HasProperty("_Color") ? src.GetColor("_Color") : Color.white;
                if (src.HasProperty("_BaseColor")) col = src.GetColor("_BaseColor");
                mat.SetColor("_BaseColor", col);
                mat.color = col;

                Texture tex = null;
                // _MainTex is tried first, then _BaseMap.
                if (src.HasProperty("_MainTex")) tex = src.GetTexture("_MainTex");
                if (tex == null && src.HasProperty("_BaseMap")) tex = src.GetTexture("_BaseMap");
                if (tex != null)
                {
                    mat.mainTexture = tex;
                    mat.SetTexture("_BaseMap", tex);
                }

                // The normal map is copied only when the source has one assigned, and the
                // _NORMALMAP keyword is turned on so URP Lit samples it.
                if (src.HasProperty("_BumpMap") && src.GetTexture("_BumpMap") != null && mat.HasProperty("_BumpMap"))
                {
                    mat.SetTexture("_BumpMap", src.GetTexture("_BumpMap"));
                    mat.EnableKeyword("_NORMALMAP");
                }

                updated[i] = mat;
                changed = true;
            }

            // Slots keep their order and null slots stay null; the renderer is rewritten only when
            // at least one slot was converted.
            if (changed) renderer.materials = updated;
        }
    }
}
