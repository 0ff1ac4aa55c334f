// Stand-in for the BarcodeImaging Code39 reader, which is not served here: the members that
// FormScansione calls, handing the reading on to ZXing.Net's Code39 decoder.
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using ZXing;

public static class BarcodeImaging
{
    public enum ScanDirection { Vertical, Horizontal }

    public enum BarcodeType { Code39 }

    /// <summary>
    /// Kept for the callers; the whole page is always read.
    /// </summary>
    public static bool UseBarcodeZones = true;

    /// <summary>
    /// Adds the Code39 texts found on the page read in one direction. numscans is not used: ZXing
    /// chooses its own scan lines.
    /// </summary>
    public static void ScanPage(ref ArrayList codici, Bitmap immagine, int numscans, ScanDirection direzione, BarcodeType tipo)
    {
        Leggi(codici, immagine, direzione == ScanDirection.Vertical);
    }

    /// <summary>
    /// Reads the page in both directions.
    /// </summary>
    public static void FullScanPage(ref ArrayList codici, Bitmap immagine, int numscans)
    {
        Leggi(codici, immagine, false);
        Leggi(codici, immagine, true);
    }

    private static void Leggi(ArrayList codici, Bitmap immagine, bool verticale)
    {
        BarcodeReader lettore = new BarcodeReader();
        lettore.Options.PossibleFormats = new List<BarcodeFormat> { BarcodeFormat.CODE_39 };
        lettore.Options.TryHarder = true;
        using (Bitmap copia = new Bitmap(immagine))
        {
            if (verticale)
            {
                copia.RotateFlip(RotateFlipType.Rotate90FlipNone);
            }
            Result[] risultati = lettore.DecodeMultiple(copia);
            if (risultati == null)
            {
                return;
            }
            foreach (Result r in risultati)
            {
                if (!codici.Contains(r.Text))
                {
                    codici.Add(r.Text);
                }
            }
        }
    }
}
