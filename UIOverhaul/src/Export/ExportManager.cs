/*
 * Builds a PDF report of the current scene and writes it to a path the user picks. ExportPdf
 * decides the cover source and only opens the image picker when the gallery has images.
 * OnCoverImageChosen starts the coroutine, which loads or captures the cover, counts active
 * products by code, and gathers areas, user details and the logo. The coroutine then builds the
 * PDF bytes and opens an async save dialog, and OnSaveFileSelected writes the bytes. The coroutine
 * and the dialog callback share the _isExporting flag and the _pdfBytes buffer, and both reset
 * them when they finish.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using TriLibCore.SFB;
using UIOverhaul.Auth;
using UIOverhaul.GroundArea;
using UIOverhaul.Products;
using UIOverhaul.Screenshot;
using UIOverhaul.SaveLoad;
using UIOverhaul.UI;
using UnityEngine;

namespace UIOverhaul.Export
{
    /// <summary>
    /// Orchestrates the PDF export workflow:
    ///   1. Cover image (chosen gallery image or a top-down capture)
    ///   2. Collect project data (products, user, date, areas)
    ///   3. Build PDF via PdfReportBuilder (returns byte[])
    ///   4. Show save dialog (StandaloneFileBrowser.SaveFilePanelAsync)
    ///   5. Write PDF file to chosen path
    /// </summary>
    public class ExportManager : MonoBehaviour
    {
        /// <summary>
        /// Singleton reference. OnDestroy clears it, so the next Instance access creates a fresh
        /// host object.
        /// </summary>
        private static ExportManager _instance;
        public static ExportManager Instance
        {
            get
            {
                // Creates a host GameObject on demand so Instance never returns null. Unity's
                // overloaded == also treats a destroyed component as null here.
                if (_instance == null)
                {
                    var go = new GameObject("[ExportManager]");
                    _instance = go.AddComponent<ExportManager>();
                }
                return _instance;
            }
        }

        private void Awake()
        {
            // A second ExportManager destroys its own GameObject, so the first registered instance
            // stays in place.
            if (_instance != null && _instance != this)
            {
                Destroy(gameObject);
                return;
            }
            _instance = this;
        }

        private void OnDestroy()
        {
            // Only the registered instance clears the field, so destroying a duplicate leaves the
            // live reference intact.
            if (_instance == this)
            {
                _instance = null;
            }
        }

        // ============================================================
        // EXPORT WORKFLOW
        // ============================================================

        private static readonly ExtensionFilter[] PdfFilter = new ExtensionFilter[]
        {
            new ExtensionFilter("PDF Document", "pdf"),
        };

        /// <summary>
        /// Set when the coroutine starts. It is cleared when the build fails or when the save
        /// callback finishes, and ExportPdf checks it to reject overlapping runs.
        /// </summary>
        private bool _isExporting = false;
        /// <summary>
        /// Carries the built PDF from the coroutine to the async save callback. It is cleared after
        /// the write or a cancel.
        /// </summary>
        private byte[] _pdfBytes = null;

        /// <summary>Kick off the entire PDF export flow (PDF only).</summary>
        public void ExportPdf()
        {
            if (_isExporting)
            {
                Debug.LogWarning("[ExportManager] ExportPdf called while a previous export is still running; ignoring.");
                return;
            }
            // Only offer the cover-image picker when the gallery actually has
            // something to pick from; with no screenshots there is nothing to
            // choose and the cover is simply the clean top-down render.
            bool hasGalleryImages = ScreenshotGallery.List().Count > 0;
            // With an empty gallery, a TopDown choice with a null path goes straight to the
            // coroutine, which then captures the scene.
            if (!hasGalleryImages)
            {
                // No screenshots to choose from: skip the picker and go straight
                // to the clean top-down cover.
                OnCoverImageChosen(new PdfImagePicker.Choice(PdfImagePicker.ChoiceKind.TopDown, null));
                return;
            }
            PdfImagePicker.Instance.Show(choice => OnCoverImageChosen(choice));
        }

        private void OnCoverImageChosen(PdfImagePicker.Choice choice)
        {
            // Cancelling ends here before _isExporting is set, so a later ExportPdf call is
            // accepted.
            if (choice.Kind == PdfImagePicker.ChoiceKind.Cancelled)
            {
                return;
            }
            StartCoroutine(ExportPdfCoroutine(choice));
        }

        private IEnumerator ExportPdfCoroutine(PdfImagePicker.Choice choice)
        {
            _isExporting = true;
            var bar = GlobalLoadingBar.Instance;

            // ---- Cover image -> load a gallery image or capture top-down ----
            byte[] imageBytes = null;
            // A gallery choice with a path reads that file. A missing file or a read error leaves
            // imageBytes null.
            if (choice.Kind == PdfImagePicker.ChoiceKind.Gallery && !string.IsNullOrEmpty(choice.GalleryPath))
            {
                bar.Show("Loading selected image...");
                bar.SetProgress(0.1f);
                try
                {
                    if (File.Exists(choice.GalleryPath))
                    {
                        imageBytes = File.ReadAllBytes(choice.GalleryPath);
                    }
                }
                catch (Exception ex)
                {
                    Debug.LogWarning($"[ExportManager] Failed to read gallery image '{choice.GalleryPath}': {ex.Message}");
                    imageBytes = null;
                }
            }
            // Any null result falls back to a top-down capture: a TopDown choice, a missing
            // gallery file or an unreadable one. The capture coroutine is awaited before
            // ResultBytes is read, and the result may still be null, as the log below shows.
            if (imageBytes == null)
            {
                bar.Show("Capturing screenshot...");
                bar.SetProgress(0.1f);
                yield return SceneScreenshotCapture.Instance.CaptureTopDown();
                imageBytes = SceneScreenshotCapture.Instance.ResultBytes;
            }
            Debug.Log($"[ExportManager] Cover image bytes: {(imageBytes != null ? imageBytes.Length.ToString() : "NULL")}");

            bar.SetProgress(0.3f, "Collecting project data...");

            // ---- Build export data ----
            try
            {
                // Aggregate products by code
                Dictionary<string, int> countsByCode = new Dictionary<string, int>();
                // Counts only active SceneObjects with a non-empty code. For example, three active
                // objects with code A, one with B and an inactive A give A→3 and B→1.
                SceneObject[] allObjects = FindObjectsByType<SceneObject>(FindObjectsSortMode.None);
                for (int i = 0; i < allObjects.Length; i++)
                {
                    SceneObject obj = allObjects[i];
                    if (obj == null) continue;
                    if (!obj.gameObject.activeInHierarchy) continue;
                    string code = obj.ProductCode;
                    if (string.IsNullOrEmpty(code)) continue;
                    if (countsByCode.ContainsKey(code))
                    {
                        countsByCode[code]++;
                    }
                    else
                    {
                        countsByCode[code] = 1;
                    }
                }

                // Builds one row per distinct code, in dictionary enumeration order.
                List<ProductRow> rows = new List<ProductRow>(countsByCode.Count);
                foreach (KeyValuePair<string, int> kvp in countsByCode)
                {
                    // Capacity stays null when there is no cache, the code is not found, or the
                    // capacity text does not parse as an integer. For example, "12" gives 12 and
                    // "12L" gives null.
                    int? capacity = null;
                    Product product = ProductCache.Exists ? ProductCache.Instance.FindByCode(kvp.Key) : null;
                    if (product != null)
                    {
                        int parsed;
                        if (int.TryParse(product.capacity, out parsed))
                            capacity = parsed;
                    }

                    // Unit price (shown in the PDF when price data is present).
                    DisplayPrice price = product != null ? product.GetDisplayPrice() : DisplayPrice.None;

                    // When no product was found, DisplayPrice.None supplies the price fields.
                    rows.Add(new ProductRow
                    {
                        Code = kvp.Key,
                        Quantity = kvp.Value,
                        UnitCapacity = capacity,
                        HasPrice = price.HasPrice,
                        Currency = price.Currency,
                        UnitPrice = price.Amount,
                    });
                }

                // Areas
                AreaSummary areaSummary = AreaSummary.Empty;
                string[] materialDisplayNames = Array.Empty<string>();
                // Areas are summarised only when the manager exists and holds at least one area.
                // Otherwise the PDF gets AreaSummary.Empty and an empty names array.
                if (GroundAreaManager.Exists && GroundAreaManager.Instance.Areas.Count > 0)
                {
                    areaSummary = MaterialAreaCalculator.Calculate(GroundAreaManager.Instance.Areas);
                    if (areaSummary.Materials != null)
                    {
                        // The names array matches Materials index for index, so entry i names
                        // Materials[i].
                        materialDisplayNames = new string[areaSummary.Materials.Length];
                        for (int i = 0; i < areaSummary.Materials.Length; i++)
                        {
                            materialDisplayNames[i] = GroundMaterialDefs.DisplayName(areaSummary.Materials[i].Material);
                        }
                    }
                }

                // User profile - includes firm and phone
                string userName = null;
                string userFirm = null;
                string userPhone = null;
                string userEmail = null;
                // Without a session or a current user, all four user fields stay null.
                if (SessionManager.Exists && SessionManager.Instance.CurrentUser != null)
                {
                    UserProfile profile = SessionManager.Instance.CurrentUser;
                    userName = profile.name_surname;
                    userFirm = profile.firm;
                    userPhone = profile.phone;
                    userEmail = profile.email;
                }

                // Logo PNG bytes
                byte[] logoBytes = null;
                // If the resource is missing, logoBytes stays null and the PDF is built without a
                // logo.
                Texture2D logoTex = Resources.Load<Texture2D>("Icons/alvobex-logo-cmr-2111");
                if (logoTex != null)
                {
                    // Make texture readable for EncodeToPNG
                    RenderTexture rt = RenderTexture.GetTemporary(logoTex.width, logoTex.height, 0);
                    Graphics.Blit(logoTex, rt);
                    // ReadPixels reads from RenderTexture.active, so the target must be active
                    // first and is reset to null afterwards.
                    RenderTexture.active = rt;
                    Texture2D readable = new Texture2D(logoTex.width, logoTex.height, TextureFormat.RGBA32, false);
                    readable.ReadPixels(new Rect(0, 0, logoTex.width, logoTex.height), 0, 0);
                    readable.Apply();
                    RenderTexture.active = null;
                    RenderTexture.ReleaseTemporary(rt);
                    logoBytes = readable.EncodeToPNG();
                    // The readable copy is only needed for encoding, so it is destroyed right
                    // after.
                    UnityEngine.Object.Destroy(readable);
                }

                bar.SetProgress(0.5f, "Generating PDF...");

                // ExportData carries firm + phone explicitly
                ExportData data = new ExportData
                {
                    ProjectName = SaveLoadManager.Instance.ProjectName,
                    Date = DateTime.Now,
                    UserName = userName,
                    UserFirm = userFirm,
                    UserPhone = userPhone,
                    UserEmail = userEmail,
                    LogoPng = logoBytes,
                    ScreenshotPng = imageBytes,
                    Products = rows,
                    AreaSummary = areaSummary,
                    MaterialDisplayNames = materialDisplayNames,
                };

                // Runs synchronously on the main thread. Its result is kept in the field because
                // the save dialog returns through a callback.
                _pdfBytes = PdfReportBuilder.Build(data);

                bar.SetProgress(0.8f, "Saving...");

                // Show save dialog with default filename = project name
                string defaultName = SanitizeFileName(data.ProjectName);
                // The dialog is asynchronous, so the coroutine ends here while _isExporting stays
                // true until OnSaveFileSelected runs. This try does not catch exceptions thrown in
                // that callback.
                StandaloneFileBrowser.SaveFilePanelAsync(
                    "Export PDF", null, defaultName, PdfFilter, OnSaveFileSelected);
            }
            catch (Exception ex)
            {
                // Any failure while collecting data or building hides the bar, shows the error and
                // re-enables exporting.
                Debug.LogError($"[ExportManager] Export failed: {ex}");
                bar.Hide();
                ErrorDialog.Show("PDF export failed", ex.ToString());
                _isExporting = false;
            }
        }

        private void OnSaveFileSelected(ItemWithStream item)
        {
            GlobalLoadingBar bar = GlobalLoadingBar.Instance;

            // A null item, an empty name or missing bytes are all treated as a cancel.
            if (item == null || string.IsNullOrEmpty(item.Name) || _pdfBytes == null)
            {
                // User cancelled - silently hide
                bar.Hide();
                _isExporting = false;
                _pdfBytes = null;
                return;
            }

            // Ensure .pdf extension
            string outPath = item.Name;
            // Appends the extension when it is missing. "report" becomes "report.pdf", and
            // "Report.PDF" is left unchanged.
            if (!outPath.EndsWith(".pdf", StringComparison.OrdinalIgnoreCase))
            {
                outPath += ".pdf";
            }

            // Write to a sibling ".tmp" then move it over the final path, so a
            // failed write does not truncate an existing PDF.
            string tmpPath = outPath + ".tmp";
            try
            {
                File.WriteAllBytes(tmpPath, _pdfBytes);
                // File.Move throws when the destination exists, so any existing PDF is deleted
                // only after the temp file was written.
                if (File.Exists(outPath))
                {
                    File.Delete(outPath);
                }
                File.Move(tmpPath, outPath);
                // On success the bar shows full progress with a message. The finally block then
                // hides it after a second.
                bar.SetProgress(1f, "PDF exported!");
            }
            catch (Exception ex)
            {
                Debug.LogError($"[ExportManager] Write failed: {ex}");
                bar.Hide();
                ErrorDialog.Show("Saving the PDF failed", ex.ToString());
                // Best-effort cleanup of the abandoned .tmp sibling.
                try
                {
                    // The nested try keeps a failing cleanup from replacing the exception already
                    // reported.
                    if (File.Exists(tmpPath))
                    {
                        File.Delete(tmpPath);
                    }
                }
                catch
                {
                    // Ignore — the final exception is already shown.
                }
            }
            finally
            {
                // Runs after both success and failure. On failure the bar is already hidden, and
                // hiding it again after the delay is harmless.
                _pdfBytes = null;
                _isExporting = false;
                StartCoroutine(HideBarAfterDelay(1f));
            }
        }

        private static string SanitizeFileName(string name)
        {
            // A null or empty project name falls back to the generated default name.
            if (string.IsNullOrEmpty(name)) return SaveLoadManager.GenerateDefaultProjectName();
            char[] invalid = Path.GetInvalidFileNameChars();
            char[] nameChars = name.ToCharArray();
            for (int i = 0; i < nameChars.Length; i++)
            {
                // Replaces every character the platform forbids in file names with '_'. Where '/'
                // is invalid, "Site A/B" becomes "Site A_B".
                if (Array.IndexOf(invalid, nameChars[i]) >= 0)
                    nameChars[i] = '_';
            }
            return new string(nameChars);
        }

        private static IEnumerator HideBarAfterDelay(float seconds)
        {
            // WaitForSeconds uses scaled time, so the delay stretches if the time scale is
            // lowered.
            yield return new WaitForSeconds(seconds);
            GlobalLoadingBar.Instance.Hide();
        }
    }
}
