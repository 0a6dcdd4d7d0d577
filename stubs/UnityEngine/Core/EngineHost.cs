// Stand-in for the Unity player's host side: boot, frames, quit. The Player program and the tests drive the game through it.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    /// <summary>Boots the engine, runs frames and loads scenes by Unity's rules.</summary>
    public static class EngineHost
    {
        /// <summary>Where Debug.Log lines go; standard output unless the host sets it.</summary>
        public static Action<string> LogSink = Console.WriteLine;

        /// <summary>Set by Application.Quit.</summary>
        public static bool QuitRequested { get; internal set; }

        /// <summary>Length of one frame when the host gives none (tests): 1/60 s.</summary>
        public const float DefaultFrameTime = 1f / 60f;

        internal static void WriteLog(string line) => LogSink?.Invoke(line);

        /// <summary>
        /// Starts the engine afresh: runs the game assembly's [RuntimeInitializeOnLoadMethod] methods around
        /// the load of the first scene, as the player does. sceneBuilder builds a scene by name and says
        /// whether it knows it.
        /// </summary>
        public static void Boot(Assembly gameAssembly, Func<string, bool> sceneBuilder, string firstScene)
        {
            Engine.Reset();
            QuitRequested = false;
            Engine.SceneBuilder = sceneBuilder;
            var methods = gameAssembly.GetTypes()
                .SelectMany(t => t.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic))
                .Select(m => (m, attr: m.GetCustomAttribute<RuntimeInitializeOnLoadMethodAttribute>()))
                .Where(x => x.attr != null && x.m.GetParameters().Length == 0)
                .ToList();
            RuntimeInitializeLoadType[] before =
            {
                RuntimeInitializeLoadType.SubsystemRegistration, RuntimeInitializeLoadType.AfterAssembliesLoaded,
                RuntimeInitializeLoadType.BeforeSplashScreen, RuntimeInitializeLoadType.BeforeSceneLoad
            };
            foreach (RuntimeInitializeLoadType phase in before)
                RunPhase(methods, phase);
            Engine.LoadSceneNow(firstScene, LoadSceneMode.Single);
            RunPhase(methods, RuntimeInitializeLoadType.AfterSceneLoad);
        }

        static void RunPhase(List<(MethodInfo m, RuntimeInitializeOnLoadMethodAttribute attr)> methods, RuntimeInitializeLoadType phase)
        {
            foreach (var (m, attr) in methods)
            {
                if (attr.loadType != phase)
                    continue;
                try
                {
                    m.Invoke(null, null);
                }
                catch (TargetInvocationException e)
                {
                    Debug.LogException(e.InnerException ?? e);
                }
            }
        }

        /// <summary>Runs one frame of the given length (unscaled seconds).</summary>
        public static void Frame(float deltaTime = DefaultFrameTime) => Engine.RunFrame(deltaTime);

        /// <summary>Runs count frames of the given length.</summary>
        public static void Frames(int count, float deltaTime = DefaultFrameTime)
        {
            for (int i = 0; i < count; i++)
                Engine.RunFrame(deltaTime);
        }

        /// <summary>Sends OnApplicationFocus to every running script.</summary>
        public static void Focus(bool focused) => Engine.SendToAll("OnApplicationFocus", focused);

        /// <summary>Quits as the player does: OnApplicationQuit to every running script, then saves PlayerPrefs.</summary>
        public static void Quit()
        {
            Engine.SendToAll("OnApplicationQuit", null);
            PlayerPrefs.Save();
            QuitRequested = true;
        }

        /// <summary>Destroys every object and forgets all engine state (a fresh player for the next boot).</summary>
        public static void Shutdown() => Engine.Reset();

        /// <summary>Drops PlayerPrefs held in memory so the next read comes from the saved file.</summary>
        public static void ReloadPlayerPrefs() => PlayerPrefs.Reload();

        public static string ActiveSceneName => Engine.ActiveScene.name;
    }
}
