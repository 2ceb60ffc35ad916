/*
 * Renders export data into a single A4 PDF report and returns the saved file as a byte array.
 * Build draws the sections top to bottom in a fixed order: header, project details, screenshot,
 * product table, then area table. Each section takes the current vertical position and returns the
 * next free one. The table sections receive the page and graphics by reference because EnsureSpace
 * may swap both for a fresh page when a row would cross the bottom margin. Footers are added only
 * after all content is drawn, since each one prints the final page count.
 */
using System.Collections.Generic;
using System.IO;
using PdfSharp.Drawing;
using PdfSharp.Pdf;
using UIOverhaul.Units;

namespace UIOverhaul.Export
{
    /// <summary>
    /// Builds a PDF report from export data and returns the raw bytes.
    /// All drawing goes through XGraphics; text uses XFont.
    /// </summary>
    public static class PdfReportBuilder
    {
        // PDF page layout constants (in points, 1 pt = 1/72 inch)
        private const double MarginLeft = 40.0;
        /// <summary>
        /// With A4 at about 595.28 × 841.89 pt, the side margins leave about 515.28 pt of content
        /// width. The bottom margin puts the usable limit at about 791.89 pt.
        /// </summary>
        private const double MarginRight = 40.0;
        private const double MarginTop = 40.0;
        private const double MarginBottom = 50.0;
        /// <summary>
        /// Vertical step used after single text lines and after each section; rows in the tables
        /// use their own 22 pt height instead.
        /// </summary>
        private const double LineSpacing = 16.0;

        private static readonly XColor BrandBlue = XColor.FromArgb(0, 100, 180);
        private static readonly XColor HeaderBg = XColor.FromArgb(240, 245, 250);
        private static readonly XColor AltRowBg = XColor.FromArgb(248, 248, 248);
        private static readonly XColor BorderColor = XColor.FromArgb(200, 200, 200);

        public static byte[] Build(ExportData data)
        {
            // Runs before any XFont is created so that font lookups such as "Arial" can be
            // resolved when the document is rendered.
            PdfFontResolver.EnsureRegistered();

            PdfDocument document = new PdfDocument();
            document.Info.Title = $"{data.ProjectName} — Layout Report";
            // Falls back to a fixed author name when no user name is set; Title still embeds
            // ProjectName even if it is null.
            document.Info.Author = data.UserName ?? "CyviZa";
            document.Info.Creator = "CyviZa Configurator";

            PdfPage page = document.AddPage();
            page.Size = PdfSharp.PageSize.A4;

            XGraphics gfx = XGraphics.FromPdfPage(page);
            double contentWidth = page.Width.Point - MarginLeft - MarginRight;
            double yPos = MarginTop;

            // The order matters: every section begins at the yPos returned by the one before it,
            // so reordering these calls reorders the report.
            yPos = DrawHeader(gfx, page, data, contentWidth, yPos);
            yPos = DrawProjectInfo(gfx, data, contentWidth, yPos);
            yPos = DrawScreenshot(gfx, page, data.ScreenshotPng, contentWidth, yPos);
            // page and gfx may come back pointing at a later page, and DrawAreaTable then
            // continues on whichever page the product table ended.
            yPos = DrawProductTable(document, ref page, ref gfx, data, contentWidth, yPos);
            yPos = DrawAreaTable(document, ref page, ref gfx, data, contentWidth, yPos);

            // Releases the graphics of the last content page before DrawFooters opens new graphics
            // on every page, including that one.
            gfx.Dispose();

            // Footers are drawn last because "Page n of m" needs the final PageCount, which is
            // only known once every table has finished adding pages.
            DrawFooters(document, data.Date);

            using (MemoryStream ms = new MemoryStream())
            {
                document.Save(ms, false);
                return ms.ToArray();
            }
        }

        /// <summary>
        /// Draws the optional logo at the left, the centred title, the right-aligned date, and a
        /// rule under them, then returns yPos 60 pt lower (44 for the band plus LineSpacing).
        /// </summary>
        private static double DrawHeader(XGraphics gfx, PdfPage page, ExportData data, double contentWidth, double yPos)
        {
            XFont titleFont = new XFont("Arial", 18, XFontStyleEx.Bold);
            XFont subtitleFont = new XFont("Arial", 9, XFontStyleEx.Regular);

            double logoWidth = 0;
            if (data.LogoPng != null && data.LogoPng.Length > 0)
            {
                // A logo that fails to load is silently skipped, so the rest of the header is
                // still drawn.
                try
                {
                    MemoryStream logoStream = new MemoryStream();
                    logoStream.Write(data.LogoPng, 0, data.LogoPng.Length);
                    logoStream.Position = 0;
                    XImage logo = XImage.FromStream(logoStream);
                    double logoHeight = 36;
                    // Scales the logo to a fixed 36 pt height while keeping its aspect ratio; for
                    // example, a 200 × 100 px logo is drawn 72 pt wide.
                    logoWidth = logo.PixelWidth * (logoHeight / logo.PixelHeight);
                    gfx.DrawImage(logo, MarginLeft, yPos, logoWidth, logoHeight);
                }
                catch { }
            }

            string title = "Playground Layout Report";
            XSize titleSize = gfx.MeasureString(title, titleFont);
            // The title is centred across the full content width, independent of the logo width.
            double titleX = MarginLeft + (contentWidth - titleSize.Width) / 2;
            gfx.DrawString(title, titleFont, new XSolidBrush(BrandBlue), new XPoint(titleX, yPos + 24));

            string dateStr = data.Date.ToString("dd MMM yyyy");
            XSize dateSize = gfx.MeasureString(dateStr, subtitleFont);
            // Right-aligned by subtracting the measured text width from the right content edge;
            // the baseline sits 8 pt above the title baseline.
            gfx.DrawString(dateStr, subtitleFont, XBrushes.Gray, new XPoint(MarginLeft + contentWidth - dateSize.Width, yPos + 16));

            yPos += 44;
            gfx.DrawLine(new XPen(BrandBlue, 1.5), MarginLeft, yPos, MarginLeft + contentWidth, yPos);
            yPos += LineSpacing;

            return yPos;
        }

        /// <summary>
        /// Writes label/value lines with the values in a column 90 pt right of the margin, then
        /// adds 8 pt of spacing below the block.
        /// </summary>
        private static double DrawProjectInfo(XGraphics gfx, ExportData data, double contentWidth, double yPos)
        {
            XFont labelFont = new XFont("Arial", 9, XFontStyleEx.Bold);
            XFont valueFont = new XFont("Arial", 9, XFontStyleEx.Regular);

            // The local function captures and advances the enclosing yPos, so fields that are
            // skipped leave no blank line.
            void DrawField(string label, string value)
            {
                if (string.IsNullOrEmpty(value)) return;
                gfx.DrawString(label, labelFont, XBrushes.DarkGray, new XPoint(MarginLeft, yPos));
                gfx.DrawString(value, valueFont, XBrushes.Black, new XPoint(MarginLeft + 90, yPos));
                yPos += LineSpacing;
            }

            DrawField("Project:", data.ProjectName);
            DrawField("Date:", data.Date.ToString("dd.MM.yyyy HH:mm"));
            DrawField("Prepared by:", data.UserName);
            DrawField("Firm:", data.UserFirm);
            // JoinNonEmpty returns null when both parts are empty, which makes DrawField skip the
            // Contact line. With phone X and email Y it shows "X | Y"; with only Y it shows "Y".
            DrawField("Contact:", JoinNonEmpty(" | ", data.UserPhone, data.UserEmail));

            yPos += 8;
            return yPos;
        }

        /// <summary>
        /// Returns yPos unchanged when there is no image. Otherwise it draws the image at full
        /// content width, shrinking it when it would not fit above the bottom margin.
        /// </summary>
        private static double DrawScreenshot(XGraphics gfx, PdfPage page, byte[] pngBytes, double contentWidth, double yPos)
        {
            if (pngBytes == null || pngBytes.Length == 0)
            {
                return yPos;
            }

            MemoryStream imgStream = new MemoryStream();
            imgStream.Write(pngBytes, 0, pngBytes.Length);
            imgStream.Position = 0;

            XImage img = XImage.FromStream(imgStream);
            double aspect = (double)img.PixelWidth / img.PixelHeight;
            double drawWidth = contentWidth;
            double drawHeight = drawWidth / aspect;

            // Space left on the current page. The screenshot is never moved to a new page; it is
            // only scaled down to fit here.
            double availableHeight = page.Height.Point - MarginBottom - yPos;
            // Example: a 1600 × 900 image at yPos 600 would need about 289.8 pt. About 191.89 pt
            // is available, so the height is cut to 171.89 pt and the width to about 305.6 pt.
            if (drawHeight > availableHeight - 20)
            {
                drawHeight = availableHeight - 20;
                drawWidth = drawHeight * aspect;
            }

            // Centres the possibly narrowed image, which lands at about x 144.8 in the example
            // above, and outlines it with a thin border.
            double imgX = MarginLeft + (contentWidth - drawWidth) / 2;
            gfx.DrawImage(img, imgX, yPos, drawWidth, drawHeight);
            gfx.DrawRectangle(new XPen(BorderColor, 0.5), imgX, yPos, drawWidth, drawHeight);

            yPos += drawHeight + LineSpacing;

            return yPos;
        }

        /// <summary>
        /// Draws the product section: a heading, a header row, one row per product sorted by code,
        /// a capacity total, and one price total per currency that actually occurs.
        /// </summary>
        private static double DrawProductTable(PdfDocument doc, ref PdfPage page, ref XGraphics gfx, ExportData data, double contentWidth, double yPos)
        {
            XFont headerFont = new XFont("Arial", 12, XFontStyleEx.Bold);
            XFont cellFont = new XFont("Arial", 9, XFontStyleEx.Regular);
            XFont totalFont = new XFont("Arial", 10, XFontStyleEx.Bold);

            // Requires 80 pt before the heading so that the heading, the header row and at least
            // one row can start on the same page.
            yPos = EnsureSpace(doc, ref page, ref gfx, yPos, 80);

            gfx.DrawString("Products", headerFont, new XSolidBrush(BrandBlue), new XPoint(MarginLeft, yPos));
            yPos += 20;

            if (data.Products == null || data.Products.Count == 0)
            {
                gfx.DrawString("No products placed.", cellFont, XBrushes.Gray, new XPoint(MarginLeft, yPos));
                yPos += 24;
                return yPos;
            }

            bool anyPriced = false;
            foreach (ProductRow product in data.Products)
            {
                if (product.HasPrice) { anyPriced = true; break; }
            }

            // The layout depends on whether any product has a price. Priced widths of
            // 0.40/0.15/0.15/0.30 and unpriced widths of 0.55/0.20/0.25 each sum to the full
            // width; at 515.28 pt the priced columns are about 206.1, 77.3, 77.3 and 154.6 pt.
            double colCode = contentWidth * (anyPriced ? 0.40 : 0.55);
            double colQty = contentWidth * (anyPriced ? 0.15 : 0.20);
            double colCap = contentWidth * (anyPriced ? 0.15 : 0.25);
            double colPrice = contentWidth * 0.30;
            double xCode = MarginLeft;
            double xQty = xCode + colCode;
            double xCap = xQty + colQty;
            double xPrice = xCap + colCap;

            if (anyPriced)
            {
                DrawTableHeaderRow(gfx, yPos, 22,
                    (xCode, colCode, "Product Code"),
                    (xQty, colQty, "Quantity"),
                    (xCap, colCap, "Capacity"),
                    (xPrice, colPrice, "Price"));
            }
            else
            {
                DrawTableHeaderRow(gfx, yPos, 22,
                    (xCode, colCode, "Product Code"),
                    (xQty, colQty, "Quantity"),
                    (xCap, colCap, "Capacity"));
            }
            yPos += 22;

            // Sorts a copy, so data.Products keeps its order. The ordinal comparison orders codes
            // by character value rather than culture rules.
            List<ProductRow> sorted = new List<ProductRow>(data.Products);
            sorted.Sort((a, b) => string.Compare(a.Code, b.Code, System.StringComparison.Ordinal));

            int totalCapacity = 0;
            decimal totalPriceUsd = 0m;
            decimal totalPriceEur = 0m;
            bool anyUsd = false;
            bool anyEur = false;
            int rowIndex = 0;
            foreach (ProductRow row in sorted)
            {
                // Each 22 pt row is checked against the bottom margin and may start a new page;
                // the column header is not repeated there.
                yPos = EnsureSpace(doc, ref page, ref gfx, yPos, 22);

                // Shades every second row, at indexes 1, 3 and so on. The fill is drawn first so
                // the cell text lands on top of it.
                if (rowIndex % 2 == 1)
                {
                    gfx.DrawRectangle(new XSolidBrush(AltRowBg), MarginLeft, yPos, contentWidth, 22);
                }

                string capDisplay;
                if (row.UnitCapacity.HasValue)
                {
                    // Row capacity is unit capacity times quantity, so 3 units of capacity 4 show
                    // 12. Rows without a unit capacity show a dash and add nothing to the total.
                    int rowCapacity = row.UnitCapacity.Value * row.Quantity;
                    totalCapacity += rowCapacity;
                    capDisplay = rowCapacity.ToString();
                }
                else
                {
                    capDisplay = "—";
                }

                // Text baselines sit 15 pt below the row top and 6 pt inside each column's left
                // edge, matching the header row.
                gfx.DrawString(row.Code, cellFont, XBrushes.Black, new XPoint(xCode + 6, yPos + 15));
                gfx.DrawString(row.Quantity.ToString(), cellFont, XBrushes.Black, new XPoint(xQty + 6, yPos + 15));
                gfx.DrawString(capDisplay, cellFont, XBrushes.Black, new XPoint(xCap + 6, yPos + 15));

                if (anyPriced)
                {
                    string priceCell;
                    if (row.HasPrice)
                    {
                        decimal lineTotal = row.UnitPrice * row.Quantity;
                        // Euro prices are summed separately. Every other currency goes into the
                        // USD total, so mixed-currency lists produce two total rows.
                        if (row.Currency == Products.PriceCurrency.Euro)
                        {
                            totalPriceEur += lineTotal;
                            anyEur = true;
                        }
                        else
                        {
                            totalPriceUsd += lineTotal;
                            anyUsd = true;
                        }
                        priceCell = Products.DisplayPrice.Format(row.Currency, lineTotal);
                    }
                    else
                    {
                        priceCell = "—";
                    }
                    gfx.DrawString(priceCell, cellFont, XBrushes.Black, new XPoint(xPrice + 6, yPos + 15));
                }

                gfx.DrawLine(new XPen(BorderColor, 0.3), MarginLeft, yPos + 22, MarginLeft + contentWidth, yPos + 22);

                yPos += 22;
                rowIndex++;
            }

            // The totals row needs its own space check because the last product row may have ended
            // right at the margin.
            yPos = EnsureSpace(doc, ref page, ref gfx, yPos, 22);
            gfx.DrawRectangle(new XSolidBrush(HeaderBg), MarginLeft, yPos, contentWidth, 22);
            gfx.DrawString("Total Park Capacity", totalFont, XBrushes.Black, new XPoint(MarginLeft + 6, yPos + 15));
            // The capacity total is printed in the Capacity column, and it is printed even when no
            // row had a capacity, which shows 0.
            gfx.DrawString(totalCapacity.ToString(), totalFont, XBrushes.Black, new XPoint(xCap + 6, yPos + 15));
            yPos += 22;

            if (anyUsd)
            {
                yPos = DrawPriceTotalRow(doc, ref page, ref gfx, yPos, 22, contentWidth, xPrice, totalFont,
                    "Total Price (USD)", Products.DisplayPrice.Format(Products.PriceCurrency.Dollar, totalPriceUsd));
            }
            if (anyEur)
            {
                yPos = DrawPriceTotalRow(doc, ref page, ref gfx, yPos, 22, contentWidth, xPrice, totalFont,
                    "Total Price (EUR)", Products.DisplayPrice.Format(Products.PriceCurrency.Euro, totalPriceEur));
            }

            yPos += LineSpacing;
            return yPos;
        }

        /// <summary>
        /// Draws one shaded total row with the label at the left margin and the value in the price
        /// column, moving to a new page first if the row does not fit.
        /// </summary>
        private static double DrawPriceTotalRow(PdfDocument doc, ref PdfPage page, ref XGraphics gfx, double yPos, double rowHeight, double contentWidth, double xPrice, XFont totalFont, string label, string value)
        {
            yPos = EnsureSpace(doc, ref page, ref gfx, yPos, rowHeight);
            gfx.DrawRectangle(new XSolidBrush(HeaderBg), MarginLeft, yPos, contentWidth, rowHeight);
            gfx.DrawString(label, totalFont, XBrushes.Black, new XPoint(MarginLeft + 6, yPos + 15));
            gfx.DrawString(value, totalFont, XBrushes.Black, new XPoint(xPrice + 6, yPos + 15));
            yPos += rowHeight;
            return yPos;
        }

        /// <summary>
        /// Draws the material area table in the same style as the product table; area values and
        /// the unit label come from UnitsManager.
        /// </summary>
        private static double DrawAreaTable(PdfDocument doc, ref PdfPage page, ref XGraphics gfx, ExportData data, double contentWidth, double yPos)
        {
            XFont headerFont = new XFont("Arial", 12, XFontStyleEx.Bold);
            XFont cellFont = new XFont("Arial", 9, XFontStyleEx.Regular);
            XFont totalFont = new XFont("Arial", 10, XFontStyleEx.Bold);

            yPos = EnsureSpace(doc, ref page, ref gfx, yPos, 80);

            gfx.DrawString("Ground Areas", headerFont, new XSolidBrush(BrandBlue), new XPoint(MarginLeft, yPos));
            yPos += 20;

            // AreaSummary itself is dereferenced without a check; only its Materials array may be
            // null or empty, and in that case a placeholder line is drawn instead.
            UIOverhaul.GroundArea.MaterialAreaResult[] materials = data.AreaSummary.Materials;
            if (materials == null || materials.Length == 0)
            {
                gfx.DrawString("No areas defined.", cellFont, XBrushes.Gray, new XPoint(MarginLeft, yPos));
                yPos += 24;
                return yPos;
            }

            double colMat = contentWidth * 0.50;
            double colArea = contentWidth * 0.30;
            double colCount = contentWidth * 0.20;
            double xMat = MarginLeft;
            double xArea = xMat + colMat;
            double xCount = xArea + colArea;

            DrawTableHeaderRow(gfx, yPos, 22,
                (xMat, colMat, "Material"),
                (xArea, colArea, "Net Area (" + UnitsManager.AreaUnitLabel + ")"),
                (xCount, colCount, "Count"));
            yPos += 22;

            string[] materialNames = data.MaterialDisplayNames ?? System.Array.Empty<string>();
            for (int i = 0; i < materials.Length; i++)
            {
                yPos = EnsureSpace(doc, ref page, ref gfx, yPos, 22);

                if (i % 2 == 1)
                {
                    gfx.DrawRectangle(new XSolidBrush(AltRowBg), MarginLeft, yPos, contentWidth, 22);
                }

                // Display names are matched to materials by index. When the names array is missing
                // or shorter than the materials array, the material value's own text is used
                // instead.
                string name = i < materialNames.Length ? materialNames[i] : materials[i].Material.ToString();
                gfx.DrawString(name, cellFont, XBrushes.Black, new XPoint(xMat + 6, yPos + 15));
                gfx.DrawString(UnitsManager.FormatAreaValue(materials[i].NetArea), cellFont, XBrushes.Black, new XPoint(xArea + 6, yPos + 15));
                gfx.DrawString(materials[i].Count.ToString(), cellFont, XBrushes.Black, new XPoint(xCount + 6, yPos + 15));

                gfx.DrawLine(new XPen(BorderColor, 0.3), MarginLeft, yPos + 22, MarginLeft + contentWidth, yPos + 22);
                yPos += 22;
            }

            yPos = EnsureSpace(doc, ref page, ref gfx, yPos, 22);
            gfx.DrawRectangle(new XSolidBrush(HeaderBg), MarginLeft, yPos, contentWidth, 22);
            gfx.DrawString("Total", totalFont, XBrushes.Black, new XPoint(MarginLeft + 6, yPos + 15));
            gfx.DrawString(UnitsManager.FormatArea(data.AreaSummary.TotalNetArea), totalFont, XBrushes.Black, new XPoint(xArea + 6, yPos + 15));
            // Moves past the 22 pt total row plus 16 pt of spacing.
            yPos += 38;

            return yPos;
        }

        /// <summary>
        /// Opens each page again and draws a rule, a centred "Page n of m" and a right-aligned
        /// generation time 30 pt above the bottom edge, inside the 50 pt bottom margin.
        /// </summary>
        private static void DrawFooters(PdfDocument doc, System.DateTime date)
        {
            XFont footerFont = new XFont("Arial", 8, XFontStyleEx.Regular);

            for (int p = 0; p < doc.PageCount; p++)
            {
                PdfPage page = doc.Pages[p];
                using (XGraphics gfx = XGraphics.FromPdfPage(page))
                {
                    double footerY = page.Height.Point - 30;

                    string pageNum = $"Page {p + 1} of {doc.PageCount}";
                    XSize pageNumSize = gfx.MeasureString(pageNum, footerFont);
                    double contentWidth = page.Width.Point - MarginLeft - MarginRight;
                    gfx.DrawString(pageNum, footerFont, XBrushes.Gray,
                        new XPoint(MarginLeft + (contentWidth - pageNumSize.Width) / 2, footerY));

                    string genStr = $"Generated {date:dd.MM.yyyy HH:mm}";
                    XSize genSize = gfx.MeasureString(genStr, footerFont);
                    gfx.DrawString(genStr, footerFont, XBrushes.Gray, new XPoint(MarginLeft + contentWidth - genSize.Width, footerY));

                    // The separator rule runs 8 pt above the footer baseline, across the same
                    // content width as the body.
                    gfx.DrawLine(new XPen(BorderColor, 0.5), MarginLeft, footerY - 8, MarginLeft + contentWidth, footerY - 8);
                }
            }
        }

        /// <summary>
        /// Returns yPos when the requested height fits above the bottom margin. Otherwise it
        /// disposes the current graphics, adds and sizes a new A4 page, updates both ref arguments,
        /// and restarts at MarginTop.
        /// </summary>
        private static double EnsureSpace(PdfDocument doc, ref PdfPage page, ref XGraphics gfx, double yPos, double needed)
        {
            // Example: at yPos 780 a 22 pt row would end at 802, past about 791.89, so a new page
            // is started.
            if (yPos + needed <= page.Height.Point - MarginBottom)
            {
                return yPos;
            }

            gfx.Dispose();
            page = doc.AddPage();
            page.Size = PdfSharp.PageSize.A4;
            gfx = XGraphics.FromPdfPage(page);
            return MarginTop;
        }

        /// <summary>
        /// Fills one background across the summed column widths, starting at the first column's X,
        /// then writes each title and draws an underline. At least one column must be passed
        /// because columns[0] is read.
        /// </summary>
        private static void DrawTableHeaderRow(XGraphics gfx, double yPos, double rowHeight, params (double X, double Width, string Text)[] columns)
        {
            XFont headerFont = new XFont("Arial", 9, XFontStyleEx.Bold);
            double totalWidth = 0;
            for (int i = 0; i < columns.Length; i++)
            {
                totalWidth += columns[i].Width;
            }

            gfx.DrawRectangle(new XSolidBrush(HeaderBg), columns[0].X, yPos, totalWidth, rowHeight);
            for (int i = 0; i < columns.Length; i++)
            {
                (double cx, double cw, string ct) = columns[i];
                gfx.DrawString(ct, headerFont, new XSolidBrush(BrandBlue), new XPoint(cx + 6, yPos + 15));
            }
            gfx.DrawLine(new XPen(BrandBlue, 0.8), columns[0].X, yPos + rowHeight, columns[0].X + totalWidth, yPos + rowHeight);
        }

        /// <summary>
        /// Keeps only the non-null, non-empty parts and joins them with the separator, returning
        /// null rather than an empty string when nothing remains.
        /// </summary>
        private static string JoinNonEmpty(string separator, params string[] parts)
        {
            List<string> kept = new List<string>();
            foreach (string part in parts)
            {
                if (!string.IsNullOrEmpty(part))
                {
                    kept.Add(part);
                }
            }
            if (kept.Count == 0)
            {
                return null;
            }
            return string.Join(separator, kept);
        }
    }
}
