/*
 * Keeps the three scene names and the static transitions between them. Each transition sets the
 * time scale back to 1 and works through the GameSession singleton before loading. Leaving for the
 * hub or character select clears the instance. LeaveArena also marks a forced hub respawn, and
 * EnterArena records the chosen class and begins an instance before loading.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>Central scene names and transitions.</summary>
public static class SceneFlow
{
    public const string CharacterSelectScene = "CharacterSelect";
    public const string HubScene = "Hub";
    public const string ArenaScene = "Arena_2v2";

    public static void LoadCharacterSelect()
    {
        Time.timeScale = 1f;
        // The cursor is unlocked and shown so the menu can be used with the mouse.
        Cursor.lockState = CursorLockMode.None;
        Cursor.visible = true;

        GameSession session = GameSession.Ensure();
        session.ClearInstance();

        SceneManager.LoadScene(CharacterSelectScene);
    }

    public static void LeaveArena()
    {
        Time.timeScale = 1f;
        Cursor.lockState = CursorLockMode.None;
        Cursor.visible = true;

        MatchScoreboardUI.Hide();

        GameSession session = GameSession.Ensure();
        session.ClearInstance();
        session.RefreshHubSpawnFromActiveCharacter();
        session.PendingHubForceRespawn = true;

        SceneManager.LoadScene(HubScene);
    }

    public static void LoadHub()
    {
        Time.timeScale = 1f;
        GameSession session = GameSession.Ensure();
        session.ClearInstance();
        session.RefreshHubSpawnFromActiveCharacter();
        SceneManager.LoadScene(HubScene);
        // SceneManager.LoadScene finishes on the next frame, so this call runs while the old scene
        // is still active.
        ArenaWorldJoin.EnterWorldMultiplayer();
    }

    public static void EnterArena(PlayerClass playerClass)
    {
        GameSession session = GameSession.Ensure();
        session.SelectedClass = playerClass;
        session.ClassChosen = true;
        session.BeginArenaInstance();
        Time.timeScale = 1f;
        SceneManager.LoadScene(ArenaScene);
    }

    /// <summary>
    /// These compare the active scene's name exactly against the constants.
    /// </summary>
    public static bool IsCharacterSelect =>
        SceneManager.GetActiveScene().name == CharacterSelectScene;

    public static bool IsHub => SceneManager.GetActiveScene().name == HubScene;
    public static bool IsArena => SceneManager.GetActiveScene().name == ArenaScene;
}
