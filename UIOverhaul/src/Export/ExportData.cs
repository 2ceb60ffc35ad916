using System;
using System.Collections.Generic;
using UIOverhaul.GroundArea;
using UIOverhaul.Products;

namespace UIOverhaul.Export
{
    /// <summary>
    /// Everything the PDF report shows, gathered by ExportManager so the builder itself touches
    /// no scene or service.
    /// </summary>
    public class ExportData
    {
        public string ProjectName;
        public DateTime Date;
        public string UserName;
        public string UserFirm;
        public string UserPhone;
        public string UserEmail;
        public byte[] LogoPng;
        public byte[] ScreenshotPng;
        public List<ProductRow> Products;
        public AreaSummary AreaSummary;
        // Parallel to AreaSummary.Materials by index.
        public string[] MaterialDisplayNames;
    }

    /// <summary>One product code of the scene with its count.</summary>
    public class ProductRow
    {
        public string Code;
        public int Quantity;
        // Null when the catalog gives no numeric capacity; the row then adds nothing to the total.
        public int? UnitCapacity;
        public bool HasPrice;
        public PriceCurrency Currency;
        public decimal UnitPrice;
    }
}
