// Stand-in for UnityEngine.Time: scaled and unscaled frame time.
using System.Diagnostics;

namespace UnityEngine
{
    /// <summary>Frame timing, advanced once per frame by the engine.</summary>
    public static class Time
    {
        static readonly Stopwatch _clock = Stopwatch.StartNew();
        static float _levelLoadTime;

        public static float time { get; private set; }
        public static float deltaTime { get; private set; }
        public static float unscaledTime { get; private set; }
        public static float unscaledDeltaTime { get; private set; }
        public static float timeScale { get; set; } = 1f;
        public static int frameCount { get; private set; }
        public static float maximumDeltaTime { get; set; } = 1f / 3f;
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static float timeSinceLevelLoad => time - _levelLoadTime;
        public static float realtimeSinceStartup => (float)_clock.Elapsed.TotalSeconds;

        internal static void Advance(float unscaledDelta)
        {
            // The clamp also applies to the unscaled values in this stub; Unity caps only the
            // scaled deltaTime with maximumDeltaTime.
            unscaledDelta = Mathf.Clamp(unscaledDelta, 0f, maximumDeltaTime);
            unscaledDeltaTime = unscaledDelta;
            unscaledTime += unscaledDelta;
            deltaTime = unscaledDelta * timeScale;
            time += deltaTime;
            frameCount++;
        }

        internal static void LevelLoaded() => _levelLoadTime = time;

        internal static void Reset()
        {
            time = deltaTime = unscaledTime = unscaledDeltaTime = 0f;
            _levelLoadTime = 0f;
            timeScale = 1f;
            frameCount = 0;
        }
    }
}
