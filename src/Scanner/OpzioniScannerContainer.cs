/*
 * Holds one set of scanner options (device name, resolution, colour mode, feeder, duplex, progress
 * display, output format, quality) as plain get/set properties. The parameterless constructor
 * fills in defaults, and caricaOpzioniScanner can then overwrite any of them from a key=value text
 * file under Utils.cartellaBase. Keys missing from the file leave the current values as they were.
 * Resolution and quality are kept as strings and are not checked as numbers here.
 */
using System;
using System.Linq;
using System.IO;
using System.Windows.Forms;

namespace UrbiUpComponent.Scanner
{
    class OpzioniScannerContainer
    {
        private string scanner;
        private string risoluzione;
        private string colore;
        private bool useAdf;
        private bool useDuplex;
        private bool showInProgress;
        private string formato;
        private string qualita;

        /// <summary>
        /// Defaults: no scanner selected (empty name), 200 for resolution, black-and-white, no
        /// feeder or duplex, progress shown, PDF output, quality "0".
        /// </summary>
        public OpzioniScannerContainer()
        {
            this.scanner = "";
            this.risoluzione = "200";
            this.colore = "BlackWhite";
            this.useAdf = false;
            this.useDuplex = false;
            this.showInProgress = true;
            this.formato = "PDF";
            this.qualita = "0";
        }

        public OpzioniScannerContainer(string scanner, string risoluzione, string colore, bool useAdf, bool useDuplex, bool showInProgress, string formato, string qualita)
        {
            this.scanner = scanner;
            this.risoluzione = risoluzione;
            this.colore = colore;
            this.useAdf = useAdf;
            this.useDuplex = useDuplex;
            this.showInProgress = showInProgress;
            this.formato = formato;
            this.qualita = qualita;
        }

        public string Scanner
        {
            get { return this.scanner; }
            set { this.scanner = value; }
        }
        public string Risoluzione
        {
            get { return this.risoluzione; }
            set { this.risoluzione = value; }
        }
        public string Colore
        {
            get { return this.colore; }
            set { this.colore = value; }
        }
        public bool UseAdf
        {
            get { return this.useAdf; }
            set { this.useAdf = value; }
        }
        public bool UseDuplex
        {
            get { return this.useDuplex; }
            set { this.useDuplex = value; }
        }
        public bool ShowInProgress
        {
            get { return this.showInProgress; }
            set { this.showInProgress = value; }
        }
        public string Formato
        {
            get { return this.formato; }
            set { this.formato = value; }
        }
        public string Qualita
        {
            get { return this.qualita; }
            set { this.qualita = value; }
        }


        /// <summary>
        /// Reads the file line by line and assigns the option whose key the line contains. An
        /// absent file, or any exception, leaves the options unchanged apart from lines already
        /// applied.
        /// </summary>
        public void caricaOpzioniScanner(string fileConfigurazione)
        {
            try
            {
                // The file name is appended directly to Utils.cartellaBase with no separator
                // added, so it must be given relative to that base as the base expects.
                if (new FileInfo(Utils.cartellaBase + fileConfigurazione).Exists)
                {
                    StreamReader s = new StreamReader(Utils.cartellaBase + fileConfigurazione);
                    string riga;
                    while ((riga = s.ReadLine()) != null)
                    {
                        // Matching uses Contains, not StartsWith, so the key may appear anywhere
                        // in the line. A line holding several keys only sets the first one tested
                        // in this chain.
                        if (riga.Contains("NomeScanner="))
                        {
                            // Split('=')[1] keeps only the text between the first and second '='.
                            // For example "NomeScanner=A=B" gives "A", and "NomeScanner=" gives an
                            // empty name.
                            this.Scanner = riga.Split('=')[1];
                        }
                        else if (riga.Contains("UsaADF="))
                        {
                            // The comparison is exact and case-sensitive: only "true" enables the
                            // feeder, so "True" or "1" sets it to false.
                            if (riga.Split('=')[1] == "true")
                                UseAdf = true;
                            else
                                UseAdf = false;
                        }
                        else if (riga.Contains("UsaDuplex="))
                        {
                            if (riga.Split('=')[1] == "true")
                                UseDuplex = true;
                            else
                                UseDuplex = false;
                        }
                        else if (riga.Contains("Colore="))
                        {
                            this.Colore = riga.Split('=')[1];
                        }
                        else if (riga.Contains("Risoluzione="))
                        {
                            // Stored as text without parsing; "Risoluzione=300" sets Risoluzione
                            // to "300".
                            this.Risoluzione = riga.Split('=')[1];
                        }
                        else if (riga.Contains("MostraAvanzamento="))
                        {
                            if (riga.Split('=')[1] == "true")
                                ShowInProgress = true;
                            else
                                ShowInProgress = false;
                        }
                        else if (riga.Contains("Formato="))
                        {
                            this.Formato = riga.Split('=')[1];
                        }
                        else if (riga.Contains("Qualita="))
                        {
                            this.Qualita = riga.Split('=')[1];
                        }


                    }

                    s.Close();

                }


            }
            catch (Exception)
            {
                if (Utils.scriviFileLog)
                    Utils.scriviLog("SCANNER: Errore caricamento file parametri");
            }

        }

    }
}
