/*
 * Each test sets up a simulated scanner source and sends a PADSCAN request through the fixture. It
 * then checks the callback text and the files archived from the number ProssimoArchiviato gave
 * beforehand. The windowed tests leave the request pending while they drive FormScansione or
 * ScansioniErrate, then read the response. The headless tests save scanner options first and get
 * the answer directly.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows.Forms;
using PdfSharp.Pdf.IO;
using UrbiUpComponent;
using Xunit;

namespace UrbiUp.Tests
{
    /// <summary>
    /// GET /PADSCAN through the local server: with the scan window (S) driven as a user would, and
    /// headless (N) with the saved scanner options.
    /// </summary>
    [Collection("Programma")]
    public class ScansioneTest
    {
        private readonly Ambiente a;

        public ScansioneTest(Ambiente a)
        {
            this.a = a;
        }

        private static int Pagine(string pdf)
        {
            // Counts pages by opening the PDF in import mode; a file that is not a readable PDF
            // makes it throw.
            return PdfReader.Open(pdf, PdfDocumentOpenMode.Import).PageCount;
        }

        private FormScansione ApriEAcquisisci(string sorgente, string formato)
        {
            // Waits for the scan window opened by the pending request, then picks source and
            // format and acquires. It waits for three pages and an enabled Save, so it suits only
            // three-page sources.
            FormScansione f = a.AttendiFinestra<FormScansione>();
            a.ScegliScanner(f, sorgente, formato);
            a.Clicca(f, "acquisisciBtn");
            a.Attendi(() => Ambiente.Controllo<TextBox>(f, "txtBoxPagineTotali").Text == "3" && Ambiente.Controllo<Button>(f, "SaveButton").Enabled, "3 pagine acquisite");
            return f;
        }

        [Fact]
        public void ConFinestra_TrePagineNavigabiliSalvateInUnPdf()
        {
            a.Sorgente("Finestra", new string[3]);
            // Number the next archived document will get; both the callback and the archive lookup
            // use it.
            int n = a.ProssimoArchiviato();
            Task<HttpResponseMessage> risposta = a.Richiedi("PADSCAN", Ambiente.ParametriScansione("X", "S", "final", "pdf"));
            FormScansione f = ApriEAcquisisci("Finestra", "PDF");

            TextBox pagina = Ambiente.Controllo<TextBox>(f, "txtBoxPagCorrente");
            // After acquisition the last page, 3, is shown.
            Assert.Equal("3", a.Sui(() => pagina.Text));
            Assert.NotNull(a.Sui(() => Ambiente.Controllo<PictureBox>(f, "pictureBox1").Image));
            a.Sui(() => Ambiente.Controllo<Button>(f, "bottone_indietro").PerformClick());
            a.Sui(() => Ambiente.Controllo<Button>(f, "bottone_indietro").PerformClick());
            Assert.Equal("1", a.Sui(() => pagina.Text));
            // On page 1 going back is disabled.
            Assert.False(a.Sui(() => Ambiente.Controllo<Button>(f, "bottone_indietro").Enabled));
            a.Sui(() => Ambiente.Controllo<Button>(f, "bottone_avanti").PerformClick());
            Assert.Equal("2", a.Sui(() => pagina.Text));
            // A page box left empty or at 0 shows the first page.
            foreach (string scritto in new[] { "", "0" })
            {
                a.Sui(() => pagina.Text = scritto);
                // OnLeave is protected, so it is invoked through reflection to stand for focus
                // leaving the box, which is when a typed page is applied.
                a.Sui(() => typeof(Control).GetMethod("OnLeave", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(pagina, new object[] { System.EventArgs.Empty }));
                Assert.Equal("1", a.Sui(() => pagina.Text));
                Assert.False(a.Sui(() => Ambiente.Controllo<Button>(f, "bottone_indietro").Enabled));
            }
            a.Clicca(f, "SaveButton");

            // Final PDF: the callback carries the archive number and a third value '1'.
            Assert.Equal("cb('OK','" + n + "','1')", risposta.Result.Content.ReadAsStringAsync().Result);
            KeyValuePair<string, string> archiviato = a.Archiviati(n).Single();
            Assert.Equal(3, Pagine(archiviato.Key));
            // Line endings are normalised and the newline is part of the match, so INSERTTEMP
            // could not pass for INSERT.
            Assert.Contains("DOCORE_CALL=INSERT\n", archiviato.Value.Replace("\r", ""));
            Assert.Contains("DOCORE_tipodoc=FATTURA", archiviato.Value);
        }

        [Fact]
        public void ConFinestra_TiffTemporaneoEAnnulla()
        {
            a.Sorgente("FinestraTiff", new string[3]);
            int n = a.ProssimoArchiviato();
            Task<HttpResponseMessage> risposta = a.Richiedi("PADSCAN", Ambiente.ParametriScansione("X", "S", "temp", "tiff"));
            FormScansione f = ApriEAcquisisci("FinestraTiff", "TIFF");
            a.Clicca(f, "SaveButton");

            // The temp TIFF callback has no third value.
            Assert.Equal("cb('OK','" + n + "')", risposta.Result.Content.ReadAsStringAsync().Result);
            // The using releases the TIFF file after its three frames are counted.
            using (Image tiff = Image.FromFile(a.Archiviati(n).Single().Key))
            {
                Assert.Equal(3, tiff.GetFrameCount(FrameDimension.Page));
            }

            // A second request cancelled from its window answers KO and archives nothing at n + 1.
            risposta = a.Richiedi("PADSCAN", Ambiente.ParametriScansione("X", "S", "final", "pdf"));
            a.Clicca(a.AttendiFinestra<FormScansione>(), "annullaBtn");
            Assert.Equal("cb('KO','')", risposta.Result.Content.ReadAsStringAsync().Result);
            Assert.Empty(a.Archiviati(n + 1));
        }

        [Fact]
        public void SenzaFinestra_DocumentiMistiConProtocolloDalCodiceABarre()
        {
            // Five pages with barcodes on pages 1 and 4, reported lengths 3 and 2, and RGB options
            // saved.
            a.OpzioniScanner(a.Sorgente("MistiK", new[] { "Z7001_1", null, null, "Z7002_1", null }, "3|2"), "RGB");
            Dictionary<string, string> parametri = Ambiente.ParametriScansione("K", "N", "temp", "pdf");
            parametri["serial_protocol"] = "AUTO";
            int n = a.ProssimoArchiviato();

            // One document per barcode; their archive numbers are joined with '§'.
            Assert.Equal("cb('OK','" + n + "§" + (n + 1) + "')", a.Risposta("PADSCAN", parametri));

            List<KeyValuePair<string, string>> archiviati = a.Archiviati(n);
            // Each file is named by its number and the barcode text before the underscore; pages
            // 1–3 and 4–5 make the two PDFs.
            Assert.Equal(new[] { n + "_Z7001.pdf", (n + 1) + "_Z7002.pdf" }, archiviati.Select(f => Path.GetFileName(f.Key)));
            Assert.Equal(new[] { 3, 2 }, archiviati.Select(f => Pagine(f.Key)));
            Assert.Contains("DOCORE_CALL=INSERTTEMP", archiviati[0].Value);
        }

        [Fact]
        public void SenzaFinestra_ModoKSenzaLunghezzeDocumentiOConProtocolloFissoCorto()
        {
            // The scanner does not report the pages of each document: one document, named by its barcode.
            a.OpzioniScanner(a.Sorgente("SenzaLunghezze", new[] { "Z7006", null }), "RGB");
            Dictionary<string, string> parametri = Ambiente.ParametriScansione("K", "N", "temp", "pdf");
            parametri["serial_protocol"] = "AUTO";
            int n = a.ProssimoArchiviato();
            // One barcode for two pages gives a single document.
            Assert.Equal("cb('OK','" + n + "')", a.Risposta("PADSCAN", parametri));
            Assert.Equal(n + "_Z7006.pdf", Path.GetFileName(a.Archiviati(n).Single().Key));
            Assert.Equal(2, Pagine(a.Archiviati(n).Single().Key));

            // A fixed, shorter serial_protocol replaces the barcode in the file name.
            parametri["serial_protocol"] = "Z70";
            Assert.Equal("cb('OK','" + (n + 1) + "')", a.Risposta("PADSCAN", parametri));
            Assert.Equal((n + 1) + "_Z70.pdf", Path.GetFileName(a.Archiviati(n + 1).Single().Key));
        }

        [Fact]
        public void SenzaFinestra_ModoQNominaIDocumentiDalCode39()
        {
            // Code 39 barcodes, one page per document.
            a.OpzioniScanner(a.Sorgente("CodiceQ", new[] { "Z7003", "Z7004" }, "1|1", ZXing.BarcodeFormat.CODE_39), "RGB");
            int n = a.ProssimoArchiviato();

            Assert.Equal("cb('OK','" + n + "§" + (n + 1) + "')", a.Risposta("PADSCAN", Ambiente.ParametriScansione("Q", "N", "temp", "pdf")));
            Assert.Equal(new[] { n + "_Z7003.pdf", (n + 1) + "_Z7004.pdf" }, a.Archiviati(n).Select(f => Path.GetFileName(f.Key)));
        }

        [Fact]
        public void SenzaFinestra_ModoCMostraLePagineNonRiconosciute()
        {
            // Neither page's barcode text gives a document; in mode C they are shown in
            // ScansioniErrate while the request waits.
            a.OpzioniScanner(a.Sorgente("Errate", new[] { "XYZ", "XYZ" }), "RGB");
            Task<HttpResponseMessage> risposta = a.Richiedi("PADSCAN", Ambiente.ParametriScansione("C", "N", "temp", "pdf"));

            ScansioniErrate errate = a.AttendiFinestra<ScansioniErrate>();
            Image prima = a.Sui(() => Ambiente.Controllo<PictureBox>(errate, "pictureBox1").Image);
            Assert.NotNull(prima);
            // On the first page going back is disabled.
            Assert.False(a.Sui(() => Ambiente.Controllo<Button>(errate, "indietroBtn").Enabled));
            a.Sui(() => Ambiente.Controllo<Button>(errate, "avantiBtn").PerformClick());
            // The page left behind is released.
            Assert.Throws<System.ArgumentException>(() => prima.Width);
            // On the second and last page forward is disabled and back is enabled.
            Assert.False(a.Sui(() => Ambiente.Controllo<Button>(errate, "avantiBtn").Enabled));
            Assert.True(a.Sui(() => Ambiente.Controllo<Button>(errate, "indietroBtn").Enabled));
            a.Sui(() => errate.Close());

            // Closing the window lets the pending request finish with OK.
            Assert.StartsWith("cb('OK',", risposta.Result.Content.ReadAsStringAsync().Result);
        }

        [Fact]
        public void SenzaFinestra_TutteLePagineInUnPdfA()
        {
            a.OpzioniScanner(a.Sorgente("DuePagine", new string[2]), "RGB");
            int n = a.ProssimoArchiviato();

            Assert.Equal("cb('OK','" + n + "')", a.Risposta("PADSCAN", Ambiente.ParametriScansione("X", "N", "temp", "pdfa")));
            string pdf = a.Archiviati(n).Single().Key;
            Assert.Equal(2, Pagine(pdf));
            // The PDF/A identification key appears in the file's metadata.
            Assert.Contains("pdfaid:part", File.ReadAllText(pdf));
        }

        [Fact]
        public void SenzaFinestra_OpzioniNonImpostateRispondeKO()
        {
            // Empty colour in the saved options: headless scanning answers KO and shows a message.
            a.OpzioniScanner(a.Sorgente("SenzaColore", new string[1]), "");
            Assert.Equal("cb('KO','')", a.Risposta("PADSCAN", Ambiente.ParametriScansione("X", "N", "temp", "pdf")));
            Assert.NotNull(a.UltimoMessaggio("Opzioni scanner non impostate"));
        }
    }
}
