using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.CompilerServices;
using System.Threading;
using UnityEngine;
using Xunit;

// Tests share the engine's static state (singletons, panels, input), so they run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace UIOverhaul.Tests
{
    /// <summary>
    /// Base of every test: an empty scene and a persistentDataPath of its own.
    /// </summary>
    public abstract class EngineTest : IDisposable
    {
        protected readonly string DataPath;

        protected EngineTest()
        {
            EngineHost.Init(Path.Combine(RepoRoot, "UIOverhaul"));
            EngineHost.PlayerDataPath = Path.Combine(RepoRoot, "stubs", "UnityPlayer", "Player_Data");
            EngineHost.Reset();
            DataPath = Path.Combine(Path.GetTempPath(), "uio-test-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(DataPath);
            EngineHost.SetPersistentDataPath(DataPath);
        }

        public virtual void Dispose()
        {
            EngineHost.Reset();
            try { Directory.Delete(DataPath, true); } catch (IOException) { }
        }

        /// <summary>The checkout's root, found from this source file's own path.</summary>
        protected static string RepoRoot => FindRoot();

        private static string FindRoot([CallerFilePath] string source = "")
        {
            return Path.GetFullPath(Path.Combine(Path.GetDirectoryName(source), "..", ".."));
        }

        /// <summary>Frames paced by the real clock, for downloads and timed coroutines; false on time-out.</summary>
        protected static bool RunUntil(Func<bool> condition, float timeoutSeconds = 10f)
        {
            var clock = Stopwatch.StartNew();
            double last = 0;
            while (!condition())
            {
                if (clock.Elapsed.TotalSeconds >= timeoutSeconds) return false;
                Thread.Sleep(5);
                double now = clock.Elapsed.TotalSeconds;
                EngineHost.Frame((float)(now - last));
                last = now;
            }
            return true;
        }

        /// <summary>A temporary file path inside this test's data folder.</summary>
        protected string TempFile(string name) => Path.Combine(DataPath, name);
    }
}
