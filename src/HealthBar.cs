using UnityEngine;

/// <summary>
/// A unit's HP bar drawn above it (IMGUI). Disabling the component hides it.
/// </summary>
public class HealthBar : MonoBehaviour
{
    [SerializeField] private float heightOffset = 2.25f;
    [SerializeField] private float width = 70f;
    [SerializeField] private float height = 7f;

    private Health _health;

    private void OnGUI()
    {
        if (_health == null)
            _health = GetComponent<Health>();
        if (_health == null || Camera.main == null)
            return;
        Vector3 sp = Camera.main.WorldToScreenPoint(transform.position + Vector3.up * heightOffset);
        // Points behind or almost on the camera plane would project mirrored, so they are skipped.
        if (sp.z < 0.1f)
            return;
        // GUI y runs from the top, screen y from the bottom; the bar is centred on the point.
        var r = new Rect(sp.x - width * 0.5f, Screen.height - sp.y - height * 0.5f, width, height);
        GuiUtil.DrawRect(new Rect(r.x - 1f, r.y - 1f, r.width + 2f, r.height + 2f), new Color(0f, 0f, 0f, 0.75f));
        GuiUtil.DrawRect(new Rect(r.x, r.y, r.width * _health.Normalized, r.height), new Color(0.2f, 0.78f, 0.28f));
    }
}
