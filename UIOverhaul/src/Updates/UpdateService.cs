/*
 * Checks a remote JSON manifest for a newer build and, when asked, downloads it, verifies it and
 * hands it to a separate updater before quitting. CheckForUpdate fetches version.json, compares
 * versions and answers through one of three callbacks, giving an UpdateInfo when an update
 * applies. BeginDownloadAndApply takes that UpdateInfo, saves the zip in the persistent Updates
 * folder, checks its SHA-256 and launches a copied Updater.exe with the zip, install folder,
 * process id and relaunch path. Progress and failures are shown through GlobalLoadingBar and
 * ErrorDialog.
 */
using System;
using System.Collections;
using System.Diagnostics;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json;
using UIOverhaul.Settings;
using UIOverhaul.UI;
using UnityEngine;
using UnityEngine.Networking;
using Debug = UnityEngine.Debug;

namespace UIOverhaul.Updates
{
    public class UpdateService : MonoBehaviour
    {
        private const string DefaultBaseUrl = "https://updates.example";
        private const string MainExeName    = "VELDETRO24001.exe";

        private static UpdateService _instance;
        public static UpdateService Instance
        {
            get
            {
                if (_instance == null)
                {
                    var go = new GameObject("[UpdateService]");
                    _instance = go.AddComponent<UpdateService>();
                }
                return _instance;
            }
        }

        private string _baseUrl;
        /// <summary>
        /// Read once from the update_base_url text resource, trimmed and cached; a missing or blank
        /// resource falls back to the built-in default.
        /// </summary>
        private string BaseUrl
        {
            get
            {
                if (_baseUrl == null)
                {
                    var asset = Resources.Load<TextAsset>("update_base_url");
                    _baseUrl = asset != null && !string.IsNullOrWhiteSpace(asset.text)
                        ? asset.text.Trim()
                        : DefaultBaseUrl;
                }
                return _baseUrl;
            }
        }

        private void Awake()
        {
            if (_instance != null && _instance != this)
            {
                Destroy(gameObject);
                return;
            }
            _instance = this;
        }

        [Serializable]
        public class PlatformManifest
        {
            public string version;
            public string url;
            public string notes;
            public bool   mandatory;
            public string sha256;
            public string minVersion;
        }

        public class RemoteManifest
        {
            [JsonProperty("win")] public PlatformManifest Win;
            [JsonProperty("mac")] public PlatformManifest Mac;
        }

        public void CheckForUpdate(Action<UpdateInfo> onUpdate, Action onUpToDate = null, Action<string> onError = null)
        {
            StartCoroutine(CheckCoroutine(onUpdate, onUpToDate, onError));
        }

        private IEnumerator CheckCoroutine(Action<UpdateInfo> onUpdate, Action onUpToDate, Action<string> onError)
        {
            // Trimming the trailing slash avoids a double slash, and the tick count makes each
            // manifest URL unique so that no cached copy is returned.
            var baseUrl = BaseUrl.TrimEnd('/');
            string manifestUrl = baseUrl + "/version.json?t=" + DateTime.UtcNow.Ticks;

            using (var req = UnityWebRequest.Get(manifestUrl))
            {
                // The timeout is in seconds, so the manifest request is abandoned after 15.
                req.timeout = 15;
                yield return req.SendWebRequest();

                if (req.result != UnityWebRequest.Result.Success)
                {
                    onError?.Invoke("manifest fetch failed: " + req.error);
                    yield break;
                }

                RemoteManifest manifest;
                try
                {
                    manifest = JsonConvert.DeserializeObject<RemoteManifest>(req.downloadHandler.text);
                }
                catch (Exception e)
                {
                    onError?.Invoke("manifest parse error: " + e.Message);
                    yield break;
                }

                // A manifest with no platform entry, version or URL is reported as up to date, not
                // as an error.
                var platform = PickPlatform(manifest);
                if (platform == null || string.IsNullOrEmpty(platform.version) || string.IsNullOrEmpty(platform.url))
                {
                    onUpToDate?.Invoke();
                    yield break;
                }

                if (!Version.TryParse(platform.version, out Version remoteV))
                {
                    onError?.Invoke("unparseable remote version '" + platform.version + "'");
                    yield break;
                }

                // An unparseable app version counts as 0.0.0, so any valid remote version is
                // offered.
                if (!Version.TryParse(Application.version, out Version localV))
                {
                    localV = new Version(0, 0, 0);
                }

                // For example, remote 1.4.0 against local 1.4.0 or 1.5.0 stops here, while 1.4.1
                // against 1.4.0 continues.
                if (remoteV <= localV)
                {
                    onUpToDate?.Invoke();
                    yield break;
                }

                bool mandatory = platform.mandatory;
                // A minVersion above the running version forces the update, as with local 1.2.0
                // and minVersion 1.3.0; a missing or unparseable minVersion leaves the flag as it
                // is.
                if (!mandatory && Version.TryParse(platform.minVersion, out Version minV) && localV < minV)
                {
                    mandatory = true;
                }

                // A version the user chose to skip is suppressed only for optional updates, so
                // mandatory ones still reach onUpdate.
                if (!mandatory && SettingsService.Instance.GetSkippedVersion() == platform.version)
                {
                    onUpToDate?.Invoke();
                    yield break;
                }

                onUpdate?.Invoke(new UpdateInfo
                {
                    Version   = platform.version,
                    Notes     = platform.notes,
                    Url       = platform.url,
                    Mandatory = mandatory,
                    Sha256    = platform.sha256
                });
            }
        }

        /// <summary>
        /// Only the Win entry is used; a null manifest gives null, which the caller treats as up to
        /// date.
        /// </summary>
        private static PlatformManifest PickPlatform(RemoteManifest m)
        {
            if (m == null) return null;

            return m.Win;
        }

        public void BeginDownloadAndApply(UpdateInfo info)
        {
            if (info == null || string.IsNullOrEmpty(info.Url)) return;
            StartCoroutine(DownloadAndApplyCoroutine(info));
        }

        private IEnumerator DownloadAndApplyCoroutine(UpdateInfo info)
        {
            // An update without a checksum is refused before any download, since the file could
            // not be checked afterwards.
            if (string.IsNullOrWhiteSpace(info.Sha256))
            {
                ErrorDialog.Show("Update failed", "The update has no checksum and cannot be verified.");
                yield break;
            }

            GlobalLoadingBar.Instance.Show("Downloading update…");

            string updDir = Path.Combine(Application.persistentDataPath, "Updates");
            try
            {
                Directory.CreateDirectory(updDir);
            }
            catch (Exception e)
            {
                FailApply("Could not create the update folder.\n\n" + e.Message);
                yield break;
            }

            // Earlier .zip and .tmp files in the Updates folder are cleared first.
            CleanStaging(updDir);

            string zipPath = Path.Combine(updDir, "update-" + info.Version + ".zip");
            string tmpPath = zipPath + ".tmp";
            // The download goes to a .tmp file and gets the .zip name only after its hash matches.
            try { if (File.Exists(tmpPath)) File.Delete(tmpPath); } catch { }

            using (var req = new UnityWebRequest(info.Url, UnityWebRequest.kHttpVerbGET))
            {
                // removeFileOnAbort deletes the partial file on abort, and a timeout of 0 sets no
                // time limit for this large download.
                req.downloadHandler = new DownloadHandlerFile(tmpPath) { removeFileOnAbort = true };
                req.timeout = 0;
                var op = req.SendWebRequest();
                // Polling each frame lets the loading bar show percent progress; for example,
                // 0.437 shows as 43%.
                while (!op.isDone)
                {
                    float p = Mathf.Clamp01(req.downloadProgress);
                    GlobalLoadingBar.Instance.SetProgress(p, string.Format("Downloading update… {0}%", (int)(p * 100f)));
                    yield return null;
                }

                if (req.result != UnityWebRequest.Result.Success)
                {
                    CleanupTemp(tmpPath);
                    FailApply("Could not download the update.\n\n" + req.error);
                    yield break;
                }
            }

            GlobalLoadingBar.Instance.SetProgress(1f, "Verifying update…");
            // Yielding one frame lets the verifying text appear before the hash is computed on the
            // main thread.
            yield return null;
            string actual = null;
            try { actual = ComputeSha256(tmpPath); }
            catch (Exception e) { Debug.LogWarning("[UpdateService] hash failed: " + e.Message); }

            // Case and surrounding whitespace in the manifest value are ignored, since
            // ComputeSha256 returns lowercase hex; a hash exception leaves actual null and counts
            // as a mismatch.
            if (actual == null || !string.Equals(actual, info.Sha256.Trim(), StringComparison.OrdinalIgnoreCase))
            {
                CleanupTemp(tmpPath);
                FailApply("The downloaded update is corrupt (checksum mismatch). Please try again.");
                yield break;
            }

            try
            {
                // File.Move throws if the target exists, so an older zip of the same name is
                // removed first.
                if (File.Exists(zipPath)) File.Delete(zipPath);
                File.Move(tmpPath, zipPath);
            }
            catch (Exception e)
            {
                CleanupTemp(tmpPath);
                FailApply("Could not finalize the downloaded update.\n\n" + e.Message);
                yield break;
            }

            GlobalLoadingBar.Instance.SetProgress(1f, "Installing update… the app will restart.");
            if (!LaunchUpdater(zipPath))
            {
                FailApply("Could not start the updater. Please reinstall manually.");
                yield break;
            }

            // One more frame lets the installing message render before the app quits.
            yield return null;
            Application.Quit();
        }

        private void FailApply(string message)
        {
            GlobalLoadingBar.Instance.Hide();
            ErrorDialog.Show("Update failed", message);
        }

        private bool LaunchUpdater(string zipPath)
        {
            try
            {
                // Application.dataPath is the Data folder beside the executable, so its parent is
                // the install folder.
                string installDir = Directory.GetParent(Application.dataPath).FullName;

                string bundled = Path.Combine(Application.streamingAssetsPath, "Updater", "Updater.exe");
                if (!File.Exists(bundled))
                {
                    Debug.LogError("[UpdateService] Updater.exe not found at " + bundled);
                    return false;
                }

                // Running a copy from a temp folder keeps the updater's own executable outside
                // installDir while it works there; any earlier copy is overwritten.
                string tempDir = Path.Combine(Path.GetTempPath(), "VELDETRO24001Updater");
                Directory.CreateDirectory(tempDir);
                string exePath = Path.Combine(tempDir, "Updater.exe");
                File.Copy(bundled, exePath, overwrite: true);

                string relaunchPath = Path.Combine(installDir, MainExeName);

                int pid = Process.GetCurrentProcess().Id;
                // Each path is quoted so that folders with spaces stay single arguments, and the
                // pid identifies this process to the updater.
                var psi = new ProcessStartInfo
                {
                    FileName = exePath,
                    Arguments = string.Format("--zip \"{0}\" --install \"{1}\" --pid {2} --relaunch \"{3}\"",
                                              zipPath, installDir, pid, relaunchPath),
                    UseShellExecute = true,
                    WorkingDirectory = tempDir,
                };
                Process.Start(psi);
                return true;
            }
            catch (Exception e)
            {
                Debug.LogError(string.Format("[UpdateService] LaunchUpdater failed: {0}", e));
                return false;
            }
        }

        /// <summary>
        /// Deletes leftover .zip and .tmp files; the first failure stops the rest and is swallowed.
        /// </summary>
        private static void CleanStaging(string dir)
        {
            try
            {
                foreach (var f in Directory.GetFiles(dir, "*.zip")) File.Delete(f);
                foreach (var f in Directory.GetFiles(dir, "*.tmp")) File.Delete(f);
            }
            catch { /* best effort */ }
        }

        private static void CleanupTemp(string tempPath)
        {
            try { if (File.Exists(tempPath)) File.Delete(tempPath); }
            catch { /* best effort */ }
        }

        /// <summary>
        /// Hashes the file as a stream and returns 64 lowercase hex characters, two per byte
        /// through "x2".
        /// </summary>
        private static string ComputeSha256(string path)
        {
            using (var sha = SHA256.Create())
            using (var stream = File.OpenRead(path))
            {
                byte[] hash = sha.ComputeHash(stream);
                var sb = new StringBuilder(hash.Length * 2);
                foreach (byte b in hash) sb.Append(b.ToString("x2"));
                return sb.ToString();
            }
        }
    }
}
