/*
 * Shows a dialog that opens a TWAIN session, lists its data sources in scannerList and lets the
 * user choose scan and save options kept in a key=value text file. The constructor builds the
 * controls, opens the session and fills the scanner list, and only then reads the file, so a saved
 * scanner name can be matched against the listed names. Picking a scanner closes any open source,
 * opens the chosen one and fills the colour and resolution combos from its capabilities. OK
 * rewrites the file and closes the form; closing the form closes the source and the session.
 */
using NTwain;
using NTwain.Data;
using System;
using System.Linq;
using System.Windows.Forms;
using System.Threading;
using System.Reflection;
using System.IO;
using UrbiUpComponent.utilComponenteLibero;

namespace UrbiUpComponent.Scanner
{
    public partial class OpzioniScanner : Form
    {
        /// <summary>
        /// Joined to Utils.cartellaBase by plain concatenation when loading and saving, so that
        /// folder path must already end with a separator.
        /// </summary>
        private string fileConfigurazione = "configScanner.ini";
        /// <summary>
        /// Set by inizializzazione and cleared in OpzioniScanner_FormClosed; Cambia_Sorgente and
        /// OpzioniScanner_FormClosing read it.
        /// </summary>
        private TwainSession _twain;
        /// <summary>
        /// Receives the error text and user message when inizializzazione hits an unexpected
        /// exception, instead of the dialog showing them.
        /// </summary>
        ComunicazioneUtente cu = new ComunicazioneUtente();
        private bool fromCaricaParametri;

        public TwainSession Twain
        {
            get { return this._twain; }
            set { this._twain = value; }
        }

        /// <summary>
        /// Order matters: the selection handler is attached inside inizializzazione, so when
        /// caricaParametri selects the saved scanner, Cambia_Sorgente opens it and fills colore and
        /// risoluzione before the later Colore= and Risoluzione= lines are looked up in those
        /// combos.
        /// </summary>
        public OpzioniScanner()
        {
            InitializeComponent();
            this.inizializzazione();
            this.caricaParametri();
        }

        private void inizializzazione()
        {
            // The numbered log markers that follow show how far startup got before any failure.
            Utils.scriviLog("Inizializzazione opzioni scanner");

            bool erroreScanner = false;
            try
            {
                Utils.scriviLog("[1]");

                // Error handler
                try
                {

                    Utils.scriviLog("[2]");
                    Console.WriteLine("inizializzazione opzioni");
                    Utils.scriviLog("[3]");
                    // The identity is built from the entry assembly and declares the image and
                    // audio data groups.
                    var appId = TWIdentity.CreateFromAssembly(DataGroups.Image | DataGroups.Audio, Assembly.GetEntryAssembly());
                    Utils.scriviLog("[4]");
                    Twain = new TwainSession(appId);

                    Utils.scriviLog("[5]");
                    // Gives the session the synchronization context of the thread that is building
                    // the form.
                    Twain.SynchronizationContext = SynchronizationContext.Current;
                    Utils.scriviLog("[6]");
                    Twain.Open();
                    Utils.scriviLog("[7]");

                }
                catch (TwainException e)
                {
                    if (Utils.scriviFileLog) Utils.scriviLog("Errore durante l'inizializzazione del componente scanner (1) " + e.StackTrace);
                    // The flag skips listing the sources and attaching the selection handler
                    // below.
                    erroreScanner = true;
                    this.Close();
                }
                catch (NullReferenceException e)
                {
                    Utils.scriviLog("Errore NullReferenceException " + e.StackTrace);
                    erroreScanner = true;
                }

                if (!erroreScanner)
                {
                    try
                    {
                        Utils.scriviLog("[8]");

                        //Punto di attacco del driver aggiorno la lista degli scanner
                        int i = 0;
                        // Enumerating the session yields its data sources; each name is added
                        // after the designer's "--- Seleziona ---" item, which therefore stays at
                        // index 0 and means no scanner in Cambia_Sorgente.
                        foreach (DataSource ds in Twain)
                        {
                            scannerList.Items.Add(ds.Name);

                            Console.WriteLine("Aggiungo scanner: " + ds.Name);
                            Utils.scriviLog("Aggiungo scanner: " + ds.Name);

                            i++;
                        }
                        Utils.scriviLog("[9]");
                        // Selects the placeholder only when at least one source was found; the
                        // handler is not yet attached, so this selection does not open anything.
                        if (Twain != null && i > 0)
                        {
                            int ind = scannerList.FindStringExact("--- Seleziona ---");
                            scannerList.SelectedIndex = ind;
                        }
                        Utils.scriviLog("[10]");

                    }
                    catch (TwainException e)
                    {
                        if (Utils.scriviFileLog) Utils.scriviLog("Errore durante l'inizializzazione del componente scanner (2) " + e.StackTrace);
                        erroreScanner = true;
                    }

                    Utils.scriviLog("[11]");
                    // Attached only after the list is filled, so from here on every selection
                    // change, including the one made by caricaParametri, runs Cambia_Sorgente.
                    scannerList.SelectedIndexChanged += this.scannerList_SelectedIndexChanged;
                    Utils.scriviLog("[12]");
                }

            }
            catch (Exception e)
            {
                // Any other failure during startup ends here; the form stays open without any
                // sources listed.
                cu.Errore = "Errore FormScansione: " + e.Message + " - " + e.StackTrace;
                cu.Messaggio = "Errore generico nell'inizializzazione del componente scanner!";
                erroreScanner = true;
            }
        }

        /// <summary>
        /// For each line, the first key it contains decides which control is set, and the value is
        /// the text between the first and second '='; for example "Qualita=75" sets both quality
        /// controls to 75.
        /// </summary>
        private void caricaParametri()
        {
            this.fromCaricaParametri = true;
            StreamReader sr = null;
            try
            {
                FileInfo fileInfo = new FileInfo(Utils.cartellaBase + fileConfigurazione);
                // A missing file is created empty and the controls keep their designer defaults.
                if (!fileInfo.Exists)
                {
                    fileInfo.Create().Close();
                    return;
                }
                sr = new StreamReader(Utils.cartellaBase + fileConfigurazione);
                string line;

                while ((line = sr.ReadLine()) != null)
                {
                    if (line.Contains("NomeScanner="))
                    {
                        string nomeScanner = line.Split('=')[1];
                        // A saved scanner that is no longer listed leaves the placeholder
                        // selected.
                        if (this.scannerList.Items.Contains(nomeScanner))
                        {
                            this.scannerList.SelectedItem = nomeScanner;
                        }

                    }
                    else if (line.Contains("UsaADF="))
                    {
                        if (line.Split('=')[1] == "true")
                        {
                            this.useADF.Checked = true;
                        }
                        else
                        {
                            this.useADF.Checked = false;
                        }
                    }
                    else if (line.Contains("UsaDuplex="))
                    {
                        if (line.Split('=')[1] == "true")
                        {
                            this.useDuplex.Checked = true;
                        }
                        else
                        {
                            this.useDuplex.Checked = false;
                        }
                    }
                    else if (line.Contains("Colore="))
                    {
                        string c = line.Split('=')[1];
                        if (!c.Equals(""))
                        {
                            // FindStringExact gives -1 when no item has that text, which clears
                            // the selection; items are the bound capability values, matched by
                            // their string form as salvaParametri wrote it.
                            this.colore.SelectedIndex = colore.FindStringExact(c);
                        }
                    }
                    else if (line.Contains("Risoluzione="))
                    {
                        string r = line.Split('=')[1];
                        if (!r.Equals(""))
                        {
                            this.risoluzione.SelectedIndex = risoluzione.FindStringExact(r);
                        }
                    }
                    else if (line.Contains("MostraAvanzamento="))
                    {
                        if (line.Split('=')[1] == "true")
                        {
                            this.scanProgress.Checked = true;
                        }
                        else
                        {
                            this.scanProgress.Checked = false;
                        }
                    }
                    else if (line.Contains("Formato="))
                    {
                        string f = line.Split('=')[1];
                        if (!f.Equals(""))
                        {
                            this.formatoBox.SelectedIndex = formatoBox.FindStringExact(f);
                        }
                    }
                    else if (line.Contains("Qualita="))
                    {
                        string q = line.Split('=')[1];
                        if (!q.Equals(""))
                        {
                            // A non-numeric value, or one outside the NumericUpDown range (0 to
                            // 100 by default), throws and jumps to the catch, so the remaining
                            // lines are not applied.
                            this.qualitaUpDown.Value = Convert.ToInt16(q);
                            this.barraQualita.Value = Convert.ToInt16(q);
                        }
                    }

                }

                sr.Close();
            }
            catch (Exception e)
            {
                if (sr != null) sr.Close();
                if (Utils.scriviFileLog) Utils.scriviLog("SCANNER: Errore caricamento file parametri");
            }
        }

        /// <summary>
        /// Rewrites the whole file every time, always writing the keys in the order caricaParametri
        /// depends on. False when the file could not be written.
        /// </summary>
        private bool salvaParametri()
        {
            StreamWriter sw = null;
            try
            {
                string directory = Utils.cartellaBase;
                DirectoryInfo dir = new DirectoryInfo(directory);

                if (!dir.Exists)
                {
                    dir.Create();
                }

                string nome_scanner;
                // With nothing selected, SelectedItem is null, the call throws and the method
                // returns false before the file is opened.
                if (this.scannerList.SelectedItem.ToString().Equals("--- Seleziona ---")) nome_scanner = "";
                else nome_scanner = this.scannerList.SelectedItem.ToString();

                // Opened once the scanner name is known, so a failure above leaves the file as it was.
                sw = new StreamWriter(directory + fileConfigurazione);

                sw.WriteLine("NomeScanner=" + nome_scanner);

                if (this.useADF.Checked) sw.WriteLine("UsaADF=true");
                else sw.WriteLine("UsaADF=false");

                if (this.useDuplex.Checked) sw.WriteLine("UsaDuplex=true");
                else sw.WriteLine("UsaDuplex=false");

                // Convert.ToString turns an empty selection into "", writing "Colore=", a value
                // that caricaParametri skips.
                sw.WriteLine("Colore=" + Convert.ToString(this.colore.SelectedItem));
                sw.WriteLine("Risoluzione=" + Convert.ToString(this.risoluzione.SelectedItem));

                if (this.scanProgress.Checked) sw.WriteLine("MostraAvanzamento=true");
                else sw.WriteLine("MostraAvanzamento=false");

                sw.WriteLine("Formato=" + Convert.ToString(this.formatoBox.SelectedItem));

                // With no decimal places set, the value is written as a whole number such as "75",
                // which Convert.ToInt16 reads back.
                sw.WriteLine("Qualita=" + this.qualitaUpDown.Value.ToString());

                sw.Close();
                return true;
            }
            catch (Exception e)
            {
                if (sw != null) sw.Close();
                if (Utils.scriviFileLog) Utils.scriviLog("SCANNER: Errore salvataggio file parametri");
                return false;
            }
        }

        #region Gestione Change
        private void scannerList_SelectedIndexChanged(object sender, EventArgs e)
        {
            Console.WriteLine("scannerList_SelectedIndexChanged");
            this.Cambia_Sorgente(sender, e);
        }

        private void scannerList_OnClick(object sender, EventArgs e)
        {
            Console.WriteLine("scannerList_OnClick");
            this.Cambia_Sorgente(sender, e);
        }

        private void Cambia_Sorgente(object sender, EventArgs e)
        {
            Console.WriteLine("Twain state: " + Twain.State);
            Console.WriteLine("scannerList.SelectedIndex: " + scannerList.SelectedIndex);

            // Index 0 is the placeholder, so choosing it closes any open source and disables the
            // options.
            if (scannerList.SelectedIndex == 0)
            {

                // TWAIN state 4 means a source is open; it is closed before another one is opened.
                if (Twain.State == 4)
                {
                    Twain.CurrentSource.Close();
                }
                //lo scanner è stato vuoto ergo disabilito le impostazioni
                this.colore.Enabled = false;
                this.risoluzione.Enabled = false;
                this.useADF.Enabled = false;
                this.useDuplex.Enabled = false;
                this.scanProgress.Enabled = false;
            }
            else
            {
                this.colore.Enabled = true;
                this.risoluzione.Enabled = true;
                this.scanProgress.Enabled = true;

                if (Twain.State == 4)
                {
                    Twain.CurrentSource.Close();
                }
                string name = (string)scannerList.SelectedItem;
                DataSource selectedDS = null;
                // Looks up the source whose name matches the selected text; with duplicate names
                // the last one wins.
                foreach (DataSource ds in Twain)
                {
                    if (name.Equals(ds.Name)) selectedDS = ds;
                }

                if (selectedDS.Open() == ReturnCode.Success)
                {
                    // Colour options come from the pixel type capability and resolutions from the
                    // X resolution capability of the opened source.
                    this.PopolaColore(selectedDS.Capabilities.ICapPixelType);
                    this.PopolaDPI(selectedDS.Capabilities.ICapXResolution);
                }
                else
                {
                    Console.WriteLine("fallita apertura selectedDS");
                }
            }
        }
        private void PopolaColore(ICapWrapper<PixelType> cap)
        {
            // Binding the list as DataSource makes the combo items the PixelType values
            // themselves; the current value is selected only if it is among the supported ones.
            var values = cap.GetValues().ToList();

            colore.DataSource = values;
            var pt = cap.GetCurrent();
            if (values.Contains(pt))
            {
                colore.SelectedItem = pt;
            }

            // A non-empty capability label replaces the displayed text.
            var label = cap.GetLabel();
            if (!string.IsNullOrEmpty(label))
            {
                colore.Text = label;
            }
        }

        private void PopolaDPI(ICapWrapper<TWFix32> cap)
        {
            // Keeps only resolutions that divide by 50: from 75, 100, 150, 300 the list becomes
            // 100, 150, 300, and a current value of 75 is then left unselected.
            var values = cap.GetValues().Where(dpi => (float)dpi % 50 == 0).ToList();
            risoluzione.DataSource = values;
            var res = cap.GetCurrent();
            if (values.Contains(res))
            {
                risoluzione.SelectedItem = res;
            }


        }
        #endregion

        private void OkButton_Click(object sender, EventArgs e)
        {
            // The form closes after either message, whether or not the save worked.
            if (this.salvaParametri())
            {
                TopMostMessageBox.Show("Parametri salvati correttamente", "Avviso",
                                MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
            else
            {
                TopMostMessageBox.Show("Errore durante il salvataggio dei parametri", "Errore",
                                MessageBoxButtons.OK, MessageBoxIcon.Error);
            }

            this.Close();
        }

        private void AnnullaButton_Click(object sender, EventArgs e)
        {
            // Non salvo le modifiche
            this.Close();
        }


        private void OpzioniScanner_FormClosed(object sender, FormClosedEventArgs e)
        {
            // Runs after FormClosing has already closed the source and the session; it drops the
            // reference and forces a collection.
            _twain = null;
            GC.WaitForPendingFinalizers();
            GC.Collect();
        }

        private void OpzioniScanner_FormClosing(object sender, FormClosingEventArgs e)
        {
            try
            {
                Console.WriteLine("Chiusura form");
                // Closes the open source before the session; any exception, including one from a
                // session never created, is only written to the console so the form still closes.
                if (_twain.CurrentSource != null)
                {
                    _twain.CurrentSource.Close();
                }
                _twain.Close();
            }
            catch(Exception ex)
            {
                Console.WriteLine("Errore in chiusura finestra : " + ex.Message + ", stack trace: " + ex.StackTrace);
            }
        }

        private void barraQualita_Scroll(object sender, EventArgs e)
        {
            // The track bar and the up-down mirror each other; setting an equal value raises no
            // further ValueChanged, so the two handlers do not loop.
            this.qualitaUpDown.Value = this.barraQualita.Value;
        }

        private void qualitaUpDown_ValueChanged(object sender, EventArgs e)
        {
            this.barraQualita.Value = (int)this.qualitaUpDown.Value;
        }

        private void formatoBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Only TIFF, compared ignoring case, disables the quality controls; PDF or any other
            // choice enables them.
            if (String.Equals(this.formatoBox.SelectedItem.ConvertToString(), "tiff", StringComparison.OrdinalIgnoreCase))
            {
                this.qualitaUpDown.Enabled = false;
                this.barraQualita.Enabled = false;
            }
            else
            {
                this.qualitaUpDown.Enabled = true;
                this.barraQualita.Enabled = true;
            }
        }
    }
}
