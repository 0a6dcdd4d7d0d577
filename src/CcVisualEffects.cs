/*
 * Each frame this component reads the sibling CrowdControl's polymorph and root flags and shows or
 * hides two procedurally built props to match: a sheep body and an ice cage. Polymorph takes
 * priority over root, so a polymorphed unit never shows the cage, and starting the sheep hides the
 * ice first. Showing or hiding the sheep runs as a timed morph, advanced by TickMorph, that
 * cross-fades the unit's Visual child against the sheep. Each prop is built when first needed and
 * then only toggled. ClearAll resets all of this shared state at once.
 */
using UnityEngine;

/// <summary>
/// Procedural CC visuals applied AFTER energy shading (child skin rebuilds wipe per-instance materials).
/// Sheep morph uses explicit root renderer toggles (not SetActiveRecursively — hidden children stay off).
/// </summary>
public class CcVisualEffects : MonoBehaviour
{
    /// <summary>
    /// None means no fade is running, not that the sheep is hidden; _sheepActive tracks visibility
    /// separately.
    /// </summary>
    private enum MorphPhase { None, ToSheep, FromSheep }
    /// <summary>
    /// Morph length in seconds. TickMorph adds deltaTime / 0.28 each frame, so at 60 fps (about
    /// 0.0167 s a frame) a morph takes roughly 17 frames.
    /// </summary>
    private const float MorphDuration = 0.28f;

    private Transform _characterVisual;
    private GameObject _sheep;
    private GameObject _iceCage;
    /// <summary>
    /// Set when a morph to sheep begins and cleared only when the morph back finishes, so it stays
    /// true for the whole FromSheep fade.
    /// </summary>
    private bool _sheepActive;
    private bool _iceActive;
    private CrowdControl _cc;

    private MorphPhase _morph = MorphPhase.None;
    private float _morphT;
    /// <summary>
    /// The scale the sheep had when its show began. The morph scales from zero up to this value,
    /// and back down.
    /// </summary>
    private Vector3 _sheepBaseScale = Vector3.one;

    private void Awake()
    {
        _cc = GetComponent<CrowdControl>();
    }

    private void LateUpdate()
    {
        // While this is null it is retried every frame, so a CrowdControl added after Awake is
        // still picked up.
        if (_cc == null) _cc = GetComponent<CrowdControl>();
        bool poly = _cc != null && _cc.IsPolymorphed;
        bool rooted = _cc != null && _cc.IsRooted && !poly;

        // During a FromSheep fade _sheepActive is still true, so a renewed polymorph waits for
        // that fade to end. A fresh ToSheep then starts on the next frame.
        if (poly && !_sheepActive && _morph != MorphPhase.ToSheep) BeginShowSheep();
        else if (!poly && _sheepActive && _morph != MorphPhase.FromSheep) BeginHideSheep();

        // This runs after the phase switch, so a morph begun this frame takes its first step at
        // once.
        TickMorph();

        if (rooted && !_iceActive) ShowIce();
        else if (!rooted && _iceActive) HideIce();

        if (_iceActive && _iceCage != null)
        {
            // The multiplier swings between 0.3 and 1.0 at 6 rad/s. Times 0.55, the cage alpha
            // ranges from 0.165 to 0.55.
            float shimmer = 0.65f + 0.35f * Mathf.Sin(Time.time * 6f);
            foreach (var r in _iceCage.GetComponentsInChildren<Renderer>())
            {
                // Renderer.material returns a per-renderer instance, so this alpha change affects
                // only this unit's cage.
                if (r == null || r.material == null) continue;
                var c = r.material.color;
                c.a = shimmer * 0.55f;
                r.material.color = c;
            }
        }
    }

    private void CacheCharacterVisual()
    {
        if (_characterVisual != null) return;
        // Find searches only direct children. If no child is named Visual, every character-side
        // fade is skipped.
        var cv = transform.Find("Visual");
        if (cv != null) _characterVisual = cv;
    }

    private void BeginShowSheep()
    {
        CacheCharacterVisual();
        HideIce();
        _sheepActive = true;
        _morph = MorphPhase.ToSheep;
        _morphT = 0f;

        if (_sheep == null) _sheep = BuildSheep();
        _sheep.SetActive(true);
        // The scale is read before it is zeroed. A finished hide and ClearAll both restore it, so
        // the built scale stays the base.
        _sheepBaseScale = _sheep.transform.localScale;
        _sheep.transform.localScale = Vector3.zero;
        SetSheepAlpha(0f);

        SpellVfx.Burst(transform.position + Vector3.up * 1.0f, new Color(1f, 0.85f, 0.55f), 14, 0.7f);
    }

    private void BeginHideSheep()
    {
        _morph = MorphPhase.FromSheep;
        _morphT = 0f;
        SpellVfx.Burst(transform.position + Vector3.up * 1.0f, new Color(0.9f, 0.7f, 1f), 10, 0.5f);
    }

    private void TickMorph()
    {
        if (_morph == MorphPhase.None) return;
        _morphT += Time.deltaTime / MorphDuration;
        float t = Mathf.Clamp01(_morphT);
        // This is a smoothstep curve. At t = 0.25, ease = 0.0625 * 2.5 = 0.15625; at t = 0.5, ease
        // = 0.25 * 2 = 0.5.
        float ease = t * t * (3f - 2f * t);

        if (_morph == MorphPhase.ToSheep)
        {
            if (_characterVisual != null) SetCharacterFade(1f - ease);
            if (_sheep != null)
            {
                _sheep.transform.localScale = _sheepBaseScale * ease;
                SetSheepAlpha(ease);
            }

            if (t >= 1f)
            {
                // Renderers are disabled only when the fade ends, so the character stays drawn
                // while it fades out.
                if (_characterVisual != null) SetRenderersEnabled(_characterVisual, false);
                _morph = MorphPhase.None;
            }
        }
        else if (_morph == MorphPhase.FromSheep)
        {
            if (_sheep != null)
            {
                _sheep.transform.localScale = _sheepBaseScale * (1f - ease);
                SetSheepAlpha(1f - ease);
            }

            // The Visual child is cached again here because it may have been missing when the
            // sheep was shown.
            CacheCharacterVisual();
            if (_characterVisual != null)
            {
                // Renderers are re-enabled on every frame of the fade, so the character fades in
                // from near zero alpha instead of popping.
                SetRenderersEnabled(_characterVisual, true);
                SetCharacterFade(ease);
            }

            if (t >= 1f)
            {
                _sheepActive = false;
                if (_sheep != null)
                {
                    _sheep.SetActive(false);
                    // Restoring the scale lets the next show read it as its base again.
                    _sheep.transform.localScale = _sheepBaseScale;
                }
                SetCharacterFade(1f);
                _morph = MorphPhase.None;
            }
        }
    }

    private void SetSheepAlpha(float a)
    {
        if (_sheep == null) return;
        foreach (var r in _sheep.GetComponentsInChildren<Renderer>())
        {
            if (r == null || r.material == null) continue;
            var c = r.material.color;
            // Only alpha is changed; the material's RGB stays as it was.
            c.a = Mathf.Clamp01(a);
            r.material.color = c;
        }
    }

    private void SetCharacterFade(float a)
    {
        if (_characterVisual == null) return;
        foreach (var r in _characterVisual.GetComponentsInChildren<Renderer>())
        {
            if (r == null || r.material == null) continue;
            var c = r.material.color;
            c.a = Mathf.Clamp01(a);
            r.material.color = c;
        }
    }

    private void ShowIce()
    {
        CacheCharacterVisual();
        _iceActive = true;
        if (_iceCage == null) _iceCage = BuildIceCage();
        _iceCage.SetActive(true);
        SpellVfx.Burst(transform.position + Vector3.up * 0.4f, new Color(0.55f, 0.85f, 1f), 18, 0.9f);
        var uv = GetComponent<UnitVisual>();
        uv?.SetFrostTint(true);
    }

    private void HideIce()
    {
        _iceActive = false;
        // BeginShowSheep and ClearAll call this even when no cage is showing, so the frost tint is
        // cleared each time.
        if (_iceCage != null) _iceCage.SetActive(false);
        var uv = GetComponent<UnitVisual>();
        uv?.SetFrostTint(false);
    }

    public void ClearAll()
    {
        _morph = MorphPhase.None;
        _sheepActive = false;
        if (_sheep != null)
        {
            _sheep.SetActive(false);
            // A morph cut short leaves a partial scale, which the next show would take as its base.
            _sheep.transform.localScale = _sheepBaseScale;
        }
        CacheCharacterVisual();
        if (_characterVisual != null)
        {
            SetRenderersEnabled(_characterVisual, true);
            SetCharacterFade(1f);
        }
        HideIce();
    }

    private static void SetRenderersEnabled(Transform root, bool enabled)
    {
        // Passing true includes inactive children, so their renderers are toggled without changing
        // which objects are active.
        foreach (var r in root.GetComponentsInChildren<Renderer>(true))
            r.enabled = enabled;
    }

    // --- builders ---

    private GameObject BuildSheep()
    {
        var root = new GameObject("SheepForm");
        // Passing false keeps the given local offsets relative to the unit, whatever its world
        // pose.
        root.transform.SetParent(transform, false);
        root.transform.localPosition = Vector3.zero;

        var body = GameObject.CreatePrimitive(PrimitiveType.Sphere);
        body.name = "Body";
        body.transform.SetParent(root.transform, false);
        body.transform.localPosition = new Vector3(0f, 0.55f, 0f);
        body.transform.localScale = new Vector3(0.9f, 0.7f, 1.1f);
        // Colliders are removed so the props take no part in physics or raycasts. Destroy takes
        // effect at the end of the frame.
        Destroy(body.GetComponent<Collider>());
        body.GetComponent<Renderer>().material = ArtLibrary.LitMaterial(new Color(0.92f, 0.9f, 0.82f), null, 0.2f);

        var head = GameObject.CreatePrimitive(PrimitiveType.Sphere);
        head.name = "Head";
        head.transform.SetParent(root.transform, false);
        head.transform.localPosition = new Vector3(0f, 0.75f, 0.55f);
        head.transform.localScale = new Vector3(0.45f, 0.4f, 0.45f);
        Destroy(head.GetComponent<Collider>());
        head.GetComponent<Renderer>().material = ArtLibrary.LitMaterial(new Color(0.85f, 0.8f, 0.7f), null, 0.2f);

        for (int i = 0; i < 4; i++)
        {
            // For i = 0 to 3 the legs go to (-x, front), (+x, front), (-x, back) and (+x, back).
            // An even i gives x = -0.22, and i < 2 gives z = 0.28.
            float x = i % 2 == 0 ? -0.22f : 0.22f;
            float z = i < 2 ? 0.28f : -0.28f;
            var leg = GameObject.CreatePrimitive(PrimitiveType.Cylinder);
            leg.name = "Leg" + i;
            leg.transform.SetParent(root.transform, false);
            leg.transform.localPosition = new Vector3(x, 0.22f, z);
            leg.transform.localScale = new Vector3(0.12f, 0.22f, 0.12f);
            Destroy(leg.GetComponent<Collider>());
            leg.GetComponent<Renderer>().material = ArtLibrary.LitMaterial(new Color(0.35f, 0.28f, 0.22f), null, 0.2f);
        }

        return root;
    }

    private GameObject BuildIceCage()
    {
        var root = new GameObject("IceCage");
        root.transform.SetParent(transform, false);
        root.transform.localPosition = Vector3.zero;
        const int bars = 8;
        for (int i = 0; i < bars; i++)
        {
            // Eight bars sit 45 degrees apart on a ring of radius 0.55. Bar 2 has a = PI/2, so it
            // sits at (0, 0.7, 0.55).
            float a = i / (float)bars * Mathf.PI * 2f;
            var bar = GameObject.CreatePrimitive(PrimitiveType.Capsule);
            bar.name = "Ice" + i;
            bar.transform.SetParent(root.transform, false);
            bar.transform.localPosition = new Vector3(Mathf.Cos(a) * 0.55f, 0.7f, Mathf.Sin(a) * 0.55f);
            bar.transform.localScale = new Vector3(0.12f, 1.4f, 0.12f);
            // Each bar is turned to face its angle and then tilted 8 degrees about Z.
            bar.transform.localRotation = Quaternion.Euler(0f, a * Mathf.Rad2Deg, 8f);
            Destroy(bar.GetComponent<Collider>());
            // Each bar gets its own material. The 0.45 alpha is overwritten by the shimmer once
            // the cage is shown.
            var m = ArtLibrary.LitMaterial(new Color(0.55f, 0.85f, 1f, 0.45f), null, 0.2f);
            bar.GetComponent<Renderer>().material = m;
        }

        return root;
    }
}
