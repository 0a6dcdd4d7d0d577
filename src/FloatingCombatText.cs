/*
 * Shows short-lived damage and heal numbers that rise and fade above world positions. Show queues
 * an entry in a list owned by a single host object, which Ensure creates on first use and keeps
 * across scene loads. OnGUI then ages every entry each GUI pass, removes expired ones, and draws
 * the rest by projecting them through the main camera. All timing uses unscaled time, so the
 * popups keep moving when Time.timeScale changes.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>Floating combat numbers over targets.</summary>
public class FloatingCombatText : MonoBehaviour
{
    /// <summary>
    /// One queued popup. Entries are structs, so OnGUI reads copies and never changes stored ones.
    /// </summary>
    struct Entry
    {
        public Vector3 world;
        public string text;
        public Color color;
        public float birth;
        public float duration;
        public float rise;
        public float xJitter;
    }

    readonly List<Entry> _entries = new(32);
    static FloatingCombatText _instance;

    public static void Ensure()
    {
        if (_instance != null) return;
        var go = new GameObject("FloatingCombatText");
        DontDestroyOnLoad(go);
        _instance = go.AddComponent<FloatingCombatText>();
    }

    public static void Show(Vector3 worldPos, float amount, bool heal)
    {
        Ensure();
        // The "0" format rounds, so an amount below 0.5 would read "+0" or "-0" and is dropped
        // instead; Ensure has already run by then.
        if (amount < 0.5f)
            return;
        string t = heal ? $"+{amount:0}" : $"-{amount:0}";
        Color c = heal ? new Color(0.35f, 1f, 0.45f) : new Color(1f, 0.92f, 0.25f);
        // Damage of 30 or more turns orange. OnGUI picks the larger font by testing this colour (r
        // above 0.95, g below 0.7), so changing these colours also changes which numbers are drawn
        // big.
        if (!heal && amount >= 30f)
            c = new Color(1f, 0.55f, 0.15f);
        _instance._entries.Add(new Entry
        {
            world = worldPos + Vector3.up * 1.6f,
            text = t,
            color = c,
            birth = Time.unscaledTime,
            duration = 1.15f,
            rise = 1.35f,
            xJitter = Random.Range(-0.35f, 0.35f)
        });
    }

    void OnGUI()
    {
        if (_entries.Count == 0)
            return;
        var cam = Camera.main;
        if (cam == null)
            return;
        float now = Time.unscaledTime;
        // Iterating backwards lets RemoveAt drop an expired entry without skipping the one after
        // it.
        for (int i = _entries.Count - 1; i >= 0; i--)
        {
            var e = _entries[i];
            float age = now - e.birth;
            if (age >= e.duration)
            {
                _entries.RemoveAt(i);
                continue;
            }

            float u = age / e.duration;
            Vector3 wp = e.world + Vector3.up * (e.rise * u) + Vector3.right * e.xJitter;
            Vector3 sp = cam.WorldToScreenPoint(wp);
            // Points behind or very close to the camera are skipped but kept, and they still
            // expire by age.
            if (sp.z < 0.1f)
                continue;

            // Alpha fades in over the first 15% of life, holds at 1 until 55%, then falls to 0.
            // For example, u = 0.075 gives 0.5, and u = 0.775 gives 1 − 0.5 = 0.5.
            float alpha = u < 0.15f ? u / 0.15f : 1f - Mathf.InverseLerp(0.55f, 1f, u);
            bool big = e.text.StartsWith("-") &&
                       e.color.r > 0.95f && e.color.g < 0.7f;
            int fs = big ? 26 : 20;
            var c = e.color;
            c.a = alpha;
            var outline = new Color(0, 0, 0, alpha);
            // Screen points count y from the bottom but GUI rects count from the top, hence the
            // flip. The 120×40 box is centred on the point.
            var r = new Rect(sp.x - 60f, Screen.height - sp.y - 20f, 120f, 40f);
            GuiUtil.LabelOutlined(r, e.text, fs, TextAnchor.MiddleCenter, c, outline);
        }
    }
}
