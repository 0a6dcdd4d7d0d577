/*
 * Attaches a character model to the unit as a child named "Visual". The model is chosen either
 * from a Kit style or from a race and class pair. The Apply overloads record the choice and, in
 * Play mode, call Rebuild. Rebuild bumps a generation counter, removes duplicate components, old
 * Visual children and root meshes, then starts an async load or builds a coloured capsule. The
 * load tries the race/class catalog, then a GLB by kit, then an art-library model, and finally the
 * capsule. Results from superseded generations are destroyed, and FinishVisual wires animation,
 * collision, weapon, feet and click volume.
 */
using System.Threading.Tasks;
using UnityEngine;

/// <summary>
/// Replaces primitive capsules with Kenney Mini Characters GLB models.
/// Colliders stay on the parent.
/// </summary>
public class UnitVisual : MonoBehaviour
{
    /// <summary>
    /// One kit selects the GLB resource path, the art-library fallback model and the capsule
    /// colour.
    /// </summary>
    public enum Kit
    {
        PlayerDps,
        AllyHealer,
        EnemyDps,
        EnemyHealer
    }

    /// <summary>
    /// Both Apply overloads overwrite this, so the inspector value only matters until the first
    /// Apply.
    /// </summary>
    [SerializeField] private Kit kit = Kit.PlayerDps;
    /// <summary>
    /// Passed to every model loader; the capsule fallback uses its own fixed scale instead.
    /// </summary>
    [SerializeField]
    private float modelHeight = 1.8f;

    private RaceId _race;
    private PlayerClass _playerClass;
    /// <summary>
    /// When set, the race/class catalog is tried first and the animation driver is bound with race
    /// and class.
    /// </summary>
    private bool _useRaceClass;
    private bool _previewIdle;

    private Renderer[] _renderers;
    private Color[] _baseColors;
    private Material[] _baseShared;
    /// <summary>
    /// Each Rebuild increments this, and an async load that captured an older value discards its
    /// model. Start also reads zero as "no rebuild has run yet".
    /// </summary>
    private int _loadGen;

    /// <summary>
    /// Any kit not listed, including PlayerDps, falls through to the soldier path.
    /// </summary>
    public static string ResourceFor(Kit kit)
    {
        switch (kit)
        {
            case Kit.AllyHealer:
                return "FantasyChars/wizard";
            case Kit.EnemyDps:
                return "FantasyChars/orc_enemy";
            case Kit.EnemyHealer:
                return "FantasyChars/orc";
            default:
                return "FantasyChars/soldier";
        }
    }

    /// <summary>
    /// Used by LoadVisualAsync as the third source, after the catalog and the GLB loader.
    /// </summary>
    public static string KenneyFallback(Kit kit)
    {
        switch (kit)
        {
            case Kit.AllyHealer:
                return "Characters/character-b";
            case Kit.EnemyDps:
                return "Characters/character-c";
            case Kit.EnemyHealer:
                return "Characters/character-d";
            default:
                return "Characters/character-a";
        }
    }

    /// <summary>
    /// Switches back to kit mode. Outside Play mode the choice is only stored and no rebuild
    /// happens.
    /// </summary>
    public void Apply(Kit style)
    {
        kit = style;
        _useRaceClass = false;
        _previewIdle = false;
        if (!Application.isPlaying)
            return;
        Rebuild();
    }

    public void Apply(RaceId race, PlayerClass playerClass)
    {
        Apply(race, playerClass, false);
    }

    /// <summary>Preview: static race idle model.</summary>
    public void ApplyPreview(RaceId race, PlayerClass playerClass)
    {
        Apply(race, playerClass, true);
    }

    /// <summary>
    /// The kit is derived from the class (Healer gives AllyHealer, anything else PlayerDps), so the
    /// GLB and capsule fallbacks still match the role when the catalog has no model.
    /// </summary>
    private void Apply(RaceId race, PlayerClass playerClass, bool previewIdle)
    {
        _race = race;
        _playerClass = playerClass;
        _useRaceClass = true;
        _previewIdle = previewIdle;
        kit = playerClass == PlayerClass.Healer ? Kit.AllyHealer : Kit.PlayerDps;
        if (!Application.isPlaying)
            return;
        Rebuild();
    }

    private void Start()
    {
        // Builds only if nothing has been built yet, so an Apply that ran before Start is not
        // repeated.
        if (transform.Find("Visual") == null && _loadGen == 0)
            Rebuild();
    }

    public void Rebuild()
    {
        // Incrementing first invalidates any load still in flight before new work starts.
        _loadGen++;
        int gen = _loadGen;

        foreach (var dup in GetComponents<UnitVisual>())
        {
            if (dup != null && dup != this)
                DestroyImmediate(dup);
        }

        // Iterates backwards because DestroyImmediate removes children from the list being
        // indexed.
        for (int i = transform.childCount - 1; i >= 0; i--)
        {
            Transform child = transform.GetChild(i);
            if (child != null && child.name == "Visual")
                DestroyImmediate(child.gameObject);
        }

        // Removes any mesh drawn directly on the root so that only the Visual child is rendered.
        MeshFilter mf = GetComponent<MeshFilter>();
        MeshRenderer mr = GetComponent<MeshRenderer>();
        if (mf != null)
            DestroyImmediate(mf);
        if (mr != null)
            DestroyImmediate(mr);

        // Only load asynchronously in Play mode; otherwise build a
        // fallback synchronously so the preview always has a visual.
        if (Application.isPlaying)
            _ = LoadVisualAsync(gen);
        else
            BuildFallback();
    }

    private async Task LoadVisualAsync(int gen)
    {
        GameObject visual = null;
        // The catalog attach is synchronous. A model found here goes straight to FinishVisual,
        // which still checks the generation.
        if (_useRaceClass)
        {
            visual = CharacterVisualCatalog.Attach(transform, _race, _playerClass, modelHeight);
            if (visual != null)
            {
                FinishVisual(gen, visual);
                return;
            }
        }

        // An exception from the GLB loader is logged and treated as "no model", so the fallback
        // chain continues.
        try
        {
            visual = await GlbCharacterLoader.AttachAsync(transform, kit, modelHeight);
        }
        catch (System.Exception ex)
        {
            Debug.LogWarning($"GLB load failed ({kit}): {ex.Message}");
        }

        // After the await a newer Rebuild may have run; in that case this result is thrown away
        // and nothing else is tried.
        if (gen != _loadGen)
        {
            if (visual != null)
                DestroyImmediate(visual);
            return;
        }

        if (visual != null)
        {
            FinishVisual(gen, visual);
            return;
        }

        visual = ArtLibrary.AttachVisual(transform, KenneyFallback(kit), modelHeight);
        // When even the art-library model is missing, the capsule is built. Ghost collision is
        // applied here because FinishVisual is skipped on this path.
        if (visual == null)
        {
            BuildFallback();
            UnitGhostCollision.Apply(gameObject);
            return;
        }

        FinishVisual(gen, visual);
    }

    private void FinishVisual(int gen, GameObject visual)
    {
        if (gen != _loadGen)
        {
            if (visual != null)
                DestroyImmediate(visual);
            return;
        }

        // Keeps only the new model among children named Visual.
        PurgeExtraVisuals(visual.transform);
        // Must run after the purge so the cached arrays cover only the renderers that remain.
        CacheRenderers();
        EnsureAnimDriver(visual.transform);
        UnitGhostCollision.Apply(gameObject);
        GetComponent<WeaponVisual>()?.Refresh();
        // Objects carrying any of these movement or loadout components get an anchor that plants
        // the feet. All other objects drop any anchor and are planted through the catalog with a
        // zero offset.
        if (GetComponent<NetworkPlayerController>() != null
            || GetComponent<PlayerMove>() != null
            || GetComponent<ClassLoadout>() != null)
        {
            NetworkPlayerVisualAnchor anchor = GetComponent<NetworkPlayerVisualAnchor>();
            if (anchor == null)
                anchor = gameObject.AddComponent<NetworkPlayerVisualAnchor>();
            anchor.PlantFeet();
        }
        else
        {
            NetworkPlayerVisualAnchor anchor = GetComponent<NetworkPlayerVisualAnchor>();
            if (anchor != null)
                Destroy(anchor);
            CharacterVisualCatalog.PlantFeetOnParent(visual, transform, 0f);
        }

        // Networked players and anything with Health get a click volume.
        if (GetComponent<NetworkPlayerController>() != null
            || GetComponent<Health>() != null)
        {
            NetworkPlayerClickVolume.Ensure(gameObject);
        }
    }

    private void PurgeExtraVisuals(Transform keep)
    {
        for (int i = transform.childCount - 1; i >= 0; i--)
        {
            Transform child = transform.GetChild(i);
            if (child != null && child.name == "Visual" && child != keep)
                DestroyImmediate(child.gameObject);
        }
    }

    private void EnsureAnimDriver(Transform visualRoot)
    {
        UnitAnimDriver driver = GetComponent<UnitAnimDriver>();
        if (driver == null)
            driver = gameObject.AddComponent<UnitAnimDriver>();

        // Preview mode binds a static idle, race/class mode binds with race and class, and kit
        // mode uses the generic binding.
        if (_useRaceClass && _previewIdle)
            driver.BindPreviewIdle(visualRoot, _race, _playerClass);
        else if (_useRaceClass)
            driver.BindToVisual(visualRoot, _race, _playerClass);
        else
            driver.BindToVisual(visualRoot);
    }

    private void BuildFallback()
    {
        GameObject visual = GameObject.CreatePrimitive(PrimitiveType.Capsule);
        visual.name = "Visual";
        visual.transform.SetParent(transform, false);
        // Unity's default capsule is 2 units tall, so a Y scale of 0.9 makes it 1.8 tall. Centring
        // it at 0.9 puts its base at the parent's origin.
        visual.transform.localPosition = new Vector3(0f, 0.9f, 0f);
        visual.transform.localScale = new Vector3(0.85f, 0.9f, 0.85f);
        Destroy(visual.GetComponent<Collider>());

        Color color = kit switch
        {
            Kit.AllyHealer => new Color(0.3f, 0.85f, 0.5f),
            Kit.EnemyDps => new Color(0.9f, 0.25f, 0.2f),
            Kit.EnemyHealer => new Color(0.85f, 0.4f, 0.65f),
            _ => new Color(0.35f, 0.65f, 1f)
        };
        Renderer rend = visual.GetComponent<Renderer>();
        if (rend != null)
            rend.material = ArtLibrary.FallbackLit(color);
        CacheRenderers();
    }

    /// <summary>
    /// Snapshots every renderer under the unit into index-parallel arrays of shared material and
    /// base colour. It has to be refreshed whenever the model changes.
    /// </summary>
    private void CacheRenderers()
    {
        _renderers = GetComponentsInChildren<Renderer>();
        _baseColors = new Color[_renderers.Length];
        _baseShared = new Material[_renderers.Length];
        for (int i = 0; i < _renderers.Length; i++)
        {
            _baseShared[i] = _renderers[i].sharedMaterial;
            // The colour is read from the shared material, since reading .material would create a
            // per-renderer instance; the tint is undone by restoring the shared material.
            _baseColors[i] = _renderers[i].sharedMaterial.color;
        }
    }

    public void SetSheepTint(bool on)
    {
        if (_renderers == null)
            CacheRenderers();
    }

    /// <summary>
    /// Turning the tint on lerps each base colour 55% toward pale blue. For example, white (1, 1,
    /// 1) becomes (0.7525, 0.9175, 1). Writing through .material gives each renderer its own
    /// instance.
    /// </summary>
    public void SetFrostTint(bool on)
    {
        if (_renderers == null)
            CacheRenderers();
        if (_renderers == null)
            return;
        for (int i = 0; i < _renderers.Length; i++)
        {
            // Renderers destroyed since the cache was taken are skipped.
            if (_renderers[i] == null)
                continue;
            if (on)
                _renderers[i].material.color = Color.Lerp(_baseColors[i], new Color(0.55f, 0.85f, 1f), 0.55f);
            else if (_baseShared[i] != null)
            {
                // The tinted per-renderer instance is dropped with the tint.
                if (_renderers[i].sharedMaterial != _baseShared[i])
                    Destroy(_renderers[i].sharedMaterial);
                // Restoring the cached shared material undoes the tint without writing colours
                // back.
                _renderers[i].sharedMaterial = _baseShared[i];
            }
            else
                _renderers[i].material.color = _baseColors[i];
        }
    }
}
