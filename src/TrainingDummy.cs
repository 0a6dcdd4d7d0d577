/*
 * Creates or repairs a practice target and brings it back to full health shortly after it dies.
 * EnsureNamed reuses a dummy with the requested name, else the nearest dummy within 6 units
 * (skipping two reserved names), and builds a new object only when neither exists. A reused dummy
 * is reactivated, re-parented, set on the ground, given its visuals if the Post child is missing,
 * and has its click volume and combat components ensured. EnsureCombatBits puts it on the enemy
 * team with a health pool that survives death. OnDied schedules the revive, and Update performs
 * it.
 */
using UnityEngine;

/// <summary>
/// Attackable practice target that resurrects itself shortly after dying.
/// </summary>
public class TrainingDummy : MonoBehaviour
{
    [SerializeField] private float maxHp = 50000f;
    [SerializeField] private float resurrectDelay = 2.5f;

    private Health _health;
    /// <summary>
    /// Negative means no resurrection is pending.
    /// </summary>
    private float _resurrectAt = -1f;

    public static TrainingDummy EnsureNamed(Transform npcsFolder, string objectName, Vector3 worldPos)
    {
        if (string.IsNullOrEmpty(objectName))
            objectName = "TrainingDummy";

        // Forces the dummy onto ground height y = 0.
        worldPos.y = 0f;

        TrainingDummy existing = FindNamed(objectName);
        if (existing != null)
        {
            existing.HardenInPlace(npcsFolder, worldPos);
            return existing;
        }

        TrainingDummy orphan = FindOrphanNear(worldPos, 6f);
        if (orphan != null)
        {
            // The adopted dummy is renamed, so later calls find it with FindNamed.
            orphan.gameObject.name = objectName;
            orphan.HardenInPlace(npcsFolder, worldPos);
            return orphan;
        }

        GameObject go = new GameObject(objectName);
        if (npcsFolder != null) go.transform.SetParent(npcsFolder, false);
        go.transform.position = worldPos;
        go.transform.rotation = Quaternion.Euler(0f, 200f, 0f);

        TrainingDummy dummy = go.AddComponent<TrainingDummy>();
        dummy.Build();
        return dummy;
    }

    /// <summary>Single dummy with the default name in the hub.</summary>
    public static TrainingDummy EnsureInHub(Transform npcsFolder, Vector3 worldPos)
        => EnsureNamed(npcsFolder, "TrainingDummy", worldPos);

    private static TrainingDummy FindNamed(string objectName)
    {
        // Includes inactive objects so that a disabled dummy is found and reactivated rather than
        // duplicated.
        TrainingDummy[] all = FindObjectsByType<TrainingDummy>(FindObjectsInactive.Include, FindObjectsSortMode.None);
        for (int i = 0; i < all.Length; i++)
        {
            TrainingDummy d = all[i];
            if (d != null && d.gameObject.name == objectName)
                return d;
        }

        return null;
    }

    private static TrainingDummy FindOrphanNear(Vector3 worldPos, float radius)
    {
        TrainingDummy best = null;
        // Starting at the radius means only dummies strictly closer than 6 units qualify.
        float bestDist = radius;

        TrainingDummy[] all = FindObjectsByType<TrainingDummy>(FindObjectsInactive.Include, FindObjectsSortMode.None);
        for (int i = 0; i < all.Length; i++)
        {
            TrainingDummy candidate = all[i];
            if (candidate == null || candidate.gameObject.name == "TrainingDummy_Dawn" ||
                candidate.gameObject.name == "TrainingDummy_Dusk") continue;

            float d = Vector3.Distance(candidate.transform.position, worldPos);
            if (d < bestDist)
            {
                bestDist = d;
                best = candidate;
            }
        }

        return best;
    }

    private void HardenInPlace(Transform npcsFolder, Vector3 worldPos)
    {
        if (!gameObject.activeSelf) gameObject.SetActive(true);
        if (npcsFolder != null && transform.parent != npcsFolder)
            transform.SetParent(npcsFolder, true);

        worldPos.y = 0f;
        transform.position = worldPos;
        transform.rotation = Quaternion.Euler(0f, 200f, 0f);

        // A missing Post means the visual is absent or unexpected: every child except ClickVolume
        // is destroyed and the strawman is rebuilt.
        if (transform.Find("Post") == null)
        {
            for (int i = transform.childCount - 1; i >= 0; i--)
            {
                Transform child = transform.GetChild(i);
                if (child != null && child.name != "ClickVolume")
                    Destroy(child.gameObject);
            }

            BuildStrawmanVisual();
        }

        // Includes inactive children, so previously hidden parts become visible again.
        Renderer[] renderers = GetComponentsInChildren<Renderer>(true);
        for (int i = 0; i < renderers.Length; i++)
        {
            if (renderers[i] != null) renderers[i].enabled = true;
        }

        EnsureClickVolume();
        EnsureCombatBits();
        UnitGhostCollision.Apply(gameObject);
    }

    private void Build()
    {
        // The parts' own colliders are stripped, leaving the ClickVolume box as what the targeting
        // raycast hits.
        EnsureCombatBits();
        BuildStrawmanVisual();
        EnsureClickVolume();
        UnitGhostCollision.Apply(gameObject);
    }

    private void EnsureCombatBits()
    {
        // The enemy team makes IsArenaEnemy true, so the dummy shows up in every player's Tab
        // cycle, sorted under this display name.
        TeamMember tm = TryGetComponent(out TeamMember member) ? member : gameObject.AddComponent<TeamMember>();
        tm.team = TeamId.Enemy;
        tm.role = ClassRole.Dps;
        tm.displayName = "Training Dummy";

        if (GetComponent<CrowdControl>() == null)
            gameObject.AddComponent<CrowdControl>();
        if (GetComponent<SchoolLock>() == null)
            gameObject.AddComponent<SchoolLock>();
        if (GetComponent<DiminishingReturns>() == null)
            gameObject.AddComponent<DiminishingReturns>();

        _health = TryGetComponent(out Health h) ? h : gameObject.AddComponent<Health>();
        // Kept alive at death so that ResurrectFull can reuse the same object.
        _health.SetDestroyOnDeath(false);
        _health.SetMaxHp(maxHp, instantBar: true);
        // Unsubscribing first keeps repeated calls from HardenInPlace from attaching OnDied twice.
        _health.Died -= OnDied;
        _health.Died += OnDied;
        if (_health.IsDead)
            _health.ResurrectFull();
    }

    private void EnsureClickVolume()
    {
        Transform existing = transform.Find("ClickVolume");
        if (existing != null)
        {
            existing.gameObject.SetActive(true);
            return;
        }

        GameObject volume = new GameObject("ClickVolume");
        volume.transform.SetParent(transform, false);
        // Centred at 1.05 with a height of 2.1, so the box spans from the ground to 2.1 units up.
        volume.transform.localPosition = new Vector3(0f, 1.05f, 0f);
        BoxCollider box = volume.AddComponent<BoxCollider>();
        box.size = new Vector3(1.1f, 2.1f, 1.1f);
        volume.layer = 0;
    }

    private void BuildStrawmanVisual()
    {
        Material wood = ArtLibrary.LitMaterial(new Color(0.45f, 0.30f, 0.16f));
        Material straw = ArtLibrary.LitMaterial(new Color(0.72f, 0.62f, 0.40f));
        Material dark = ArtLibrary.LitMaterial(new Color(0.35f, 0.22f, 0.12f));
        Material stand = ArtLibrary.LitMaterial(new Color(0.28f, 0.26f, 0.24f));

        ArtLibrary.CreateSolid(transform, "Base", new Vector3(0f, 0.06f, 0f), new Vector3(1.5f, 0.12f, 1.5f), stand);
        ArtLibrary.CreateSolid(transform, "Post", new Vector3(0f, 0.95f, 0f), new Vector3(0.22f, 1.8f, 0.22f), wood);
        ArtLibrary.CreateSolid(transform, "Arms", new Vector3(0f, 1.55f, 0f), new Vector3(1.55f, 0.18f, 0.18f), wood);
        ArtLibrary.CreateSolid(transform, "Torso", new Vector3(0f, 1.15f, 0f), new Vector3(0.75f, 0.9f, 0.45f), straw);
        ArtLibrary.CreateSolid(transform, "Head", new Vector3(0f, 1.95f, 0f), new Vector3(0.42f, 0.42f, 0.42f), straw);
        ArtLibrary.CreateSolid(transform, "Strap", new Vector3(0f, 0.85f, 0f), new Vector3(0.8f, 0.1f, 0.5f), dark);

        Collider[] col = GetComponentsInChildren<Collider>();
        for (int i = 0; i < col.Length; i++)
        {
            if (col[i] != null && col[i].gameObject.name != "ClickVolume")
            {
                // Destroy is only allowed in play mode; edit-mode builds need DestroyImmediate.
                if (Application.isPlaying) Destroy(col[i]);
                else DestroyImmediate(col[i]);
            }
        }
    }

    private void OnDestroy()
    {
        if (_health != null) _health.Died -= OnDied;
    }

    private void OnDied(Health health)
    {
        // Each death reschedules from now. Example: dying at t = 10 with a 2.5 s delay revives at
        // t = 12.5.
        _resurrectAt = Time.time + resurrectDelay;
    }

    private void Update()
    {
        if (_resurrectAt < 0f || Time.time < _resurrectAt) return;
        // The pending time is cleared before reviving, so each death triggers exactly one
        // resurrection.
        _resurrectAt = -1f;
        if (_health != null) _health.ResurrectFull();
    }
}
