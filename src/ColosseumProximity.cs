/*
 * Turns the coliseum's proxy colliders, and ArenaPropCollision unit collision, on only while the
 * local player is inside a trigger sphere sized from the model's visible bounds. Trigger enter and
 * exit events set a flag, OnEnable seeds it with an overlap query, and Update applies it once a
 * delay after level load has passed. _proxiesOn records the last applied state, so the collider
 * sweep runs only when that state changes.
 */
using UnityEngine;

/// <summary>
/// Only a local player inside the sphere trigger enables coliseum proxies. Rest of hub uses walk floor only.
/// </summary>
[RequireComponent(typeof(ColosseumHubSetup))]
public class ColosseumProximity : MonoBehaviour
{
    [SerializeField] private float radiusPadding = 6f;
    [SerializeField] private float minRadius = 20f;
    [SerializeField] private float enableDelayAfterLoad = 2.5f;

    private SphereCollider _trigger;
    private bool _playerInside;
    private bool _proxiesOn;

    private void Awake()
    {
        EnsureTrigger();
        SetProxyCollidersEnabled(false);
    }

    private void OnEnable()
    {
        // A player already inside sends no new enter, so the trigger's sphere is checked here.
        _playerInside = false;
        // The query ignores triggers, so it can only find the player's solid collider, not this
        // sphere.
        foreach (var c in Physics.OverlapSphere(_trigger.bounds.center, _trigger.bounds.extents.x, ~0,
                QueryTriggerInteraction.Ignore))
            if (IsLocalPlayer(c)) _playerInside = true;
        _proxiesOn = false;
        SetProxyCollidersEnabled(false);
    }

    private void OnDisable()
    {
        _playerInside = false;
        SetProxyCollidersEnabled(false);
    }

    private void Update()
    {
        // Nothing turns on in the first 2.5 seconds after a level loads, even if the player spawns
        // inside.
        bool want = _playerInside && Time.timeSinceLevelLoad >= enableDelayAfterLoad;
        if (want != _proxiesOn)
            SetProxyCollidersEnabled(want);
    }

    public void RebuildTriggerFromBounds()
    {
        EnsureTrigger();
        SetProxyCollidersEnabled(false);
        if (!GroundPlane.TryGetVisibleBounds(transform, out var wb))
        {
            // Without visible bounds, a 20 unit sphere centred 5 units up is used.
            _trigger.radius = minRadius;
            _trigger.center = Vector3.up * 5f;
            return;
        }

        // The centre is placed at world height 4 over the model's middle, then converted to local
        // space because SphereCollider.center is local.
        var localCenter = transform.InverseTransformPoint(new Vector3(wb.center.x, 4f, wb.center.z));
        float r = Mathf.Max(wb.extents.x, wb.extents.z) + radiusPadding;
        // Example: extents of 30 give a radius of 36; the result is always kept between 20 and 70.
        r = Mathf.Clamp(r, minRadius, 70f);
        _trigger.center = localCenter;
        _trigger.radius = r;
        _trigger.isTrigger = true;
    }

    private void EnsureTrigger()
    {
        var cols = GetComponents<SphereCollider>();
        _trigger = null;
        for (int i = 0; i < cols.Length; i++)
        {
            if (cols[i] != null && cols[i].isTrigger)
            {
                // The first trigger sphere is kept and any further trigger spheres are destroyed;
                // non-trigger sphere colliders are left alone.
                if (_trigger == null) _trigger = cols[i];
                else ArtLibrary.DestroyCompat(cols[i]);
            }
        }
        if (_trigger == null)
        {
            _trigger = gameObject.AddComponent<SphereCollider>();
            _trigger.isTrigger = true;
        }
        gameObject.layer = 0; // Default — never on ArenaProp for trigger
    }

    private void OnTriggerEnter(Collider other)
    {
        if (IsLocalPlayer(other)) _playerInside = true;
    }

    private void OnTriggerExit(Collider other)
    {
        if (IsLocalPlayer(other)) _playerInside = false;
    }

    private void SetProxyCollidersEnabled(bool on)
    {
        // The state is recorded even when no proxy exists, so Update doesn't retry every frame.
        _proxiesOn = on;
        var proxy = transform.Find(ColosseumHubSetup.ProxyRootName);
        if (proxy == null) return;
        var cols = proxy.GetComponentsInChildren<Collider>(true);
        for (int i = 0; i < cols.Length; i++)
            if (cols[i] != null) cols[i].enabled = on;

        ArenaPropCollision.EnsureDefaults();
        ArenaPropCollision.SetUnitCollisionEnabled(on);
    }

    private static bool IsLocalPlayer(Collider other)
    {
        if (other == null) return false;
        var net = other.GetComponentInParent<NetworkPlayerController>();
        // With a networked player, only the owned instance counts; without one, any PlayerMove
        // parent counts as the local player.
        if (net != null) return net.IsOwner;
        return other.GetComponentInParent<PlayerMove>() != null;
    }
}
