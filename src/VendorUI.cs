/*
 * Draws a centered gear-vendor panel with Unity's immediate-mode GUI on each OnGUI call while it
 * is open, listing the catalog's vendor stock in a scrolling list with a price button on each row.
 * Clicking an enabled button calls TryBuy, which rechecks gold and bag space, takes the price from
 * the active character's roster slot, saves the slot and adds a clone of the stock item to the
 * Equipment bag. Results appear as a short-lived status line. The panel closes itself whenever
 * there is no session or the session is not in the hub, so Open only has a visible effect while in
 * the hub.
 */
using UnityEngine;

/// <summary>
/// Hub gear vendor: browse vendor stock, buy into inventory bag (gold from CharacterSlotData).
/// </summary>
public class VendorUI : MonoBehaviour
{
    bool _open;
    Vector2 _scroll;
    string _status;
    float _statusUntil;

    public static VendorUI Instance { get; private set; }

    void Awake() => Instance = this;

    void OnDestroy()
    {
        // Clears the static only when this object is the registered one, so destroying a stale
        // duplicate leaves a newer instance in place.
        if (Instance == this) Instance = null;
    }

    public void Open()
    {
        _open = true;
        _status = null;
    }

    public void Close() => _open = false;
    public bool IsOpen => _open;

    void OnGUI()
    {
        if (!_open) return;
        var session = GameSession.Instance;
        if (session == null || !session.IsInHub)
        {
            _open = false;
            return;
        }

        var slot = CharacterRoster.Find(session.ActiveCharacterId);
        var equip = FindAnyObjectByType<Equipment>();
        // With no active slot, gold reads 0 and every buy button stays disabled.
        int gold = slot != null ? slot.gold : 0;

        const float panelW = 520f;
        const float panelH = 460f;
        var r = new Rect((Screen.width - panelW) * 0.5f, (Screen.height - panelH) * 0.5f, panelW, panelH);
        GuiUtil.DrawRect(r, new Color(0.05f, 0.06f, 0.09f, 0.96f));
        GuiUtil.DrawRect(new Rect(r.x, r.y, r.width, 4f), new Color(0.95f, 0.75f, 0.30f, 1f));
        GuiUtil.LabelOutlined(new Rect(r.x, r.y + 12f, r.width, 28f), "Gear Vendor", 22, TextAnchor.MiddleCenter,
            new Color(1f, 0.9f, 0.5f), Color.black);
        GuiUtil.LabelOutlined(new Rect(r.x, r.y + 42f, r.width, 20f),
            $"Your gold: {gold}  ·  Purchases go to your bag (open Character sheet)", 13, TextAnchor.MiddleCenter,
            new Color(0.85f, 0.88f, 0.95f), Color.black);

        if (GUI.Button(new Rect(r.xMax - 90f, r.y + 12f, 70f, 26f), "Close"))
            _open = false;

        var viewRect = new Rect(r.x + 16f, r.y + 70f, r.width - 32f, r.height - 110f);
        var stock = ItemCatalog.AllVendorStock();
        float rowH = 44f;
        // Each row takes rowH plus a 4 px gap, so 5 items give a content height of 5 × 48 = 240.
        var content = new Rect(0f, 0f, viewRect.width - 18f, stock.Count * (rowH + 4f));
        ItemDef hovered = null;
        _scroll = GUI.BeginScrollView(viewRect, _scroll, content);
        var e = Event.current;
        for (int i = 0; i < stock.Count; i++)
        {
            var proto = stock[i];
            float y = i * (rowH + 4f);
            var slotR = new Rect(0f, y, content.width, rowH);
            GuiUtil.DrawRect(slotR, new Color(0.12f, 0.13f, 0.18f, 0.95f));
            GuiUtil.DrawRect(new Rect(slotR.x, slotR.y, 3f, slotR.height), ItemDef.QualityColor(proto.quality));
            // Between BeginScrollView and EndScrollView the mouse position is in content
            // coordinates, the same space as slotR.
            if (slotR.Contains(e.mousePosition)) hovered = proto;

            GuiUtil.LabelOutlined(new Rect(8f, y + 4f, 220f, 20f), proto.displayName, 14, TextAnchor.MiddleLeft,
                ItemDef.QualityColor(proto.quality), Color.black);
            GuiUtil.LabelOutlined(new Rect(8f, y + 22f, 280f, 18f), $"{ItemDef.SlotLabel(proto.slot)}  ·  {proto.price}g",
                11, TextAnchor.MiddleLeft, new Color(0.7f, 0.75f, 0.85f), Color.black);

            string btnLabel = $"{proto.price}g";
            // Mirrors the checks in TryBuy, including the 16-item bag limit.
            bool can = slot != null && equip != null && gold >= proto.price && (equip.Bag.Count < 16);
            GUI.enabled = can;
            if (GUI.Button(new Rect(content.width - 100f, y + 6f, 90f, 32f), btnLabel))
                TryBuy(proto, slot, equip);
            // Reset so that controls drawn after the loop are not left disabled.
            GUI.enabled = true;
        }

        GUI.EndScrollView();
        // Drawn after EndScrollView so the tooltip is not clipped to the list area.
        if (hovered != null)
            ItemTooltip.DrawNearMouse(hovered);

        if (!string.IsNullOrEmpty(_status) && Time.unscaledTime <= _statusUntil)
            GuiUtil.LabelOutlined(new Rect(r.x, r.yMax - 36f, r.width, 24f), _status, 13, TextAnchor.MiddleCenter,
                new Color(0.95f, 0.9f, 0.5f), Color.black);
    }

    void TryBuy(ItemDef proto, CharacterSlotData slot, Equipment eq)
    {
        if (proto == null || slot == null || eq == null) return;
        if (slot.gold < proto.price) { Status("Not enough gold."); return; }
        if (eq.Bag.Count >= 16) { Status("Bag is full."); return; }
        slot.gold -= proto.price;
        CharacterRoster.UpdateSlot(slot);
        eq.TryAddToBag(ItemDef.Clone(proto), true);
        Status($"Bought {proto.displayName}.");
    }

    void Status(string msg)
    {
        _status = msg;
        // Uses unscaled time so the message still expires after 2.2 s while the time scale is
        // paused.
        _statusUntil = Time.unscaledTime + 2.2f;
    }
}
