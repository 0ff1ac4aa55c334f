/*
 * Acquisition source that reads a folder recursively and turns every file into its own acquired
 * document with fixed metadata. recuperaDocumenti validates the folder, sets the progress maximum
 * and starts inserisciDocumenti. That method walks files and then subfolders, collecting documents
 * and error text through ref parameters, so one unreadable file or folder does not end the walk.
 * Acquired documents are reported deletable, and deletion is requested.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using UrbiUpComponent.FontiEsterne;

namespace UrbiUpComponent.FontiEsterne.FontiPossibili
{
    class cartella_locale:fonte_generica
    {
        private parametriAcquisizione Parametri;

        public cartella_locale() { }
        public cartella_locale(parametriAcquisizione parametri)
        {

            Parametri = parametri;

        }
        public override bool richiediCancellazioneDocumenti()
        {
            return true;
        }
        public override bool documentiAcquisitiCancellabili()
        {
            return true;
        }
        public override documentoAcquisito[] recuperaDocumenti(out string messaggioRitorno, out string eccezione, FinestraAvanzamento fa)
        {
            eccezione = "";
            messaggioRitorno = "";
            if (Parametri.serverFolder == null || Parametri.serverFolder == "")
            {
                messaggioRitorno = "Cartella non specificata";
                eccezione = "Cartella non specificata";
                return null;
            }
            // The backslash is appended in place on the stored parameters. A path that already
            // ends in one is left as it is.
            if (!Parametri.serverFolder.EndsWith("\\"))
            {
                Parametri.serverFolder += "\\";
            }
            List<documentoAcquisito> risultati = new List<documentoAcquisito>();
            DirectoryInfo di = null;
            try
            {
                di = new DirectoryInfo(Parametri.serverFolder);
                if (!di.Exists)
                {
                    throw new Exception("Cartella inesistente");
                }
                // Progress counts only top-level entries: each file, plus one step per subfolder
                // however much it holds. A folder that cannot be listed is inaccessible.
                fa.impostaMassimo(di.GetFiles().Length + di.GetDirectories().Length, "Individuazione files...");
            }
            catch (Exception e)
            {
                messaggioRitorno = "Cartella specificata inesistente o inaccessibile";
                eccezione = "Cartella specificata inesistente o inaccessibile " + e.Message + " - " + e.StackTrace;
                return null;
            }
            // Errors found during the walk are appended to the out strings, and the documents
            // gathered so far are still returned.
            inserisciDocumenti(ref risultati, di, ref messaggioRitorno, ref eccezione,true, fa);
            return risultati.ToArray();
        }
        /// <summary>
        /// Progress steps only when primoLivello is true: once per top-level file, and once after
        /// each top-level subfolder has been fully walked. Example: 3 files and 2 subfolders give a
        /// maximum of 5 and exactly 5 steps, whatever the subfolders hold.
        /// </summary>
        private void inserisciDocumenti(ref List<documentoAcquisito> da, DirectoryInfo di, ref string messaggioRitorno, ref string eccezione, bool primoLivello,FinestraAvanzamento fa)
        {
            FileInfo[] fi = null;
            int i = 0;
            DirectoryInfo[] dii = null;
            try
            {
                fi = di.GetFiles();
                for (i = 0; i < fi.Length; i++)
                {
                    documentoAcquisito doc = new documentoAcquisito(fi[i]);
                    // Metadata are keyed by the file's full path, which is the key inviaDocFisi
                    // uses to find them again.
                    doc.metadati.Add(fi[i].FullName, determinaMetadatiCartellaLocale(fi[i]));
                    da.Add(doc);
                    if (primoLivello)
                    {
                        fa.eseguiPasso();
                    }
                }
            }
            catch (Exception e)
            {
                // A failure in the file loop stops the remaining files of this folder but not its
                // subfolders. When fi is set, i still points at the file that failed; otherwise,
                // listing the folder itself failed.
                if (fi != null)
                {
                    messaggioRitorno += "Errore sul file " + fi[i].FullName + "\r\n";
                    eccezione += "Errore sul file " + fi[i].FullName + " " + e.Message + " - " + e.StackTrace + "\r\n";
                }
                else
                {
                    messaggioRitorno += "Errore sulla cartella " + di.FullName + "\r\n";
                    eccezione += "Errore sulla cartella " + di.FullName + " " + e.Message + " - " + e.StackTrace + "\r\n";
                }
            }
            try
            {
                // Each recursive call catches its own errors, so this catch only sees a failure to
                // list subfolders or to step the progress. Both branches write the same text.
                dii = di.GetDirectories();
                for (i = 0; i < dii.Length; i++)
                {
                    inserisciDocumenti(ref da, dii[i], ref messaggioRitorno, ref eccezione, false, fa);
                    if (primoLivello)
                    {
                        fa.eseguiPasso();
                    }
                }
            }
            catch (Exception e)
            {
                if (dii != null)
                {
                    messaggioRitorno += "Errore sulla cartella " + di.FullName + "\r\n";
                    eccezione += "Errore sulla cartella " + di.FullName + " " + e.Message + " - " + e.StackTrace + "\r\n";
                }
                else
                {
                    messaggioRitorno += "Errore sulla cartella " + di.FullName + "\r\n";
                    eccezione += "Errore sulla cartella " + di.FullName + " " + e.Message + " - " + e.StackTrace + "\r\n";
                }
            }
        }
        /// <summary>
        /// Every file gets the same seven keys. The sender fields are empty, the source id comes
        /// from the parameters, and the receipt date is the file's creation time in short date
        /// form, which follows the current culture.
        /// </summary>
        private Dictionary<string, string> determinaMetadatiCartellaLocale(FileInfo f)
        {
            Dictionary<string, string> res = new Dictionary<string, string>();
            //Metadati assenti, non disponibili
            string mittente = "";
            string mittenteMobile = "";
            string mittenteEmail = "";
            string uidmail = "";
            string oggettoMail = "";
            string idFonte = Parametri.idFonte;
            string dataRicezione = f.CreationTime.ToShortDateString();
            res.Add("PRCORE_MitNome", mittente);
            res.Add("PRCORE_MitTelefono", mittenteMobile);
            res.Add("PRCORE_MitEmail", mittenteEmail);
            res.Add("PRCORE_MitEmailMsgUid", uidmail);
            res.Add("PRCORE_MitEmailOggetto", oggettoMail);
            res.Add("PRCORE_IdFonte", idFonte);
            res.Add("PRCORE_DataRicezione", dataRicezione);
            return res;
        }
    }
}
