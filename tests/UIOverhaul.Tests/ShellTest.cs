/*
 * Runs the program against a local loopback server and drives it through the UI and input layers,
 * one engine frame per step. Start must come first, since it serves the data folder, points the
 * resource urls at it and runs the assembly's initialize methods.
 */
using System.IO;
using Services;
using UIOverhaul.UI.Shell;
using UnityEngine;
using UnityEngine.UIElements;
using Xunit;

namespace UIOverhaul.Tests
{
    /// <summary>The program from its start, against the stand-in services on loopback, driven as the host drives it.</summary>
    public abstract class ShellTest : EngineTest
    {
        private StandInServer _server;

        /// <summary>
        /// The server field stays null when Start never ran.
        /// </summary>
        public override void Dispose() { base.Dispose(); _server?.Dispose(); }

        // The start; every base url a loopback server of the folder.
        protected void Start(string site = null)
        {
            _server = Loopback.Serve(site ?? Path.Combine(RepoRoot, "stubs", "Services", "data"), out string url);
            // All three base urls point at the one server, written into a resources file inside
            // this test's data folder.
            Loopback.UseResources(TempFile("res"), ("auth_base_url", url), ("catalog_base_url", url), ("update_base_url", url));
            EngineHost.RunInitializeMethods(typeof(AppShell).Assembly);
        }

        protected void SignIn()
        {
            Start();
            Click("login-email");
            UIDriver.Type("demo@example.com");
            Click("login-password");
            UIDriver.Type("playground");
            Click("Sign in");
            // Sign-in finishes over the server in later frames, so this waits up to ten seconds.
            Assert.True(RunUntil(() => AppShell.Instance.IsShellVisible));
        }

        protected static void Click(string nameOrText) => UIDriver.Click(UIDriver.Find(nameOrText));
        protected static bool Shown(string nameOrText) => UIDriver.Find(nameOrText) != null;

        // Host mouse on the viewport (screen pixels, bottom-left origin), one frame per step.
        protected static void Mouse(float x, float y, bool? button = null)
        {
            Input.SetMousePosition(new Vector3(x, y, 0f));
            UIDriver.PointerMove(new Vector2(x, y));
            if (button != null) Input.SetMouseButton(0, button.Value);
            EngineHost.Frame();
        }

        protected static void ClickAt(float x, float y) { Mouse(x, y, true); Mouse(x, y, false); }

        protected static void Key(KeyCode key, bool ctrl = false)
        {
            Input.SetKey(KeyCode.LeftControl, ctrl);
            Input.SetKey(key, true);
            UIDriver.SendKey(key);
            EngineHost.Frame();
            // Keys are released after the frame, so the next frame sees neither held.
            Input.SetKey(key, false);
            Input.SetKey(KeyCode.LeftControl, false);
        }
    }
}
