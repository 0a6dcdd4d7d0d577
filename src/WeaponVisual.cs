/*
 * Keeps a visible weapon prop in step with the main-hand item of the sibling Equipment component,
 * and rebuilds it when Changed fires or the component is enabled. A rebuild waits for the
 * character model and a hand or back bone to appear. It then loads the item's prefab or builds one
 * from primitives, removes its physics, scales it, and parks it on the back (sword, staff) or in
 * the hand (wand). SetDrawn(true) moves a sword or staff to the hand, and LateUpdate puts it back
 * after a hold time and also plays a short forward-pitch swing. A WeaponAttach transform carries
 * the bone offset, while the prop under it carries a rest pose that the swing animates around.
 */
using System.Collections;
using UnityEngine;

/// <summary>
/// Sword, staff or wand attached to the skeleton (prefers imported Polytope prefabs;
/// falls back to primitives). Updates from <see cref="Equipment.Changed"/>.
/// </summary>
[DefaultExecutionOrder(50)]
public class WeaponVisual : MonoBehaviour
{
    /// <summary>
    /// Two-level placement: the attach values go on the WeaponAttach root relative to its parent
    /// bone, and the prop values go on the weapon mesh relative to that root.
    /// </summary>
    private struct GripPose
    {
        public Vector3 attachLocalPos;
        public Vector3 attachLocalEuler;
        public Vector3 propLocalPos;
        public Vector3 propLocalEuler;
    }

    /// <summary>
    /// WeaponAttach object that is reparented between the hand bone, the back bone or the character
    /// root; the prop is parented under it.
    /// </summary>
    private Transform _weaponRoot;
    private Transform _prop;
    private WeaponKind _kind;
    /// <summary>
    /// Time.time at which the current swing ends; a past value means no swing, and LateUpdate then
    /// snaps the prop back to rest.
    /// </summary>
    private float _swingUntil;
    private float _swingDuration = 0.22f;
    /// <summary>
    /// Rest pose of the prop, set by ApplyRestPose or ApplySheathePose; swing offsets are layered
    /// on top, and LateUpdate restores it on every frame outside a swing.
    /// </summary>
    private Quaternion _restLocalRot;
    private Vector3 _restLocalPos;
    private bool _importedMesh;
    /// <summary>
    /// True when the root hangs from a found bone; false means it sits under the character root at
    /// fixed estimated offsets.
    /// </summary>
    private bool _attachedToBone;
    /// <summary>
    /// Generation counter, so only the newest Refresh coroutine applies its rebuild; older ones see
    /// a mismatch and quit.
    /// </summary>
    private int _refreshGen;
    private bool _drawn;
    /// <summary>
    /// Time.time at which a drawn weapon is put away; 0 turns the timer off.
    /// </summary>
    private float _sheatheAt;

    public bool IsDrawn => _drawn;
    public WeaponKind Kind => _kind;

    private void OnEnable()
    {
        Equipment eq = GetComponent<Equipment>();
        if (eq != null)
        {
            // Removing before adding keeps a single subscription even if the handler was already
            // attached.
            eq.Changed -= Refresh;
            eq.Changed += Refresh;
        }
        Refresh();
    }

    private void OnDisable()
    {
        Equipment eq = GetComponent<Equipment>();
        if (eq != null) eq.Changed -= Refresh;
    }

    private void LateUpdate()
    {
        if (_prop == null || _weaponRoot == null) return;

        // Auto-sheathe when the timer runs out: a sword or staff goes back; any other drawn kind
        // only clears the timer and stays in hand.
        if (_drawn && _sheatheAt > 0f && Time.time >= _sheatheAt)
        {
            if (_kind == WeaponKind.Sword || _kind == WeaponKind.Staff)
                SetDrawn(false, 0.65f);
            else
                _sheatheAt = 0f;
        }

        // Without a bone the root hangs under the character root, so it is held at the estimated
        // grip on every frame while drawn.
        if (!_attachedToBone && _drawn)
            _weaponRoot.localPosition = EstimateGripLocal();

        if (Time.time < _swingUntil)
        {
            // t runs from 0 to 1 over the swing and sin(t·π) rises and falls. For example, midway
            // through a 0.22 s swing p is 1, which gives a 14° pitch and a 0.06 forward push; both
            // return to 0 at the end.
            float t = Mathf.Clamp01(1f - (_swingUntil - Time.time) / _swingDuration);
            float p = Mathf.Sin(t * Mathf.PI);
            float pitch = p * 14f;
            _prop.localRotation = _restLocalRot * Quaternion.Euler(-pitch, 0f, 0f);
            _prop.localPosition = _restLocalPos + Vector3.forward * (0.06f * p);
        }
        else
        {
            _prop.localRotation = _restLocalRot;
            _prop.localPosition = _restLocalPos;
        }
    }

    /// <summary>
    /// Only ranged attacks start the swing; other calls return without touching any state. Calling
    /// again restarts the 0.22 s window.
    /// </summary>
    public void PlaySwing(bool ranged)
    {
        if (!ranged) return;
        _swingDuration = 0.22f;
        _swingUntil = Time.time + _swingDuration;
    }

    /// <summary>
    /// Ignored without a root and for None or Wand, so a wand stays in the hand. Drawing arms the
    /// sheathe timer for at least 0.35 s; for example, holdSeconds 0.1 still keeps the weapon out
    /// for 0.35 s.
    /// </summary>
    public void SetDrawn(bool drawn, float holdSeconds = 0.65f)
    {
        if (_weaponRoot == null || _kind == WeaponKind.None || _kind == WeaponKind.Wand)
            return;

        if (drawn)
        {
            _drawn = true;
            _sheatheAt = Time.time + Mathf.Max(0.35f, holdSeconds);
            // The root is reparented before the pose is chosen, because ApplyRestPose reads the
            // _attachedToBone flag that parenting sets.
            ParentToHand();
            ApplyRestPose(_kind, _importedMesh);
        }
        else
        {
            _drawn = false;
            _sheatheAt = 0f;
            ParentToBack();
            ApplySheathePose(_kind, _importedMesh);
        }
    }

    /// <summary>Stop attack swing animation; a sword or staff is sheathed again.</summary>
    public void CancelSwing()
    {
        // Clearing the end time makes the next LateUpdate treat the swing as over; the pose is
        // also reset straight away.
        _swingUntil = 0f;
        if (_prop == null) return;
        _prop.localRotation = _restLocalRot;
        _prop.localPosition = _restLocalPos;
        if (_kind == WeaponKind.Sword || _kind == WeaponKind.Staff)
            SetDrawn(false, 0.65f);
    }

    public void Refresh()
    {
        // Each call bumps the generation, so any coroutine started earlier stops at its next
        // check.
        _refreshGen++;
        int gen = _refreshGen;
        // Coroutines only run on an active, enabled behaviour; otherwise the rebuild happens at
        // once with whatever bones exist.
        if (isActiveAndEnabled)
            StartCoroutine(RefreshWhenReady(gen));
        else
            ApplyRefresh();
    }

    private IEnumerator RefreshWhenReady(int gen)
    {
        // Waits up to 90 frames for a Visual child that has a renderer plus a hand or back bone;
        // after that it applies anyway.
        for (int i = 0; i < 90; i++)
        {
            if (gen != _refreshGen) yield break;
            Transform visual = transform.Find("Visual");
            if (visual != null && visual.childCount > 0 &&
                visual.GetComponentInChildren<Renderer>() != null &&
                (FindRightHandBone(transform) != null || FindBackBone(transform) != null))
                break;
            yield return null;
        }
        // A Refresh during the last yield may have replaced this run, so the generation is checked
        // again.
        if (gen != _refreshGen) yield break;
        ApplyRefresh();
    }

    /// <summary>
    /// Tears down the old prop, then builds the new one; with no main-hand weapon the root is
    /// destroyed and the kind becomes None.
    /// </summary>
    private void ApplyRefresh()
    {
        Equipment eq = GetComponent<Equipment>();
        ItemDef main = eq != null ? eq.MainHand : null;

        // Removes leftover sheath objects found by name anywhere under the character, including
        // inactive ones.
        DestroyOrphanSheaths();
        if (_prop != null) { Destroy(_prop.gameObject); _prop = null; }

        if (main == null || main.weaponKind == WeaponKind.None)
        {
            if (_weaponRoot != null) { Destroy(_weaponRoot.gameObject); _weaponRoot = null; }
            _kind = WeaponKind.None;
            return;
        }

        _kind = main.weaponKind;
        // Bones are looked up fresh on each rebuild, since the character model may have changed.
        _handBone = FindRightHandBone(transform);
        _backBone = FindBackBone(transform);
        // EnsureRoot creates a new, unparented root and destroys any earlier one along with
        // whatever is still under it.
        EnsureRoot();

        _importedMesh = false;
        GameObject prop = null;

        if (!string.IsNullOrEmpty(main.visualPrefabPath))
        {
            // Falls back to primitives when the path is empty or nothing loads from it.
            GameObject asset = PolytopeArt.LoadPrefab(main.visualPrefabPath);
            if (asset != null)
            {
                prop = UnityEngine.Object.Instantiate(asset);
                prop.name = asset.name;
                _importedMesh = true;
                ArtLibrary.UpgradeMaterialsToUrp(prop);
            }
        }

        if (prop == null)
            prop = BuildPrimitiveProp(main);

        // Colliders and rigidbodies are removed so the held prop does not collide with or push the
        // character.
        foreach (var col in prop.GetComponentsInChildren<Collider>())
            ArtLibrary.DestroyCompat(col);
        foreach (var rb in prop.GetComponentsInChildren<Rigidbody>())
            ArtLibrary.DestroyCompat(rb);

        _prop = prop.transform;
        // worldPositionStays is false, so the prop keeps its own local offsets relative to the
        // root.
        _prop.SetParent(_weaponRoot, false);
        NormalizeImportedScale();

        // Swords and staves start sheathed on the back with no timer; wands and any other kind
        // start drawn in the hand.
        _sheatheAt = 0f;
        if (_kind == WeaponKind.Sword || _kind == WeaponKind.Staff)
        {
            _drawn = false;
            ParentToBack();
            ApplySheathePose(_kind, _importedMesh);
        }
        else
        {
            _drawn = true;
            ParentToHand();
            ApplyRestPose(_kind, _importedMesh);
        }
    }

    private void DestroyOrphanSheaths()
    {
        foreach (var t in GetComponentsInChildren<Transform>(true))
        {
            if (t == null) continue;
            if (t.name == "SwordSheath" || t.name == "SheathBody" || t.name == "SheathTip")
                Destroy(t.gameObject);
        }
    }

    private void EnsureRoot()
    {
        if (_weaponRoot != null) { Destroy(_weaponRoot.gameObject); _weaponRoot = null; }
            GameObject go = new GameObject("WeaponAttach");
        _weaponRoot = go.transform;
        _attachedToBone = false;
    }

    private Transform _handBone;
    private Transform _backBone;

    /// <summary>
    /// Hand attachment uses the per-kind grip offset; with no hand bone, the root goes under the
    /// character at an estimated grip position.
    /// </summary>
    private void ParentToHand()
    {
        if (_weaponRoot == null) return;
        GripPose grip = GripFor(_kind);
        // The cached bone is searched for again only when it is missing.
        if (_handBone == null) _handBone = FindRightHandBone(transform);

        if (_handBone != null)
        {
            _weaponRoot.SetParent(_handBone, false);
            _weaponRoot.localPosition = grip.attachLocalPos;
            _weaponRoot.localRotation = Quaternion.Euler(grip.attachLocalEuler);
            _attachedToBone = true;
        }
        else
        {
            _weaponRoot.SetParent(transform, false);
            _weaponRoot.localPosition = EstimateGripLocal();
            _weaponRoot.localRotation = Quaternion.identity;
            _attachedToBone = false;
        }
    }

    private void ParentToBack()
    {
        if (_weaponRoot == null) return;
        GripPose sheathe = SheatheFor(_kind);
        if (_backBone == null) _backBone = FindBackBone(transform);

        if (_backBone != null)
        {
            _weaponRoot.SetParent(_backBone, false);
            _weaponRoot.localPosition = sheathe.attachLocalPos;
            _weaponRoot.localRotation = Quaternion.Euler(sheathe.attachLocalEuler);
            _attachedToBone = true;
        }
        else
        {
            _weaponRoot.SetParent(transform, false);
            // Fixed back offset used when no back bone is found.
            _weaponRoot.localPosition = new Vector3(0.08f, 1.15f, -0.22f);
            _weaponRoot.localRotation = Quaternion.Euler(10f, 0f, 40f);
            _attachedToBone = false;
        }
    }

    /// <summary>Offset from hand bone so the grip sits in the palm (bone pivots are often at the wrist).</summary>
    private static GripPose GripFor(WeaponKind kind)
    {
        switch (kind)
        {
            case WeaponKind.Sword:
                return new GripPose
                {
                    attachLocalPos = new Vector3(0.02f, 0.04f, 0.03f),
                    attachLocalEuler = new Vector3(-20f, 0f, -90f),
                    propLocalPos = new Vector3(0f, 0.1f, 0f),
                    propLocalEuler = new Vector3(0f, 0f, 0f)
                };
            case WeaponKind.Staff:
                return new GripPose
                {
                    attachLocalPos = new Vector3(0.02f, 0.03f, 0.04f),
                    attachLocalEuler = new Vector3(-15f, 5f, -80f),
                    propLocalPos = new Vector3(0f, 0.45f, 0f),
                    propLocalEuler = new Vector3(0f, 0f, 0f)
                };
            case WeaponKind.Wand:
                return new GripPose
                {
                    attachLocalPos = new Vector3(0f, 0.015f, 0.035f),
                    attachLocalEuler = new Vector3(0f, 0f, 0f),
                    propLocalPos = new Vector3(0f, 0.12f, 0.02f),
                    propLocalEuler = new Vector3(-25f, 0f, 10f)
                };
            default:
                return new GripPose
                {
                    attachLocalPos = new Vector3(0f, 0.02f, 0.04f),
                    attachLocalEuler = Vector3.zero,
                    propLocalPos = Vector3.zero,
                    propLocalEuler = Vector3.zero
                };
        }
    }

    /// <summary>
    /// The sword gets its own back pose; the staff and every other kind share the second pose.
    /// </summary>
    private static GripPose SheatheFor(WeaponKind kind)
    {
        if (kind == WeaponKind.Sword)
            return new GripPose
            {
                attachLocalPos = new Vector3(-0.12f, 0.18f, -0.28f),
                attachLocalEuler = new Vector3(15f, -20f, 125f),
                propLocalPos = new Vector3(0f, 0.05f, 0f),
                propLocalEuler = new Vector3(0f, 0f, 0f)
            };

        return new GripPose
        {
            attachLocalPos = new Vector3(0.06f, 0.12f, -0.16f),
            attachLocalEuler = new Vector3(8f, 0f, 48f),
            propLocalPos = new Vector3(0f, 0.15f, 0f),
            propLocalEuler = new Vector3(0f, 0f, 0f)
        };
    }

    /// <summary>
    /// Grip positions in character-root space, used only when no hand bone exists.
    /// </summary>
    private Vector3 EstimateGripLocal()
    {
        if (_kind == WeaponKind.Staff) return new Vector3(0.35f, 0.95f, 0.15f);
        if (_kind == WeaponKind.Wand) return new Vector3(0.32f, 1.05f, 0.18f);
        return new Vector3(0.32f, 1f, 0.18f);
    }

    /// <summary>
    /// Humanoid rigs use the Animator's RightHand bone, or else the parent of the right index
    /// proximal bone; any other rig falls back to a name search.
    /// </summary>
    public static Transform FindRightHandBone(Transform root)
    {
        if (root == null) return null;
        Animator anim = root.GetComponentInChildren<Animator>(true);
        if (anim != null && anim.isHuman)
        {
            Transform hand = anim.GetBoneTransform(HumanBodyBones.RightHand);
            if (hand != null) return hand;
            Transform index = anim.GetBoneTransform(HumanBodyBones.RightIndexProximal);
            if (index != null && index.parent != null) return index.parent;
        }
        return FindRightHandBoneByName(root);
    }

    /// <summary>
    /// On humanoid rigs the bones are tried in order: UpperChest, then Chest, then Spine, then the
    /// name search.
    /// </summary>
    public static Transform FindBackBone(Transform root)
    {
        if (root == null) return null;
        Animator anim = root.GetComponentInChildren<Animator>(true);
        if (anim != null && anim.isHuman)
        {
            Transform upperChest = anim.GetBoneTransform(HumanBodyBones.UpperChest);
            if (upperChest == null) upperChest = anim.GetBoneTransform(HumanBodyBones.Chest);
            if (upperChest == null) upperChest = anim.GetBoneTransform(HumanBodyBones.Spine);
            if (upperChest != null) return upperChest;
        }
        return FindBackBoneByName(root);
    }

    private static Transform FindRightHandBoneByName(Transform root)
    {
        // Score candidates; skip left-side and finger bones.
        Transform best = null;
        int bestScore = 0;
        foreach (Transform t in root.GetComponentsInChildren<Transform>(true))
        {
            if (t == null || t == root) continue;
            string n = t.name;
            // Objects this component creates are skipped, so the search never locks onto the
            // weapon itself.
            if (n == "WeaponAttach" || n == "Visual" || n == "Staff" || n == "Wand" || n == "SwordPrim") continue;
            string ln = n.ToLowerInvariant();
            // Left-side and finger names are filtered out before scoring.
            if (ln.Contains("left") || ln.Contains(" l ") || ln.EndsWith(".l") ||
                ln.Contains("_l_") || ln.EndsWith("_l") || ln.Contains("hand.l") ||
                ln.Contains("hand_l") || ln.Contains("lhand"))
                continue;
            if (ln.Contains("finger") || ln.Contains("thumb") || ln.Contains("toe") ||
                ln.Contains("index") || ln.Contains("middle") || ln.Contains("ring") ||
                ln.Contains("pinky"))
                continue;

            // The highest score wins, and ties keep the first one found. For example,
            // "mixamorig:RightHand" lowercases to contain both mixamorig and righthand, so it
            // scores 98.
            int score = 0;
            if (ln == "righthand" || ln == "hand_r" || ln == "hand.r" || ln == "hand right")
                score = 100;
            else if (ln.Contains("mixamorig") && ln.Contains("righthand"))
                score = 98;
            else if (ln.Contains("righthand") || ln.Contains("right_hand") || ln.Contains("hand_r"))
                score = 95;
            else if (ln.Contains("right") && ln.Contains("hand"))
                score = 90;
            else if (ln.Contains("hand.r") || (ln.EndsWith(".r") && ln.Contains("hand")))
                score = 88;
            else if (ln.Contains("weapon_r") || ln.Contains("wp_r") || ln == "weaponright")
                score = 80;

            if (score > bestScore)
            {
                bestScore = score;
                best = t;
            }
        }
        // Every matching pattern scores at least 80, so a transform only counts if one of the
        // listed patterns matched.
        return bestScore >= 80 ? best : null;
    }

    private static Transform FindBackBoneByName(Transform root)
    {
        Transform best = null;
        int bestScore = 0;
        foreach (Transform t in root.GetComponentsInChildren<Transform>(true))
        {
            if (t == null) continue;
            string ln = t.name.ToLowerInvariant();
            int score = 0;
            // For example, "Spine2" scores 100, "Chest" scores 80 and a mesh named "Body" scores
            // 50; the strict greater-than keeps the first of equal scores.
            if (ln.Contains("upperchest") || ln.Contains("upper_chest") || ln.Contains("spine2"))
                score = 100;
            else if (ln.Contains("chest") || ln.Contains("spine1") || ln.Contains("spine_01"))
                score = 80;
            else if (ln.Contains("spine") || ln.Contains("torso") || ln.Contains("body"))
                score = 50;
            if (score > bestScore)
            {
                bestScore = score;
                best = t;
            }
        }
        return bestScore >= 50 ? best : null;
    }

    /// <summary>
    /// Scales imported props so the longest side of their combined renderer bounds becomes 1.55 for
    /// staves or 1.35 otherwise, clamped to 0.35–2.2. For example, a 2.7-unit sword gives 1.35 /
    /// 2.7 = 0.5. With no renderers the prop is halved; bounds under 0.01 leave the scale at 1.
    /// </summary>
    private void NormalizeImportedScale()
    {
        if (!_importedMesh || _prop == null) return;
        Renderer[] rens = _prop.GetComponentsInChildren<Renderer>();
        if (rens.Length == 0) { _prop.localScale = Vector3.one * 0.5f; return; }

        Bounds b = rens[0].bounds;
        for (int i = 1; i < rens.Length; i++)
            b.Encapsulate(rens[i].bounds);

        float len = Mathf.Max(b.size.x, Mathf.Max(b.size.y, b.size.z));
        float targetLen = _kind == WeaponKind.Staff ? 1.55f : 1.35f;
        float scale = len > 0.01f ? targetLen / len : 1f;
        scale = Mathf.Clamp(scale, 0.35f, 2.2f);
        _prop.localScale = Vector3.one * scale;
    }

    /// <summary>
    /// Sword parts are stacked along local Y, with the origin between the guard and the hilt, so
    /// the root's grip point lands there.
    /// </summary>
    private static GameObject BuildPrimitiveProp(ItemDef item)
    {
        switch (item.weaponKind)
        {
            case WeaponKind.Sword:
            {
                GameObject sw = new GameObject("SwordPrim");
                GameObject blade = GameObject.CreatePrimitive(PrimitiveType.Cube);
                blade.name = "Blade";
                blade.transform.SetParent(sw.transform, false);
                blade.transform.localPosition = new Vector3(0f, 0.55f, 0f);
                blade.transform.localScale = new Vector3(0.08f, 1.05f, 0.035f);
                Object.Destroy(blade.GetComponent<Collider>());
                GameObject guard = GameObject.CreatePrimitive(PrimitiveType.Cube);
                guard.name = "Guard";
                guard.transform.SetParent(sw.transform, false);
                guard.transform.localPosition = new Vector3(0f, 0.08f, 0f);
                guard.transform.localScale = new Vector3(0.32f, 0.05f, 0.08f);
                Object.Destroy(guard.GetComponent<Collider>());
                GameObject hilt = GameObject.CreatePrimitive(PrimitiveType.Cube);
                hilt.name = "Hilt";
                hilt.transform.SetParent(sw.transform, false);
                hilt.transform.localPosition = new Vector3(0f, -0.08f, 0f);
                hilt.transform.localScale = new Vector3(0.06f, 0.22f, 0.06f);
                Object.Destroy(hilt.GetComponent<Collider>());
                GameObject pommel = GameObject.CreatePrimitive(PrimitiveType.Sphere);
                pommel.name = "Pommel";
                pommel.transform.SetParent(sw.transform, false);
                pommel.transform.localPosition = new Vector3(0f, -0.2f, 0f);
                pommel.transform.localScale = Vector3.one * 0.09f;
                Object.Destroy(pommel.GetComponent<Collider>());
                return sw;
            }
            case WeaponKind.Staff:
            {
                GameObject st = GameObject.CreatePrimitive(PrimitiveType.Cylinder);
                st.name = "Staff";
                // A cylinder primitive is 2 units tall, so a Y scale of 0.7 gives a 1.4-unit staff
                // centred on its origin; the wand's 0.2 gives 0.4 units.
                st.transform.localScale = new Vector3(0.032f, 0.7f, 0.032f);
                Object.Destroy(st.GetComponent<Collider>());
                return st;
            }
            default:
            {
                GameObject wd = GameObject.CreatePrimitive(PrimitiveType.Cylinder);
                wd.name = "Wand";
                wd.transform.localScale = new Vector3(0.024f, 0.2f, 0.024f);
                Object.Destroy(wd.GetComponent<Collider>());
                return wd;
            }
        }
    }

    /// <summary>
    /// Three cases: an unattached root uses fixed offsets per kind, an imported sword on a bone
    /// uses its own offset, and everything else takes the grip's prop values.
    /// </summary>
    private void ApplyRestPose(WeaponKind kind, bool imported)
    {
        GripPose grip = GripFor(kind);

        if (!_attachedToBone)
        {
            _restLocalPos = Vector3.zero;
            _restLocalRot = kind == WeaponKind.Sword
                ? Quaternion.Euler(0f, 0f, -25f)
                : Quaternion.Euler(5f, 0f, 5f);
            if (kind == WeaponKind.Staff)
                _restLocalPos = new Vector3(0f, 0.45f, 0f);
            else if (kind == WeaponKind.Wand)
                _restLocalPos = new Vector3(0f, 0.1f, 0f);
        }
        else if (imported && kind == WeaponKind.Sword)
        {
            _restLocalPos = new Vector3(0f, 0.08f, 0.01f);
            _restLocalRot = Quaternion.Euler(-5f, 0f, 0f);
        }
        else
        {
            _restLocalPos = grip.propLocalPos;
            _restLocalRot = Quaternion.Euler(grip.propLocalEuler);
        }

        _prop.localPosition = _restLocalPos;
        _prop.localRotation = _restLocalRot;
    }

    /// <summary>
    /// An imported sword on the back uses a small fixed lift; other props take the sheathe pose's
    /// prop values.
    /// </summary>
    private void ApplySheathePose(WeaponKind kind, bool imported)
    {
        GripPose pose = SheatheFor(kind);

        if (imported && kind == WeaponKind.Sword)
        {
            _restLocalPos = new Vector3(0f, 0.08f, 0f);
            _restLocalRot = Quaternion.identity;
        }
        else
        {
            _restLocalPos = pose.propLocalPos;
            _restLocalRot = Quaternion.Euler(pose.propLocalEuler);
        }

        _prop.localPosition = _restLocalPos;
        _prop.localRotation = _restLocalRot;
    }
}
