using System;
using System.Drawing;
using Taltatec.Vanguard.ScanCommon.Helpers;
using ZXing;

namespace Taltatec.Vanguard.ScanCommon.SeparatorRecognizer
{
    /// <summary>
    /// Reads the barcodes of the pages: a separator sheet's barcode reads the configured separator text,
    /// a separation label's barcode starts with the configured label prefix.
    /// </summary>
    public class SeparatorRecognizer : ISeparatorRecognizer
    {
        private readonly IValueResolver _valueResolver;

        public SeparatorRecognizer(IValueResolver valueResolver)
        {
            _valueResolver = valueResolver;
        }

        public string DetectDocumentNumber(Bitmap image)
        {
            var reader = new BarcodeReader { Options = { TryHarder = true } };
            return reader.Decode(image)?.Text ?? string.Empty;
        }

        public bool IsSeparator(Bitmap image)
        {
            var text = DetectDocumentNumber(image);
            return text.Length > 0 && text == _valueResolver.GetValue("SeparatorSheetText");
        }

        public bool IsSeparatorLabel(Bitmap image)
        {
            var text = DetectDocumentNumber(image);
            return text.Length > 0 && text.StartsWith(_valueResolver.GetValue("SeparationLabelPrefix"), StringComparison.Ordinal);
        }
    }
}
