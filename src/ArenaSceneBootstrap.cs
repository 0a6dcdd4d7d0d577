/*
 * Runs once per load of the arena scene. If the session is not in the Arena instance, it redirects
 * to Hub (when in the world) or to character select, and stops. Otherwise it defaults the class to
 * DPS if none was chosen, unpauses, frees the cursor, and makes sure a camera exists. It then
 * destroys every existing PlayerMove object, forces the arena to exist, and runs the builder's
 * EnsureReady. The player is spawned last, at (0, 0, -10), so exactly one player appears after the
 * arena and its AI combatants are in place.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// Arena_2v2 only: validates the session, prepares the arena and spawns the player.
/// </summary>
public class ArenaSceneBootstrap : MonoBehaviour
{
    void Awake()
    {
        var session = GameSession.Ensure();
        if (session.CurrentInstance != InstanceType.Arena)
        {
            // Unpauses time before leaving the scene, so the scene being loaded does not start
            // paused.
            Time.timeScale = 1f;
            Debug.LogWarning("[Arena] Arena_2v2 opened without EnterArena — redirecting. " +
                             $"IsInWorld={session.IsInWorld} ClassChosen={session.ClassChosen}");
            if (session.IsInWorld)
            {
                session.ClearInstance();
                UnityEngine.SceneManagement.SceneManager.LoadScene("Hub", LoadSceneMode.Single);
            }
            else
            {
                SceneFlow.LoadCharacterSelect();
            }
            return;
        }
        if (!session.ClassChosen)
            session.SelectedClass = PlayerClass.Dps;

        Time.timeScale = 1f;
        Cursor.lockState = CursorLockMode.None;
        Cursor.visible = true;
        ArenaBootstrap.ResetFlag();

        EnsureCamera();

        // Removes any player already in the scene, so PlayerFactory.Create below leaves exactly
        // one.
        foreach (var p in FindObjectsByType<PlayerMove>(FindObjectsSortMode.None))
        {
            if (p != null)
                DestroyImmediate(p.gameObject);
        }

        ArenaBootstrap.ForceCreateArena();

        var builder = FindAnyObjectByType<ArenaBuilder>();
        if (builder != null)
            builder.EnsureReady();

        PlayerFactory.Create(new Vector3(0f, 0f, -10f), session.SelectedClass, arenaMode: true);
    }

    internal static void EnsureCamera()
    {
        // An existing main camera is reused and only gains a ThirdPersonCamera if it lacks one.
        if (Camera.main != null)
        {
            if (Camera.main.GetComponent<ThirdPersonCamera>() == null)
                Camera.main.gameObject.AddComponent<ThirdPersonCamera>();
            return;
        }
        // The MainCamera tag makes the new camera the one Camera.main returns.
        var camGo = new GameObject("Main Camera") { tag = "MainCamera" };
        camGo.AddComponent<Camera>();
        camGo.AddComponent<AudioListener>();
        camGo.AddComponent<ThirdPersonCamera>();
        camGo.transform.position = new Vector3(0f, 8f, -14f);
    }
}
