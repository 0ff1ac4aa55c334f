using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using MailKit;
using MailKit.Net.Imap;
using MailKit.Search;
using MailKit.Security;
using MimeKit;
using UrbiUpComponent.FontiEsterne;

namespace UrbiUpComponent.FontiEsterne.FontiPossibili
{
    /// <summary>
    /// Mailbox source over plain IMAP (types imap and pec): every unseen message of the folder
    /// becomes one document whose files are its attachments (or the message itself as .eml when it
    /// has none); the message is then marked seen, never deleted. With pec the certified-mail
    /// envelope is opened and documents and sender come from the postacert.eml it carries.
    /// </summary>
    internal class ImapMailSource : email
    {
        private parametriAcquisizione Parametri;
        /// <summary>
        /// True for a certified-mail (PEC) mailbox.
        /// </summary>
        private bool Pec;

        public ImapMailSource(parametriAcquisizione parametri, bool pec) : base(parametri)
        {
            Parametri = parametri;
            Pec = pec;
        }

        public override bool richiediCancellazioneDocumenti()
        {
            return false;
        }
        public override bool documentiAcquisitiCancellabili()
        {
            return true;
        }

        /// <summary>
        /// Connects, reads the unseen messages of serverFolder (INBOX when empty) and marks each one
        /// seen once its files are saved. A failed connection, login or folder gives null with the
        /// message; an error on a single message is appended to the messages, leaves that message
        /// unseen and does not stop the others.
        /// </summary>
        public override documentoAcquisito[] recuperaDocumenti(out string messaggioRitorno, out string eccezione, FinestraAvanzamento fa)
        {
            eccezione = "";
            messaggioRitorno = "";
            if (string.IsNullOrEmpty(Parametri.serverHost))
            {
                messaggioRitorno = eccezione = "Server non specificato";
                return null;
            }
            if (string.IsNullOrEmpty(Parametri.serverUser))
            {
                messaggioRitorno = eccezione = "Utente non specificato";
                return null;
            }
            if (string.IsNullOrEmpty(Parametri.serverPassword))
            {
                messaggioRitorno = eccezione = "Password non specificata";
                return null;
            }
            // A port that does not parse falls back to the standard IMAP port.
            int porta;
            if (!int.TryParse(Parametri.serverPort, out porta))
            {
                porta = 143;
            }
            string nomeCartella = string.IsNullOrEmpty(Parametri.serverFolder) ? "INBOX" : Parametri.serverFolder;
            List<documentoAcquisito> risultati = new List<documentoAcquisito>();
            using (ImapClient client = new ImapClient())
            {
                try
                {
                    client.Connect(Parametri.serverHost.TrimEnd('/'), porta, SecureSocketOptions.None);
                }
                catch (Exception e)
                {
                    messaggioRitorno = "Connessione al server di posta non riuscita";
                    eccezione = messaggioRitorno + " " + e.Message + " - " + e.StackTrace;
                    return null;
                }
                IMailFolder cartella;
                try
                {
                    client.Authenticate(Parametri.serverUser, Parametri.serverPassword);
                }
                catch (Exception e)
                {
                    messaggioRitorno = "Autenticazione al server di posta non riuscita";
                    eccezione = messaggioRitorno + " " + e.Message + " - " + e.StackTrace;
                    return null;
                }
                IList<UniqueId> uids;
                try
                {
                    cartella = nomeCartella.Equals("INBOX", StringComparison.OrdinalIgnoreCase) ? client.Inbox : client.GetFolder(nomeCartella);
                    cartella.Open(FolderAccess.ReadWrite);
                    uids = cartella.Search(SearchQuery.NotSeen);
                }
                catch (Exception e)
                {
                    messaggioRitorno = "Cartella di posta " + nomeCartella + " inesistente o inaccessibile";
                    eccezione = messaggioRitorno + " " + e.Message + " - " + e.StackTrace;
                    return null;
                }
                fa.impostaMassimo(uids.Count, "Lettura messaggi...");
                foreach (UniqueId uid in uids)
                {
                    try
                    {
                        // GetMessage fetches with BODY.PEEK, so the message stays unseen until the
                        // files are saved and the flag is set below.
                        MimeMessage messaggio = cartella.GetMessage(uid);
                        risultati.Add(creaDocumento(messaggio, uid.Id.ToString()));
                        cartella.AddFlags(uid, MessageFlags.Seen, true);
                    }
                    catch (Exception e)
                    {
                        messaggioRitorno += "Errore sul messaggio " + uid.Id + "\r\n";
                        eccezione += "Errore sul messaggio " + uid.Id + " " + e.Message + " - " + e.StackTrace + "\r\n";
                    }
                    fa.eseguiPasso();
                }
                try
                {
                    client.Disconnect(true);
                }
                catch (Exception)
                {
                }
            }
            return risultati.ToArray();
        }

        /// <summary>
        /// Saves the files of one message in the session folder and builds its document. For a PEC
        /// the content comes from the attached postacert.eml; the receive date stays the
        /// envelope's. A PEC message without postacert.eml (e.g. a receipt) is taken as it is.
        /// </summary>
        private documentoAcquisito creaDocumento(MimeMessage messaggio, string uid)
        {
            MimeMessage contenuto = messaggio;
            if (Pec)
            {
                MessagePart postacert = messaggio.BodyParts.OfType<MessagePart>().FirstOrDefault(p =>
                    "postacert.eml".Equals(p.ContentDisposition?.FileName ?? p.ContentType.Name, StringComparison.OrdinalIgnoreCase));
                if (postacert != null && postacert.Message != null)
                {
                    contenuto = postacert.Message;
                }
            }
            MailboxAddress mittente = contenuto.From.Mailboxes.FirstOrDefault();
            Dictionary<string, string> metadati = new Dictionary<string, string>();
            metadati.Add("PRCORE_MitNome", mittente == null ? "" : (mittente.Name ?? ""));
            metadati.Add("PRCORE_MitTelefono", "");
            metadati.Add("PRCORE_MitEmail", mittente == null ? "" : (mittente.Address ?? ""));
            metadati.Add("PRCORE_MitEmailMsgUid", uid);
            metadati.Add("PRCORE_MitEmailOggetto", contenuto.Subject ?? "");
            metadati.Add("PRCORE_IdFonte", Parametri.idFonte);
            metadati.Add("PRCORE_DataRicezione", messaggio.Date.LocalDateTime.ToShortDateString());

            documentoAcquisito doc = new documentoAcquisito();
            int i = 0;
            foreach (MimeEntity allegato in contenuto.Attachments)
            {
                i++;
                string nome = allegato is MimePart ? ((MimePart)allegato).FileName : (allegato.ContentDisposition?.FileName ?? allegato.ContentType.Name);
                if (string.IsNullOrEmpty(nome))
                {
                    nome = "allegato" + i + (allegato is MessagePart ? ".eml" : "");
                }
                aggiungiFile(doc, metadati, uid, nome, s =>
                {
                    if (allegato is MessagePart)
                        ((MessagePart)allegato).Message.WriteTo(s);
                    else
                        ((MimePart)allegato).Content.DecodeTo(s);
                });
            }
            if (doc.documenti.Count == 0)
            {
                string oggetto = nomeSicuro(contenuto.Subject ?? "", "messaggio");
                aggiungiFile(doc, metadati, uid, (oggetto.Length > 60 ? oggetto.Substring(0, 60) : oggetto) + ".eml", s => contenuto.WriteTo(s));
            }
            return doc;
        }

        /// <summary>
        /// Writes one file named UID_name (UID_n_name if taken) in the session folder and adds it
        /// to the document with its own copy of the metadata.
        /// </summary>
        private void aggiungiFile(documentoAcquisito doc, Dictionary<string, string> metadati, string uid, string nome, Action<Stream> scrivi)
        {
            string cartella = getCartellaSessione();
            nome = nomeSicuro(nome, "allegato");
            string percorso = cartella + uid + "_" + nome;
            for (int n = 2; File.Exists(percorso); n++)
            {
                percorso = cartella + uid + "_" + n + "_" + nome;
            }
            using (FileStream fs = File.Create(percorso))
            {
                scrivi(fs);
            }
            FileInfo fi = new FileInfo(percorso);
            doc.documenti.Add(fi);
            doc.metadati[fi.FullName] = new Dictionary<string, string>(metadati);
        }

        /// <summary>
        /// Strips path and reserved characters (Windows rules on every platform) from a name; an
        /// empty result gives predefinito.
        /// </summary>
        private static string nomeSicuro(string nome, string predefinito)
        {
            char[] vietati = Path.GetInvalidFileNameChars().Concat("\\/:*?\"<>|".ToCharArray()).ToArray();
            string res = new string(nome.Where(c => !vietati.Contains(c) && !char.IsControl(c)).ToArray()).Trim().Trim('.');
            return res == "" ? predefinito : res;
        }
    }
}
