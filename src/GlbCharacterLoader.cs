/*
 * Loads a character model from a GLB file in StreamingAssets and attaches it under a given parent,
 * reaching glTFast's GltfImport only through reflection across loaded assemblies. AttachAsync
 * picks the file from the kit, builds the importer, calls a Task-returning Load with arguments
 * matched by parameter type, then instantiates the main scene into a new "Visual" child.
 * GltfKeepAlive takes the import object, so destroying that child disposes it. Afterwards
 * colliders are removed, clips are wired into a legacy Animation when there is no Animator, the
 * model is fitted to the target height and idle is started. Each failure step returns null.
 */
using System;
using System.IO;
using System.Reflection;
using System.Threading.Tasks;
using UnityEngine;

/// <summary>
/// Load GLB characters through glTFast, resolved at runtime via reflection.
/// </summary>
public static class GlbCharacterLoader
{
    public static string FileFor(UnitVisual.Kit kit)
    {
        switch (kit)
        {
            case UnitVisual.Kit.AllyHealer: return "wizard.glb";
            case UnitVisual.Kit.EnemyDps: return "orc_enemy.glb";
            case UnitVisual.Kit.EnemyHealer: return "orc.glb";
            // Any kit not listed here, player kits included, resolves to the soldier model.
            default: return "soldier.glb";
        }
    }

    public static async Task<GameObject> AttachAsync(Transform parent, UnitVisual.Kit kit, float targetHeight = 1.8f)
    {
        string file = FileFor(kit);
        string path = Path.Combine(Application.streamingAssetsPath, "Characters", file);
        if (!File.Exists(path))
        {
            Debug.LogWarning("Missing character GLB: " + path);
            return null;
        }

        // A null result means no loaded assembly defines the type, so there is no compile-time
        // dependency on glTFast.
        Type importType = FindType("GLTFast.GltfImport");
        if (importType == null)
        {
            Debug.LogWarning("glTFast package ontbreekt. Installeer via Package Manager: com.unity.cloud.gltfast — of wacht tot Unity het package resolved.");
            await Task.Yield();
            return null;
        }

        object gltf = null;
        // Four nulls select a four-parameter constructor; if none accepts them, the exception is
        // caught and logged.
        try { gltf = Activator.CreateInstance(importType, new object[4]); }
        catch (Exception e)
        {
            Debug.LogWarning($"GLB load failed ({kit}): {e.Message}");
            await Task.Yield();
            return null;
        }

        // This may be null, in which case InvokeLoad fills the settings parameter with its
        // declared or type default.
        object importSettings = TryCreateLegacyImportSettings();
        MethodInfo loadMethod = FindLoadMethod(importType);
        if (loadMethod == null)
        {
            Debug.LogWarning("GltfImport.Load not found.");
            return null;
        }

        var uri = new Uri(path);
        var loadTask = InvokeLoad(loadMethod, gltf, uri, path, importSettings);
        await loadTask;
        // The Task's result type isn't known statically, so its bool Result is read by reflection.
        if (!GetTaskResultBool(loadTask))
        {
            Debug.LogWarning("Failed to load GLB: " + path);
            // The import object is disposed here directly because no holder exists yet; later
            // failures destroy the holder instead, and GltfKeepAlive disposes the import then.
            DisposeGltf(gltf);
            return null;
        }

        GameObject holder = new GameObject("Visual");
        holder.transform.SetParent(parent, false);
        holder.transform.localPosition = Vector3.zero;
        holder.transform.localRotation = Quaternion.identity;
        holder.transform.localScale = Vector3.one;

        var keep = holder.AddComponent<GltfKeepAlive>();
        keep.ImportObject = gltf;

        // The single Transform overload is preferred; otherwise the overload that also takes a
        // CancellationToken is used.
        MethodInfo instMethod = importType.GetMethod("InstantiateMainSceneAsync", new Type[] { typeof(Transform) })
            ?? importType.GetMethod("InstantiateMainSceneAsync", new Type[] { typeof(Transform), typeof(System.Threading.CancellationToken) });
        if (instMethod == null)
        {
            GameObject.Destroy(holder);
            return null;
        }

        Task instTask;
        if (instMethod.GetParameters().Length == 1)
            instTask = (Task)instMethod.Invoke(gltf, new object[] { holder.transform });
        else
            instTask = (Task)instMethod.Invoke(gltf, new object[] { holder.transform, System.Threading.CancellationToken.None });
        await instTask;
        if (!GetTaskResultBool(instTask))
        {
            GameObject.Destroy(holder);
            return null;
        }

        // Destroy is deferred to the end of the frame, so these colliders still exist during the
        // calls below.
        foreach (var col in holder.GetComponentsInChildren<Collider>())
            GameObject.Destroy(col);

        // Clips are wired before PrepareAnimations so that a newly added Animation component
        // already has states to search for idle.
        WireAnimationClips(holder, gltf, importType);
        ArtLibrary.FitFeetToGround(holder, targetHeight);
        PrepareAnimations(holder);
        return holder;
    }

    /// <summary>
    /// Returns null if the settings type is absent. Enum.Parse throws on a name the enum doesn't
    /// define, so "Legacy" is tried first and "Mecanim" only if that fails. Both property and field
    /// spellings are set wherever they exist.
    /// </summary>
    static object TryCreateLegacyImportSettings()
    {
        Type settingsType = FindType("GLTFast.ImportSettings");
        Type methodType = FindType("GLTFast.AnimationMethod");
        if (settingsType == null) return null;
        object settings = Activator.CreateInstance(settingsType);
        if (methodType != null)
        {
            object legacy = null;
            try { legacy = Enum.Parse(methodType, "Legacy"); } catch { }
            if (legacy == null)
            {
                try { legacy = Enum.Parse(methodType, "Mecanim"); } catch { }
            }
            var prop = settingsType.GetProperty("AnimationMethod") ?? settingsType.GetProperty("animationMethod");
            if (prop != null && legacy != null)
                prop.SetValue(settings, legacy);
            var field = settingsType.GetField("animationMethod") ?? settingsType.GetField("AnimationMethod");
            if (field != null && legacy != null)
                field.SetValue(settings, legacy);
        }
        return settings;
    }

    static Task InvokeLoad(MethodInfo loadMethod, object gltf, Uri uri, string path, object importSettings)
    {
        ParameterInfo[] pars = loadMethod.GetParameters();
        object[] args = new object[pars.Length];
        // Each parameter is filled by the first matching rule in order. For example, Load(string,
        // ImportSettings, CancellationToken) receives the file path, the settings and None. A
        // string parameter always gets the plain path rather than the Uri.
        for (int i = 0; i < pars.Length; i++)
        {
            Type pt = pars[i].ParameterType;
            if (pt == typeof(Uri)) args[i] = uri;
            else if (pt == typeof(string)) args[i] = path;
            else if (importSettings != null && pt.IsInstanceOfType(importSettings)) args[i] = importSettings;
            else if (pt.Name.Contains("ImportSettings") && importSettings != null) args[i] = importSettings;
            else if (pt == typeof(System.Threading.CancellationToken)) args[i] = System.Threading.CancellationToken.None;
            else if (pars[i].HasDefaultValue) args[i] = pars[i].DefaultValue;
            else args[i] = GetDefault(pt);
        }
        return (Task)loadMethod.Invoke(gltf, args);
    }

    static void WireAnimationClips(GameObject holder, object gltf, Type importType)
    {
        // An Animator anywhere below, inactive ones included, leaves animation to
        // PrepareAnimations.
        if (holder.GetComponentInChildren<Animator>(true) != null)
            return;

        MethodInfo getClips = importType.GetMethod("GetAnimationClips", Type.EmptyTypes);
        if (getClips == null) return;
        object clipsObj = getClips.Invoke(gltf, null);
        AnimationClip[] clips = clipsObj as AnimationClip[];
        if (clips == null || clips.Length == 0) return;

        // Legacy Animation alleen als fallback zonder Animator.
        Animation anim = holder.GetComponent<Animation>();
        if (anim == null)
            anim = holder.AddComponent<Animation>();
        anim.playAutomatically = false;
        anim.wrapMode = WrapMode.Loop;

        foreach (AnimationClip clip in clips)
        {
            if (clip == null || string.IsNullOrEmpty(clip.name)) continue;
            // Copying keeps the import's own clips unchanged when legacy and wrap mode are set.
            // Unity appends "(Clone)" to copies, so the name is restored to match the lookup key.
            AnimationClip copy = UnityEngine.Object.Instantiate(clip);
            copy.name = clip.name;
            copy.legacy = true;
            copy.wrapMode = WrapMode.Loop;
            // When clips share a name, only the first one is added.
            if (anim.GetClip(copy.name) == null)
                anim.AddClip(copy, copy.name);
        }
    }

    /// <summary>Start in idle, unfrozen.</summary>
    public static void PrepareAnimations(GameObject root)
    {
        if (root == null) return;
        foreach (var anim in root.GetComponentsInChildren<Animator>(true))
        {
            if (anim == null) continue;
            // NIET CrossFade — dat triggert Transitioning → FrozenUpdate → AC_DOTS.ProcessAnimator crash.
            anim.applyRootMotion = false;
            // AlwaysAnimate keeps the pose updating off-screen, and Update(0f) applies the idle
            // state at once instead of on the next frame.
            anim.cullingMode = AnimatorCullingMode.AlwaysAnimate;
            anim.enabled = true;
            TryPlayIdle(anim);
            anim.Update(0f);
        }

        foreach (var anim in root.GetComponentsInChildren<Animation>(true))
        {
            if (anim == null) continue;
            anim.playAutomatically = false;
            string idle = null;
            // The first state whose lower-cased name contains idle, stand or wait is sampled at
            // time 0; if none is found, all playback stops.
            foreach (AnimationState state in anim)
            {
                string n = state.name.ToLowerInvariant();
                if (n.Contains("idle") || n.Contains("stand") || n.Contains("wait"))
                {
                    idle = state.name;
                    break;
                }
            }
            if (idle != null)
            {
                anim.Play(idle);
                anim[idle].normalizedTime = 0f;
                anim.Sample();
            }
            else
            {
                anim.Stop();
            }
        }
    }

    [Obsolete("Use PrepareAnimations")]
    public static void FreezeStandingPose(GameObject root) => PrepareAnimations(root);

    static void TryPlayIdle(Animator anim)
    {
        if (anim.runtimeAnimatorController == null) return;
        // Base Layer state names from glTFast clips.
        string[] candidates =
        {
            "Idle", "idle", "Idle_A", "idle_a", "IdleA", "Idle01", "idle01",
            "Standing", "standing", "Wait", "wait", "Armature|Idle", "Root|Idle"
        };
        foreach (string cand in candidates)
        {
            // State names are case-sensitive, hence the paired spellings. Only layer 0 is checked,
            // and the first name found plays from its start.
            int hash = Animator.StringToHash(cand);
            if (anim.HasState(0, hash))
            {
                anim.Play(hash, 0, 0f);
                return;
            }
        }
        // Fall back to first clip containing "idle" or "stand".
        var ac = anim.runtimeAnimatorController;
        var clips = ac.animationClips;
        if (clips == null) return;
        foreach (var c in clips)
        {
            if (c == null) continue;
            string n = c.name.ToLowerInvariant();
            if (n.Contains("idle") || n.Contains("stand"))
            {
                // This plays the state named after the clip, which assumes the state and the clip
                // share a name.
                anim.Play(c.name, 0, 0f);
                return;
            }
        }
    }

    static MethodInfo FindLoadMethod(Type importType)
    {
        foreach (var m in importType.GetMethods())
        {
            // The first public method named Load whose return type is Task or derives from it is
            // used.
            if (m.Name != "Load") continue;
            if (typeof(Task).IsAssignableFrom(m.ReturnType))
                return m;
        }
        return null;
    }

    static bool GetTaskResultBool(Task task)
    {
        var prop = task.GetType().GetProperty("Result");
        // A Task with no Result counts as success if it completed without fault. Otherwise only a
        // true bool result counts, so any other result type reads as failure.
        if (prop == null)
            return task.IsCompletedSuccessfully;
        object r = prop.GetValue(task);
        return r is bool b && b;
    }

    static object GetDefault(Type t) => t == typeof(System.Threading.CancellationToken)
        ? System.Threading.CancellationToken.None
        : t.IsValueType ? Activator.CreateInstance(t) : null;

    static void DisposeGltf(object gltf)
    {
        var m = gltf.GetType().GetMethod("Dispose");
        m?.Invoke(gltf, null);
    }

    static Type FindType(string fullName)
    {
        // The first loaded assembly defining the name wins, and null means none does.
        foreach (var asm in AppDomain.CurrentDomain.GetAssemblies())
        {
            var t = asm.GetType(fullName);
            if (t != null) return t;
        }
        return null;
    }
}
