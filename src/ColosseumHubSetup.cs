/*
 * Turns a coliseum prefab instance into a walkable hub piece. It lifts the model so its lowest
 * visible point sits at world y = 0, paints its renderers with two stone materials, and strips
 * every MeshCollider under it. It then builds a budgeted set of invisible box colliders under a
 * child named by ProxyRootName. ApplySetup runs the whole sequence, and Start runs it only when
 * that proxy child is missing; otherwise Start just re-layers the saved proxy. The proxy colliders
 * are left disabled, and the ColosseumProximity component added here switches them on, together
 * with ArenaPropCollision unit collision, while the local player is near.
 */
using FishNet.Object;
using UnityEngine;

/// <summary>
/// Attach to a coliseum *prefab instance* in the login world. Performance-safe collision:
/// - Visual mesh: NO MeshColliders; any found under the prefab are removed.
/// - Collision proxy: max ~64 primitive colliders, DISABLED until local player is near (sphere trigger).
/// - One Physics.SyncTransforms call — not repeated every frame.
/// - Hub ground ensured through HubGround.
/// </summary>
[DisallowMultipleComponent]
public class ColosseumHubSetup : MonoBehaviour
{
    [Header("Look")]
    [SerializeField] private bool applyStoneMaterials = true;

    [Header("Collision proxy (budgeted)")]
    [SerializeField] private bool buildCollisionProxy = true;
    /// <summary>
    /// Tier count: ring r's top sits at (r + 1) * tierRise. It also multiplies the stair step count
    /// in the collider budget.
    /// </summary>
    [SerializeField] private int ringCount = 3;
    [SerializeField] private int ringSegments = 8;
    /// <summary>
    /// Wall slices around the full circle. The slices at index 0 and segments / 2 are left out as
    /// gates, so 10 gives 8 wall boxes.
    /// </summary>
    [SerializeField] private int wallSegments = 10;
    [SerializeField] private int stairBanks = 2;
    [SerializeField] private int stepsPerFlight = 4;
    /// <summary>
    /// Preferred radial depth of one ring; BuildCollisionProxy shrinks it when the rings would not
    /// fit between the pit and the wall.
    /// </summary>
    [SerializeField] private float ringWidth = 2.6f;
    [SerializeField] private float tierRise = 1f;
    /// <summary>
    /// Both are fractions. Outer is applied to the model's larger horizontal half-extent and
    /// clamped to 0..1. Pit is applied to that outer radius and clamped to 0.15..0.5.
    /// </summary>
    [SerializeField] private float pitRadiusFraction = 0.32f;
    [SerializeField] private float outerRadiusFraction = 0.9f;
    [SerializeField] private float wallThickness = 2.2f;
    /// <summary>
    /// Outer wall height is the model's height times this, but never under 5 units.
    /// </summary>
    [SerializeField] private float wallHeightFactor = 0.75f;

    public const string ProxyRootName = "_ColosseumProxy";
    /// <summary>
    /// Upper limit on the estimated collider count; with the defaults the estimate is 1 + 3*8 + 10
    /// + 2*3*4 = 59.
    /// </summary>
    public const int MaxProxyColliders = 64;

    [ContextMenu("Apply Colosseum Setup Now")]
    public void ApplySetup()
    {
        HubGround.RemoveWalkColliderSpam();
        // The old proxy goes first so a second run rebuilds it rather than adding a second proxy
        // root.
        DestroyProxyRoot();

        // Seating happens before anything reads the visible bounds, since the proxy and the
        // proximity trigger both place themselves from those world-space bounds.
        SeatOnGround();

        if (applyStoneMaterials)
            ApplyMaterials();

        // Never per-triangle MeshColliders on full visual mesh
        foreach (var mc in GetComponentsInChildren<MeshCollider>(true))
            ArtLibrary.DestroyCompat(mc);

        if (buildCollisionProxy)
            BuildCollisionProxy();

        HubGround.Ensure();
        ArenaPropCollision.EnsureDefaults();
        // Unit collision with props starts off; only ColosseumProximity turns it back on when the
        // player comes near.
        ArenaPropCollision.SetUnitCollisionEnabled(false);

        var prox = GetComponent<ColosseumProximity>();
        if (prox == null)
            prox = gameObject.AddComponent<ColosseumProximity>();
        prox.RebuildTriggerFromBounds();

        // Pushes the transform changes made above (seating, new proxy boxes) into the physics
        // scene in one call, so physics queries see them right away.
        Physics.SyncTransforms();
        Debug.Log($"[ColosseumHubSetup] '{name}' ready. ArenaProp collision only when near (login/town stays on WalkFloor).");
    }

    private void Start()
    {
        ArenaPropCollision.EnsureDefaults();
        ArenaPropCollision.SetUnitCollisionEnabled(false);

        // A wanted but missing proxy means the instance was never set up, so the full ApplySetup
        // runs, which also creates the proximity trigger and hub ground.
        if (buildCollisionProxy && transform.Find(ProxyRootName) == null)
        {
            ApplySetup();
            return;
        }

        var existing = transform.Find(ProxyRootName);
        if (existing != null)
            ArenaPropCollision.ApplyLayerRecursive(existing);

        var prox = GetComponent<ColosseumProximity>();
        if (prox == null)
            prox = gameObject.AddComponent<ColosseumProximity>();
        prox.RebuildTriggerFromBounds();
        HubGround.Ensure();
    }

    public void SeatOnGround()
    {
        if (!GroundPlane.TryGetVisibleBounds(transform, out var worldBounds))
            return;

        // Distance needed to put the lowest visible point on y = 0; a bounds bottom at -3 gives a
        // lift of 3.
        float lift = -worldBounds.min.y;
        // Shifts under 0.05 or over 200 are skipped and leave the position alone.
        if (Mathf.Abs(lift) < 0.05f || Mathf.Abs(lift) > 200f)
            return;

        transform.position += Vector3.up * lift;
    }

    private void DestroyProxyRoot()
    {
        var old = transform.Find(ProxyRootName);
        if (old != null)
            ArtLibrary.DestroyCompat(old.gameObject);
    }

    private void ApplyMaterials()
    {
        var stoneWall = ArtLibrary.LitMaterial(
            new Color(0.72f, 0.62f, 0.48f),
            ArtLibrary.LoadTexture("Arena/Textures/cobblestonePainted"), 0.18f);
        var stoneGround = ArtLibrary.LitMaterial(
            new Color(0.78f, 0.68f, 0.48f),
            ArtLibrary.LoadTexture("Arena/Textures/cobblestone"), 0.08f);

        var renderers = GetComponentsInChildren<MeshRenderer>(true);
        if (renderers.Length == 0)
            return;

        // Lowest mesh = walkable floor
        float minY = float.MaxValue;
        MeshRenderer floor = null;
        foreach (var r in renderers)
        {
            // Anything under the proxy root is excluded from both the floor search and the
            // repaint.
            if (r == null || IsUnderProxy(r.transform)) continue;
            float cy = r.bounds.center.y;
            if (cy < minY) { minY = cy; floor = r; }
        }

        foreach (var r in renderers)
        {
            if (r == null || IsUnderProxy(r.transform)) continue;
            if (r.transform != transform && !r.transform.IsChildOf(transform)) continue;
            // Only the renderer with the lowest bounds centre gets the ground material; every
            // other one gets the wall material, all sharing the same two instances.
            r.sharedMaterial = (r == floor) ? stoneGround : stoneWall;
        }
    }

    private static bool IsUnderProxy(Transform t)
    {
        while (t != null)
        {
            // Walks the whole parent chain, so a renderer nested at any depth under the proxy root
            // is caught.
            if (t.name == ProxyRootName) return true;
            t = t.parent;
        }
        return false;
    }

    private void BuildCollisionProxy()
    {
        if (!GroundPlane.TryGetVisibleBounds(transform, out var visBounds))
        {
            Debug.LogWarning("[ColosseumHubSetup] No mesh bounds — cannot build proxy.");
            return;
        }

        // Budget estimate before building
        int est = 1 + ringCount * ringSegments + wallSegments + stairBanks * ringCount * stepsPerFlight;
        if (est > MaxProxyColliders)
        {
            Debug.LogError($"[ColosseumHubSetup] Proxy would create {est} colliders (max {MaxProxyColliders}). Lower segments.");
            return;
        }

        var root = new GameObject(ProxyRootName);
        root.transform.SetParent(transform, false);

        // The proxy root sits at the model's horizontal centre but at world y = 0, so ring and
        // stair heights below are measured from ground level.
        var center = new Vector3(visBounds.center.x, 0f, visBounds.center.z);
        root.transform.position = center;
        root.transform.rotation = Quaternion.identity;

        // Example: extents of 30 x 30 give outerR 27, pitR 8.64 and usable 27 - 8.64 - 2.2 =
        // 16.16.
        float outerR = Mathf.Max(visBounds.extents.x, visBounds.extents.z) * Mathf.Clamp01(outerRadiusFraction);
        float pitR = outerR * Mathf.Clamp(pitRadiusFraction, 0.15f, 0.5f);
        float usable = Mathf.Max(1f, outerR - pitR - wallThickness);

        float ringStep = ringWidth;
        // Rings are narrowed only when they don't fit: 3 rings of 2.6 need 7.8, which is under
        // 16.16, so the step stays 2.6.
        if (ringStep * ringCount > usable)
            ringStep = usable / Mathf.Max(1, ringCount);

        // The extra 0.5 pushes the floor edge under the first ring's inner edge so no gap opens
        // between them.
        CreatePitFloor(root.transform, pitR + 0.5f);

        for (int r = 0; r < ringCount; r++)
        {
            float inner = pitR + r * ringStep;
            // Each ring fills 90% of its step, leaving a gap before the next one. In the example,
            // ring 1 spans 8.64 to 10.98 with its top at y = 1.
            float outer = inner + ringStep * 0.9f;
            float topWorld = 0f + (r + 1) * tierRise;

            CreateRing(root.transform, inner, outer, topWorld, 0.22f, ringSegments,
                $"Ring_{r + 1}");
        }

        // The steps split one tier rise, so the last step of a flight reaches the next ring's top;
        // the defaults give 0.25 per step.
        float stepH = tierRise / Mathf.Max(1, stepsPerFlight);
        for (int bank = 0; bank < stairBanks; bank++)
        {
            // Banks are spread evenly with a 15 degree offset, so two banks sit at 15 and 195
            // degrees. Each tier gets one flight starting 35% into that tier's step.
            float yaw = (360f / stairBanks) * bank + 15f;
            for (int tier = 0; tier < ringCount; tier++)
            {
                float rad = pitR + tier * ringStep + ringStep * 0.35f;
                float baseTop = 0f + tier * tierRise;
                CreateStairFlight(root.transform, rad, yaw, baseTop, stepH, stepsPerFlight,
                    ringStep * 0.7f, $"Stair_{bank}_L{tier}");
            }
        }

        // The wall is centred at half its height so its bottom rests on y = 0. It is pulled in
        // from outerR by 35% of its thickness.
        float wallH = Mathf.Max(5f, visBounds.size.y * wallHeightFactor);
        CreateOuterWall(root.transform, outerR - wallThickness * 0.35f, wallThickness, wallH,
            0f + wallH * 0.5f, wallSegments);

        ArenaPropCollision.ApplyLayerRecursive(root.transform);

        // Start DISABLED — walk layer only; ArenaProp collision on when near
        var cols = root.GetComponentsInChildren<Collider>(true);
        foreach (var c in cols)
            if (c != null) c.enabled = false;

        int total = cols.Length;
        Debug.Log($"[ColosseumHubSetup] Proxy colliders built: {total} (DISABLED until near). Budget {est}.");
    }

    private static void CreatePitFloor(Transform parent, float radius)
    {
        // A flat box: a cylinder primitive's CapsuleCollider, squashed this thin, turns into a
        // sphere of the full radius that rises out of the pit.
        var go = GameObject.CreatePrimitive(PrimitiveType.Cube);
        go.name = "PitFloor";
        go.transform.SetParent(parent, false);
        // With a height of 0.3, the box's top face sits at -0.13 + 0.15 = 0.02, just above ground.
        go.transform.localPosition = new Vector3(0f, -0.13f, 0f);
        go.transform.localScale = new Vector3(radius * 2f, 0.3f, radius * 2f);
        StripVisualKeepCollider(go);
    }

    private static void CreateRing(
        Transform parent, float rInner, float rOuter, float worldTopY,
        float thickness, int segments, string name)
    {
        var ring = new GameObject(name);
        ring.transform.SetParent(parent, false);

        float rMid = (rInner + rOuter) * 0.5f;
        float width = Mathf.Max(0.5f, rOuter - rInner);
        float step = 360f / segments;
        // Chord between neighbouring segment centres. With 8 segments the step is 45 degrees and
        // the chord is about 0.77 * rMid; scaling boxes to 1.12 times it makes neighbours overlap
        // so the ring has no seams.
        float overlap = 2f * rMid * Mathf.Sin(0.5f * step * Mathf.Deg2Rad);
        // Heights arrive in world space and are converted against the parent, which
        // BuildCollisionProxy places at y = 0.
        float relTopY = worldTopY - parent.position.y;
        float halfT = thickness * 0.5f;
        // The box is lowered by half its thickness so its top face lands exactly on worldTopY.
        float localCenterY = relTopY - halfT;

        for (int i = 0; i < segments; i++)
        {
            float yaw = i * step;
            var box = GameObject.CreatePrimitive(PrimitiveType.Cube);
            box.name = $"Seg_{i}";
            box.transform.SetParent(ring.transform, false);
            float rad = yaw * Mathf.Deg2Rad;
            box.transform.localPosition = new Vector3(
                Mathf.Sin(rad) * rMid, localCenterY, Mathf.Cos(rad) * rMid);
            box.transform.localRotation = Quaternion.Euler(0f, yaw, 0f);
            // After the yaw rotation, local x runs along the circle and z runs across the ring's
            // width.
            box.transform.localScale = new Vector3(overlap * 1.12f, thickness, width);
            StripVisualKeepCollider(box);
        }
    }

    private static void CreateStairFlight(
        Transform parent, float radius, float yawDeg,
        float worldBaseTopY, float stepHeight, int steps, float runDepth, string name)
    {
        var flight = new GameObject(name);
        flight.transform.SetParent(parent, false);

        float a = yawDeg * Mathf.Deg2Rad;
        var outward = new Vector3(Mathf.Sin(a), 0f, Mathf.Cos(a));

        // Step width is 1.5 times the run, held between 1.6 and 3.2. With a run of 1.82 that is
        // 2.73, and each step is 1.82 / 4 = 0.455 deep.
        float stepW = Mathf.Clamp(runDepth * 1.5f, 1.6f, 3.2f);
        float stepDepth = Mathf.Max(0.4f, runDepth / steps);

        for (int k = 0; k < steps; k++)
        {
            float worldTop = worldBaseTopY + (k + 1) * stepHeight;
            float dist = (k + 0.5f) * stepDepth;
            var pos = outward * (radius + dist);
            // The box is 0.16 tall, so centring it 0.08 below worldTop puts its top face on
            // worldTop; step k tops out at base + (k + 1) * stepHeight.
            pos.y = worldTop - parent.position.y - 0.08f;

            var box = GameObject.CreatePrimitive(PrimitiveType.Cube);
            box.name = $"Step_{k}";
            box.transform.SetParent(flight.transform, false);
            box.transform.localPosition = pos;
            box.transform.localRotation = Quaternion.LookRotation(outward, Vector3.up);
            // Each step is 0.06 deeper than its spacing, so consecutive steps overlap slightly.
            box.transform.localScale = new Vector3(stepW, 0.16f, stepDepth + 0.06f);
            StripVisualKeepCollider(box);
        }
    }

    private static void CreateOuterWall(
        Transform parent, float radius, float thickness, float height,
        float worldCenterY, int segments)
    {
        var wall = new GameObject("OuterWall");
        wall.transform.SetParent(parent, false);

        float step = 360f / segments;
        // Same chord as in CreateRing, widened by 1.15 so the wall slices overlap.
        float overlap = 2f * radius * Mathf.Sin(0.5f * step * Mathf.Deg2Rad);
        float localY = worldCenterY - parent.position.y;
        int gateA = 0;
        // With an odd count the second gate sits just short of opposite: 9 segments put it at
        // index 4, 160 degrees.
        int gateB = segments / 2;

        for (int i = 0; i < segments; i++)
        {
            if (i == gateA || i == gateB) continue;
            float yaw = i * step;
            var box = GameObject.CreatePrimitive(PrimitiveType.Cube);
            box.name = $"Wall_{i}";
            box.transform.SetParent(wall.transform, false);
            float rad = yaw * Mathf.Deg2Rad;
            box.transform.localPosition = new Vector3(
                Mathf.Sin(rad) * radius, localY, Mathf.Cos(rad) * radius);
            box.transform.localRotation = Quaternion.Euler(0f, yaw, 0f);
            box.transform.localScale = new Vector3(overlap * 1.15f, height, thickness);
            StripVisualKeepCollider(box);
        }
    }

    /// <summary>Visual removed; collider kept.</summary>
    private static void StripVisualKeepCollider(GameObject go)
    {
        var mr = go.GetComponent<MeshRenderer>();
        if (mr != null) ArtLibrary.DestroyCompat(mr);
        // Only the renderer goes; the MeshFilter and the primitive's collider stay.
        go.isStatic = true;
    }
}
