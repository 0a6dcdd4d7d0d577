/*
 * Computes heights for a stacked ground (grass at zero, overlays lifted above it), builds ground
 * cubes whose top face sits at a chosen height, and seats model hierarchies so their visible mesh
 * bottom rests on the ground. PlantMinY finds a root's visual part and shifts it by the gap
 * between its lowest renderer bound and the ground height. It then makes sure a marker-tagged host
 * sits at ground height with the model under it. TryFindGroundY and SnapPoseToGround raycast down
 * against the world collision mask, falling back to TopY when nothing is hit.
 */
using UnityEngine;

/// <summary>Ground stack: grass+grid at 0, overlays above, collision = top surface only.</summary>
public static class GroundPlane
{
    public const float TopY = 0f;
    public const float OverlayThickness = 0.06f;
    public const float SurfaceLift = 0.06f;
    /// <summary>Walk floor: units and props stand at TopY.</summary>
    public const float GroundY = TopY;
    /// <summary>Grass top surface, the same as TopY.</summary>
    public const float GrassTopY = TopY;

    public static float OverlayTopY => SurfaceLift;
    /// <summary>
    /// OverlayTopY is 0.06 and RoadTopY is 0.12, so roads sit one lift above other overlays, which
    /// sit one lift above grass at 0.
    /// </summary>
    public static float RoadTopY => OverlayTopY + SurfaceLift;

    /// <summary>Place a 1-unit cube so its TOP is at topY; thickness grows downward.</summary>
    public static void PlaceCubeTopAt(Transform cube, float topY, Vector3 xzAndThickness)
    {
        if (cube == null) return;
        cube.localRotation = Quaternion.identity;
        cube.localScale = xzAndThickness;
        var p = cube.position;
        // A primitive cube's pivot is its centre, so the centre goes half the thickness below the
        // top; topY 0.06 with thickness 0.06 gives centre 0.03 and bottom 0.
        p.y = topY - xzAndThickness.y * 0.5f;
        cube.position = p;
    }

    public static bool IsOverlayGroundName(string name)
    {
        if (string.IsNullOrEmpty(name)) return false;
        // The prefix test is ordinal and case-sensitive, so "PlazaNorth" counts but "plaza" does
        // not; the other names must match exactly, and null or empty is never overlay.
        return name.StartsWith("Plaza", System.StringComparison.Ordinal)
               || name == "Path" || name == "NoMansLand" || name == "CrossRoad" || name == "Apron";
    }

    public static float TopYForGroundName(string name)
    {
        if (name == "Grass" || name == "Floor") return TopY;
        // This must come before the overlay check, because CrossRoad and Path are also overlay
        // names and would otherwise get 0.06 instead of 0.12; unknown names fall through to TopY.
        if (name == "CrossRoad" || name == "Path") return RoadTopY;
        if (IsOverlayGroundName(name)) return OverlayTopY;
        return TopY;
    }

    public static GameObject RecreateCube(Transform parent, string name, Vector3 xzAndThickness, Material mat, float topY = TopY)
    {
        var old = parent != null ? parent.Find(name) : null;
        // Only the first child Find returns with this name is removed, and at once, so the new
        // cube is not confused with it.
        if (old != null)
        {
            old.name = name + "__old";
            Object.DestroyImmediate(old.gameObject);
        }

        var cube = GameObject.CreatePrimitive(PrimitiveType.Cube);
        cube.name = name;
        if (parent != null)
            cube.transform.SetParent(parent, false);
        PlaceCubeTopAt(cube.transform, topY, xzAndThickness);
        var r = cube.GetComponent<Renderer>();
        if (r != null && mat != null)
            r.sharedMaterial = mat;

        // Overlay cubes stay visible but lose their collider, so ground raycasts pass through to
        // the surface beneath.
        if (IsOverlayGroundName(name))
        {
            var col = cube.GetComponent<Collider>();
            if (col != null) col.enabled = false;
        }

        return cube;
    }

    // ---------------- seating visual meshes on ground root ----------------

    /// <summary>Seat visible mesh bottom on ground, then wrap as new ground root (world pivot).</summary>
    public static void PlantMinY(Transform root, float groundY = TopY, float maxCorrect = 12.0f)
    {
        if (root == null) return;
        var visual = GetVisualTransform(root);
        // The mesh is seated before the root is wrapped, so the host is created at ground height
        // over an already corrected model.
        SeatVisibleMesh(visual, groundY, maxCorrect);
        NormalizeRootAtGroundY(root, groundY);
    }

    static Transform GetVisualTransform(Transform root)
    {
        if (root.GetComponent<GroundRootMarker>() != null && root.childCount > 0)
            return root.GetChild(0);
        return root;
    }

    static void SeatVisibleMesh(Transform visual, float groundY, float maxCorrect)
    {
        if (visual == null || !TryGetVisibleBounds(visual, out var b)) return;
        // If the mesh bottom is at -0.3 and groundY is 0, dy is 0.3 and the visual rises 0.3; gaps
        // under 0.0005 or over maxCorrect (default 12) leave it unmoved.
        float dy = groundY - b.min.y;
        if (Mathf.Abs(dy) < 0.0005f) return;
        if (Mathf.Abs(dy) > maxCorrect) return;
        visual.position += Vector3.up * dy;
    }

    public static void NormalizeRootAtGroundY(Transform root, float groundY = TopY)
    {
        if (root == null) return;
        // A marked host is only snapped to groundY, so repeated calls never wrap a root twice.
        if (root.GetComponent<GroundRootMarker>() != null)
        {
            var p0 = root.position;
            if (Mathf.Abs(p0.y - groundY) > 0.0005f)
            {
                p0.y = groundY;
                root.position = p0;
            }

            return;
        }

        // Unmarked roots already within 0.001 of ground, or named exactly Grass, Plaza or Path,
        // are left untouched.
        if (Mathf.Abs(root.position.y - groundY) < 0.001f) return;
        if (root.name == "Grass" || root.name == "Plaza" || root.name == "Path") return;
        var name = root.name;
        var parent = root.parent;
        int sib = root.GetSiblingIndex();
        var rot = root.rotation;

        // The host takes the root's name, parent and sibling slot, sits at the root's x and z at
        // groundY with no rotation, and the root keeps its world pose beneath it under a "_Visual"
        // name.
        var host = new GameObject(name);
        var t = host.transform;
        t.SetParent(parent, false);
        t.SetSiblingIndex(sib);
        t.position = new Vector3(root.position.x, groundY, root.position.z);
        t.rotation = Quaternion.identity;
        host.AddComponent<GroundRootMarker>();
        root.SetParent(t, true);
        root.name = name + "_Visual";
        root.rotation = rot;
    }

    /// <summary>World bounds from highest-LOD renderers if available, else "LOD0"-named renderers, else all enabled renderers.</summary>
    public static bool TryGetVisibleBounds(Transform root, out Bounds bounds)
    {
        bounds = default;
        if (root == null) return false;
        var visualRoot = GetVisualTransform(root);

        var lod = visualRoot.GetComponentInChildren<LODGroup>(true);
        if (lod != null)
        {
            var lods = lod.GetLODs();
            if (lods != null && lods.Length > 0 && lods[0].renderers != null && lods[0].renderers.Length > 0)
            {
                bool init = false;
                // Null entries in the first LOD are skipped, but disabled renderers are not,
                // unlike the fallback below.
                foreach (var r in lods[0].renderers)
                {
                    if (r == null) continue;
                    if (!init) { bounds = r.bounds; init = true; }
                    else bounds.Encapsulate(r.bounds);
                }
                if (init) return true;
            }
        }

        // The fallback includes inactive children; if no enabled renderer exists, it returns
        // false.
        var all = visualRoot.GetComponentsInChildren<Renderer>(true);
        if (all == null || all.Length == 0) return false;

        var haveLod0 = false;
        Bounds lod0Bounds = default;
        var haveAll = false;
        Bounds allBounds = default;

        foreach (var r in all)
        {
            if (r == null || !r.enabled) continue;

            if (!haveAll)
            {
                allBounds = r.bounds;
                haveAll = true;
            }
            else
                allBounds.Encapsulate(r.bounds);

            var goName = r.gameObject.name;
            // A case-insensitive substring match on the GameObject name; any such renderer makes
            // its bounds win over the union of all enabled renderers.
            if (goName.IndexOf("LOD0", System.StringComparison.OrdinalIgnoreCase) >= 0)
            {
                if (!haveLod0)
                {
                    lod0Bounds = r.bounds;
                    haveLod0 = true;
                }
                else
                    lod0Bounds.Encapsulate(r.bounds);
            }
        }

        if (haveLod0)
        {
            bounds = lod0Bounds;
            return true;
        }

        if (!haveAll) return false;

        bounds = allBounds;
        return true;
    }

    /// <summary>Find top surface using layer-aware raycast; returns false if nothing found.</summary>
    public static bool TryFindGroundY(Vector3 xzHint, out float groundY, float castHeight = 80f)
    {
        groundY = 0f;
        // The start is castHeight above the hint's y clamped to at least 0; with y -5 and the
        // default 80, it casts from 80 across 180 units, down to -100, ignoring triggers.
        var from = new Vector3(xzHint.x, Mathf.Max(xzHint.y, 0f) + castHeight, xzHint.z);
        if (Physics.Raycast(from, Vector3.down, out var hit,
            castHeight * 2f + 20f, UnitGhostCollision.WorldCollisionMask, QueryTriggerInteraction.Ignore))
        {
            groundY = hit.point.y;
            return true;
        }

        groundY = 0f;
        return false;
    }

    public static Vector3 SnapPoseToGround(Vector3 pos, float feetClearance = 0.05f)
    {
        // A hit at 0.12 gives y 0.17 with the default clearance; with no hit, y becomes 0.05.
        if (TryFindGroundY(pos, out var g))
            pos.y = g + feetClearance;
        else
            pos.y = TopY + feetClearance;
        return pos;
    }
}

/// <summary>Marker for world-pivot ground instance roots.</summary>
public sealed class GroundRootMarker : MonoBehaviour { }
