/*
 * Picks the concrete acquisition source from the numeric type in the parameters, retrieves
 * documents through it and uploads each acquired file to the Urbi server. documentoAcquisito
 * carries the files of one document together with per-file metadata. fonte_esterna wraps a
 * fonte_generica chosen in its constructor and forwards the deletion flags, retrieval and session
 * folder to it. The expected order is construction, a check of fonteEsternaRiconosciuta, then
 * recuperaDocumenti, then inviaDocFisi. inviaDocFisi reads the metadata that retrieval attached to
 * each file. Several helper methods return fixed values regardless of input.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.IO;
using System.Linq;
using System.Net;
using ZXing.Common;
using ZXing;
using System.Drawing.Imaging;
using UrbiUpComponent.FontiEsterne;
using UrbiUpComponent.FontiEsterne.FontiPossibili;

namespace UrbiUpComponent.FontiEsterne
{
    /// <summary>
    /// One acquired document: its files in documenti and, in metadati, a field-to-value map for
    /// each file keyed by that file's full path.
    /// </summary>
    internal class documentoAcquisito
    {
        public List<FileInfo> documenti;
        public Dictionary<string, Dictionary<string, string>> metadati;

        public documentoAcquisito()
        {
            metadati = new Dictionary<string, Dictionary<string, string>>();
            documenti = new List<FileInfo>();
        }

        public documentoAcquisito(FileInfo f)
        {
            metadati = new Dictionary<string, Dictionary<string, string>>();
            documenti = new List<FileInfo>();
            documenti.Add(f);
        }
    }

    internal class fonte_esterna
    {
        private fonte_generica fg;
        private parametriAcquisizione parametriFonte;

        public fonte_esterna()
        {
        }
        /// <summary>
        /// These two properties dereference fg directly, so they need a recognized source.
        /// </summary>
        public bool richiediCancellazioneDocumenti
        {
            get { return fg.richiediCancellazioneDocumenti(); }
        }
        public bool documentiAcquisitiCancellabili
        {
            get { return fg.documentiAcquisitiCancellabili(); }
        }
        /// <summary>
        /// False when the type string is not a number or matches none of the known types.
        /// </summary>
        public bool fonteEsternaRiconosciuta
        {
            get
            {
                if (fg != null)
                {
                    return true;
                }
                return false;
            }
        }
        public string tipoFonteEsterna
        {
            get
            {
                if (parametriFonte != null)
                {
                    return parametriFonte.tipologia;
                }
                return "";
            }
        }


        //La fonte esterna in base al tipo mi crea il tipo di oggetto opportuno
        public fonte_esterna(parametriAcquisizione parametri)
        {
            // The parameters are stored before parsing, so tipoFonteEsterna reports the raw type
            // string even when no source is created.
            parametriFonte = parametri;

            int tipologia = 0;
            try
            {
                tipologia = int.Parse(parametri.tipologia);
            }
            catch (Exception e)
            {
                // A non-numeric type leaves fg null and skips the session folder setup.
                return;
            }
            // Imap and pec both build ImapMailSource, differing only in the boolean flag. A value
            // that matches no branch leaves fg null.
            if (tipologia == (int)tipoFonteEsterna_e.pop3)
            {
                fg = new pop3(parametri);
            }
            if (tipologia == (int)tipoFonteEsterna_e.pop3ssl)
            {
                fg = new pop3ssl(parametri);
            }
            if (tipologia == (int)tipoFonteEsterna_e.imap)
            {
                fg = new ImapMailSource(parametri, false);
            }

            if (tipologia == (int)tipoFonteEsterna_e.imapssl)
            {
                fg = new imapssl(parametri);
            }
            if (tipologia == (int)tipoFonteEsterna_e.fax)
            {
                fg = new Fax(parametri);
            }
            if (tipologia == (int)tipoFonteEsterna_e.samba)
            {
                fg = new samba(parametri);
            }
            if (tipologia == (int)tipoFonteEsterna_e.nfs)
            {
                fg = new nfs(parametri);
            }
            if (tipologia == (int)tipoFonteEsterna_e.ftp)
            {
                fg = new Ftp(parametri);
            }
            if (tipologia == (int)tipoFonteEsterna_e.cartella_locale)
            {
                fg = new cartella_locale(parametri);
            }
            if (tipologia == (int)tipoFonteEsterna_e.scanner_client_server)
            {
                fg = new scanner(parametri);
            }
            if (tipologia == (int)tipoFonteEsterna_e.scanner_remoto)
            {
                fg = new scanner_remoto(parametri);
            }
            if (tipologia == (int)tipoFonteEsterna_e.multifunzione)
            {
                fg = new multifunzione(parametri);
            }
            if (tipologia == (int)tipoFonteEsterna_e.pec)
            {
                fg = new ImapMailSource(parametri, true);
            }
            // The source's session folder is replaced by the one from Utils, overriding the
            // default set in fonte_generica.
            if (fg != null)
            {
                fg.setCartellaSessione(Utils.getCartellaSessione());
            }
        }

        public documentoAcquisito[] recuperaDocumenti(out string messaggioRitorno, out string eccezione, FinestraAvanzamento fa)
        {
            // The Urbi login and host are checked before the source is asked for anything, since
            // inviaDocFisi copies both into its upload parameters. fg must be non-null here.
            if (parametriFonte.login == null || parametriFonte.login == "")
            {
                messaggioRitorno = "Utente Urbi non specificato";
                eccezione = "Utente Urbi non specificato";
                return null;
            }
            if (parametriFonte.host == null || parametriFonte.host == "")
            {
                messaggioRitorno = "Server Urbi non specificato";
                eccezione = "Server Urbi non specificato";
                return null;
            }

            //Quello che torna è un array di documenti: ogni documento può avere più formati
            //In questo formato posso memorizzare anche le informazioni
            //sui nomi mittenti
            return fg.recuperaDocumenti(out messaggioRitorno, out eccezione, fa);
        }

        /// <summary>
        /// Returns an empty string whatever the document.
        /// </summary>
        public string scansioneOCR(FileInfo documento)
        {
            return "";
        }

        /// <summary>
        /// Likewise returns an empty string for any document.
        /// </summary>
        public string scansioneBarCode(FileInfo documento)
        {
            return "";
        }

        /// <summary>
        /// Sets both out values to zero and returns true without reading the documents.
        /// </summary>
        public static bool inviaDocumentale(documentoAcquisito[] documento, out int testata, out int versione)
        {
            testata = 0;
            versione = 0;
            return true;
        }

        public List<FileInfo> inviaDocFisi(documentoAcquisito[] files, FinestraAvanzamento fa)
        {
            // The bar advances once per uploaded file, so the maximum counts the files of every
            // document.
            fa.impostaMassimo(files.Sum(d => d.documenti.Count), "Invio documenti...");
            // One parameter object serves all uploads. Host, login, module, function and GET
            // fields stay fixed, while the file and POST fields are replaced for each file.
            List<FileInfo> inviati = new List<FileInfo>();
            ParametriInvioAdUrbi pi = new ParametriInvioAdUrbi();
            pi.host = parametriFonte.host;
            pi.login = parametriFonte.login;
            pi.Modulo = "PADACQUISISCI";
            pi.nomeCampoFile = "PRCORE_inputDoc";
            pi.funzione = "../main/xapicore.sto";
            pi.parametriGet = new List<KeyValuePair<string, string>>();
            pi.parametriGet.Add(new KeyValuePair<string, string>("REQUEST_FUNCTION", "PR_sendFontiEsterne"));
            pi.parametriGet.Add(new KeyValuePair<string, string>("PRCORE_NomeMittente", "UrbiUp"));
            foreach (documentoAcquisito d in files)
            {
                foreach (FileInfo f in d.documenti)
                {
                    pi.file = f;
                    pi.parametriPost = new List<KeyValuePair<string, string>>();
                    Dictionary<string, string> par;
                    // The POST fields are the metadata stored under the file's full path, so every
                    // file needs such an entry.
                    d.metadati.TryGetValue(f.FullName, out par);
                    foreach (KeyValuePair<string, string> i in par)
                    {
                        pi.parametriPost.Add(i);
                    }
                    try
                    {
                        // A file counts as sent only when the response has status OK and
                        // rispostaOK accepts its text against the keywords "error" and "errore". A
                        // rejected body shows the server text, or a generic message naming the
                        // file.
                        HttpWebResponse data = ConnessioniUrbi.inviaFile(pi);

                        if (data != null)
                        {
                            if (data.StatusCode == HttpStatusCode.OK)
                            {
                                String responseString = "";
                                List<string> parole_chiave = new List<string>();
                                parole_chiave.Add("error");
                                parole_chiave.Add("errore");
                                if (ConnessioniUrbi.rispostaOK(data, out responseString, parole_chiave))
                                {
                                    inviati.Add(f);
                                }
                                else
                                {
                                    if (responseString != "")
                                    {
                                        TopMostMessageBox.Show(responseString, "Errore", MessageBoxButtons.OK, MessageBoxIcon.Error);
                                    }
                                    else
                                    {
                                        TopMostMessageBox.Show("Errore sul file " + f.Name, "Errore", MessageBoxButtons.OK, MessageBoxIcon.Error);
                                    }
                                }
                            }
                            else
                            {
                                TopMostMessageBox.Show("Errore nella conferma del caricamento!", "Errore", MessageBoxButtons.OK, MessageBoxIcon.Error);
                                if (Utils.scriviFileLog)
                                {
                                    Utils.scriviLog("PADACQUISISCI:   Errore funzione inviaDocFisi/elaborazione risposta HTTP. " + data.StatusCode.ToString() + " - " + (data.ResponseUri == null ? "" : data.ResponseUri.ToString()));
                                }
                                // A non-OK status, a null response and an exception all skip the
                                // progress step, so the bar advances only for files answered with
                                // OK, whether accepted or not. Example: 3 files with one timing
                                // out leave the bar at 2 of 3.
                                continue;
                            }
                        }
                        else
                        {
                            continue;
                        }
                    }
                    catch (Exception e)
                    {
                        // The message shown is chosen by searching the exception text for "401"
                        // first, then for "Timeout".
                        if (e.Message.Contains("401"))
                        {
                            TopMostMessageBox.Show("Errore nella risposta del server sul file " + f.Name + "!" + Environment.NewLine + Environment.NewLine + "Credenziali di autenticazione errate!", "Errore", MessageBoxButtons.OK, MessageBoxIcon.Error);
                        }
                        else
                        {
                            if (e.Message.Contains("Timeout"))
                            {
                                TopMostMessageBox.Show("Errore nella risposta del server sul file " + f.Name + "!" + Environment.NewLine + Environment.NewLine + "Timeout dell'operazione!", "Errore", MessageBoxButtons.OK, MessageBoxIcon.Error);
                            }
                            else
                            {
                                TopMostMessageBox.Show("Errore nella risposta del server sul file " + f.Name, "Errore", MessageBoxButtons.OK, MessageBoxIcon.Error);
                            }
                        }
                        if (Utils.scriviFileLog)
                        {
                            Utils.scriviLog("PADACQUISISCI:   Errore funzione inviaDocFisi/elaborazione risposta. " + e.Message + " - " + e.StackTrace);
                        }
                        continue;
                    }
                    fa.eseguiPasso();
                }

            }
            // Holds only the accepted files, in upload order.
            return inviati;
        }

        /// <summary>
        /// Returns true without using riferimenti.
        /// </summary>
        public bool inserisciUrbi(string riferimenti)
        {
            return true;
        }

        /// <summary>
        /// Returns null whatever the input and format.
        /// </summary>
        public FileInfo convertiDocumento(FileInfo ingresso, string formato)
        {
            return null;
        }

        /// <summary>
        /// Null when no source was recognized; otherwise, the folder set on the source during
        /// construction.
        /// </summary>
        public string getCartellaSessione()
        {
            if (fg != null)
            {
                return fg.getCartellaSessione();
            }
            return null;
        }
    }
}
