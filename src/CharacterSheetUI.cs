/*
 * Shows the player's character window while in the hub, with a paper-doll of equipment slots, a
 * scrolling bag grid, a 3D preview and item tooltips. Update owns the I-key toggle, closes the
 * window outside the hub, and finishes drags when the left button is released. OnGUI redraws
 * everything on each pass and rebuilds the slot rectangles that Update hit-tests. A drag starts
 * when a bag cell is clicked in DrawBag and is stored in the shared drag fields. It ends in a slot
 * click, a release over a slot, closing the window or leaving the hub, and every path clears it
 * through ClearDrag.
 */
using System.Collections.Generic;

using FishNet;

using UnityEngine;

using UnityEngine.InputSystem;



/// <summary>

/// Character window with paper-doll and bag grid for equipment.

/// </summary>

public class CharacterSheetUI : MonoBehaviour

{

	public bool IsOpen => _open;



	/// <summary>
	/// Size in pixels of each square equipment slot; one column step is SlotSize + SlotGap = 47.
	/// </summary>
	private const float SlotSize = 42f;

	private const float SlotGap = 5f;



	private bool _open;

	private Equipment _equipment;

	private Vector2 _bagScroll;



	private PaperdollPreview _doll;

	/// <summary>
	/// Bag index of the item being dragged; -1 means no drag is in progress, and every drag check
	/// tests this first.
	/// </summary>
	private int _dragBagIndex = -1;

	private ItemDef _dragItem;

	/// <summary>
	/// Mouse position in IMGUI coordinates (origin top-left), refreshed while dragging so the ghost
	/// label can follow the cursor.
	/// </summary>
	private Vector2 _dragGuiPos;

	/// <summary>
	/// Screen-space rectangle of each equipment slot from the latest OnGUI pass; TryCompleteDrop
	/// hit-tests against these, so they must be rebuilt before a release can land.
	/// </summary>
	private readonly Dictionary<EquipSlot, Rect> _slotRects = new Dictionary<EquipSlot, Rect>();

	/// <summary>
	/// Set when a slot click equips the dragged item, so DrawDragGhost skips the ghost for the rest
	/// of that OnGUI pass.
	/// </summary>
	private bool _dropHandledThisFrame;

	/// <summary>
	/// Item under the cursor, collected while slots and cells are drawn and shown as a tooltip at
	/// the end of OnGUI.
	/// </summary>
	private ItemDef _hoverItem;



	public void ToggleOpen()

	{

		SetOpen(!_open);

	}



	/// <summary>
	/// Closing also cancels any drag and hides the 3D preview, so no stale drag survives into the
	/// next opening.
	/// </summary>
	public void SetOpen(bool on)

	{

		_open = on;

		if (!_open)

		{

			ClearDrag();

			_doll?.Hide();

		}

	}



	private void Awake()

	{

		_equipment = GetComponent<Equipment>();

	}



	private void OnDisable()

	{

		if (_doll != null)

		{

			_doll.Hide();

		}

	}



	private void Update()

	{

		var session = GameSession.Instance;

		// A session that exists but is not in the hub forces the window shut; with no session at
		// all the window still works.
		if (session != null && !session.IsInHub)

		{

			if (_open)

			{

				_open = false;

				_doll?.Hide();

			}

			ClearDrag();

			return;

		}



		if (OptionsMenu.Instance != null && OptionsMenu.Instance.IsListening)

		{

			return;

		}



		var kb = Keyboard.current;

		if (kb != null && kb.iKey.wasPressedThisFrame && !kb.leftCtrlKey.isPressed && !kb.rightCtrlKey.isPressed)

		{

			_open = !_open;

			if (!_open)

			{

				ClearDrag();

				_doll?.Hide();

			}

		}



		if (!_open || _dragBagIndex < 0)

		{

			return;

		}



		var mouse = Mouse.current;

		if (mouse == null)

		{

			return;

		}



		// Input System positions have a bottom-left origin, while IMGUI uses top-left, so y is
		// flipped: on a 1080-pixel screen, mouse y 1000 becomes GUI y 80.
		Vector2 mouseGui = new Vector2(mouse.position.ReadValue().x, Screen.height - mouse.position.ReadValue().y);

		_dragGuiPos = mouseGui;



		if (mouse.leftButton.wasReleasedThisFrame)

		{

			// Drops are resolved here on button release rather than in OnGUI, using the slot
			// rectangles from the most recent layout.
			TryCompleteDrop(mouseGui);

		}

	}



	/// <summary>
	/// Equips the dragged item into the first slot that contains the point, accepts the item type
	/// and reports success from TryEquipFromBagToSlot. Slot order follows dictionary enumeration.
	/// Either way the drag ends.
	/// </summary>
	private void TryCompleteDrop(Vector2 guiPos)

	{

		if (_dragBagIndex < 0 || _dragItem == null || _equipment == null)

		{

			ClearDrag();

			return;

		}



		foreach (var kvp in _slotRects)

		{

			if (!kvp.Value.Contains(guiPos))

			{

				continue;

			}



			if (!Equipment.FitsSlot(_dragItem, kvp.Key))

			{

				continue;

			}



			if (_equipment.TryEquipFromBagToSlot(_dragBagIndex, kvp.Key))

			{

				ClearDrag();

				return;

			}

		}



		// Dropped outside any valid slot — cancel the drag

		ClearDrag();

	}



	private void ClearDrag()

	{

		_dragBagIndex = -1;

		_dragItem = null;

	}



	private void OnGUI()

	{

		var session = GameSession.Instance;

		if (session != null && !session.IsInHub)

		{

			return;

		}



		// This button and the rating line are drawn in the hub even while the window is closed.
		if (GUI.Button(new Rect(12f, 12f, 110f, 32f), "Character (I)"))

		{

			_open = !_open;

		}



		// Rating and gold fall back to 0 when there is no session or the roster has no entry for
		// the active character.
		var stats = session != null ? CharacterRoster.Find(session.ActiveCharacterId) : null;

		int elo = stats != null ? stats.elo : 0;

		int gold = stats != null ? stats.gold : 0;

		GuiUtil.LabelOutlined(new Rect(130f, 12f, 280f, 32f), $"2v2 Rating: {elo}   Gold: {gold}", 15,

			TextAnchor.MiddleLeft, new Color(1f, 0.9f, 0.45f), Color.black);



		if (!_open)

		{

			_doll?.Hide();

			return;

		}



		if (_equipment == null)

		{

			_equipment = GetComponent<Equipment>();

		}



		// Per-pass state is reset before drawing, because OnGUI runs several times per frame
		// (layout, repaint, input) and each pass re-registers slots and hover.
		_dropHandledThisFrame = false;

		_slotRects.Clear();

		_hoverItem = null;



		float width = 760f;

		float height = 540f;

		// Centres the panel: on a 1920x1080 screen the 760x540 panel starts at (580, 270).
		var panel = new Rect((Screen.width - width) * 0.5f, (Screen.height - height) * 0.5f, width, height);

		GuiUtil.DrawRect(panel, new Color(0.05f, 0.05f, 0.08f, 0.95f));

		GuiUtil.DrawRect(new Rect(panel.x, panel.y, panel.width, 4f), new Color(0.95f, 0.8f, 0.3f));



		string classLine = "Character";

		var loadout = GetComponent<ClassLoadout>();

		if (loadout != null)

		{

			classLine += " — " + PlayerClassInfo.DisplayName(loadout.CurrentClass);

		}



		GuiUtil.LabelOutlined(new Rect(panel.x, panel.y + 10f, panel.width, 28f), classLine, 22, TextAnchor.MiddleCenter,

			new Color(1f, 0.92f, 0.55f), Color.black);



		GuiUtil.LabelOutlined(new Rect(panel.x + 20f, panel.y + 40f, panel.width - 40f, 18f),

			$"Rating {elo}  ·  Gold {gold}  ·  Hover gear for stats  ·  Drag / right-click to equip",

			12, TextAnchor.MiddleCenter, new Color(0.8f, 0.84f, 0.92f), Color.black);



		if (GUI.Button(new Rect(panel.xMax - 90f, panel.y + 10f, 70f, 26f), "Close"))

		{

			_open = false;

			ClearDrag();

			_doll?.Hide();

		}



		var dollRect = new Rect(panel.x + 16f, panel.y + 66f, 380f, 450f);

		var bagRect = new Rect(panel.x + 410f, panel.y + 66f, 330f, 450f);



		DrawPaperDoll(dollRect);

		DrawBag(bagRect);

		// The ghost is drawn after the doll and bag, so it appears on top of them.
		DrawDragGhost();



		// Tooltips are suppressed while dragging, so they don't cover the ghost.
		if (_hoverItem != null && _dragBagIndex < 0)

		{

			ItemTooltip.DrawNearMouse(_hoverItem);

		}

	}



	/// <summary>
	/// Lays out five slots down each side, the preview between them, and a centred weapon row
	/// below, followed by a two-line weapon summary.
	/// </summary>
	private void DrawPaperDoll(Rect area)

	{

		GuiUtil.DrawRect(area, new Color(0.1f, 0.1f, 0.14f, 0.95f));

		GuiUtil.LabelOutlined(new Rect(area.x, area.y + 4f, area.width, 20f), "Equipment", 15, TextAnchor.MiddleCenter,

			Color.white, Color.black);



		float leftCol = area.x + 12f;

		float rightCol = area.xMax - 12f - SlotSize;

		float baseTop = area.y + 30f;



		float y = baseTop;

		DrawEquipSlot(leftCol, y, EquipSlot.Head, "Head"); y += SlotSize + SlotGap;

		DrawEquipSlot(leftCol, y, EquipSlot.Neck, "Neck"); y += SlotSize + SlotGap;

		DrawEquipSlot(leftCol, y, EquipSlot.Chest, "Chest"); y += SlotSize + SlotGap;

		DrawEquipSlot(leftCol, y, EquipSlot.Legs, "Legs"); y += SlotSize + SlotGap;

		DrawEquipSlot(leftCol, y, EquipSlot.Feet, "Feet");



		y = baseTop;

		DrawEquipSlot(rightCol, y, EquipSlot.Hands, "Hands"); y += SlotSize + SlotGap;

		DrawEquipSlot(rightCol, y, EquipSlot.Ring1, "Ring"); y += SlotSize + SlotGap;

		DrawEquipSlot(rightCol, y, EquipSlot.Ring2, "Ring"); y += SlotSize + SlotGap;

		DrawEquipSlot(rightCol, y, EquipSlot.Trinket1, "Trinket"); y += SlotSize + SlotGap;

		DrawEquipSlot(rightCol, y, EquipSlot.Trinket2, "Trinket");



		var silRect = new Rect(area.x + 70f, baseTop, area.width - 140f, 250f);

		GuiUtil.DrawRect(silRect, new Color(0.06f, 0.07f, 0.1f, 0.95f));



		DrawDollTexture(silRect);



		float bottomRowY = baseTop + 268f;

		// Width of the three-slot weapon row: 3*42 + 2*5 = 136. In the 380-wide area this starts
		// the row 122 pixels in.
		float bottomRowW = SlotSize * 3f + SlotGap * 2f;

		float bottomLeft = area.x + (area.width - bottomRowW) * 0.5f;

		DrawEquipSlot(bottomLeft, bottomRowY, EquipSlot.MainHand, "Main");

		DrawEquipSlot(bottomLeft + SlotSize + SlotGap, bottomRowY, EquipSlot.OffHand, "Off");

		DrawEquipSlot(bottomLeft + 2f * (SlotSize + SlotGap), bottomRowY, EquipSlot.Wand, "Wand");



		float summaryY = bottomRowY + SlotSize + 10f;

		ItemDef wand = _equipment != null ? _equipment.EquippedWand : null;

		ItemDef main = _equipment != null ? _equipment.MainHand : null;

		string lineWand = wand != null ? $"Wand: {wand.displayName}  {wand.DamageLabel()}  {wand.swingSeconds:0.0}s" : "Wand: — empty —";

		string lineMain = main != null ? $"Main: {main.displayName}  {main.DamageLabel()}  {main.swingSeconds:0.0}s" : "Main: — empty —";

		GuiUtil.LabelOutlined(new Rect(area.x + 12f, summaryY, area.width - 24f, 50f), lineWand + "\n" + lineMain, 12,

			TextAnchor.UpperLeft, new Color(0.92f, 0.9f, 0.75f), Color.black);

	}



	private void DrawDollTexture(Rect sil)

	{

		// Ensure is used here instead of Instance, so the race and class are read from a session
		// returned by that call. A ClassLoadout on the same object overrides the class.
		var session = GameSession.Ensure();

		RaceId race = session.Race;

		PlayerClass cls = session.SelectedClass;

		var loadout = GetComponent<ClassLoadout>();

		if (loadout != null)

		{

			cls = loadout.CurrentClass;

		}



		// The preview component is created lazily on this GameObject the first time the doll is
		// drawn, and reused afterwards.
		if (_doll == null)

		{

			_doll = gameObject.GetComponent<PaperdollPreview>();

			if (_doll == null)

			{

				_doll = gameObject.AddComponent<PaperdollPreview>();

			}

		}



		// Show is called on every draw pass while the window is open; closing or disabling the
		// window hides it again.
		_doll.Show(race, cls);



		RenderTexture tex = _doll.Texture;

		if (tex != null)

		{

			// Flip vertically — RenderTexture UV origin is bottom-left in IMGUI

			GUI.DrawTextureWithTexCoords(sil, tex, new Rect(0f, 1f, 1f, -1f));

		}

		else

		{

			GuiUtil.LabelOutlined(sil, "Loading model…", 13, TextAnchor.MiddleCenter,

				new Color(0.45f, 0.5f, 0.58f), Color.black);

		}

	}



	/// <summary>
	/// Draws one slot, records its rectangle for drop testing, and handles clicks on it. A
	/// right-click unequips to the bag. A left-click during a compatible drag equips immediately.
	/// </summary>
	private void DrawEquipSlot(float x, float y, EquipSlot slot, string label)

	{

		Rect r = new Rect(x, y, SlotSize, SlotSize);

		_slotRects[slot] = r;



		ItemDef item = _equipment != null ? _equipment.Get(slot) : null;

		bool dragActive = _dragBagIndex >= 0 && _dragItem != null;

		bool compatible = dragActive && Equipment.FitsSlot(_dragItem, slot);

		Event e = Event.current;

		bool hover = r.Contains(e.mousePosition);

		bool highlight = compatible && hover;



		if (hover && item != null)

		{

			_hoverItem = item;

		}



		Color border = item != null ? ItemDef.QualityColor(item.quality) : new Color(0.55f, 0.5f, 0.35f, 0.8f);

		// Green highlight takes priority over the filled/empty shades, and appears only when the
		// dragged item fits this slot and the cursor is over it.
		Color fill = highlight

			? new Color(0.22f, 0.5f, 0.28f, 0.95f)

			: item != null

				? new Color(0.18f, 0.2f, 0.28f, 0.95f)

				: new Color(0.12f, 0.12f, 0.16f, 0.95f);



		GuiUtil.DrawRect(r, fill);

		GuiUtil.DrawRect(new Rect(r.x, r.y, r.width, 2f), border);

		GuiUtil.DrawRect(new Rect(r.x, r.yMax - 2f, r.width, 2f), border);



		if (item != null)

		{

			GuiUtil.DrawRect(new Rect(r.x + 4f, r.y + 4f, r.width - 8f, r.height - 18f),

				new Color(item.tint.r, item.tint.g, item.tint.b, 0.85f));

			GuiUtil.LabelOutlined(new Rect(r.x, r.yMax - 16f, r.width, 14f), ShortName(item.displayName), 9,

				TextAnchor.MiddleCenter, Color.white, Color.black);

		}

		else

		{

			GuiUtil.LabelOutlined(r, label, 10, TextAnchor.MiddleCenter, new Color(0.45f, 0.48f, 0.55f), Color.black);

		}



		// Everything above runs on every event type; clicks are only acted on for MouseDown, and
		// e.Use stops later controls from also handling the click.
		if (e.type != EventType.MouseDown)

		{

			return;

		}



		if (hover && e.button == 1 && item != null)

		{

			_equipment.UnequipToBag(slot);

			e.Use();

			return;

		}



		if (hover && e.button == 0 && dragActive && compatible)

		{

			if (_equipment.TryEquipFromBagToSlot(_dragBagIndex, slot))

			{

				ClearDrag();

				_dropHandledThisFrame = true;

			}



			e.Use();

		}

	}



	/// <summary>
	/// Fits names into a slot label: names up to 7 characters are kept, longer ones are cut to 6
	/// plus an ellipsis, so "Longsword" becomes "Longsw…".
	/// </summary>
	private static string ShortName(string name)

	{

		if (string.IsNullOrEmpty(name))

		{

			return "";

		}



		if (name.Length > 7)

		{

			return name.Substring(0, 6) + "…";

		}



		return name;

	}



	/// <summary>
	/// Draws a fixed 4x4 grid inside a scroll view, so only bag entries 0 to 15 appear. A
	/// left-click on a filled cell starts a drag, and a right-click equips the item directly.
	/// </summary>
	private void DrawBag(Rect area)

	{

		GuiUtil.DrawRect(area, new Color(0.1f, 0.1f, 0.14f, 0.95f));

		GuiUtil.LabelOutlined(new Rect(area.x, area.y + 4f, area.width, 20f), "Bags", 15, TextAnchor.MiddleCenter,

			Color.white, Color.black);



		if (_equipment == null)

		{

			return;

		}



		const int cols = 4;

		const int rows = 4;

		const float slotW = 52f;

		const float slotH = 52f;

		const float gap = 4f;



		var viewport = new Rect(area.x + 10f, area.y + 30f, area.width - 20f, area.height - SlotSize);

		// Content height is rows times row pitch: ceil(16/4) = 4 rows of 56 pixels, so 224.
		var content = new Rect(0f, 0f, viewport.width - 18f, Mathf.CeilToInt(cols * rows / (float) cols) * (slotH + gap));



		_bagScroll = GUI.BeginScrollView(viewport, _bagScroll, content);



		Event e = Event.current;

		for (int i = 0; i < cols * rows; i++)

		{

			int col = i % cols;

			int row = i / cols;

			// Cell rectangles are relative to the scroll view, so they are not stored for Update's
			// screen-space drop test.
			Rect r = new Rect(col * (slotW + gap), row * (slotH + gap), slotW, slotH);



			ItemDef item = i < _equipment.Bag.Count ? _equipment.Bag[i] : null;

			Color fill = item != null ? new Color(0.16f, 0.18f, 0.24f, 0.95f) : new Color(0.1f, 0.1f, 0.13f, 0.85f);

			if (_dragBagIndex == i)

			{

				fill = new Color(0.3f, 0.35f, 0.2f, 0.95f);

			}



			GuiUtil.DrawRect(r, fill);



			if (item != null)

			{

				GuiUtil.DrawRect(new Rect(r.x + 6f, r.y + 4f, r.width - 12f, 22f),

					new Color(item.tint.r, item.tint.g, item.tint.b, 0.9f));

				GuiUtil.DrawRect(new Rect(r.x + 2f, r.y + 2f, r.width - 4f, 2f), ItemDef.QualityColor(item.quality));

				GuiUtil.LabelOutlined(new Rect(r.x + 2f, r.y + 26f, r.width - 4f, 24f), item.displayName, 10,

					TextAnchor.UpperCenter, Color.white, Color.black);

				if (r.Contains(e.mousePosition))

				{

					_hoverItem = item;

				}

			}

			else

			{

				// Empty cells show their 1-based position instead of an item.
				GuiUtil.LabelOutlined(r, (i + 1).ToString(), 11, TextAnchor.MiddleCenter,

					new Color(0.3f, 0.32f, 0.38f), Color.black);

			}



			if (item == null || e.type != EventType.MouseDown || !r.Contains(e.mousePosition))

			{

				continue;

			}



			if (e.button == 0)

			{

				// Records both the index and the item, so later checks can use the item even if
				// the bag changes.
				_dragBagIndex = i;

				_dragItem = item;

				Mouse m = Mouse.current;

				if (m != null)

				{

					Vector2 raw = m.position.ReadValue();

					_dragGuiPos = new Vector2(raw.x, Screen.height - raw.y);

				}



				e.Use();

			}

			else if (e.button == 1)

			{

				_equipment.EquipFromBag(i);

				e.Use();

			}

		}



		GUI.EndScrollView();

	}



	/// <summary>
	/// Draws a labelled box offset 10 pixels from the cursor while a drag is active. It re-reads
	/// the mouse so the box tracks the cursor even between Update calls.
	/// </summary>
	private void DrawDragGhost()

	{

		if (_dragBagIndex < 0 || _dragItem == null || _dropHandledThisFrame)

		{

			return;

		}



		var mouse = Mouse.current;

		if (mouse != null)

		{

			Vector2 raw = mouse.position.ReadValue();

			_dragGuiPos = new Vector2(raw.x, Screen.height - raw.y);

		}



		var ghost = new Rect(_dragGuiPos.x + 10f, _dragGuiPos.y + 10f, 150f, 28f);

		GuiUtil.DrawRect(ghost, new Color(0.12f, 0.16f, 0.28f, 0.95f));

		GuiUtil.DrawRect(new Rect(ghost.x, ghost.y, ghost.width, 2f), ItemDef.QualityColor(_dragItem.quality));

		GuiUtil.LabelOutlined(ghost, _dragItem.displayName, 12, TextAnchor.MiddleCenter, Color.white, Color.black);

	}

}
