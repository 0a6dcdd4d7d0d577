/*
 * Draws a class and race mannequin into a 512-pixel render texture for a selection UI to show
 * through Texture, which stays null until the first Show. The first Show builds a stage that
 * survives scene loads, with two point lights, a camera that renders only into that texture, and a
 * spinning avatar. Later Show calls turn the stage and camera back on and rebuild the avatar only
 * when race or class has changed. Hide just disables them, and OnDestroy frees the texture and the
 * stage.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Renders the selected class+race mannequin into a RenderTexture for the select screen.
/// Sits off-origin on its own stage, lit by two lights, viewed through a dedicated camera.
/// </summary>
public class PaperdollPreview : MonoBehaviour
{
    const int RtSize = 512;
    /// <summary>
    /// The stage sits far below the origin, and the camera's 20-unit far clip keeps the view close
    /// to the stage.
    /// </summary>
    static readonly Vector3 StagePos = new Vector3(0f, -800f, 0f);

    Camera _cam;
    RenderTexture _rt;
    GameObject _stage;
    GameObject _avatar;
    UnitVisual _visual;
    RaceId _race;
    PlayerClass _class;
    bool _built;

    public RenderTexture Texture => _rt;

    public void Show(RaceId race, PlayerClass playerClass)
    {
        EnsureStage();
        _stage.SetActive(true);
        if (_cam != null) _cam.enabled = true;

        // The avatar is rebuilt only when race or class changes or the avatar was destroyed;
        // otherwise the re-enabled stage is all.
        if (_built && _race == race && _class == playerClass && _avatar != null)
        {
            return;
        }

        _race = race;
        _class = playerClass;
        RebuildAvatar();
        _built = true;
    }

    public void Hide()
    {
        if (_cam != null) _cam.enabled = false;
        if (_stage != null) _stage.SetActive(false);
    }

    void OnDestroy()
    {
        if (_rt != null)
        {
            // Release frees the texture's GPU memory, and Destroy then removes the texture object
            // itself.
            _rt.Release();
            Destroy(_rt);
            _rt = null;
        }
        // The stage is DontDestroyOnLoad, so it has to be destroyed here explicitly.
        if (_stage != null) Destroy(_stage);
    }

    void EnsureStage()
    {
        // The stage doubles as the built flag, and the texture is created along with it.
        if (_stage != null) return;

        _rt = new RenderTexture(RtSize, RtSize, 16, RenderTextureFormat.ARGB32);
        _rt.Create();

        _stage = new GameObject("PaperdollStage");
        DontDestroyOnLoad(_stage);
        _stage.transform.position = StagePos;

        var keyLight = new GameObject("DollLight");
        keyLight.transform.SetParent(_stage.transform, false);
        keyLight.transform.localPosition = new Vector3(0.8f, 2.2f, 1.4f);
        var key = keyLight.AddComponent<Light>();
        key.type = LightType.Point;
        key.range = 10f;
        key.intensity = 2.4f;
        key.color = new Color(1f, 0.95f, 0.88f);
        key.shadows = LightShadows.None;

        var fillLight = new GameObject("DollFill");
        fillLight.transform.SetParent(_stage.transform, false);
        fillLight.transform.localPosition = new Vector3(-1.2f, 1.4f, 0.6f);
        var fill = fillLight.AddComponent<Light>();
        fill.type = LightType.Point;
        fill.range = 8f;
        fill.intensity = 1.1f;
        fill.color = new Color(0.55f, 0.65f, 1f);
        fill.shadows = LightShadows.None;

        var camObj = new GameObject("DollCamera");
        camObj.transform.SetParent(_stage.transform, false);
        camObj.transform.localPosition = new Vector3(0f, 1.15f, 2.55f);
        // Yawing 180 degrees turns the camera toward local -Z, where the avatar stands at the
        // origin. The 8-degree pitch tilts it slightly down.
        camObj.transform.localRotation = Quaternion.Euler(8f, 180f, 0f);

        _cam = camObj.AddComponent<Camera>();
        _cam.clearFlags = CameraClearFlags.SolidColor;
        _cam.backgroundColor = new Color(0.07f, 0.08f, 0.11f, 1f);
        _cam.fieldOfView = 28f;
        _cam.nearClipPlane = 0.1f;
        _cam.farClipPlane = 20f;
        _cam.targetTexture = _rt;
        _cam.allowHDR = false;
        _cam.allowMSAA = false;
        // Depth -100 makes this camera render before the others. Because it has a target texture,
        // it never draws to the screen.
        _cam.depth = -100f;
    }

    void RebuildAvatar()
    {
        // Destroy is deferred, so the old avatar lasts until the end of the frame, next to the new
        // one.
        if (_avatar != null) Destroy(_avatar);

        _avatar = new GameObject("DollAvatar");
        _avatar.transform.SetParent(_stage.transform, false);
        _avatar.transform.localPosition = Vector3.zero;
        // The starting yaw of 20 matches the spinner's starting _yaw, so the first spinner update
        // causes no visible jump.
        _avatar.transform.localRotation = Quaternion.Euler(0f, 20f, 0f);

        _visual = _avatar.AddComponent<UnitVisual>();
        _visual.ApplyPreview(_race, _class);

        if (_avatar.GetComponent<PaperdollSpinner>() == null)
            _avatar.AddComponent<PaperdollSpinner>();
    }
}

/// <summary>Slow idle yaw on the paperdoll mannequin.</summary>
public class PaperdollSpinner : MonoBehaviour
{
    [SerializeField] float degPerSec = 18f;
    float _yaw = 20f;

    void Update()
    {
        // Unscaled time keeps it spinning when Time.timeScale is 0. At 18 degrees per second, one
        // full turn takes 20 seconds.
        _yaw += degPerSec * Time.unscaledDeltaTime;
        transform.localRotation = Quaternion.Euler(0f, _yaw, 0f);
    }
}
