/*
 * Drives a TWAIN scanner through an NTwain session and turns the scanned pages into files that
 * UtilSalvataggio uploads, either from an interactive window or with no visible window. The
 * constructor that takes a ParameterCollection chooses the path. With view_interface "N" it skips
 * the designer layout, opens the session, applies the options stored in the configuration file and
 * enables the source at once. Otherwise the user picks a source, sets colour, DPI, feeder and
 * duplex, and presses acquire. Every page is saved as a BMP in a per-session folder, and its path
 * is appended to the lists that the preview and SalvataggioDoc read; in the windowless path each
 * page is also sorted by barcode into documents.
 */
using Griffin.Net.Protocols.Http.Messages;
using NTwain;
using NTwain.Data;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;
using UrbiUpComponent.utilComponenteLibero;
using ZXing;

namespace UrbiUpComponent
{
    public partial class FormScansione : Form
    {
        
        #region import dll gestione finestre

        /// <summary>
        /// Win32 window helpers used by CambiaFocusFinestra to bring another process's main window
        /// to the front.
        /// </summary>
        [DllImport("user32.dll")]
        public static extern bool SetForegroundWindow(IntPtr hWnd);

        [DllImport("user32.dll")]
        private static extern bool ShowWindow(IntPtr hWnd, int nCmdShow);
        /// <summary>
        /// Reports whether a window is minimised, so CambiaFocusFinestra can restore it before
        /// bringing it forward.
        /// </summary>
        [DllImport("user32.dll")]
        private static extern bool IsIconic(IntPtr hWnd);
        #endregion

        /* Inizio dichiarazione classe online principale */
        private Parameter operative_mode;
        /// <summary>
        /// individuaParametri fills each Parameter below from the ParameterCollection given to the
        /// constructor; the parameterless constructor leaves them null, and later code reads .Value
        /// on them directly.
        /// </summary>
        private Parameter creation_mode;
        private Parameter view_options;
        private Parameter view_interface;
        private Parameter filename;
        private Parameter mime;
        private Parameter quality;
        private Parameter callback;
        private Parameter folderdms;
        /// <summary>
        /// Filled from the "numdoctoacquire" key (see individuaParametri);
        /// StartScansioneNoInterfaccia turns duplex on when its value is "S".
        /// </summary>
        private Parameter fronteretro;
        private Parameter numpagefordoc;
        /// <summary>
        /// A value starting with AUTO, in any case, makes the windowless barcode handlers take
        /// protocols from the pages; in mode K any other value is itself used as the protocol.
        /// </summary>
        private Parameter serial_protocol;
        private Parameter manual_mode;
        private Parameter enable_classification;
        private Parameter enable_read_datamatrix;
        private Parameter enable_read_pdf417;
        private Parameter enable_ocr;
        private Parameter urlserviceupload;
        private Parameter urlservicecreatedoc;
        private Parameter urlservicenotify;
        private Parameter login;
        private Parameter password;
        private Parameter company;
        private Parameter classe_documentale;


        /*fine dichiarazione classe online principale*/

        #region Getter And Setter
        public Parameter Operative_mode { get => operative_mode; set => operative_mode = value; }
        public Parameter Creation_mode { get => creation_mode; set => creation_mode = value; }
        public Parameter View_options { get => view_options; set => view_options = value; }
        public Parameter View_interface { get => view_interface; set => view_interface = value; }
        public Parameter Filename { get => filename; set => filename = value; }
        public Parameter Mime { get => mime; set => mime = value; }
        public Parameter Quality { get => quality; set => quality = value; }
        public Parameter Callback { get => callback; set => callback = value; }
        public Parameter Folderdms { get => folderdms; set => folderdms = value; }
        public Parameter Fronteretro { get => fronteretro; set => fronteretro = value; }
        public Parameter Numpagefordoc { get => numpagefordoc; set => numpagefordoc = value; }
        public Parameter Serial_protocol { get => serial_protocol; set => serial_protocol = value; }
        public Parameter Manual_mode { get => manual_mode; set => manual_mode = value; }
        public Parameter Enable_classification { get => enable_classification; set => enable_classification = value; }
        public Parameter Enable_read_datamatrix { get => enable_read_datamatrix; set => enable_read_datamatrix = value; }
        public Parameter Enable_read_pdf417 { get => enable_read_pdf417; set => enable_read_pdf417 = value; }
        public Parameter Enable_ocr { get => enable_ocr; set => enable_ocr = value; }
        public Parameter Urlserviceupload { get => urlserviceupload; set => urlserviceupload = value; }
        public Parameter Urlservicecreatedoc { get => urlservicecreatedoc; set => urlservicecreatedoc = value; }
        public Parameter Urlservicenotify { get => urlservicenotify; set => urlservicenotify = value; }
        public Parameter Login { get => login; set => login = value; }
        public Parameter Password { get => password; set => password = value; }
        public Parameter Company { get => company; set => company = value; }
        public Parameter Classe_documentale { get => classe_documentale; set => classe_documentale = value; }
        #endregion

        private List<FileInfo> pagineScansite = new List<FileInfo>();
        /// <summary>
        /// Filled by the windowless transfer handler. pagineRiconosciute gets pages with no barcode
        /// or with a valid protocol; pagineErrate gets pages whose barcodes were all rejected by
        /// trovaBarcodeValidi.
        /// </summary>
        private List<FileInfo> pagineRiconosciute = new List<FileInfo>();
        private List<FileInfo> pagineInviate = new List<FileInfo>();
        /// <summary>
        /// Shown in a ScansioniErrate dialog when the source is disabled, before the upload starts.
        /// </summary>
        private List<FileInfo> pagineErrate = new List<FileInfo>();
        /// <summary>
        /// cancellaTemporanei deletes each of these files; any file whose deletion throws is added
        /// to pagineNonEliminate.
        /// </summary>
        private List<FileInfo> pagineDaCancellare = new List<FileInfo>();
        private List<FileInfo> pagineNonEliminate = new List<FileInfo>();

        /// <summary>
        /// Session folder from Utils; cancellaTemporanei removes it as a whole when the form
        /// closes.
        /// </summary>
        private string cartellaSessione = Utils.getCartellaSessione();
        /// <summary>
        /// Parent name for the per-session image folders; inizializzazione and InitSenzaInterfaccia
        /// append an underscore and a yyyyMMdd_HHmmss timestamp to it.
        /// </summary>
        string cartellaImmaginiBase = Utils.cartellaBase + @"img";
        /// <summary>
        /// Folder that receives every transferred page. It stays empty until one of the two
        /// initialisers runs, so UtilSalvataggio has to be built after them.
        /// </summary>
        string cartellaImmaginiCorrente = "";

        //Visualizzazione anteprima e navigazione
        int indicePaginaVis = -1;
        
        string memoryPolicy = "disk"; //"disk" oppure "memory": se metto una opzione a parte non riconosce la differenza
        /// <summary>
        /// NTwain session for the whole form, created in inizializzazione or InitSenzaInterfaccia
        /// and closed in FormScansione_FormClosed. Most checks here read its State: 3 means the
        /// data source manager is open, 4 means a source is open and its capabilities can be set,
        /// and higher states mean the source is enabled.
        /// </summary>
        private TwainSession _twain;
        /// <summary>
        /// File name relative to Utils.cartellaBase, with one key=value pair per line;
        /// caricaParametri reads it, and in the windowless path OpzioniScannerContainer reads it.
        /// </summary>
        private const string fileConfigurazione = "configScanner.ini";
        /// <summary>
        /// True until the first page of a windowless scan is saved; it picks the name of that first
        /// file in the DataTransferred lambda of InitSenzaInterfaccia.
        /// </summary>
        private bool primoAvvio = true;
        /// <summary>
        /// Receives error text when initialisation fails; only the constructor that takes a
        /// ParameterCollection assigns it.
        /// </summary>
        private ComunicazioneUtente cu;

        /// <summary>
        /// Number of pages transferred so far, also used to name the next file; preview indices run
        /// from 0 to this value minus 1.
        /// </summary>
        private int indiceUltimaPagina = 0;

        private static System.Threading.Semaphore sem = new System.Threading.Semaphore(0, 1);
        /// <summary>
        /// Image and path lists passed together to UtilSalvataggio.SalvataggioDoc. The transfer
        /// handlers append only to listaPathImg and listaPathImgGen, and the preview navigation
        /// loads pages from listaPathImgGen.
        /// </summary>
        private List<Image> listaImmagini;
        private List<String> listaPathImg;
        private List<List<Image>> listaListeImg;
        private List<List<String>> listaListePathImg;
        private List<Image> listaImmaginiGen;
        private List<String> listaPathImgGen;
        private UrbiUpComponent.Scanner.UtilSalvataggio utilSalvataggio;
        private List<String> listaProto;
        /// <summary>
        /// While either of these is set, txtBoxPagCorrente_Leave returns at once.
        /// </summary>
        private bool inAcquisizione = false;
        private bool inNavigazione = false;
        /// <summary>
        /// Proprieta_Click sets this before it opens the driver's settings dialog, so that
        /// _session_SourceDisabled can tell a closed dialog from a finished scan; that handler
        /// clears it again.
        /// </summary>
        private bool daOpzioniDriver = false;
        /// <summary>
        /// Set once a scan has ended; formatoBox_SelectedIndexChanged turns the quality controls
        /// back on only after that.
        /// </summary>
        private bool acquisizioneAvvenuta = false;
        /// <summary>
        /// Worker started by acquisisciBtn_Click; its only job is to marshal AcquisizioneCore back
        /// to the UI thread.
        /// </summary>
        private System.Threading.Thread threadAcquisizione;
        private BackgroundWorker backgroundWorker1;
        /// <summary>
        /// Builds the interactive window with no ParameterCollection. The Parameter properties stay
        /// null, no UtilSalvataggio is created and no saved options are loaded, because
        /// caricaParametri is not called.
        /// </summary>
        public FormScansione()
        {
            InitializeComponent();
            Console.WriteLine("chiamo inizializzazione da FormScansione()");
            Utils.scriviLog("chiamo inizializzazione da FormScansione()");
            inizializzazione();
        }
        /// <summary>
        /// Reads pc first, because view_interface decides between the windowless scan and the
        /// interactive window; only ritorno is kept, as cu.
        /// </summary>
        public FormScansione(ParameterCollection pc, ref List<FileInfo> nonCancellati, ref ComunicazioneUtente ritorno)
        {
            this.cu = ritorno;
            individuaParametri(pc);

            // With "N" the designer layout is never built, because InitializeComponent is not
            // called here. This path may use the form's Handle but none of its controls.
            if (view_interface.Value.Equals("N"))
            {
                this.Hide();
                InitSenzaInterfaccia();

                // Built after InitSenzaInterfaccia because it needs cartellaImmaginiCorrente, and
                // before the scan starts because the transfer handlers call it for each page.
                utilSalvataggio = new UrbiUpComponent.Scanner.UtilSalvataggio(cartellaImmaginiCorrente, pc);
                try
                {
                    StartScansioneNoInterfaccia();
                }
                catch (Exception e)
                {
                    // StartScansioneNoInterfaccia throws this text when the configuration holds no
                    // colour, and it is shown as a warning; every other failure is shown as an
                    // error.
                    if (e.Message.Contains("Opzioni scanner non impostate"))
                    {
                        TopMostMessageBox.Show(e.Message, "Avviso", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    }
                    else
                    {
                        TopMostMessageBox.Show(e.Message, "Errore", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    }
                    Console.WriteLine("(1) stato scanner prima del ForceStepDown: " + _twain.State.ToString());
                    Utils.scriviLog("(1) stato scanner prima del ForceStepDown: " + _twain.State.ToString());
                    // Only the source is closed here. The session is closed by
                    // FormScansione_FormClosed, which runs when ChiusuraFinestraScansione closes
                    // the form.
                    ChiusuraSorgenteESessioneTwain(false);
                    ChiusuraFinestraScansione();
                }

            }
            else
            {
                InitializeComponent();
                Console.WriteLine("chiamo inizializzazione da FormScansione(...)");
                Utils.scriviLog("chiamo inizializzazione da FormScansione(...)");
                // inizializzazione sets cartellaImmaginiCorrente and fills scannerList;
                // UtilSalvataggio is built afterwards because it needs that folder.
                inizializzazione();
                utilSalvataggio = new UrbiUpComponent.Scanner.UtilSalvataggio(cartellaImmaginiCorrente, pc);
                // Restores earlier choices. Selecting the saved scanner fires
                // scannerList_SelectedIndexChanged, which opens that source and fills the colour
                // and DPI lists.
                caricaParametri();
            }
        }
        private void individuaParametri(ParameterCollection pc)
        {
            // Copies each key out of pc into its property; later code reads .Value on these with
            // no null checks.
            Operative_mode = pc.Get("operative_mode");
            Creation_mode = pc.Get("creation_mode");
            View_options = pc.Get("view_options");
            View_interface = pc.Get("view_interface");
            Filename = pc.Get("filename");
            Mime = pc.Get("mime");
            Quality = pc.Get("quality");
            Callback = pc.Get("callback");

            Folderdms = pc.Get("folderdms");
            Fronteretro = pc.Get("numdoctoacquire");
            Numpagefordoc = pc.Get("numpagefordoc");
            Serial_protocol = pc.Get("serial_protocol");
            Manual_mode = pc.Get("manual_mode");
            Enable_classification = pc.Get("enable_classification");
            Enable_read_datamatrix = pc.Get("enable_read_datamatrix");
            Enable_read_pdf417 = pc.Get("enable_read_pdf417");
            Enable_ocr = pc.Get("enable_ocr");

            Urlserviceupload = pc.Get("urlserviceupload");
            Urlservicecreatedoc = pc.Get("urlservicecreatedoc");
            Urlservicenotify = pc.Get("urlservicenotify");

            Login = pc.Get("login");
            Password = pc.Get("password");
            Company = pc.Get("company");

            Classe_documentale = pc.Get("classe_documentale");
        }

        #region gestione eventi scanner
        /// <summary>
        /// Raised when the source leaves the enabled state, both after a scan and after the driver
        /// dialog opened by Proprieta_Click closes.
        /// </summary>
        void _session_SourceDisabled(object sender, EventArgs e)
        {
            Console.WriteLine("Source disabled");
            Utils.scriviLog("Source disabled");
            inAcquisizione = false;
            // Going back needs at least two pages: with 2 pages the preview shows index 1 and can
            // step to 0.
            if (indiceUltimaPagina > 1)
            {
                bottone_indietro.Enabled = true;
            }
            // The controls come back unless this was the driver dialog and no page has been
            // scanned yet; in that one case they keep their current state.
            if (!daOpzioniDriver || !(txtBoxPagineTotali.Text == "0"))
            {
                acquisisciBtn.Enabled = true;
                annullaBtn.Enabled = true;
                SaveButton.Enabled = true;
                Proprieta.Enabled = true;
                txtBoxPagCorrente.Enabled = true;
                barraQualita.Enabled = true;
                qualitaUpDown.Enabled = true;
                formatoBox.Enabled = true;

                // Points the preview index at the last page, which _session_DataTransferred has
                // just loaded; with 3 pages it becomes 2.
                indicePaginaVis = indiceUltimaPagina - 1;
                acquisizioneAvvenuta = true;
            }
            //UTILITY
            if (daOpzioniDriver)
            {
                // Copies the values chosen in the driver dialog back into the form. Setting
                // Checked fires useADF_CheckedChanged and useDuplex_CheckedChanged, which write
                // the same values back to the source.
                useADF.Checked = ((_twain.CurrentSource.Capabilities.CapFeederEnabled.GetCurrent()).Equals(BoolType.True));
                useDuplex.Checked = (_twain.CurrentSource.Capabilities.CapDuplexEnabled.GetCurrent()).Equals(BoolType.True);
                colore.SelectedItem = _twain.CurrentSource.Capabilities.ICapPixelType.GetCurrent();
                risoluzione.SelectedItem = _twain.CurrentSource.Capabilities.ICapXResolution.GetCurrent();
            }
            // Cleared on every exit, so the next disable counts as a scan unless Proprieta_Click
            // sets the flag again.
            daOpzioniDriver = false;
        }

        /// <summary>
        /// Salva la pagina arrivata nella cartella della sessione, la aggiunge alle liste e la
        /// mostra nell'anteprima come ultima pagina.
        /// </summary>
        void _session_DataTransferred(object sender, DataTransferredEventArgs e)
        {
            // The name uses the page count before this page: the first page is img_0.bmp and the
            // second img_1.bmp, so names never repeat within one session folder.
            string path = cartellaImmaginiCorrente + "\\img_" + indiceUltimaPagina + ".bmp";
            // The decoded page is written to disk and disposed at once; only the file is kept.
            using (Image pagina = Image.FromStream(e.GetNativeImageStream()))
            {
                pagina.Save(Utils.percorsoNativo(path), ImageFormat.Bmp);
            }
            listaPathImg.Add(path);
            listaPathImgGen.Add(path);
            indiceUltimaPagina++;
            txtBoxPagCorrente.Text = indiceUltimaPagina.ConvertToString();
            txtBoxPagineTotali.Text = indiceUltimaPagina.ConvertToString();
            // Image.FromFile keeps its file open until the image is disposed, so the previous
            // preview is disposed before it is replaced.
            if (pictureBox1.Image != null)
            {
                pictureBox1.Image.Dispose();
            }
            // While a scan runs, the preview always jumps to the newest page.
            pictureBox1.Image = Image.FromFile(Utils.percorsoNativo(path));
        }

        void _session_TransferError(object sender, TransferErrorEventArgs e)
        {
            // This handler only logs the failing thread; it does not stop or retry the scan.
            PlatformInfo.Current.Log.Info("Got xfer error on thread " + Thread.CurrentThread.ManagedThreadId);
            Console.WriteLine("Got xfer error on thread " + Thread.CurrentThread.ManagedThreadId);
            Utils.scriviLog("Got xfer error on thread " + Thread.CurrentThread.ManagedThreadId);
        }

        void _session_TransferReady(object sender, TransferReadyEventArgs e)
        {
            Console.WriteLine("Transfer ready event on thread " + Thread.CurrentThread.ManagedThreadId);
            Utils.scriviLog("Transfer ready event on thread " + Thread.CurrentThread.ManagedThreadId);
        }
        /// <summary>
        /// Pushes the form's choices to the new source. All three capabilities are first set to
        /// False, and each is then overwritten from its check box only when that box is enabled, so
        /// a disabled option stays off.
        /// </summary>
        void _session_SourceChanged(object sender, EventArgs e)
        {
            Console.WriteLine("sorgente cambiata");
            Utils.scriviLog("sorgente cambiata");
            /*GESTIONE SCANNER*/
            if (_twain != null && _twain.CurrentSource != null)
            {
                _twain.CurrentSource.Capabilities.CapFeederEnabled.SetValue(BoolType.False);
                _twain.CurrentSource.Capabilities.CapDuplexEnabled.SetValue(BoolType.False);
                _twain.CurrentSource.Capabilities.CapIndicators.SetValue(BoolType.False);

                if (useADF.Enabled)
                {
                    _twain.CurrentSource.Capabilities.CapFeederEnabled.SetValue(useADF.Checked ? BoolType.True : BoolType.False);
                }
                if (useDuplex.Enabled)
                {
                    _twain.CurrentSource.Capabilities.CapDuplexEnabled.SetValue(useDuplex.Checked ? BoolType.True : BoolType.False);
                }
                if (scanProgress.Enabled)
                {
                    _twain.CurrentSource.Capabilities.CapIndicators.SetValue(scanProgress.Checked ? BoolType.True : BoolType.False);
                }

                Console.WriteLine("qualità: " + Quality.Value);
                Utils.scriviLog("qualità: " + Quality.Value);
                // The quality parameter seeds the spinner only while it still reads 0, so a value
                // already loaded by caricaParametri or chosen by the user is kept. Both controls
                // accept 0 to 100; a value outside that range, or text Convert.ToInt32 cannot
                // read, throws.
                if (Quality.Value != "" && !Quality.Value.Equals("undefined"))
                {
                    if ((int)qualitaUpDown.Value == 0)
                    {
                        int valoreQualita = Convert.ToInt32(Quality.Value);
                        qualitaUpDown.Value = valoreQualita;
                        barraQualita.Value = valoreQualita;
                    }
                }
                else
                {
                    // An empty or "undefined" quality resets both controls to 0.
                    qualitaUpDown.Value = 0;
                    barraQualita.Value = 0;
                }

                // FindString matches the start of an item and ignores case, so a mime of "pdf"
                // selects "PDF". With no match the index is -1, which clears the selection.
                formatoBox.SelectedIndex = formatoBox.FindString(Mime.Value);
            }
        }
        /// <summary>
        /// Logs every property change; the State case takes no action.
        /// </summary>
        void _session_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            Console.WriteLine("Proprietà cambiata: " + e.PropertyName);
            Utils.scriviLog("Proprietà cambiata: " + e.PropertyName);
            switch (e.PropertyName)
            {
                case "State":
                    {
                        break;
                    }
            }
        }
        #endregion
        #region Inizializzazione e distruzione classe
        /// <summary>
        /// Builds the interactive session: empty page lists, a new image folder, the TWAIN session
        /// with its handlers, and the scanner list. Failures set errore, and one message box is
        /// shown at the end.
        /// </summary>
        void inizializzazione()
        {
            Console.WriteLine("inizializzazione");
            Utils.scriviLog("inizializzazione");

            //lista delle immagini per le pagine scansionate nel singolo documento
            listaImmagini = new List<Image>();
            listaPathImg = new List<String>();

            //lista totale di tutte le immagini scansionate per tutti i documenti
            listaImmaginiGen = new List<Image>();
            listaPathImgGen = new List<String>();


            //lista delle liste di immagini per i singoli documenti
            listaListeImg = new List<List<Image>>();
            listaListePathImg = new List<List<String>>();
            listaProto = new List<string>();

            //creazione cartella principale per la sessione dell'applet
            if (!Directory.Exists(cartellaImmaginiBase))
            {
                // Creates the shared parent folder the first time it is needed.
                Directory.CreateDirectory(cartellaImmaginiBase);
            }
            // The timestamp has one-second resolution, so two sessions started in the same second
            // share a folder; CreateDirectory leaves an existing folder unchanged.
            String timestampSessioneTwain = DateTime.Now.ToString("yyyyMMdd_HHmmss");
            cartellaImmaginiCorrente = cartellaImmaginiBase + "_" + timestampSessioneTwain;
            Directory.CreateDirectory(cartellaImmaginiCorrente);

            bool errore = false;
            try
            {
                try
                {
                    // Identifies this program to the data source manager from the executing
                    // assembly's metadata, declaring image data.
                    var appId = TWIdentity.CreateFromAssembly(NTwain.Data.DataGroups.Image, Assembly.GetExecutingAssembly());

                    //inizializzazione sessione twain
                    _twain = new TwainSession(appId);

                    _twain.SourceChanged += _session_SourceChanged;
                    _twain.TransferReady += _session_TransferReady;
                    _twain.TransferError += _session_TransferError;
                    _twain.DataTransferred += _session_DataTransferred;
                    _twain.SourceDisabled += _session_SourceDisabled;
                    _twain.PropertyChanged += _session_PropertyChanged;
                    _twain.StateChanged += (s, e) =>
                    {
                        Console.WriteLine("Stato Cambiato: " + _twain.State.ToString());
                        Utils.scriviLog("Stato Cambiato: " + _twain.State.ToString());
                    };

                    // NTwain raises its events through this context. It is captured on the thread
                    // that builds the form, so the handlers above can update controls directly.
                    _twain.SynchronizationContext = SynchronizationContext.Current;
                    Console.WriteLine("Scrittura da thread: " + Thread.CurrentThread.Name + "; ID : " + Thread.CurrentThread.ManagedThreadId.ToString());
                    Console.WriteLine("Stato twain prima dell'apertura[1]: " + _twain.State.ToString());

                    Utils.scriviLog("Scrittura da thread: " + Thread.CurrentThread.Name + "; ID : " + Thread.CurrentThread.ManagedThreadId.ToString());
                    Utils.scriviLog("Stato twain prima dell'apertura[1]: " + _twain.State.ToString());

                    // Opens the data source manager only when it is not yet open, that is, below
                    // state 3.
                    if (_twain.State < 3)
                    {
                        _twain.Open();
                        // Enumerating the session lists the sources the manager knows; here they
                        // are only logged.
                        foreach (var item in _twain)
                        {
                            Console.WriteLine("Sorgente: " + item.Name);
                            Utils.scriviLog("Sorgente: " + item.Name);
                        }
                    }
                    /*FINE GESTIONE TWAIN*/
                }
                catch (TwainException e)
                {
                    Console.WriteLine("Eccezione!");
                    Utils.scriviLog("Eccezione!");
                    if (Utils.scriviFileLog)
                    {
                        Utils.scriviLog("Errore durante l'inizializzazione del componente scanner (1) " + e.StackTrace);
                    }
                    // errore skips the list filling below and makes the final block show one
                    // message box.
                    errore = true;

                    Console.WriteLine("(2) stato scanner prima del Close: " + _twain.State.ToString());
                    Utils.scriviLog("(2) stato scanner prima del Close: " + _twain.State.ToString());
                    // false closes only the source; the session stays open until the form closes.
                    ChiusuraSorgenteESessioneTwain(false);
                    ChiusuraFinestraScansione();
                }
                if (!errore)
                {
                    try
                    {
                        // i counts the sources. When there is at least one, the placeholder entry
                        // that the designer put at index 0 is selected.
                        int i = 0;
                        foreach (var successivo in _twain)
                        {
                            scannerList.Items.Add(successivo.Name);
                            i++;
                        }
                        if (_twain != null && i > 0)
                        {
                            scannerList.SelectedIndex = scannerList.FindStringExact("--- Seleziona ---");
                        }
                    }
                    catch (TwainException e)
                    {
                        if (Utils.scriviFileLog)
                        {
                            Utils.scriviLog("Errore durante l'inizializzazione del componente scanner (2) " + e.StackTrace);
                        }
                        Console.WriteLine("(3) stato scanner prima del Close: " + _twain.State.ToString());
                        Utils.scriviLog("(3) stato scanner prima del Close: " + _twain.State.ToString());
                        ChiusuraSorgenteESessioneTwain(false);
                        errore = true;
                    }
                    /*FINE GESTIONE SCANNER*/

                    scannerList.SelectedIndexChanged += new EventHandler(scannerList_SelectedIndexChanged);
                    colore.SelectedIndexChanged += new EventHandler(colore_SelectedIndexChanged);
                    risoluzione.SelectedIndexChanged += new EventHandler(risoluzione_SelectedIndexChanged);
                }
            }
            catch (Exception e)
            {
                // Any other exception is reported to the caller through cu.
                cu.Errore = "Errore FormScansione: " + e.Message + " - " + e.StackTrace;
                cu.Messaggio = "Errore generico nell'inizializzazione del componente scanner!";
                errore = true;
            }
            if (errore)
            {
                // The message box is shown only while the form is enabled.
                if (this.Enabled)
                {
                    TopMostMessageBox.Show("Errore durante l'inizializzazione del componente scanner", "Errore", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }



        }

        /// <summary>
        /// Switches the scanner choice and acquisition controls on or off together; the save,
        /// navigation and quality controls are not part of the group.
        /// </summary>
        private void abilitazioneForm(Boolean stato)
        {
            scannerList.Enabled = stato;
            useADF.Enabled = stato;
            useDuplex.Enabled = stato;
            colore.Enabled = stato;
            risoluzione.Enabled = stato;
            scanProgress.Enabled = stato;
            annullaBtn.Enabled = stato;
            acquisisciBtn.Enabled = stato;
        }

        /// <summary>
        /// Deletes each temporary file, moving any file whose deletion throws into
        /// pagineNonEliminate instead of stopping, and then removes the session folder.
        /// </summary>
        private void cancellaTemporanei()
        {
            /*elimino le cartelle temporanee prima di uscire*/
            foreach (FileInfo fileTemporaneo in pagineDaCancellare)
            {
                try
                {
                    fileTemporaneo.Delete();
                }
                catch (Exception e)
                {
                    if (Utils.scriviFileLog)
                    {
                        Utils.scriviLog("Errore eliminazione file " + fileTemporaneo.FullName + " - " + e.Message + " - " + e.StackTrace);
                    }
                    pagineNonEliminate.Add(fileTemporaneo);
                }
            }
            Utils.cancellaCartella(cartellaSessione, null);
        }
        #endregion
        /// <summary>
        /// Turns decoded barcode texts into BarCode entries. Only texts that match a known pattern
        /// are kept, each with its protocol extracted. The checks run in order and the first match
        /// wins; an empty input gives an empty result.
        /// </summary>
        private List<BarCode> trovaBarcodeValidi(ArrayList arr)
        {
            List<BarCode> barcodeValidi = new List<BarCode>();
            if (arr.Count > 0)
            {
                foreach (object curCode in arr)
                {
                    BarCode barCode = new BarCode();
                    String valoreBarCode = curCode.ToString();

                    // Every entry is marked as a cover page, whatever its pattern.
                    barCode.CodiceABarre = valoreBarCode;
                    barCode.TipoPagina = "PAGE_COVER";
                    // The test uses Contains, yet the first four characters are always dropped:
                    // "%BCX00042" gives the protocol "00042".
                    if (valoreBarCode.Contains("%BCX"))   //barcode di copertina letto dall'immagine
                    {
                        barCode.TipoBarCode = "BARCODE_COVER";
                        barCode.Protocollo = valoreBarCode.Substring(4);
                        barcodeValidi.Add(barCode);
                    }
                    else if (valoreBarCode.Contains("%PAD"))   //Codice a barre del protocollo stampato in fondo alla pagina
                    {
                        barCode.TipoBarCode = "BARCODE_PROTOCOL";
                        barCode.Protocollo = valoreBarCode.Substring(4);
                        barcodeValidi.Add(barCode);
                    }
                    else if (valoreBarCode.Contains("%CLP"))   //Codice a barre del protocollo stampato in fondo alla pagina
                    {
                        // Only the first character is dropped here, so the tag letters stay in the
                        // protocol: "%CLP77" gives "CLP77".
                        barCode.TipoBarCode = "BARCODE_PROTOCOL";
                        barCode.Protocollo = valoreBarCode.Substring(1);
                        barcodeValidi.Add(barCode);
                    }
                    else if (valoreBarCode.StartsWith("Z0") || valoreBarCode.StartsWith("Z1") || valoreBarCode.StartsWith("Z2") || valoreBarCode.StartsWith("Z3") || valoreBarCode.StartsWith("Z4") || valoreBarCode.StartsWith("Z5") || valoreBarCode.StartsWith("Z6") || valoreBarCode.StartsWith("Z7") || valoreBarCode.StartsWith("Z8") || valoreBarCode.StartsWith("Z9"))   //Codice a barre del protocollo stampato in fondo alla pagina
                    {
                        // A text that starts with Z and a digit is kept whole as the protocol, for
                        // example "Z5123".
                        barCode.TipoBarCode = "BARCODE_PROTOCOL";
                        barCode.Protocollo = valoreBarCode;
                        barcodeValidi.Add(barCode);
                    }

                    // Texts that match no pattern are dropped and, when file logging is on, logged
                    // as discarded.
                    if (Utils.scriviFileLog)
                    {
                        if (barcodeValidi.Contains(barCode))
                        {
                            Utils.scriviLog("SCANNER: Trovato Barcode: '" + valoreBarCode + "'");
                        }
                        else
                        {
                            Utils.scriviLog("SCANNER: Scartato Barcode: '" + valoreBarCode + "'");
                        }
                    }
                }
            }
            return barcodeValidi;
        }



        /// <summary>
        /// Restores the form from earlier choices. When OpzioniSessione holds no resolution,
        /// meaning nothing has been saved in this process, the configuration file is read;
        /// otherwise the values stored by SalvataggioOpzioniSessione are used.
        /// </summary>
        private void caricaParametri()
        {
            System.IO.StreamReader lettura = null;
            try
            {
                if (Scanner.OpzioniSessione.Risoluzione == null)
                {
                    FileInfo file = new FileInfo(Utils.cartellaBase + fileConfigurazione);
                    if (!file.Exists)
                    {
                        // A missing file is created empty, so the defaults stay and the next run
                        // finds the file.
                        file.Create().Close();
                    }
                    else
                    {
                        lettura = new System.IO.StreamReader(Utils.cartellaBase + fileConfigurazione);
                        string value;
                        // Each line is matched with Contains in a fixed order. Its value is the
                        // text between the first and second '=': "Colore=RGB" gives "RGB".
                        while ((value = lettura.ReadLine()) != null)
                        {
                            if (value.Contains("NomeScanner="))
                            {
                                String nomeScanner = value.Split('=')[1];
                                // Selecting a known scanner fires Cambia_Sorgente, which opens it
                                // and fills the colour and DPI lists. Those lists are empty before
                                // that, so Colore and Risoluzione lines take effect only when they
                                // come after the NomeScanner line.
                                if (scannerList.Items.Contains(nomeScanner))
                                {
                                    scannerList.SelectedItem = nomeScanner;
                                }
                            }
                            else if (value.Contains("UsaADF="))
                            {
                                // Only the exact text "true" checks the box; any other value
                                // unchecks it. Changing Checked also writes the value to the open
                                // source through useADF_CheckedChanged.
                                if (value.Split('=')[1] == "true")
                                {
                                    useADF.Checked = true;
                                }
                                else
                                {
                                    useADF.Checked = false;
                                }
                            }
                            else if (value.Contains("UsaDuplex="))
                            {
                                Console.WriteLine("Carico parametro fronte/retro");
                                if (value.Split('=')[1] == "true")
                                {
                                    useDuplex.Checked = true;
                                }
                                else
                                {
                                    useDuplex.Checked = false;
                                }
                            }
                            else if (value.Contains("Colore="))
                            {
                                String coloreScelto = value.Split('=')[1];
                                // FindStringExact compares against each item's displayed text, so
                                // the stored value must match that text exactly; an unknown value
                                // is ignored.
                                int indiceColore = colore.FindStringExact(coloreScelto);
                                if (indiceColore >= 0)
                                {
                                    colore.SelectedIndex = indiceColore;
                                }
                            }
                            else if (value.Contains("Risoluzione="))
                            {
                                String risoluzioneScelta = value.Split('=')[1];
                                int indiceRisoluzione = risoluzione.FindStringExact(risoluzioneScelta);
                                if (indiceRisoluzione >= 0)
                                {
                                    risoluzione.SelectedIndex = (indiceRisoluzione);
                                }
                            }
                            else if (value.Contains("MostraAvanzamento="))
                            {
                                if (value.Split('=')[1] == "true")
                                {
                                    scanProgress.Checked = true;
                                }
                                else
                                {
                                    scanProgress.Checked = false;
                                }
                            }
                            else if (value.Contains("Formato="))
                            {
                                String formato = value.Split('=')[1];
                                formatoBox.SelectedItem = formato;
                            }
                            else if (value.Contains("Qualita="))
                            {
                                String qualita = value.Split('=')[1];
                                // The value is parsed twice. Text that is not an integer, or a
                                // number outside 0 to 100, throws and ends up in the catch below.
                                qualitaUpDown.Value = int.Parse(qualita);
                                barraQualita.Value = int.Parse(qualita);
                            }
                        }
                        // Closed here when the file is read to the end; the catch closes the
                        // reader after an error.
                        lettura.Close();
                    }
                }
                else
                {
                    // Values stored by SalvataggioOpzioniSessione. The scanner is selected first
                    // so that its colour and DPI lists exist before they are searched.
                    if (scannerList.Items.Contains(Scanner.OpzioniSessione.Scanner))
                    {
                        scannerList.SelectedItem = Scanner.OpzioniSessione.Scanner;
                    }
                    useADF.Checked = Scanner.OpzioniSessione.UseAdf;
                    useDuplex.Checked = Scanner.OpzioniSessione.UseDuplex;
                    int indiceColore = colore.FindStringExact(Scanner.OpzioniSessione.Colore);
                    if (indiceColore >= 0)
                    {
                        colore.SelectedIndex = indiceColore;
                    }
                    int indiceRisoluzione = risoluzione.FindStringExact(Scanner.OpzioniSessione.Risoluzione);
                    if (indiceRisoluzione >= 0)
                    {
                        risoluzione.SelectedIndex = indiceRisoluzione;
                    }
                    scanProgress.Checked = Scanner.OpzioniSessione.ShowInProgress;
                    formatoBox.SelectedItem = Scanner.OpzioniSessione.Formato;
                    // Qualita must be integer text from 0 to 100, as for the file branch.
                    qualitaUpDown.Value = int.Parse(Scanner.OpzioniSessione.Qualita);
                    barraQualita.Value = int.Parse(Scanner.OpzioniSessione.Qualita);
                }
            }
            catch (Exception)
            {
                // On any error the reader is closed, the failure is logged and the open source is
                // closed, while the session stays open.
                if (lettura != null)
                {
                    lettura.Close();
                }
                if (Utils.scriviFileLog)
                {
                    Utils.scriviLog("SCANNER: Errore caricamento file parametri");
                }
                Console.WriteLine("(4) stato scanner prima del Close: " + _twain.State.ToString());
                Utils.scriviLog("(4) stato scanner prima del Close: " + _twain.State.ToString());
                ChiusuraSorgenteESessioneTwain(false);

            }
        }

        /// <summary>
        /// Looks for Code 39 barcodes with BarcodeImaging: first a vertical ScanPage, and only when
        /// that finds nothing a FullScanPage into the same list. The filled list is returned, empty
        /// when neither pass finds a code.
        /// </summary>
        private ArrayList rilevaELeggiBarCode(Bitmap imgIn)
        {
            BarcodeImaging.UseBarcodeZones = false;

            ArrayList barcodeList = new ArrayList();
            BarcodeImaging.ScanPage(ref barcodeList, imgIn, 80, BarcodeImaging.ScanDirection.Vertical, BarcodeImaging.BarcodeType.Code39);
            if (barcodeList.Count > 0)
            {
                foreach (object obj in barcodeList)
                {
                    Console.WriteLine("Codice a barre: " + obj.ToString());
                    Utils.scriviLog("Codice a barre: " + obj.ToString());
                }
            }
            else
            {
                Console.WriteLine("...fullScan...");
                Utils.scriviLog("...fullScan...");
                BarcodeImaging.FullScanPage(ref barcodeList, imgIn, 100);
                if (barcodeList.Count > 0)
                {
                    foreach (object obj in barcodeList)
                    {
                        Console.WriteLine("Codice a barre: " + obj.ToString());
                        Utils.scriviLog("Codice a barre: " + obj.ToString());
                    }
                }
                else
                {
                    Console.WriteLine("Nessun codice a barre presente nella pagina");
                    Utils.scriviLog("Nessun codice a barre presente nella pagina");
                }
            }
            return barcodeList;
        }

        /// <summary>
        /// Decodes every barcode ZXing finds in the image and returns their texts. DecodeMultiple
        /// gives null when there are none, which becomes an empty list.
        /// </summary>
        private ArrayList rilevaELeggiBarCodeMultipliZXingArr(Bitmap imgIn)
        {
            
            IBarcodeReader twodBarCodeReader = new BarcodeReader();
            Result[] results = twodBarCodeReader.DecodeMultiple(imgIn); //scan all the barcodes from a single image
            ArrayList arr = new ArrayList();
            if (results != null)
            {
                foreach (Result result in results)
                {
                    arr.Add(result.Text);
                }
            }
            return arr;
        }


        /// <summary>
        /// Prepares the windowless session. It creates the same lists and folder as
        /// inizializzazione, then a TWAIN session whose handlers sort each page by barcode and
        /// upload everything when the source is disabled. StartScansioneNoInterfaccia opens and
        /// enables the source later.
        /// </summary>
        public void InitSenzaInterfaccia()
        {
            // Closes any session that already exists; on a new form _twain is still null and the
            // call only logs.
            ChiusuraSorgenteESessioneTwain(true);

            //lista delle immagini per le pagine scansionate nel singolo documento
            listaImmagini = new List<Image>();
            listaPathImg = new List<String>();

            //lista totale di tutte le immagini scansionate per tutti i documenti
            listaImmaginiGen = new List<Image>();
            listaPathImgGen = new List<String>();


            //lista delle liste di immagini per i singoli documenti
            listaListeImg = new List<List<Image>>();
            listaListePathImg = new List<List<String>>();
            listaProto = new List<string>();

            //creazione cartella principale per la sessione dell'applet
            if (!Directory.Exists(cartellaImmaginiBase))
            {
                Directory.CreateDirectory(cartellaImmaginiBase);
            }
            String timestampSessioneTwain = DateTime.Now.ToString("yyyyMMdd_HHmmss");
            cartellaImmaginiCorrente = cartellaImmaginiBase + "_" + timestampSessioneTwain;
            Directory.CreateDirectory(cartellaImmaginiCorrente);

            bool errore = false;

            // State the DataTransferred lambda carries from page to page: whether the per-document
            // page counts have been read, the counts themselves, the index of the next document
            // and the pages left in the current one.
            bool inizioImportazione = false;
            string[] lunghezzeDoc = null;
            int indiceDocCorrente = 0;
            int numeroPagDocCorrente = 0;
            try
            {

                try
                {
                    // Identifies this program from the entry assembly, declaring the image and
                    // audio data groups.
                    var appId = TWIdentity.CreateFromAssembly(NTwain.Data.DataGroups.Image | NTwain.Data.DataGroups.Audio, Assembly.GetEntryAssembly());

                    //inizializzazione sessione twain
                    _twain = new TwainSession(appId);

                    _twain.TransferReady += (object sender, TransferReadyEventArgs args) =>
                    {
                        Console.WriteLine("Transfer ready event on thread " + System.Threading.Thread.CurrentThread.ManagedThreadId);
                        Utils.scriviLog("Transfer ready event on thread " + System.Threading.Thread.CurrentThread.ManagedThreadId);
                    };
                    _twain.TransferError += (object s, TransferErrorEventArgs e) =>
                    {
                        PlatformInfo.Current.Log.Info("Got xfer error on thread " + Thread.CurrentThread.ManagedThreadId);
                    };
                    _twain.DataTransferred += (s, e) =>
                    {
                        /*SALVA L'IMMAGINE IN UN FILE TEMPORANEO*/
                        String iter = primoAvvio ? "_" : "_" + (indiceUltimaPagina - 1).ToString();

                        Bitmap imgIn = (Bitmap)Image.FromStream(e.GetNativeImageStream());

                        string path = cartellaImmaginiCorrente + "\\img" + iter + ".bmp";
                        try
                        {
                            imgIn.Save(Utils.percorsoNativo(path), ImageFormat.Bmp);
                        }
                        catch (Exception ex)
                        {
                            Utils.scriviLog("SCANNER: ERRORE primo try catch: " + ex.ToString());
                            // If saving throws, the stream is decoded again and saved once more. A
                            // second failure is only logged, and the path is still recorded below.
                            SalvataggioAlternativo(Operative_mode.Value, path, e);
                        }
                        // The native stream is closed once the page has been saved.
                        e.GetNativeImageStream().Close();

                        if (!inizioImportazione)
                        {
                            // The first page that carries the NumOfPagesInDoc extended info starts
                            // the split into documents. A value such as "3|2" means a first
                            // document of 3 pages and a second of 2.
                            if (e.Info.TryGetValue(TWExtendedImageInfo.NumOfPagesInDoc, out string lstPagineDocumenti))
                            {
                                Utils.scriviLog("Rilevato inizio importazione per documenti misti");
                                inizioImportazione = true;
                                Utils.scriviLog("lstPagineDocumenti: " + lstPagineDocumenti);
                                lunghezzeDoc = lstPagineDocumenti.Split('|');
                                Utils.scriviLog("lunghezzeDoc: " + lunghezzeDoc);
                                // UtilSalvataggio receives the counts as the strings that were
                                // split.
                                utilSalvataggio.SettaDimensioniDocumenti(lunghezzeDoc);
                            }
                        }

                        ArrayList codiciABarre = null;
                        // Mode C reads barcodes with ZXing and sorts the page. A page with no
                        // barcode at all counts as recognised; a page whose barcodes are all
                        // rejected counts as an error.
                        if (Operative_mode.Value.Equals(Scanner.OperativeMode.C.ToString()))
                        {
                            //Controllo codice a barre
                            codiciABarre = rilevaELeggiBarCodeMultipliZXingArr(imgIn);
                            if (codiciABarre.Count == 0)
                            {
                                pagineRiconosciute.Add(new FileInfo(path));
                                Utils.scriviLog("utilSalvataggio.AggiungiPagina");
                            }
                            else
                            {
                                List<BarCode> codiceABarreValidi = trovaBarcodeValidi(codiciABarre);
                                // Nessun codice riconosciuto: la pagina si mostra a fine scansione
                                if (codiceABarreValidi.Count == 0)
                                {
                                    pagineErrate.Add(new FileInfo(path));
                                }
                                foreach (BarCode codice in codiceABarreValidi)
                                {
                                    if (codice.Protocollo != null)
                                    {
                                        pagineRiconosciute.Add(new FileInfo(path));
                                        Utils.scriviLog("utilSalvataggio.AggiungiPagina");
                                        // A serial_protocol shorter than four characters is a fixed
                                        // protocol, not AUTO.
                                        if (Serial_protocol.Value.ToUpper().StartsWith("AUTO", StringComparison.Ordinal))
                                        {
                                            // With counts "3|2", the first protocol page loads 3
                                            // and leaves 2, the next two bring it to 0, and the
                                            // following protocol page opens document two with 2.
                                            // In this mode pages without a barcode do not count
                                            // down.
                                            if (numeroPagDocCorrente == 0)
                                            {
                                                // lunghezzeDoc is only set once NumOfPagesInDoc has
                                                // been seen. Without it the pages are one document of
                                                // unknown length: the counter goes below 0 and stays there.
                                                numeroPagDocCorrente = lunghezzeDoc == null ? 0 : int.Parse(lunghezzeDoc[indiceDocCorrente]);
                                                // indiceDocCorrente points at the next count. The
                                                // counts must cover every document, since indexing
                                                // past the last one throws.
                                                indiceDocCorrente++;
                                                Utils.scriviLog("utilSalvataggio.AddPaginaCompleteList(" + codice.Protocollo + ");");
                                            }
                                            numeroPagDocCorrente--;
                                        }
                                        else
                                        {
                                            // In this mode a fixed serial_protocol is only logged;
                                            // nothing is passed to utilSalvataggio for the page.
                                            Utils.scriviLog("utilSalvataggio.ModificaProtocollo(" + codice.Protocollo + ");");
                                        }
                                    }
                                }
                            }
                        }
                        else if (Operative_mode.Value == Scanner.OperativeMode.K.ToString())
                        {
                            // Mode K with an AUTO serial_protocol reads barcodes with ZXing. A
                            // page without one still counts down as a page of the current
                            // document.
                            if (Serial_protocol.Value.ToUpper().StartsWith("AUTO", StringComparison.Ordinal))
                            {
                                codiciABarre = rilevaELeggiBarCodeMultipliZXingArr(imgIn);
                                if (codiciABarre.Count == 0)
                                {
                                    numeroPagDocCorrente--;
                                }
                                else
                                {
                                    List<BarCode> listaValuesValidi = trovaBarcodeValidi(codiciABarre);
                                    foreach (BarCode barCode in listaValuesValidi)
                                    {
                                        if (barCode.Protocollo != null)
                                        {
                                            string protocollo = barCode.Protocollo;
                                            // Everything from the last underscore on is dropped:
                                            // "Z123_2" gives "Z123".
                                            if (protocollo.Contains("_"))
                                            {
                                                protocollo = protocollo.Substring(0, protocollo.LastIndexOf("_"));
                                            }
                                            // A new document starts only when the current one has
                                            // no pages left; AddPaginaCompleteList then registers
                                            // its protocol once.
                                            if (numeroPagDocCorrente == 0)
                                            {
                                                numeroPagDocCorrente = lunghezzeDoc == null ? 0 : int.Parse(lunghezzeDoc[indiceDocCorrente]);
                                                indiceDocCorrente++;
                                                utilSalvataggio.AddPaginaCompleteList(protocollo);
                                                Utils.scriviLog("utilSalvataggio.AddPaginaCompleteList(" + protocollo + ");");
                                            }
                                            numeroPagDocCorrente--;
                                        }
                                    }
                                }
                            }
                            else
                            {
                                // Without AUTO, no barcodes are read: the serial_protocol text
                                // itself, cut at its last underscore, is set as the protocol for
                                // every page.
                                string protocollo = Serial_protocol.Value;
                                if (protocollo.Contains("_"))
                                {
                                    protocollo = protocollo.Substring(0, protocollo.LastIndexOf("_"));
                                }
                                utilSalvataggio.ModificaProtocollo(protocollo);
                            }
                        }
                        else if (Operative_mode.Value == Scanner.OperativeMode.Q.ToString())
                        {
                            // Mode Q reads Code 39 barcodes with BarcodeImaging instead of ZXing
                            // and counts pages the same way as mode K, whatever serial_protocol
                            // holds.
                            codiciABarre = rilevaELeggiBarCode(imgIn);
                            if (codiciABarre.Count == 0)
                            {
                                numeroPagDocCorrente--;
                            }
                            else
                            {
                                List<BarCode> listaValuesValidi = trovaBarcodeValidi(codiciABarre);
                                foreach (BarCode barCode in listaValuesValidi)
                                {
                                    if (barCode.Protocollo != null)
                                    {
                                        string protocollo = barCode.Protocollo;
                                        if (protocollo.Contains("_"))
                                        {
                                            protocollo = protocollo.Substring(0, protocollo.LastIndexOf("_"));
                                        }
                                        if (numeroPagDocCorrente == 0)
                                        {
                                            numeroPagDocCorrente = lunghezzeDoc == null ? 0 : int.Parse(lunghezzeDoc[indiceDocCorrente]);
                                            indiceDocCorrente++;
                                            // As in mode K, each document registers its own protocol.
                                            utilSalvataggio.AddPaginaCompleteList(protocollo);
                                            Utils.scriviLog("utilSalvataggio.AddPaginaCompleteList(" + protocollo + ");");
                                        }
                                        numeroPagDocCorrente--;
                                    }
                                }
                            }
                        }
                        else
                        {
                            // Any other mode takes every page as recognised and reads no barcodes.
                            pagineRiconosciute.Add(new FileInfo(path));
                            Utils.scriviLog("utilSalvataggio.AggiungiPagina");
                        }
                        /*FINE LETTURA BARCODE*/
                        imgIn.Dispose();
                        // Every page's path is recorded in transfer order, whatever its
                        // classification.
                        listaPathImg.Add(path);
                        listaPathImgGen.Add(path);
                        indiceUltimaPagina++;

                        /*FINE SALVATAGGIO IMMAGINE*/
                        primoAvvio = false;
                    };
                    _twain.SourceDisabled += (s, e) =>
                    {
                        Console.WriteLine("Source disabled on thread {0}.", Thread.CurrentThread.ManagedThreadId);
                        Utils.scriviLog("Source disabled on thread {0}.");
                        // Le pagine non riconosciute si mostrano prima che il caricamento ne cancelli i file.
                        if (pagineErrate.Count > 0)
                        {
                            // The dialog is modal, so the upload below waits until it closes.
                            using (ScansioniErrate scansioniErrate = new ScansioniErrate(pagineErrate))
                            {
                                scansioniErrate.ShowDialog();
                            }
                        }
                        // With view_interface "N" the upload starts without asking; otherwise the
                        // user must confirm it.
                        if (View_interface.Value.Equals("N") || (TopMostMessageBox.Show("Caricare i documenti acquisiti?", "Avviso", MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes))
                        {
                            try
                            {
                                // Quality and format come from the parameters here, not from the
                                // form's controls.
                                utilSalvataggio.SalvataggioDoc(memoryPolicy, listaListePathImg, listaPathImg,
                                    listaListeImg, listaImmagini, listaProto, Quality.Value, Mime.Value);
                                TopMostMessageBox.Show("Caricamento scansione completato!", "Avviso", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                                Console.WriteLine("(7) stato scanner prima del Close: " + _twain.State.ToString());
                                Utils.scriviLog("(7) stato scanner prima del Close: " + _twain.State.ToString());
                                ChiusuraSorgenteESessioneTwain(true);
                            }
                            catch (Exception e2)
                            {
                                TopMostMessageBox.Show(e2.Message, "Errore", MessageBoxButtons.OK, MessageBoxIcon.Error);
                                Console.WriteLine(e2.StackTrace);
                                Utils.scriviLog(e2.StackTrace);
                                // Reports the failed upload to FormPrincipale; the session is
                                // closed in either case.
                                FormPrincipale.callbackFallita();
                                Console.WriteLine("(8) stato scanner prima del Close: " + _twain.State.ToString());
                                Utils.scriviLog("(8) stato scanner prima del Close: " + _twain.State.ToString());
                                ChiusuraSorgenteESessioneTwain(true);
                            }
                        }
                        else
                        {
                            FormPrincipale.callbackFallita();
                            Console.WriteLine("(9) stato scanner prima del Close: " + _twain.State.ToString());
                            Utils.scriviLog("(9) stato scanner prima del Close: " + _twain.State.ToString());
                            ChiusuraSorgenteESessioneTwain(true);
                        }
                        // Runs on every branch, so the hidden form closes once the scan ends.
                        ChiusuraFinestraScansione();
                    };
                    /*UTILITY*/
                    _twain.DeviceEvent += (s, e) => { Console.WriteLine("DeviceEvent: " + e); Utils.scriviLog("DeviceEvent: " + e.ToString()); };
                    _twain.PropertyChanged += (s, e) => { Console.WriteLine("PropertyChanged: " + e); Utils.scriviLog("PropertyChanged: " + e.PropertyName); };
                    _twain.SourceChanged += (s, e) => { Console.WriteLine("SourceChanged: " + e); Utils.scriviLog("SourceChanged: " + (_twain.CurrentSource == null ? "" : _twain.CurrentSource.Name)); };
                    _twain.StateChanged += (s, e) => { Console.WriteLine("StateChanged: " + e); Utils.scriviLog("StateChanged: " + _twain.State.ToString()); };
                    // Events are marshalled the same way as in inizializzazione.
                    _twain.SynchronizationContext = SynchronizationContext.Current;
                    Console.WriteLine("Scrittura da thread: " + Thread.CurrentThread.Name + "; ID : " + Thread.CurrentThread.ManagedThreadId.ToString());
                    Console.WriteLine("Stato twain prima dell'apertura[2]: " + _twain.State.ToString());
                    Utils.scriviLog("Scrittura da thread: " + Thread.CurrentThread.Name + "; ID : " + Thread.CurrentThread.ManagedThreadId.ToString());
                    Utils.scriviLog("Stato twain prima dell'apertura[2]: " + _twain.State.ToString());
                    // Only the manager is opened here; StartScansioneNoInterfaccia chooses and
                    // opens the source.
                    if (_twain.State < 3)
                    {
                        _twain.Open();
                    }
                    /*FINE UTILITY*/
                }
                catch (TwainException e)
                {
                    if (Utils.scriviFileLog)
                    {
                        Utils.scriviLog("Errore di inizializzazione dello scanner " + e.StackTrace);
                    }
                    errore = true;
                    Console.WriteLine("(8) stato scanner prima del Close: " + _twain.State.ToString());
                    Utils.scriviLog("(8) stato scanner prima del Close: " + _twain.State.ToString());
                    ChiusuraSorgenteESessioneTwain(false);
                    ChiusuraFinestraScansione();
                }
            }
            catch (Exception e)
            {
                cu.Errore = "Errore FormScansione: " + e.Message + " - " + e.StackTrace;
                cu.Messaggio = "Errore generico nell'inizializzazione del componente scanner!";
                if (Utils.scriviFileLog)
                {
                    Utils.scriviLog("Errore di inizializzazione dello scanner " + e.StackTrace);
                }
                errore = true;
                Console.WriteLine("(9) stato scanner prima del Close: " + _twain.State.ToString());
                Utils.scriviLog("(9) stato scanner prima del Close: " + _twain.State.ToString());
                ChiusuraSorgenteESessioneTwain(false);
            }
            // Any caught failure closes the form.
            if (errore)
            {
                ChiusuraFinestraScansione();
            }
        }

        /// <summary>
        /// Second attempt used when the first save throws. It decodes the native stream again and
        /// writes it to the same path, logging any failure instead of rethrowing it.
        /// </summary>
        private void SalvataggioAlternativo(string operativeMode, string path, DataTransferredEventArgs e)
        {
            Utils.scriviLog("SalvataggioAlternativo immagine " + path);
            Image immagine = Image.FromStream(e.GetNativeImageStream());
            try
            {
                immagine.Save(Utils.percorsoNativo(path), ImageFormat.Bmp);
            }
            catch (Exception ex)
            {
                Utils.scriviLog("Fallito anche il salvataggio alternativo, errore: " + ex.Message);
                Utils.scriviLog("Stack trace: " + ex.StackTrace);
            }
            immagine.Dispose();
        }

        /// <summary>
        /// Chiude la sorgente attualmente aperta (se presente), una volta chiusa è possibile cambiarla collegandosi ad una nuova sorgente
        /// </summary>
        /// <param name="chiudiSessione"></param>
        private void ChiusuraSorgenteESessioneTwain(bool chiudiSessione)
        {
            if (_twain != null)
            {
                Console.WriteLine("Chiudo Sorgente " + (chiudiSessione ? " e Sessione" : ""));
                Utils.scriviLog("Chiudo Sorgente " + (chiudiSessione ? " e Sessione" : ""));
                if (_twain.CurrentSource != null)
                {
                    _twain.CurrentSource.Close();
                }
                // true also closes the session, which then has to be opened again before any
                // source can be used; callers pass false when the form stays open.
                if (chiudiSessione)
                {
                    _twain.Close();
                }
            }
            else
            {
                Console.WriteLine("Sorgente null");
                Utils.scriviLog("Sorgente null");
            }

        }


        /// <summary>
        /// Picks the configured source, applies the stored options and enables the source; pages
        /// then arrive through the handlers set up in InitSenzaInterfaccia. It runs only after
        /// InitSenzaInterfaccia has opened the session.
        /// </summary>
        private void StartScansioneNoInterfaccia()
        {           
            PlatformInfo.Current.PreferNewDSM = true;
            Console.WriteLine("StartScansioneNoInterfaccia");
            Utils.scriviLog("StartScansioneNoInterfaccia");
            try
            {
                if (_twain.ElementAt(0) == null)
                {
                    Utils.scriviLog("Nessuno scanner configurato");
                    throw new Exception("Nessuno scanner configurato");
                }

                Scanner.OpzioniScannerContainer opzScanner = new Scanner.OpzioniScannerContainer();
                // Reads the options saved in the configuration file.
                opzScanner.caricaOpzioniScanner(fileConfigurazione);

                DataSource sorgente = null;
                // An empty scanner name selects the first source; otherwise the last source whose
                // name equals the stored name is used.
                if (opzScanner.Scanner.Equals(""))
                {
                    sorgente = _twain.ElementAt(0);
                    Console.WriteLine("sorgente(1): " + sorgente.Name);
                    Utils.scriviLog("sorgente(1): " + sorgente.Name);
                }
                else
                {
                    foreach (var successiva in _twain)
                    {
                        if (opzScanner.Scanner.Equals(successiva.Name))
                        {
                            sorgente = successiva;
                        }
                    }
                }
                Console.WriteLine("sorgente(2): " + sorgente.Name);
                Utils.scriviLog("sorgente(2): " + sorgente.Name);
                // A successful open moves the session to state 4, and the block below runs only in
                // that state.
                sorgente.Open();

                Console.WriteLine("Stato sorgente: " + _twain.State.ToString());
                Utils.scriviLog("Stato sorgente: " + _twain.State.ToString());
                //If the Source state is 4 then scanning has started
                if (_twain.State == 4)
                {
                    Console.WriteLine("Scansione iniziata");
                    Console.WriteLine("Autofeed supported: " + sorgente.Capabilities.CapAutoFeed.IsSupported.ToString());
                    Console.WriteLine("CAP_FEEDERENABLED: " + sorgente.Capabilities.CapFeederEnabled.IsSupported.ToString());

                    Utils.scriviLog("Scansione iniziata");
                    Utils.scriviLog("Autofeed supported: " + sorgente.Capabilities.CapAutoFeed.IsSupported.ToString());
                    Utils.scriviLog("CAP_FEEDERENABLED: " + sorgente.Capabilities.CapFeederEnabled.IsSupported.ToString());

                    // The feeder is turned on only when the source supports automatic feed and the
                    // options ask for it; in every other case it is turned off.
                    if (sorgente.Capabilities.CapAutoFeed.IsSupported && opzScanner.UseAdf)
                    {
                        _twain.CurrentSource.Capabilities.CapFeederEnabled.SetValue(BoolType.True);
                    }
                    else
                    {
                        _twain.CurrentSource.Capabilities.CapFeederEnabled.SetValue(BoolType.False);
                    }
                    if (sorgente.Capabilities.CapDuplex.IsSupported)
                    {
                        // Duplex is on only when the source supports it and either the Fronteretro
                        // parameter is "S" or the options ask for it.
                        if ((Fronteretro.Value).Equals("S") || opzScanner.UseDuplex)
                        {
                            _twain.CurrentSource.Capabilities.CapDuplexEnabled.SetValue(BoolType.True);
                        }
                        else
                        {
                            _twain.CurrentSource.Capabilities.CapDuplexEnabled.SetValue(BoolType.False);
                        }
                    }
                    else
                    {

                        _twain.CurrentSource.Capabilities.CapDuplexEnabled.SetValue(BoolType.False);
                    }

                    _twain.CurrentSource.Capabilities.CapIndicators.SetValue(BoolType.True);
                    // This second call decides the result: the indicators follow the
                    // ShowInProgress option.
                    _twain.CurrentSource.Capabilities.CapIndicators.SetValue(opzScanner.ShowInProgress ? BoolType.True : BoolType.False);

                    // An empty colour means the options were never saved. The exception text
                    // matches the check in the constructor, which shows it as a warning.
                    if (opzScanner.Colore.Equals(""))
                    {
                        throw new Exception("Opzioni scanner non impostate, è necessario definirle nell'intefaccia principale prima di poter acquisire un documento. Altrimenti è possibile, se previsto, usare l'acquisizione con opzioni.");
                    }
                    _twain.CurrentSource.Capabilities.ICapPixelType.SetValue(pixelTranslate(opzScanner.Colore));

                    // The same resolution is applied to both axes.
                    TWFix32 tempVal = twFix32Translate(opzScanner.Risoluzione);
                    _twain.CurrentSource.Capabilities.ICapXResolution.SetValue(tempVal);
                    _twain.CurrentSource.Capabilities.ICapYResolution.SetValue(tempVal);

                    try
                    {
                        // With view_options "S" the driver's own dialog is shown. Otherwise the
                        // scan starts without that dialog when the source allows its interface to
                        // be hidden, and with it when the source does not.
                        if (View_options.Value.Equals("S"))
                        {
                            Console.WriteLine("primo if try catch");
                            Utils.scriviLog("primo if try catch");
                            if (_twain.CurrentSource.Enable(NTwain.SourceEnableMode.ShowUI, true, Handle) == NTwain.Data.ReturnCode.Success)
                            {
                                Console.WriteLine("Enable lanciata con successo");
                                Utils.scriviLog("Enable lanciata con successo");
                            }
                        }
                        else
                        {
                            Console.WriteLine("primo else try catch");
                            Utils.scriviLog("primo else try catch");
                            if (_twain.CurrentSource.Capabilities.CapUIControllable.IsSupported)
                            {
                                Console.WriteLine("(A)");
                                Utils.scriviLog("(A)");
                                if (_twain.CurrentSource.Enable(SourceEnableMode.NoUI, false, this.Handle) == ReturnCode.Success)
                                {
                                    Console.WriteLine("dentro if Enable(SourceEnableMode.NoUI, false, this.Handle) [StartScansioneNoInterfaccia]");
                                    Utils.scriviLog("dentro if Enable(SourceEnableMode.NoUI, false, this.Handle) [StartScansioneNoInterfaccia]");

                                }
                                else
                                {
                                    Console.WriteLine("dentro ELSE _twain.CurrentSource.Enable(SourceEnableMode.NoUI, false, this.Handle) [StartScansioneNoInterfaccia]");
                                    Utils.scriviLog("dentro ELSE _twain.CurrentSource.Enable(SourceEnableMode.NoUI, false, this.Handle) [StartScansioneNoInterfaccia]");
                                }
                            }
                            else
                            {
                                Console.WriteLine("(B)");
                                Utils.scriviLog("(B)");
                                _twain.CurrentSource.Enable(NTwain.SourceEnableMode.ShowUI, true, Handle);
                            }
                        }
                    }
                    catch (AccessViolationException ave)
                    {
                        Console.WriteLine("Eccezione AccessViolationException");
                        Console.WriteLine(ave.Message);
                        Console.WriteLine(ave.StackTrace);
                        Utils.scriviLog("Eccezione AccessViolationException");
                        Utils.scriviLog(ave.Message);
                        Utils.scriviLog(ave.StackTrace);
                    }
                }
            }
            catch (TwainException te)
            {
                // Only TwainException is caught here; any other exception reaches the
                // constructor's catch.
                MessageBox.Show(te.Message);
                this.Enabled = true;
                // As in the constructor's error path: the source and the hidden window are closed.
                ChiusuraSorgenteESessioneTwain(false);
                ChiusuraFinestraScansione();
            }
        }

        /// <summary>
        /// Maps a stored colour name to PixelType by the enum member names; an unknown or empty
        /// name falls back to BlackWhite.
        /// </summary>
        private PixelType pixelTranslate(String value)
        {
            switch (value)
            {
                case "BlackWhite" : return PixelType.BlackWhite;
                case "CieXYZ" : return PixelType.CieXYZ;
                case "CMY" : return PixelType.CMY;
                case "CMYK": return PixelType.CMYK;
                case "Gray": return PixelType.Gray;
                case "Infrared": return PixelType.Infrared;
                case "Lab": return PixelType.Lab;
                case "Palette": return PixelType.Palette;
                case "RGB": return PixelType.RGB;
                case "SCRGB": return PixelType.SCRGB;
                case "SRGB": return PixelType.SRGB;
                case "YUV": return PixelType.YUV;
                case "YUVK": return PixelType.YUVK;
                default: return PixelType.BlackWhite;
            }
        }

        /// <summary>
        /// Builds a TWFix32 from the integer part only: "300" gives Whole 300 and Fraction 0, while
        /// text with decimals such as "300.5" makes Convert.ToInt16 throw.
        /// </summary>
        private TWFix32 twFix32Translate(String value)
        {
            TWFix32 twf = new TWFix32();
            twf.Whole = Convert.ToInt16(value);
            return twf;
        }
        /// <summary>
        /// Closing the form fires FormScansione_FormClosing and then FormScansione_FormClosed,
        /// which close the TWAIN session and delete the temporary files.
        /// </summary>
        private void ChiusuraFinestraScansione()
        {
            this.SendToBack();
            Close();
        }

        #region gestione form
        /// <summary>
        /// Last cleanup step: closes the source and the session, then deletes the files in
        /// pagineDaCancellare and the session folder.
        /// </summary>
        private void FormScansione_FormClosed(object sender, FormClosedEventArgs e)
        {
            Console.WriteLine("stato scanner prima del ForceStepDown: " + _twain.State.ToString());
            Console.WriteLine("(10) stato scanner prima del Close: " + _twain.State.ToString());
            Utils.scriviLog("stato scanner prima del ForceStepDown: " + _twain.State.ToString());
            Utils.scriviLog("(10) stato scanner prima del Close: " + _twain.State.ToString());
            ChiusuraSorgenteESessioneTwain(true);
            cancellaTemporanei();
        }

        /// <summary>
        /// The worker thread only marshals AcquisizioneCore back to the UI thread. That call waits
        /// until this handler returns, so the scan starts after the one-second sleep.
        /// </summary>
        private void acquisisciBtn_Click(object sender, EventArgs e)
        {
            threadAcquisizione = new System.Threading.Thread(new ThreadStart(AcquisizioneDocumento));
            threadAcquisizione.Name = "ThreadAcquisizione";
            threadAcquisizione.Start();
            Thread.Sleep(1000);
        }
        private delegate void AcquisizioneDocDelegate();
        /// <summary>
        /// Thread entry point; forwards to AcquisizioneDocumentoSafe.
        /// </summary>
        private void AcquisizioneDocumento()
        {
            AcquisizioneDocumentoSafe();
        }

        private void AcquisizioneDocumentoSafe()
        {
            // When called from the worker thread, it calls itself again on the UI thread through
            // Invoke and blocks until AcquisizioneCore has run.
            if (this.InvokeRequired)
            {
                AcquisizioneDocDelegate acqDelegate = new AcquisizioneDocDelegate(AcquisizioneDocumentoSafe);
                this.Invoke(acqDelegate);
            }
            else
            {
                AcquisizioneCore();
            }
        }
        /// <summary>
        /// For each running process with the process name written below and a non-empty window
        /// title, brings its main window to the front, restoring it first if it is minimised.
        /// </summary>
        private void CambiaFocusFinestra()
        {
            foreach (Process clsProcess in Process.GetProcesses())
            {
                if (!string.IsNullOrEmpty(clsProcess.MainWindowTitle) && clsProcess.ProcessName == "firefox")
                {
                    Console.WriteLine("Process: {0} ID: {1} Window title: {2}", clsProcess.ProcessName, clsProcess.Id, clsProcess.MainWindowTitle);
                    Console.WriteLine("provo a impostare firefox attivo");
                    Utils.scriviLog("provo a impostare firefox attivo");
                    clsProcess.Refresh();
                    IntPtr firefoxMainWindow = clsProcess.MainWindowHandle;
                    Console.WriteLine("firefoxMainWindow: " + firefoxMainWindow.ToString());
                    Utils.scriviLog("firefoxMainWindow: " + firefoxMainWindow.ToString());
                    if (IsIconic(firefoxMainWindow))
                    {
                        ShowWindow(firefoxMainWindow, 9);
                    }
                    SetForegroundWindow(firefoxMainWindow);
                }
            }
        }
        /// <summary>
        /// Starts a scan from the open source. It acts only in state 4, where the source is open
        /// but not yet enabled; in any other state nothing happens. Controls are switched off
        /// first, and _session_SourceDisabled turns them back on when the scan ends.
        /// </summary>
        private void AcquisizioneCore()
        {
            try
            {
                Console.WriteLine("clickAcquisizione, Stato scanner: " + _twain.State.ToString());
                Utils.scriviLog("clickAcquisizione, Stato scanner: " + _twain.State.ToString());
                if (_twain.State == 4)
                {
                    acquisisciBtn.Enabled = false;
                    annullaBtn.Enabled = false;
                    SaveButton.Enabled = false;
                    Proprieta.Enabled = false;
                    txtBoxPagCorrente.Enabled = false;
                    barraQualita.Enabled = false;
                    qualitaUpDown.Enabled = false;
                    formatoBox.Enabled = false;

                    Console.WriteLine("disabilitati tutti i controlli");
                    Utils.scriviLog("disabilitati tutti i controlli");
                    // When the source cannot hide its interface, the driver's dialog is shown
                    // instead.
                    if (_twain.CurrentSource.Capabilities.CapUIControllable.IsSupported)
                    {
                        Console.WriteLine("_twain.CurrentSource.Capabilities.CapUIControllable.IsSupported ---> VERO");
                        Utils.scriviLog("_twain.CurrentSource.Capabilities.CapUIControllable.IsSupported ---> VERO");
                        if (_twain.CurrentSource.Enable(SourceEnableMode.NoUI, false, this.Handle) == ReturnCode.Success)
                        {
                            Console.WriteLine("dentro IF _twain.CurrentSource.Enable(SourceEnableMode.NoUI, false, this.Handle)");
                            Console.WriteLine("this.Handle : " + this.Handle.ToString());
                            Utils.scriviLog("dentro IF _twain.CurrentSource.Enable(SourceEnableMode.NoUI, false, this.Handle)");
                            Utils.scriviLog("this.Handle : " + this.Handle.ToString());
                            // Navigation stays off while pages arrive, because
                            // _session_DataTransferred moves the preview itself.
                            bottone_avanti.Enabled = false;
                            bottone_indietro.Enabled = false;
                        }
                        else
                        {
                            Console.WriteLine("dentro ELSE _twain.CurrentSource.Enable(SourceEnableMode.NoUI, false, this.Handle)");
                            Utils.scriviLog("dentro ELSE _twain.CurrentSource.Enable(SourceEnableMode.NoUI, false, this.Handle)");
                        }
                    }
                    else
                    {
                        Console.WriteLine("_twain.CurrentSource.Capabilities.CapUIControllable.IsSupported ---> FALSO");
                        Utils.scriviLog("_twain.CurrentSource.Capabilities.CapUIControllable.IsSupported ---> FALSO");
                        if (_twain.CurrentSource.Enable(SourceEnableMode.ShowUI, true, Handle) == ReturnCode.Success)
                        {

                            bottone_avanti.Enabled = false;
                            bottone_indietro.Enabled = false;
                        }
                    }
                }
            }
            catch (TwainException te)
            {
                MessageBox.Show(te.Message);
                this.Enabled = true;
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message);
                Console.WriteLine("Eccezione generica: " + e.Message + " Stacktrace: " + e.StackTrace);
            }
        }

        /// <summary>
        /// Closes the window without uploading; the closing handlers do the cleanup.
        /// </summary>
        private void annullaBtn_Click(object sender, EventArgs e)
        {
            ChiusuraFinestraScansione();
        }

        /// <summary>
        /// Releases the preview so its file is no longer open, then asks UtilSalvataggio to delete
        /// its temporary files. An IOException is logged, and closing continues.
        /// </summary>
        private void FormScansione_FormClosing(object sender, FormClosingEventArgs e)
        {
            try
            {
                if (memoryPolicy.Equals("disk") && pictureBox1.Image != null)
                {
                    pictureBox1.Image.Dispose();
                }
                utilSalvataggio.CancellaFileTemporanei();
                this.SendToBack();
            }
            catch (IOException ex)
            {
                Console.WriteLine("Cancellazione file non avvenuta: " + ex.Message + ", stack trace: " + ex.StackTrace);
                Utils.scriviLog("Cancellazione file non avvenuta: " + ex.Message + ", stack trace: " + ex.StackTrace);
            }
        }
        #endregion

        #region gestione combobox

        private void scannerList_SelectedIndexChanged(object sender, EventArgs e)
        {
            Cambia_Sorgente(sender, e);
        }
        private void scannerList_OnClick(object sender, EventArgs e)
        {
            Cambia_Sorgente(sender, e);
        }

        /// <summary>
        /// Switches the open source to the one chosen in scannerList. Index 0 is the placeholder:
        /// the open source is closed and every control that depends on a source is turned off.
        /// Otherwise the open source is closed first, and the new one is found by name, opened, and
        /// used to fill the form.
        /// </summary>
        private void Cambia_Sorgente(object sender, EventArgs e)
        {
            Console.WriteLine("scannerList.SelectedIndex = " + scannerList.SelectedIndex);
            Console.WriteLine("stato scanner: " + _twain.State);
            Utils.scriviLog("scannerList.SelectedIndex = " + scannerList.SelectedIndex);
            Utils.scriviLog("stato scanner: " + _twain.State);
            if (scannerList.SelectedIndex == 0)
            {
                Utils.scriviLog("stato scanner " + _twain.State);
                // Closes a source that is open and idle before anything else happens.
                if (_twain.State == 4)
                {
                    _twain.CurrentSource.Close();
                }
                colore.Enabled = false;
                risoluzione.Enabled = false;
                Proprieta.Enabled = false;
                acquisisciBtn.Enabled = false;
                useADF.Enabled = false;
                useDuplex.Enabled = false;
                scanProgress.Enabled = false;
            }
            else
            {
                colore.Enabled = true;
                risoluzione.Enabled = true;
                scanProgress.Enabled = true;
                if (_twain.State == 4)
                {
                    _twain.CurrentSource.Close();
                }

                String sorgenteSelezionata = (String)scannerList.SelectedItem;
                DataSource nuovaSorgente = null;
                // When several sources share a name, the last one wins.
                foreach (var successiva in _twain)
                {
                    if (sorgenteSelezionata.Equals(successiva.Name))
                    {
                        nuovaSorgente = successiva;
                    }
                }
                ReturnCode result = nuovaSorgente.Open();

                //ho selezionato uno scanner correttamente
                if (result == ReturnCode.Success)
                {
                    // Filling the lists fires colore_SelectedIndexChanged and
                    // risoluzione_SelectedIndexChanged, which write the selected values to the
                    // source that is now open.
                    PopolaColore(nuovaSorgente.Capabilities.ICapPixelType);
                    PopolaDPI(nuovaSorgente.Capabilities.ICapXResolution);

                    Utils.scriviLog("Autofeed supported: " + nuovaSorgente.Capabilities.CapAutoFeed.IsSupported.ToString());
                    Utils.scriviLog("CAP_FEEDERENABLED: " + nuovaSorgente.Capabilities.CapFeederEnabled.IsSupported.ToString());
                    Utils.scriviLog("CAP_FEEDERENABLED values: " + nuovaSorgente.Capabilities.CapFeederEnabled.GetValues()?.ToString());

                    // The ADF box follows CapAutoFeed support and the duplex box follows CapDuplex
                    // support. The properties button is enabled only when the source reports that
                    // it can show its dialog on its own.
                    useADF.Enabled = nuovaSorgente.Capabilities.CapAutoFeed.IsSupported;

                    useDuplex.Enabled = nuovaSorgente.Capabilities.CapDuplex.IsSupported;
                    Proprieta.Enabled = nuovaSorgente.Capabilities.CapEnableDSUIOnly.GetCurrent() == BoolType.True;
                    acquisisciBtn.Enabled = true;
                }
                //ho selezionato una sorogente ma qualcosa è andato storto
                else
                {
                    // A failed open leaves the colour, resolution and progress controls enabled
                    // and the acquire button as it was.
                    Console.WriteLine("errore selezione scanner" + result.ToString());
                    Utils.scriviLog("errore selezione scanner" + result.ToString());
                }
            }
        }

        //propone la lista dei valori in depth, bit e grayscale ammessi per lo standard general dello scanner
        private void PopolaColore(ICapWrapper<PixelType> cap)
        {
            // Binding the list selects its first item. The source's current type is then selected
            // if it is among the allowed values, and the capability's label, when there is one,
            // replaces the displayed text.
            List<PixelType> l = cap.GetValues().ToList();
            colore.DataSource = l;
            PixelType pixeltypeValue = cap.GetCurrent();
            if (l.Contains(pixeltypeValue))
            {
                colore.SelectedItem = pixeltypeValue;
            }
            String str = cap.GetLabel();
            if (!String.IsNullOrEmpty(str))
            {
                colore.Text = str;
            }
        }
        //propone la lista dei valori per l'impostazione della risoluzione dello scanner non mostra tutti i valori ma solo quelli multipli di 50
        private void PopolaDPI(ICapWrapper<TWFix32> cap)
        {
            // Keeps only resolutions divisible by 50: 75, 100, 150, 300 and 600 become 100, 150,
            // 300 and 600. The current resolution is selected only if it survives the filter;
            // otherwise the first kept value stays selected and has already been sent to the
            // source.
            List<TWFix32> list = cap.GetValues().Where(dpi => (float)dpi % 50 == 0).ToList();
            risoluzione.DataSource = list;
            TWFix32 dpiValue = cap.GetCurrent();
            if (list.Contains(dpiValue))
            {
                risoluzione.SelectedItem = dpiValue;
            }
        }
        /// <summary>
        /// Writes the chosen pixel type only in state 4, while the source is open but not scanning.
        /// The item is a PixelType because PopolaColore binds the list.
        /// </summary>
        private void colore_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (_twain.State == 4)
            {
                PixelType pixelType = (PixelType)colore.SelectedItem;
                _twain.CurrentSource.Capabilities.ICapPixelType.SetValue(pixelType);
            }
        }

        /// <summary>
        /// Follows the same state rule as the colour list, and sets the one DPI value on both axes.
        /// </summary>
        private void risoluzione_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (_twain.State == 4)
            {
                TWFix32 dpi = (TWFix32)risoluzione.SelectedItem;
                _twain.CurrentSource.Capabilities.ICapXResolution.SetValue(dpi);
                _twain.CurrentSource.Capabilities.ICapYResolution.SetValue(dpi);
            }
        }
        #endregion

        #region Salvataggio degli scaned images
        /// <summary>
        /// viene usata per mandare il post delle immagina webserver.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void SaveButton_Click(object sender, EventArgs e)
        {
            // Uploads using the quality and format chosen in the form. Whatever the answer or the
            // outcome, the options are then saved for this process and the window closes.
            if (TopMostMessageBox.Show("Caricare i documenti acquisiti?", "Avviso", MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
            {
                try
                {
                    utilSalvataggio.SalvataggioDoc(memoryPolicy, listaListePathImg, listaPathImg, listaListeImg, listaImmagini,listaProto, barraQualita.Value.ConvertToString(), (String)formatoBox.SelectedItem);
                    TopMostMessageBox.Show("Caricamento scansione completato!", "Avviso", MessageBoxButtons.OK, MessageBoxIcon.Information);
                }
                catch (Exception ex)
                {
                    TopMostMessageBox.Show(ex.Message, "Errore", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    FormPrincipale.callbackFallita();
                }
            }
            else
            {
                FormPrincipale.callbackFallita();
            }
            SalvataggioOpzioniSessione();
            ChiusuraFinestraScansione();
        }

        /// <summary>
        /// Stores the current choices in the static OpzioniSessione, which caricaParametri reads on
        /// the next form in the same process instead of the configuration file. Every combo box
        /// needs a selection, because each SelectedItem is converted with ToString.
        /// </summary>
        private void SalvataggioOpzioniSessione()
        {
            Scanner.OpzioniSessione.Scanner = scannerList.SelectedItem.ToString();
            Scanner.OpzioniSessione.Colore = colore.SelectedItem.ToString();
            Scanner.OpzioniSessione.Risoluzione = risoluzione.SelectedItem.ToString();
            Scanner.OpzioniSessione.UseAdf = useADF.Checked;
            Scanner.OpzioniSessione.UseDuplex = useDuplex.Checked;
            Scanner.OpzioniSessione.ShowInProgress = scanProgress.Checked;
            Scanner.OpzioniSessione.Formato = formatoBox.SelectedItem.ToString();
            Scanner.OpzioniSessione.Qualita = qualitaUpDown.Value.ToString();
        }
        #endregion

        #region navigazione e visualizzazione immagine

        /// <summary>
        /// Steps back one page. From -1, when no page has been viewed yet, it jumps to the page
        /// before the last: with 5 pages that is index 3, shown as 4.
        /// </summary>
        private void bottone_indietro_Click(object sender, EventArgs e)
        {
            inNavigazione = true;
            if (indicePaginaVis == -1)
            {
                indicePaginaVis = indiceUltimaPagina - 2;
            }
            else
            {
                indicePaginaVis--;
            }
            Image img = null;
            // In disk mode the page is reloaded from its file, and the old preview is disposed
            // first so its file is released.
            if (memoryPolicy.Equals("disk"))
            {
                pictureBox1.Image.Dispose();
                img = Image.FromFile(Utils.percorsoNativo(listaPathImgGen.ElementAt(indicePaginaVis)));
            }
            else
            {
                img = listaImmaginiGen.ElementAt(indicePaginaVis);
            }
            pictureBox1.Image = img;

            bottone_avanti.Enabled = true;
            txtBoxPagCorrente.Text = (indicePaginaVis + 1).ConvertToString();
            // Index 0 is the first page, so going back is turned off there.
            if (indicePaginaVis == 0)
            {
                bottone_indietro.Enabled = false;
            }
            inNavigazione = false;
        }

        /// <summary>
        /// Steps forward one page; going forward is turned off on reaching the last index,
        /// indiceUltimaPagina - 1.
        /// </summary>
        private void bottone_avanti_Click(object sender, EventArgs e)
        {
            inNavigazione = true;
            indicePaginaVis++;
            Image img = null;
            if (memoryPolicy.Equals("disk"))
            {
                pictureBox1.Image.Dispose();
                img = Image.FromFile(Utils.percorsoNativo(listaPathImgGen.ElementAt(indicePaginaVis)));
            }
            else
            {
                img = listaImmaginiGen.ElementAt(indicePaginaVis);
            }
            pictureBox1.Image = img;
            txtBoxPagCorrente.Text = (indicePaginaVis + 1).ConvertToString();
            bottone_indietro.Enabled = true;

            if (indicePaginaVis == (indiceUltimaPagina - 1))
            {
                bottone_avanti.Enabled = false;
            }
            inNavigazione = false;
        }
        #endregion

        /// <summary>
        /// Opens the driver's settings dialog without scanning. The flag is set before Enable
        /// because _session_SourceDisabled reads it when the dialog closes.
        /// </summary>
        private void Proprieta_Click(object sender, EventArgs e)
        {
            daOpzioniDriver = true;
            _twain.CurrentSource.Enable(SourceEnableMode.ShowUIOnly, false, Handle);
        }

        /// <summary>
        /// Each of these three handlers writes its check box straight to the open source. They also
        /// fire when code sets Checked, for example in caricaParametri.
        /// </summary>
        private void useADF_CheckedChanged(object sender, EventArgs e)
        {
            _twain.CurrentSource.Capabilities.CapFeederEnabled.SetValue(useADF.Checked ? BoolType.True : BoolType.False);
        }

        private void useDuplex_CheckedChanged(object sender, EventArgs e)
        {
            _twain.CurrentSource.Capabilities.CapDuplexEnabled.SetValue(useDuplex.Checked ? BoolType.True : BoolType.False);
        }

        private void scanProgress_CheckedChanged(object sender, EventArgs e)
        {
            _twain.CurrentSource.Capabilities.CapIndicators.SetValue(scanProgress.Checked ? BoolType.True : BoolType.False);
        }

        /// <summary>
        /// Shows the page typed in the box when the box loses focus, clamped to the available
        /// range. With 5 pages, 9 shows page 5, 0 or an empty box shows page 1, and 3 shows index
        /// 2. It does nothing while a scan or a button navigation is updating the box.
        /// </summary>
        private void txtBoxPagCorrente_Leave(object sender, EventArgs e)
        {
            Console.WriteLine("txtBoxPagCorrente_Leave");
            if (inAcquisizione || inNavigazione)
            {
                return;
            }

            //se il numero è maggiore di quelle presente visualizzo l'ultima, se vuoto o minore di 1 la prima
            int paginaScelta;
            // A failed parse leaves 0, which falls into the first-page case.
            int.TryParse(txtBoxPagCorrente.Text, out paginaScelta);
            if (paginaScelta > indiceUltimaPagina)
            {
                indicePaginaVis = indiceUltimaPagina - 1;
                txtBoxPagCorrente.Text = indiceUltimaPagina.ConvertToString();
            }
            else if (paginaScelta < 1)
            {
                indicePaginaVis = 0;
                txtBoxPagCorrente.Text = "1";
            }
            else
            {
                indicePaginaVis = paginaScelta - 1;
            }
            Image img = null;
            if (memoryPolicy.Equals("disk"))
            {
                pictureBox1.Image.Dispose();
                img = Image.FromFile(Utils.percorsoNativo(listaPathImgGen.ElementAt(indicePaginaVis)));
            }
            else
            {
                img = listaImmaginiGen.ElementAt(indicePaginaVis);
            }
            pictureBox1.Image = img;
            if (indicePaginaVis == 0)
            {
                bottone_indietro.Enabled = false;
            }
            else
            {
                bottone_indietro.Enabled = true;
            }
            // Both arrow buttons are set from the final index, so each is off only at its own end.
            if (indicePaginaVis == indiceUltimaPagina - 1)
            {
                bottone_avanti.Enabled = false;
            }
            else
            {
                bottone_avanti.Enabled = true;
            }
        }
        /// <summary>
        /// Lets through only digits and control keys such as backspace; pasted text does not pass
        /// through this check.
        /// </summary>
        private void txtBoxPagCorrente_KeyPress(object sender, KeyPressEventArgs e)
        {
            if (!char.IsControl(e.KeyChar) && !char.IsDigit(e.KeyChar))
            {
                e.Handled = true;
            }
        }

        /// <summary>
        /// The track bar and the spinner mirror each other. Each handler sets the other control,
        /// whose ValueChanged fires only on a real change, so the exchange stops after one round.
        /// </summary>
        private void barraQualita_ValueChanged(object sender, EventArgs e)
        {
            qualitaUpDown.Value = barraQualita.Value;
        }

        private void qualitaUpDown_ValueChanged(object sender, EventArgs e)
        {
            barraQualita.Value = (int)qualitaUpDown.Value;
        }

        /// <summary>
        /// TIFF, in any letter case, turns the quality controls off. Any other format turns them
        /// back on only once a scan has completed.
        /// </summary>
        private void formatoBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (String.Equals(formatoBox.SelectedItem.ConvertToString(), "tiff", StringComparison.OrdinalIgnoreCase))
            {
                qualitaUpDown.Enabled = false;
                barraQualita.Enabled = false;
            }
            else
            {
                if (acquisizioneAvvenuta)
                {
                    qualitaUpDown.Enabled = true;
                    barraQualita.Enabled = true;
                }
            }
        }
    }
}
