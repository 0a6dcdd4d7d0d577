/*
 * Draws a 64-pixel square icon in code from an accent color: a dark stone border, a tinted plinth
 * with a center glow, and a bright diamond ring. The result is wrapped in a sprite and cached by
 * ability id, so each id is drawn once.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>Procedural fantasy-style ability icon: stone plinth + class accent rune.</summary>
public static class AbilityIconFactory
{
    private static readonly Dictionary<string, Sprite> Cache = new();

    public static Sprite GetOrCreate(string id, string glyph, Color accent)
    {
        if (Cache.TryGetValue(id, out var sprite) && sprite != null) return sprite;

        const int n = 64;
        var tex = new Texture2D(n, n, TextureFormat.RGBA32, false) { filterMode = FilterMode.Bilinear, wrapMode = TextureWrapMode.Clamp };
        Color stone = new Color(0.12f, 0.11f, 0.10f, 1f);
        Color plinth = Color.Lerp(accent, new Color(0.18f, 0.17f, 0.16f), 0.35f);
        Color glow = Color.Lerp(accent, Color.white, 0.35f);

        for (int y = 0; y < n; y++)
        {
            for (int x = 0; x < n; x++)
            {
                float u = (x + 0.5f) / n;
                float v = (y + 0.5f) / n;
                // Stone border frame
                bool border = x < 2 || y < 2 || x >= n - 2 || y >= n - 2;
                bool inner = x >= 4 && y >= 4 && x < n - 4 && y < n - 4;
                Color c = border ? stone : plinth;
                if (inner)
                {
                    // Square vignette. At the center vig is 1 and the color moves 45% toward glow.
                    // At the first inner pixel the offset is about 0.43, times 1.6 gives 0.69,
                    // squared 0.47, so vig is about 0.53 and the blend about 24%.
                    float vig = 1f - Mathf.Pow(Mathf.Max(Mathf.Abs(u - 0.5f), Mathf.Abs(v - 0.5f)) * 1.6f, 2f);
                    c = Color.Lerp(plinth, glow, Mathf.Clamp01(vig) * 0.45f);
                }
                // Diamond rune in center
                float d = Mathf.Abs(u - 0.5f) + Mathf.Abs(v - 0.5f);
                // Pixels whose Manhattan distance from the center lies between 0.18 and 0.28 form
                // the diamond outline, blended 85% toward glow over the fill.
                if (d > 0.18f && d < 0.28f) c = Color.Lerp(c, glow, 0.85f);
                tex.SetPixel(x, y, c);
            }
        }
        // Uploads without mipmaps and releases the CPU copy, so the texture cannot be read back
        // afterwards.
        tex.Apply(false, true);
        var spr = Sprite.Create(tex, new Rect(0, 0, n, n), new Vector2(0.5f, 0.5f), 64f);
        spr.name = "AbilityIcon_" + id;
        Cache[id] = spr;
        return spr;
    }
}
