/*
 * Spawns short-lived visual effects for spells out of primitive spheres: spark bursts, an impact
 * flash, a hovering cast orb and projectile trails. Each sphere has its collider removed and gets
 * a lit material from ArtLibrary. SparkDrift moves and shrinks each spark until its timed destroy.
 * CastOrbFollow keeps the orb beside its caster and removes it once the caster is gone. The only
 * static state is the trail material, which is shared by every trail.
 */
using UnityEngine;

public static class SpellVfx
{
    static Material s_trailMaterial;

    public static void Burst(Vector3 pos, Color color, int count, float radius)
    {
        // Each spark starts on a flattened upper half-shell around pos: y is made non-negative and
        // scaled by 0.6. Sizes range from 0.08 to 0.2 and lifetimes from 0.25 to 0.55 s.
        for (int i = 0; i < count; i++)
        {
            var dir = Random.onUnitSphere;
            dir.y = Mathf.Abs(dir.y) * 0.6f;
            SpawnSpark(pos + dir * radius, color, Random.Range(0.08f, 0.2f), Random.Range(0.25f, 0.55f));
        }
    }

    /// <summary>
    /// The caller receives the orb. It removes itself only when its caster is destroyed, and its
    /// initial scale is replaced by CastOrbFollow on the first Update.
    /// </summary>
    public static GameObject SpawnCastOrb(Transform caster, Color color)
    {
        var orb = GameObject.CreatePrimitive(PrimitiveType.Sphere);
        orb.name = "CastOrb";
        Object.Destroy(orb.GetComponent<Collider>());
        orb.transform.localScale = Vector3.one * 0.22f;
        var r = orb.GetComponent<Renderer>();
        if (r != null) r.material = ArtLibrary.LitMaterial(color, null, 0.2f);
        var follow = orb.AddComponent<CastOrbFollow>();
        follow.Init(caster, color);
        return orb;
    }

    public static void AttachTrail(GameObject projectile, Color color)
    {
        if (projectile == null) return;
        var trail = projectile.GetComponent<TrailRenderer>();
        // An existing trail is reused, so repeated calls reconfigure one trail instead of stacking
        // several.
        if (trail == null) trail = projectile.AddComponent<TrailRenderer>();
        trail.time = 0.28f;
        trail.startWidth = 0.22f;
        trail.endWidth = 0.02f;
        // One material is made once and shared by every trail (each trail holds its own colors).
        // The shader falls back through pipelines so the trail still renders when a shader is
        // missing from the build.
        if (s_trailMaterial == null)
            s_trailMaterial = new Material(Shader.Find("Sprites/Default")
                                         ?? Shader.Find("Universal Render Pipeline/Unlit")
                                         ?? Shader.Find("Standard"));
        trail.sharedMaterial = s_trailMaterial;
        trail.startColor = color;
        // The trail ends in the same hue with zero alpha, so its tail fades out.
        trail.endColor = new Color(color.r, color.g, color.b, 0f);
        trail.numCapVertices = 4;
    }

    public static void Impact(Vector3 pos, Color color)
    {
        Burst(pos, color, 12, 0.55f);
        var flash = GameObject.CreatePrimitive(PrimitiveType.Sphere);
        flash.name = "ImpactFlash";
        flash.transform.position = pos;
        flash.transform.localScale = Vector3.one * 0.55f;
        Object.Destroy(flash.GetComponent<Collider>());
        var r = flash.GetComponent<Renderer>();
        if (r != null) r.material = ArtLibrary.LitMaterial(color, null, 0.2f);
        // The flash sphere lives for 0.12 s, while the burst sparks fade on their own timers.
        Object.Destroy(flash, 0.12f);
    }

    static void SpawnSpark(Vector3 pos, Color color, float size, float life)
    {
        var s = GameObject.CreatePrimitive(PrimitiveType.Sphere);
        s.name = "Spark";
        s.transform.position = pos;
        s.transform.localScale = Vector3.one * size;
        Object.Destroy(s.GetComponent<Collider>());
        var r = s.GetComponent<Renderer>();
        if (r != null) r.material = ArtLibrary.LitMaterial(color, null, 0.2f);
        var drift = s.AddComponent<SparkDrift>();
        // SparkDrift gets the same lifetime as the timed destroy, so the shrink finishes when the
        // spark is removed.
        drift.lifetime = life;
        Object.Destroy(s, life);
    }
}

public class CastOrbFollow : MonoBehaviour
{
    Transform _caster;
    Color _color;
    float _t;

    public void Init(Transform caster, Color color)
    {
        _caster = caster;
        _color = color;
    }

    void Update()
    {
        // Once the caster is destroyed, the orb destroys itself instead of following a missing
        // transform.
        if (_caster == null) { Object.Destroy(gameObject); return; }
        _t += Time.deltaTime;
        // The orb sits 1.2 up, 0.55 forward and 0.25 right in the caster's own orientation. It
        // bobs by ±0.08 and pulses in scale between 0.12 and 0.24.
        var pos = _caster.position + Vector3.up * 1.20f + _caster.forward * 0.55f + _caster.right * 0.25f;
        float bob = Mathf.Sin(_t * 10f) * 0.08f;
        transform.position = pos + Vector3.up * bob;
        float pulse = 0.18f + 0.06f * Mathf.Sin(_t * 14f);
        transform.localScale = Vector3.one * pulse;
    }
}

public class SparkDrift : MonoBehaviour
{
    public float lifetime = 0.4f;
    Vector3 _vel;
    float _age;

    void Start()
    {
        // Random speed between 1.2 and 2.8, with the vertical part forced upward.
        _vel = Random.onUnitSphere * Random.Range(1.2f, 2.8f);
        _vel.y = Mathf.Abs(_vel.y);
    }

    void Update()
    {
        _age += Time.deltaTime;
        transform.position += _vel * Time.deltaTime;
        // Velocity is scaled by 0.92 on every Update, so sparks slow as they fly.
        _vel *= 0.92f;
        // Scale shrinks from 0.17 at spawn to 0.05 at the end of lifetime, replacing the size
        // SpawnSpark set.
        float t = 1f - Mathf.Clamp01(_age / lifetime);
        transform.localScale = Vector3.one * (0.05f + 0.12f * t);
    }
}
