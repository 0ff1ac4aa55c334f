/*
 * Drives the scanner options window from the main window through the shared Ambiente fixture. It
 * checks what saving writes to configScanner.ini, what reopening shows, and what happens when
 * saving fails. Both tests change process-wide state, the ini file and the SCANNER_PAGES_DIR
 * variable, which works only because tests run one at a time.
 */
using System.IO;
using System.Windows.Forms;
using UrbiUpComponent.Scanner;
using Xunit;

namespace UrbiUp.Tests
{
    [Collection("Programma")]
    public class OpzioniScannerTest
    {
        private readonly Ambiente a;

        public OpzioniScannerTest(Ambiente a)
        {
            this.a = a;
        }

        [Fact]
        public void FinestraPrincipale_OpzioniSalvateERiproposte()
        {
            string sorgente = a.Sorgente("Opzioni", new string[1]);
            // Removing the ini first means the file checked below holds only what this save wrote.
            File.Delete(a.Cartella + "configScanner.ini");
            a.Clicca(a.Principale, "opzioniScannerBtn");
            OpzioniScanner o = a.AttendiFinestra<OpzioniScanner>();
            a.ScegliScanner(o, sorgente, "PDF");
            a.Sui(() => Ambiente.Controllo<NumericUpDown>(o, "qualitaUpDown").Value = 55);
            a.Clicca(o, "OkButton");
            a.Attendi(() => o.IsDisposed, "chiusura delle opzioni");

            // One key per line. Only the scanner, format and quality were chosen, so the other
            // values are what the window proposed.
            Assert.Equal("NomeScanner=Opzioni|UsaADF=false|UsaDuplex=false|Colore=Gray|Risoluzione=300|MostraAvanzamento=false|Formato=PDF|Qualita=55",
                string.Join("|", File.ReadAllLines(a.Cartella + "configScanner.ini")));
            Assert.NotNull(a.UltimoMessaggio("Parametri salvati correttamente"));

            a.Clicca(a.Principale, "opzioniScannerBtn");
            o = a.AttendiFinestra<OpzioniScanner>();
            // Reopening reads the saved file back: the combos and the quality box show the values
            // just written.
            Assert.Equal("Opzioni|Gray|300|PDF|55", a.Sui(() => string.Join("|", Ambiente.Controllo<ComboBox>(o, "scannerList").Text,
                Ambiente.Controllo<ComboBox>(o, "colore").Text, Ambiente.Controllo<ComboBox>(o, "risoluzione").Text,
                Ambiente.Controllo<ComboBox>(o, "formatoBox").Text, Ambiente.Controllo<NumericUpDown>(o, "qualitaUpDown").Value)));
            a.Clicca(o, "AnnullaButton");
            a.Attendi(() => o.IsDisposed, "chiusura delle opzioni");
        }

        [Fact]
        public void SenzaScanner_IlSalvataggioNonRiuscitoNonVieneDatoPerFatto()
        {
            // Points the scanner pages at a folder the test never creates, so the window has no
            // scanner and OK cannot save.
            System.Environment.SetEnvironmentVariable("SCANNER_PAGES_DIR", a.Cartella + "nessuno/");
            try
            {
                a.Clicca(a.Principale, "opzioniScannerBtn");
                OpzioniScanner o = a.AttendiFinestra<OpzioniScanner>();
                a.Clicca(o, "OkButton");
                a.Attendi(() => o.IsDisposed, "chiusura delle opzioni");
            }
            finally
            {
                // Restored in finally so later tests see the fixture's pages folder again even if
                // waiting for the window fails.
                System.Environment.SetEnvironmentVariable("SCANNER_PAGES_DIR", a.Pagine);
            }
            // OK must show the failure message, not the success one.
            Assert.NotNull(a.UltimoMessaggio("Errore durante il salvataggio dei parametri"));
        }
    }
}
