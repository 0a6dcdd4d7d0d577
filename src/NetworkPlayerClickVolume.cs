/*
 * Gives a network player root a trigger capsule on a child named ClickVolume, so click and hover
 * raycasts can hit the player. Ensure adds the component if needed and always calls Rebuild.
 * Rebuild reuses or creates the child and its collider and resets every setting, so repeated calls
 * never add extra children.
 */
using UnityEngine;

/// <summary>
/// Richtbare collider zodat Arena-click/hover op NetworkPlayer hit (geen MeshCollider).
/// </summary>
[DisallowMultipleComponent]
public class NetworkPlayerClickVolume : MonoBehaviour
{
    const string ChildName = "ClickVolume";

    CapsuleCollider _capsule;

    public static NetworkPlayerClickVolume Ensure(GameObject root)
    {
        if (root == null)
            return null;
        var v = root.GetComponent<NetworkPlayerClickVolume>();
        if (v == null)
            v = root.AddComponent<NetworkPlayerClickVolume>();
        v.Rebuild();
        return v;
    }

    public void Rebuild()
    {
        var t = transform.Find(ChildName);
        if (t == null)
        {
            var go = new GameObject(ChildName);
            go.transform.SetParent(transform, false);
            t = go.transform;
        }
        t.localPosition = Vector3.zero;
        t.localRotation = Quaternion.identity;
        t.localScale = Vector3.one;
        t.gameObject.layer = 0; // Default; Physics.Raycast (alle lagen) raakt dit

        _capsule = t.GetComponent<CapsuleCollider>();
        if (_capsule == null)
            _capsule = t.gameObject.AddComponent<CapsuleCollider>();
        // As a trigger it does not block bodies; raycasts still hit triggers under Unity's default
        // query setting.
        _capsule.isTrigger = true;
        _capsule.enabled = true;
        // Height 2.1 with its center at 1.05 spans from the root's origin up to 2.1 units, with a
        // radius of 0.55.
        _capsule.height = 2.1f;
        _capsule.radius = 0.55f;
        _capsule.center = new Vector3(0f, 1.05f, 0f);
        _capsule.direction = 1; // Y
    }
}
