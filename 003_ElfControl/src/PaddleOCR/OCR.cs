using System;
using RapidOcrNet;
using SkiaSharp;

namespace ElfControl.PaddleOCR
{
    /// <summary>
    /// The shared OCR engine (PaddleOCR PP-OCR models run through RapidOcrNet).
    /// </summary>
    public static class OCR
    {
        private static RapidOcr _ocr;
        private static readonly object _lock = new object();

        public static void Init()
        {
            lock (_lock)
            {
                if (_ocr != null) return;
                var ocr = new RapidOcr();
                ocr.InitModels();
                _ocr = ocr;
            }
        }

        public static string DetectText(string imagefile)
        {
            lock (_lock)
                return _ocr.Detect(imagefile, RapidOcrOptions.Default).StrRes;
        }

        public static string DetectTextBase64(string base64)
        {
            using var bmp = SKBitmap.Decode(Convert.FromBase64String(base64));
            lock (_lock)
                return _ocr.Detect(bmp, RapidOcrOptions.Default).StrRes;
        }

        public static void Dispose()
        {
            lock (_lock)
            {
                _ocr?.Dispose();
                _ocr = null;
            }
        }
    }
}
