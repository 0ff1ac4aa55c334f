/*
 * Runs the whole program inside the test process, once per test collection. It points Utils' base
 * and documents folders at a new temporary folder, sets SCANNER_PAGES_DIR for scanner pages,
 * starts DocServerStandIn on port 18090 with a fixed user, then runs FormPrincipale on its own STA
 * thread and waits until the form has loaded. A forms timer on that thread answers message boxes
 * and records their text in Messaggi. Tests reach the window through Sui, Clicca and the Attendi
 * helpers, reach the local server through Richiedi and Risposta, and read the archive through
 * Archiviati and ProssimoArchiviato; Dispose closes the window and stops the server.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using DocServer;
using UrbiUpComponent;
using Xunit;
using ZXing;

namespace UrbiUp.Tests
{
    // Every test that makes forms belongs here: Mono posts to the forms' synchronization context
    // through a control made on the first thread that creates a form, which must be the UI thread.
    [CollectionDefinition("Programma")]
    public class Programma : ICollectionFixture<Ambiente>
    {
    }

    /// <summary>
    /// The program as a user runs it: the main window on its own UI thread, with the local server on
    /// its port, the document-server stand-in, a scanner pages folder, and someone who answers the
    /// message boxes (Yes where there is one, else OK) and notes their text.
    /// </summary>
    public class Ambiente : IDisposable
    {
        public const string Utente = "UTENTE";
        public const string Password = "SEGRETO1";
        public const string HostDocumentale = "127.0.0.1:18090";
        /// <summary>
        /// User and password are wrapped as X^user^password^X and passed through Rotor.Encrypt.
        /// They match the credentials DocServerStandIn is started with below.
        /// </summary>
        public static readonly string Login = Rotor.Encrypt("X^" + Utente + "^" + Password + "^X");

        /// <summary>
        /// A new folder for each run, ending in a slash, so every path below is built by simple
        /// concatenation.
        /// </summary>
        public readonly string Cartella = Path.Combine(Path.GetTempPath(), "urbiup-" + Guid.NewGuid().ToString("N")) + "/";
        public string Archivio { get { return Cartella + "archivio/"; } }
        public string Pagine { get { return Cartella + "pagine/"; } }
        /// <summary>
        /// Assigned on the UI thread; the constructor does not return until Load has run.
        /// </summary>
        public FormPrincipale Principale;
        public readonly List<string> Messaggi = new List<string>();

        private readonly DocServerStandIn documentale;
        /// <summary>
        /// Risposta blocks on .Result, so this timeout limits how long a test can hang on one
        /// request.
        /// </summary>
        private readonly HttpClient http = new HttpClient { Timeout = TimeSpan.FromMinutes(3) };
        /// <summary>
        /// Records message boxes already answered, so a box still visible on the next tick is not
        /// recorded twice.
        /// </summary>
        private readonly HashSet<Form> risposti = new HashSet<Form>();

        public Ambiente()
        {
            // Set before FormPrincipale is created, so the program's folders already point into
            // the test folder when the form is built.
            Utils.cartellaBase = Cartella;
            Utils.cartellaDocumenti = Cartella + Utils.CARTELLA_TEMPORANEI;
            Directory.CreateDirectory(Utils.cartellaDocumenti);
            // Sorgente writes its page images under this folder, one subfolder per source.
            Environment.SetEnvironmentVariable("SCANNER_PAGES_DIR", Pagine);
            // This port must match HostDocumentale, which requests pass as host.
            documentale = new DocServerStandIn(18090, Archivio, Utente, Password);
            documentale.Start();

            ManualResetEvent pronta = new ManualResetEvent(false);
            Thread ui = new Thread(() =>
            {
                // The test runner's context would flow into this thread; the forms need their own.
                SynchronizationContext.SetSynchronizationContext(null);
                Principale = new FormPrincipale();
                // pronta is set only after the responder timer starts, so no test runs before the
                // window exists and boxes can be answered.
                Principale.Load += (s, e) => { avviaRisponditore(); pronta.Set(); };
                Application.Run(Principale);
            });
            // Windows Forms needs a single-threaded apartment, and the background flag keeps this
            // thread from holding the process open.
            ui.SetApartmentState(ApartmentState.STA);
            ui.IsBackground = true;
            ui.Start();
            pronta.WaitOne();
        }

        public void Dispose()
        {
            // Closing the main form on its thread ends Application.Run, and with it the UI thread.
            Sui(() => Principale.Close());
            documentale.Stop();
        }

        private void avviaRisponditore()
        {
            // A forms timer ticks on the UI thread, so it can touch dialogs without Invoke. It
            // also keeps ticking while a modal box runs its own message loop.
            System.Windows.Forms.Timer t = new System.Windows.Forms.Timer { Interval = 100 };
            t.Tick += (s, e) =>
            {
                // The list is copied first, because setting DialogResult closes a modal form and
                // can change OpenForms during the loop.
                foreach (Form f in Application.OpenForms.Cast<Form>().ToArray())
                {
                    // The box type is matched by its name and its text is read from the non-public
                    // field msgbox_text, so this depends on those internal names in the forms
                    // library in use.
                    if (f.GetType().Name == "MessageBoxForm" && f.Visible && risposti.Add(f))
                    {
                        // Locked because test threads read Messaggi through UltimoMessaggio while
                        // this runs on the UI thread.
                        lock (Messaggi)
                        {
                            Messaggi.Add(f.Text + ": " + f.GetType().GetField("msgbox_text", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(f));
                        }
                        f.DialogResult = f.Controls.Cast<Control>().Any(c => c.Text == "Yes") ? DialogResult.Yes : DialogResult.OK;
                    }
                }
            };
            t.Start();
        }

        public string UltimoMessaggio(string parte)
        {
            lock (Messaggi)
            {
                // Returns the latest entry, as "title: text", that contains parte in its title or
                // text, or null if there is none.
                return Messaggi.LastOrDefault(m => m.Contains(parte));
            }
        }

        /// <summary>
        /// Runs on the UI thread and waits for it.
        /// </summary>
        public T Sui<T>(Func<T> f)
        {
            // Invoke blocks until the delegate has run on the UI thread and hands back its result;
            // Principale is set because the constructor waited for Load.
            return (T)Principale.Invoke(f);
        }

        public void Sui(Action a)
        {
            Principale.Invoke(a);
        }

        /// <summary>
        /// Clicks a button without waiting, for buttons that open modal windows.
        /// </summary>
        public void Clicca(Form f, string nome)
        {
            // BeginInvoke returns at once. With Invoke the test thread would wait until the modal
            // window closed, and could not find that window first.
            Principale.BeginInvoke(new Action(() => Controllo<Button>(f, nome).PerformClick()));
        }

        /// <summary>
        /// Picks the source (which opens it), grey, 300 DPI and the format, as a user would.
        /// </summary>
        public void ScegliScanner(Form f, string sorgente, string formato)
        {
            Sui(() =>
            {
                Controllo<ComboBox>(f, "scannerList").SelectedItem = sorgente;
                Controllo<ComboBox>(f, "colore").SelectedItem = NTwain.Data.PixelType.Gray;
                ComboBox risoluzione = Controllo<ComboBox>(f, "risoluzione");
                // The resolution is picked by its displayed text. If no item reads exactly "300",
                // FindStringExact gives -1 and the selection is cleared.
                risoluzione.SelectedIndex = risoluzione.FindStringExact("300");
                Controllo<ComboBox>(f, "formatoBox").SelectedItem = formato;
            });
        }

        public static T Controllo<T>(Form f, string nome) where T : Control
        {
            // Searches child controls at any depth by Name; if the name is missing, the empty
            // result throws IndexOutOfRangeException.
            return (T)f.Controls.Find(nome, true)[0];
        }

        public void Attendi(Func<bool> condizione, string cosa)
        {
            // Runs the condition on the UI thread every 100 ms. After 60 seconds without success,
            // the test fails with "Atteso: " plus cosa.
            DateTime limite = DateTime.Now.AddSeconds(60);
            while (!Sui(condizione))
            {
                Assert.True(DateTime.Now < limite, "Atteso: " + cosa);
                Thread.Sleep(100);
            }
        }

        public T AttendiFinestra<T>() where T : Form
        {
            T trovata = null;
            // The condition stores the first visible form of type T as it checks, so the form
            // returned is the one found on the passing check.
            Attendi(() => (trovata = Application.OpenForms.OfType<T>().FirstOrDefault(f => f.Visible)) != null, typeof(T).Name);
            return trovata;
        }

        public System.Threading.Tasks.Task<HttpResponseMessage> Richiedi(string pagina, IDictionary<string, string> parametri)
        {
            // Values are escaped but keys are not. Requests go to the local server on port 8085.
            string query = string.Join("&", parametri.Select(p => p.Key + "=" + Uri.EscapeDataString(p.Value)));
            return http.GetAsync("http://127.0.0.1:8085/" + pagina + "?" + query);
        }

        public string Risposta(string pagina, IDictionary<string, string> parametri)
        {
            // Blocks on both the request and the body read. Any status, 404 included, still gives
            // back the body text.
            return Richiedi(pagina, parametri).Result.Content.ReadAsStringAsync().Result;
        }

        /// <summary>
        /// Files the document-server stand-in stored from number 'da' on, with their fields.
        /// </summary>
        public List<KeyValuePair<string, string>> Archiviati(int da)
        {
            // For each number from da upward, pairs the single file named n_* with n.txt, and
            // Single throws unless exactly one such file exists. For example, numbers 3, 4 and 5
            // on disk with da = 4 give the entries for 4 and then 5.
            return Numeri().Where(n => n >= da).OrderBy(n => n).Select(n => new KeyValuePair<string, string>(
                Directory.GetFiles(Archivio, n + "_*").Single(), File.ReadAllText(Archivio + n + ".txt"))).ToList();
        }

        public int ProssimoArchiviato()
        {
            // Gives one past the highest number, or 1 for an empty or missing archive, in line
            // with how DocServerStandIn numbers the next upload.
            return Numeri().DefaultIfEmpty(0).Max() + 1;
        }

        private IEnumerable<int> Numeri()
        {
            // Only .txt names made entirely of digits count. A stored upload such as 3_doc0.txt
            // has a .txt extension but fails the digit test, so it is skipped.
            return Directory.Exists(Archivio) ? Directory.GetFiles(Archivio, "*.txt").Select(Path.GetFileNameWithoutExtension)
                .Where(n => n.All(char.IsDigit)).Select(int.Parse).ToList() : new List<int>();
        }

        /// <summary>
        /// A scanner source whose pages carry the given barcodes (null: a blank page), with an
        /// optional documenti.txt.
        /// </summary>
        public string Sorgente(string nome, string[] codici, string documenti = null, BarcodeFormat formato = BarcodeFormat.CODE_128)
        {
            string cartella = Pagine + nome + "/";
            Directory.CreateDirectory(cartella);
            BarcodeWriter scrittore = new BarcodeWriter { Format = formato, Options = { Width = 500, Height = 120, Margin = 20 } };
            for (int i = 0; i < codici.Length; i++)
            {
                using (Bitmap pagina = new Bitmap(620, 880))
                using (Graphics g = Graphics.FromImage(pagina))
                {
                    g.Clear(Color.White);
                    // A black bar 40, 60, 80… pixels wide (wider by 20 on each page) sits below
                    // the code, so no two pages are identical even when they are blank or carry
                    // the same code.
                    g.FillRectangle(Brushes.Black, 40, 800, 40 + 20 * i, 20);
                    if (codici[i] != null)
                    {
                        using (Bitmap codice = scrittore.Write(codici[i]))
                        {
                            g.DrawImage(codice, 60, 380);
                        }
                    }
                    // Pages are named pagina0.png, pagina1.png and so on, in the order of codici.
                    pagina.Save(cartella + "pagina" + i + ".png", ImageFormat.Png);
                }
            }
            if (documenti != null)
            {
                File.WriteAllText(cartella + "documenti.txt", documenti);
            }
            // Returns only the name; the folder is Pagine plus that name.
            return nome;
        }

        public void OpzioniScanner(string scanner, string colore, string formato = "PDF")
        {
            // Writes key=value lines with ADF, duplex and progress off, 200 DPI and quality 80;
            // only scanner, colour and format vary.
            File.WriteAllText(Cartella + "configScanner.ini", "NomeScanner=" + scanner + "\nUsaADF=false\nUsaDuplex=false\nColore=" + colore
                + "\nRisoluzione=200\nMostraAvanzamento=false\nFormato=" + formato + "\nQualita=80\n");
        }

        public static Dictionary<string, string> ParametriScansione(string modo, string interfaccia, string creazione, string mime)
        {
            // A full set of scan parameters with the optional features off (N, empty or NONE)
            // except those passed in. Login and host are the same as for acquisition, so uploads
            // go to DocServerStandIn.
            return new Dictionary<string, string>
            {
                { "operative_mode", modo }, { "creation_mode", creazione }, { "view_options", "N" }, { "view_interface", interfaccia },
                { "filename", "scansione" }, { "mime", mime }, { "quality", "80" }, { "callback", "cb" }, { "folderdms", "" },
                { "numdoctoacquire", "N" }, { "numpagefordoc", "" }, { "serial_protocol", "NONE" }, { "manual_mode", "N" },
                { "enable_classification", "N" }, { "enable_read_datamatrix", "N" }, { "enable_read_pdf417", "N" }, { "enable_ocr", "N" },
                { "urlserviceupload", "" }, { "urlservicecreatedoc", "" }, { "urlservicenotify", "" }, { "login", Login },
                { "password", "" }, { "company", "" }, { "classe_documentale", "FATTURA" }, { "host", HostDocumentale }, { "archivio", "GEN" }
            };
        }
    }
}
