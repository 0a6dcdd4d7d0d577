/*
 * Draws an auto-attack swing bar that fills from left to right, with a label showing the weapon
 * and the attack mode. Build creates a dark background, a filled image inset 4 px on each side,
 * and a stretched centred label. Tick is called repeatedly and reads the bound AutoAttack to set
 * the fill amount, colour and text. If none is bound, Tick searches for the local player's
 * AutoAttack, and it repeats that search on each call until one is found. Each Tick also sets the
 * AutoAttack's UseLegacySwingGui to false.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>Horizontal swing bar: wand = blue, melee = gold, with weapon + mode label.</summary>
public class HudAaSwingView : MonoBehaviour
{
    Text _label;
    Image _fill;
    Image _bg;
    AutoAttack _aa;

    public void Build()
    {
        RectTransform rt = GetComponent<RectTransform>();
        rt.sizeDelta = new Vector2(260f, 36f);

        HudUi.Image(rt, "Bg", new Color(0.08f, 0.07f, 0.06f, 0.85f), true);
        // The lookup is by child name, so it depends on HudUi.Image naming the child it creates
        // "Bg".
        _bg = transform.Find("Bg")?.GetComponent<Image>();

        RectTransform fillRoot = HudUi.Root(rt, "Fill");
        HudUi.Stretch(fillRoot);
        fillRoot.offsetMin = new Vector2(4f, 4f);
        fillRoot.offsetMax = new Vector2(-4f, -4f);
        _fill = fillRoot.gameObject.AddComponent<Image>();
        _fill.sprite = HudUi.WhiteSprite;
        // With Filled type and a left origin, a fillAmount of 0.5 shows the left half of the inset
        // area.
        _fill.type = Image.Type.Filled;
        _fill.fillMethod = Image.FillMethod.Horizontal;
        _fill.fillOrigin = (int)Image.OriginHorizontal.Left;
        _fill.color = new Color(1f, 0.82f, 0.2f, 0.95f);
        _fill.raycastTarget = false;

        _label = HudUi.Text(rt, "Label", "Attack OFF", 12, Color.white,
                            TextAnchor.MiddleCenter, false);
        _label.raycastTarget = false;
        HudUi.Stretch(_label.GetComponent<RectTransform>());
    }

    public void Bind(AutoAttack aa)
    {
        _aa = aa;
    }

    public void Tick()
    {
        if (_aa == null)
        {
            _aa = FindLocalAutoAttack();
        }

        // With no AutoAttack found, the bar shows "Attack" and stays empty, and the search runs
        // again on the next Tick.
        if (_aa == null)
        {
            if (_label != null) _label.text = "Attack";
            if (_fill != null) _fill.fillAmount = 0f;
            return;
        }

        _aa.UseLegacySwingGui = false;
        // A disabled auto-attack shows an empty bar whatever its swing progress is.
        float p = _aa.IsEnabled ? _aa.SwingProgress01 : 0f;
        if (_fill != null)
        {
            _fill.fillAmount = Mathf.Clamp01(p);
            // Wand mode is blue and Melee is gold; any other mode gets a dim, half-transparent
            // grey.
            _fill.color = _aa.CurrentMode == AutoAttack.Mode.Wand
                ? new Color(0.45f, 0.75f, 1f, 0.95f)
                : _aa.CurrentMode == AutoAttack.Mode.Melee
                    ? new Color(1f, 0.82f, 0.2f, 0.95f)
                    : new Color(0.35f, 0.35f, 0.38f, 0.7f);
        }

        if (_label != null)
        {
            ItemDef w = _aa.ActiveWeapon;
            string modeLabel = _aa.CurrentMode switch
            {
                AutoAttack.Mode.Wand  => "Wand Shoot",
                AutoAttack.Mode.Melee => "Attack",
                _                     => "AA OFF"
            };
            string weaponName = w != null ? w.displayName : "";
            // For example, a weapon named "Axe" in Melee mode gives "Axe — Attack"; with no
            // weapon, or an empty name, only the mode label is shown.
            _label.text = string.IsNullOrEmpty(weaponName)
                ? modeLabel
                : $"{weaponName} — {modeLabel}";
        }
    }

    static AutoAttack FindLocalAutoAttack()
    {
        // Inactive objects are skipped, and with sort mode None the order is unspecified, so with
        // several candidates the one returned is arbitrary. An AutoAttack on a non-owned network
        // player is rejected; otherwise it needs a PlayerMove or an owning
        // NetworkPlayerController.
        AutoAttack[] all = UnityEngine.Object.FindObjectsByType<AutoAttack>(
            FindObjectsInactive.Exclude, FindObjectsSortMode.None);
        for (int i = 0; i < all.Length; i++)
        {
            AutoAttack aa = all[i];
            if (aa == null) continue;
            NetworkPlayerController npc = aa.GetComponent<NetworkPlayerController>();
            if (npc != null && !npc.IsOwner) continue;
            if (aa.GetComponent<PlayerMove>() != null) return aa;
            if (npc != null && npc.IsOwner) return aa;
        }
        return null;
    }
}
