/*
 * Shows a world-space marker around the local unit's current target: two line-renderer rings, a
 * flat ground disc, a vertical shaft and a two-bar chevron above the head. Awake builds the whole
 * hierarchy once under a root with no parent and hides it. Each LateUpdate then reads
 * CurrentTarget from the TargetingSystem on the same object, moves the root to the target, and
 * animates disc scale, ring width and spin, chevron bob and fill alpha. The palette is switched
 * only when the target changes, and OnDestroy removes the root and the materials built here.
 */
using UnityEngine;

/// <summary>
/// Target marker — radial rings, ground fill, shaft and a chevron above the head.
/// Lives on its own unparented root; LateUpdate follows the local unit's current target.
/// </summary>
public class TargetMarker : MonoBehaviour
{
    private TargetingSystem _targeting;
    private const int RingSegments = 48;

    // Radial geometry (local space; safe to parent to the follow root).
    private GameObject _root;
    private LineRenderer _ringOuter;
    private LineRenderer _ringInner;
    private Transform _fill;
    private Transform _chevron;
    private Transform _shaft;
    private Material _ringMat;
    private Material _fillMat;
    private Material _chevMat;
    /// <summary>
    /// _bound is the target the palette was last chosen for, and _friendly caches that choice for
    /// the per-frame fill tint.
    /// </summary>
    private Health _bound;
    private bool _friendly;

    void Awake()
    {
        _targeting = GetComponent<TargetingSystem>();
        Build();
    }

    void Build()
    {
        _root = new GameObject("TargetMarker");
        // With no parent, the owner's own movement and rotation never carry the marker, which is
        // placed only by world position.
        _root.transform.SetParent(null, false);

        _ringMat  = SoftUnlit(new Color(1f, 0.82f, 0.35f, 0.85f));
        _fillMat  = SoftUnlit(new Color(1f, 0.78f, 0.28f, 0.12f));
        _chevMat  = SoftUnlit(new Color(1f, 0.88f, 0.45f, 0.92f));

        _ringOuter = MakeRing("RingOuter", 0.045f, _ringMat);
        _ringInner = MakeRing("RingInner", 0.028f, _ringMat);
        // The outer ring has radius 0.72 and the inner 0.58. LateUpdate replaces the widths passed
        // to MakeRing every frame.
        PlaceRingPoints(_ringOuter, 0.72f);
        PlaceRingPoints(_ringInner, 0.58f);

        // Soft ground fill — thin flattened unlit disc.
        var fillGo = GameObject.CreatePrimitive(PrimitiveType.Cylinder);
        fillGo.name = "Fill";
        fillGo.transform.SetParent(_root.transform, false);
        // Unity's cylinder is 1 unit wide and 2 units tall, so this disc is 1.2 wide and 0.016
        // thick.
        fillGo.transform.localScale = new Vector3(1.2f, 0.008f, 1.2f);
        // Colliders are removed so the marker pieces do not take part in physics or raycasts.
        Object.Destroy(fillGo.GetComponent<Collider>());
        fillGo.GetComponent<Renderer>().sharedMaterial = _fillMat;
        _fill = fillGo.transform;

        // Short fading shaft above the unit (marks the unit, not the screen).
        var shaftGo = GameObject.CreatePrimitive(PrimitiveType.Cylinder);
        shaftGo.name = "Shaft";
        shaftGo.transform.SetParent(_root.transform, false);
        shaftGo.transform.localPosition = new Vector3(0f, 1.15f, 0f);
        shaftGo.transform.localScale = new Vector3(0.035f, 1.05f, 0.035f);
        Object.Destroy(shaftGo.GetComponent<Collider>());
        Material shaftMat = SoftUnlit(new Color(1f, 0.85f, 0.4f, 0.22f));
        shaftGo.GetComponent<Renderer>().sharedMaterial = shaftMat;
        _shaft = shaftGo.transform;

        // Chevron cup (two tilted bars) — kept level with the world horizontal plane.
        var chGo = new GameObject("Chevron");
        chGo.transform.SetParent(_root.transform, false);
        _chevron = chGo.transform;
        CreateBar(chGo.transform, "L", new Vector3(-0.12f, 0f, 0f), new Vector3(0f, 0f,  38f));
        CreateBar(chGo.transform, "R", new Vector3( 0.12f, 0f, 0f), new Vector3(0f, 0f, -38f));

        // The marker stays hidden until LateUpdate finds a live target.
        _root.SetActive(false);
    }

    void CreateBar(Transform parent, string name, Vector3 localPos, Vector3 euler)
    {
        var go = GameObject.CreatePrimitive(PrimitiveType.Cube);
        go.name = name;
        go.transform.SetParent(parent, false);
        go.transform.localPosition = localPos;
        go.transform.localRotation = Quaternion.Euler(euler);
        go.transform.localScale = new Vector3(0.28f, 0.045f, 0.045f);
        Object.Destroy(go.GetComponent<Collider>());
        go.GetComponent<Renderer>().sharedMaterial = _chevMat;
    }

    LineRenderer MakeRing(string name, float width, Material mat)
    {
        var go = new GameObject(name);
        go.transform.SetParent(_root.transform, false);
        var lr = go.AddComponent<LineRenderer>();
        // Local-space points let each ring follow and spin with its own transform.
        lr.useWorldSpace = false;
        lr.loop = true;
        lr.widthMultiplier = width;
        lr.positionCount = RingSegments;
        lr.material = mat;
        lr.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
        lr.receiveShadows = false;
        lr.numCapVertices = 2;
        lr.numCornerVertices = 2;
        return lr;
    }

    static void PlaceRingPoints(LineRenderer lr, float radius)
    {
        if (lr == null) return;
        for (int i = 0; i < RingSegments; i++)
        {
            // The 48 angles are 7.5 degrees apart, and loop = true joins the last point back to
            // the first. All points sit 0.02 above the root.
            float ang = (i / (float)RingSegments) * Mathf.PI * 2f;
            lr.SetPosition(i, new Vector3(Mathf.Cos(ang) * radius, 0.02f, Mathf.Sin(ang) * radius));
        }
    }

    static Material SoftUnlit(Color color)
    {
        // The URP unlit shader is tried first, then the built-in unlit colour shader, then the
        // sprite shader.
        var mat = new Material(
            Shader.Find("Universal Render Pipeline/Unlit")
            ?? Shader.Find("Unlit/Color")
            ?? Shader.Find("Sprites/Default"));
        if (mat.HasProperty("_BaseColor")) mat.SetColor("_BaseColor", color);
        mat.color = color;
        // In URP, _Surface 1 means transparent. Queue 3000 is Unity's Transparent queue, and with
        // depth writes off and SrcAlpha/OneMinusSrcAlpha blending, the low alphas blend over the
        // scene.
        if (mat.HasProperty("_Surface")) mat.SetFloat("_Surface", 1f);
        mat.SetOverrideTag("RenderType", "Transparent");
        mat.renderQueue = 3000;
        if (mat.HasProperty("_ZWrite")) mat.SetFloat("_ZWrite", 0f);
        if (mat.HasProperty("_SrcBlend")) mat.SetFloat("_SrcBlend", (float)UnityEngine.Rendering.BlendMode.SrcAlpha);
        if (mat.HasProperty("_DstBlend")) mat.SetFloat("_DstBlend", (float)UnityEngine.Rendering.BlendMode.OneMinusSrcAlpha);
        return mat;
    }

    void LateUpdate()
    {
        if (_targeting == null) _targeting = GetComponent<TargetingSystem>();
        var target = _targeting != null ? _targeting.CurrentTarget : null;

        // With no target or a dead one, the marker hides and _bound is cleared, so picking up the
        // same unit again reapplies the palette.
        if (target == null || target.IsDead)
        {
            if (_root != null) _root.SetActive(false);
            _bound = null;
            return;
        }

        // Palette work runs only when the target changes, not every frame.
        if (_bound != target)
        {
            _bound = target;
            _friendly = IsFriendly(target);
            ApplyPalette(_friendly);
        }

        _root.SetActive(true);
        Vector3 p = target.transform.position;
        _root.transform.position = p;

        // Gentle breathing — size + alpha, slow rotation. Horizontal only (never bobs off-screen).
        float breath = 0.5f + 0.5f * Mathf.Sin(Time.time * 2.4f);
        float scale = 1f + breath * 0.04f;
        if (_fill != null) _fill.localScale = new Vector3(1.2f * scale, 0.008f, 1.2f * scale);
        if (_ringOuter != null)
        {
            // The rings turn about Y at 22 and -16 degrees per second, scaled by frame time.
            _ringOuter.transform.Rotate(0f, 22f * Time.deltaTime, 0f);
            _ringOuter.widthMultiplier = 0.04f + breath * 0.012f;
        }
        if (_ringInner != null)
        {
            _ringInner.transform.Rotate(0f, -16f * Time.deltaTime, 0f);
            _ringInner.widthMultiplier = 0.024f + (1f - breath) * 0.01f;
        }

        float headH = EstimateHeadHeight(target);
        if (_chevron != null)
        {
            float dip = 0.06f * Mathf.Sin(Time.time * 3.2f);
            // The chevron sits 0.35 above the estimated head height and bobs by up to 0.06 either
            // way.
            _chevron.localPosition = new Vector3(0f, headH + 0.35f + dip, 0f);
            // Keep chrome flat to the horizontal — no screen Quaternion.LookRotation.
            _chevron.rotation = Quaternion.identity;
        }
        if (_shaft != null)
        {
            // The cylinder is 2 × y-scale tall, which is 0.96 × headH, and is centred at half head
            // height. For headH 2.0 it spans 0.04 to 1.96 above the target's position.
            _shaft.localPosition = new Vector3(0f, headH * 0.5f, 0f);
            _shaft.localScale = new Vector3(0.032f, headH * 0.48f, 0.032f);
        }

        if (_fillMat != null)
        {
            // Fill alpha pulses between 0.08 and 0.14 with breath, blue when friendly and amber
            // otherwise, replacing the colour given in Build.
            Color fc = _friendly
                ? new Color(0.45f, 0.75f, 1f, 0.08f + breath * 0.06f)
                : new Color(1f, 0.78f, 0.28f, 0.08f + breath * 0.06f);
            SetMatColor(_fillMat, fc);
        }
    }

    /// <summary>
    /// The ring and chevron materials get their palette colours, and the shaft's material takes the
    /// fill colour. These materials are built in this class and used only by this marker's pieces.
    /// </summary>
    void ApplyPalette(bool friendly)
    {
        Color ring = friendly ? new Color(0.55f, 0.82f, 1f, 0.9f) : new Color(1f, 0.82f, 0.35f, 0.9f);
        Color chev = friendly ? new Color(0.7f, 0.9f, 1f, 0.95f) : new Color(1f, 0.88f, 0.45f, 0.95f);
        Color fill = friendly ? new Color(0.5f, 0.78f, 1f, 0.18f) : new Color(1f, 0.85f, 0.4f, 0.2f);
        SetMatColor(_ringMat, ring);
        SetMatColor(_chevMat, chev);
        if (_shaft != null)
        {
            var r = _shaft.GetComponent<Renderer>();
            if (r != null && r.sharedMaterial != null)
                SetMatColor(r.sharedMaterial, fill);
        }
    }

    /// <summary>
    /// _BaseColor is set for URP shaders and Material.color for the others.
    /// </summary>
    static void SetMatColor(Material mat, Color c)
    {
        if (mat == null) return;
        if (mat.HasProperty("_BaseColor")) mat.SetColor("_BaseColor", c);
        mat.color = c;
    }

    // Allies count as friendly only while healer mode is active; enemies and training dummies
    // always get the hostile tint.
    bool IsFriendly(Health h)
    {
        if (h == null) return false;
        if (h.GetComponent<TrainingDummy>() != null) return false;
        var tm = h.GetComponent<TeamMember>();
        if (tm != null && tm.team == TeamId.Enemy) return false;
        // HealerCombat is looked up on this marker's own object, not on the target. A target
        // without a TeamMember is never friendly.
        var hc = GetComponent<HealerCombat>();
        return hc != null && hc.enabled && tm != null && tm.team == TeamId.Ally;
    }

    /// <summary>
    /// Uses the CharacterController height, then a child capsule's height, each raised to at least
    /// 1.6, and otherwise 2.0. For example, a 1.2 tall controller gives 1.6.
    /// </summary>
    static float EstimateHeadHeight(Health t)
    {
        var cc = t.GetComponent<CharacterController>();
        if (cc != null) return Mathf.Max(1.6f, cc.height);
        var cap = t.GetComponentInChildren<CapsuleCollider>();
        if (cap != null) return Mathf.Max(1.6f, cap.height);
        return 2.0f;
    }

    void OnDestroy()
    {
        // The root has no parent, so it is not destroyed with this object and has to be removed
        // here.
        if (_root != null) Destroy(_root);
        // The four materials were made here, so they go with it.
        if (_shaft != null) Destroy(_shaft.GetComponent<Renderer>().sharedMaterial);
        Destroy(_ringMat);
        Destroy(_fillMat);
        Destroy(_chevMat);
    }
}
