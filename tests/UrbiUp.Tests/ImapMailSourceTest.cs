/*
 * Exercises the mail acquisition path end to end. Each test seeds the shared IMAP fixture's INBOX,
 * runs fonte_esterna.recuperaDocumenti through Acquisisci, then checks three things: the returned
 * documentoAcquisito array, the files written under a per-instance temp folder, and the Seen flags
 * left on the server. The constructor empties the mailbox and points the static
 * Utils.cartellaDocumenti at the temp folder, and Dispose restores it, so that static is set and
 * put back around every test. Messaggio builds the test messages and Metadati checks the seven
 * metadata entries each written file carries.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using MailKit;
using MimeKit;
using UrbiUpComponent;
using UrbiUpComponent.FontiEsterne;
using Xunit;

namespace UrbiUp.Tests
{
    /// <summary>
    /// ImapMailSource against a real dovecot, called as the program does: through fonte_esterna
    /// with tipologia 3 (imap) or 13 (pec) and a running progress window.
    /// </summary>
    [Collection("Programma")]
    public class ImapMailSourceTest : IClassFixture<ServerImap>, IDisposable
    {
        private readonly ServerImap server;
        /// <summary>
        /// Captured at construction so Dispose can put the shared static back once the temp folder
        /// is deleted.
        /// </summary>
        private readonly string cartellaPrima = Utils.cartellaDocumenti;
        /// <summary>
        /// A fresh folder per test instance, ending in a slash; the Guid keeps instances and runs
        /// apart.
        /// </summary>
        private readonly string cartella = Path.Combine(Path.GetTempPath(), "urbiup-imaptest-" + Guid.NewGuid().ToString("N")) + "/";
        /// <summary>
        /// Fixed send date for every message. Metadati compares PRCORE_DataRicezione with its local
        /// short date, so the expected text follows the machine's time zone; 10:30 UTC stays on the
        /// 15th in most zones.
        /// </summary>
        private static readonly DateTimeOffset data = new DateTimeOffset(2024, 3, 15, 10, 30, 0, TimeSpan.Zero);

        public ImapMailSourceTest(ServerImap server)
        {
            this.server = server;
            // The fixture is shared by the whole class, so messages left by an earlier test would
            // be acquired again without this.
            server.Svuota();
            Directory.CreateDirectory(cartella);
            Utils.cartellaDocumenti = cartella;
        }

        public void Dispose()
        {
            Utils.cartellaDocumenti = cartellaPrima;
            // Deletion errors are swallowed so cleanup does not replace the test's own outcome.
            try { Directory.Delete(cartella, true); } catch (Exception) { }
        }

        /// <summary>
        /// Runs one acquisition with fixed source parameters, varying only the tipologia code and
        /// the password. It returns what recuperaDocumenti returns (null on a failed login, per the
        /// last test) along with its message, and drops the exception text.
        /// </summary>
        private documentoAcquisito[] Acquisisci(string tipologia, string password, out string msg)
        {
            parametriAcquisizione p = new parametriAcquisizione
            {
                idFonte = "42", Fonte = "posta", tipologia = tipologia, serverFolder = "",
                serverHost = ServerImap.Host, serverPort = server.Porta.ToString(),
                serverUser = ServerImap.Utente, serverPassword = password, login = "LOGIN", host = "localhost"
            };
            // recuperaDocumenti gets a progress window whose thread is already running; the
            // finally stops it even when the call throws.
            FinestraAvanzamento fa = new FinestraAvanzamento();
            fa.startThread();
            try
            {
                string ecc;
                return new fonte_esterna(p).recuperaDocumenti(out msg, out ecc, fa);
            }
            finally
            {
                fa.stopThread();
            }
        }

        /// <summary>
        /// Builds a message with a plain text body and one PDF attachment per name. Each
        /// attachment's bytes are "%PDF-1.4 " plus its file name, so a written file's content shows
        /// which attachment it came from.
        /// </summary>
        private static MimeMessage Messaggio(string nome, string indirizzo, string oggetto, params string[] pdf)
        {
            BodyBuilder bb = new BodyBuilder { TextBody = "Testo di " + oggetto };
            foreach (string f in pdf)
                bb.Attachments.Add(f, Encoding.ASCII.GetBytes("%PDF-1.4 " + f), new ContentType("application", "pdf"));
            MimeMessage m = new MimeMessage { Subject = oggetto, Date = data, Body = bb.ToMessageBody() };
            m.From.Add(new MailboxAddress(nome, indirizzo));
            m.To.Add(new MailboxAddress("Protocollo", "protocollo@example.com"));
            return m;
        }

        /// <summary>
        /// Checks the metadata stored for one written file, keyed by its full path. It expects
        /// exactly seven entries: sender name and address, subject, source id "42" from Acquisisci,
        /// a non-empty message UID and an empty phone.
        /// </summary>
        private static void Metadati(documentoAcquisito d, FileInfo f, string nome, string indirizzo, string oggetto)
        {
            var md = d.metadati[f.FullName];
            Assert.Equal(7, md.Count);
            Assert.Equal(nome, md["PRCORE_MitNome"]);
            Assert.Equal("", md["PRCORE_MitTelefono"]);
            Assert.Equal(indirizzo, md["PRCORE_MitEmail"]);
            Assert.Equal(oggetto, md["PRCORE_MitEmailOggetto"]);
            Assert.Equal("42", md["PRCORE_IdFonte"]);
            Assert.NotEqual("", md["PRCORE_MitEmailMsgUid"]);
            Assert.Equal(data.LocalDateTime.ToShortDateString(), md["PRCORE_DataRicezione"]);
        }

        [Fact]
        public void MessaggiNonLettiDiventanoDocumentiELetti()
        {
            // Two unseen messages: one with two PDFs, one with text only.
            server.Aggiungi(Messaggio("Mario Rossi", "mario.rossi@example.com", "Fattura marzo", "fattura.pdf", "ricevuta.pdf"),
                            Messaggio("Anna Bianchi", "anna@example.com", "Solo testo"));
            string msg;
            documentoAcquisito[] docs = Acquisisci("3", ServerImap.Password, out msg);

            Assert.Equal("", msg);
            Assert.Equal(2, docs.Length);
            // Attachments become files in attachment order, recognised by their marker content.
            Assert.Equal(new[] { "%PDF-1.4 fattura.pdf", "%PDF-1.4 ricevuta.pdf" }, docs[0].documenti.Select(f => File.ReadAllText(f.FullName)));
            Assert.All(docs[0].documenti, f => Metadati(docs[0], f, "Mario Rossi", "mario.rossi@example.com", "Fattura marzo"));
            // A message without attachments is kept whole as a single .eml file that carries its
            // text body.
            FileInfo eml = Assert.Single(docs[1].documenti);
            Assert.Equal(".eml", eml.Extension);
            Assert.Contains("Testo di Solo testo", File.ReadAllText(eml.FullName));
            Metadati(docs[1], eml, "Anna Bianchi", "anna@example.com", "Solo testo");
            // Each message gets its own UID, so documents from the same mailbox stay
            // distinguishable.
            Assert.NotEqual(docs[0].metadati.Values.First()["PRCORE_MitEmailMsgUid"], docs[1].metadati.Values.First()["PRCORE_MitEmailMsgUid"]);

            // Acquisition marks each fetched message Seen, so the second run finds nothing unseen
            // and returns an empty array rather than null.
            Assert.All(server.Flag(), f => Assert.True(f.HasFlag(MessageFlags.Seen)));
            Assert.Empty(Acquisisci("3", ServerImap.Password, out msg));
        }

        [Fact]
        public void PecDaIlContenutoDiPostacert()
        {
            // The certified-mail envelope holds a mixed part with the provider's text, the
            // daticert.xml receipt and the original message attached as postacert.eml.
            MimeMessage interno = Messaggio("Ditta Srl", "ditta@pec.example.com", "Offerta", "offerta.pdf");
            Multipart misto = new Multipart("mixed");
            misto.Add(new TextPart("plain") { Text = "Messaggio di posta certificata" });
            misto.Add(new MimePart("application", "xml") { FileName = "daticert.xml", Content = new MimeContent(new MemoryStream(Encoding.UTF8.GetBytes("<postacert/>"))) });
            misto.Add(new MessagePart { Message = interno, ContentDisposition = new ContentDisposition(ContentDisposition.Attachment) { FileName = "postacert.eml" } });
            // Real PEC envelopes are S/MIME signed: the mixed part sits inside multipart/signed.
            Multipart firmato = new Multipart("signed");
            firmato.Add(misto);
            firmato.Add(new MimePart("application", "pkcs7-signature") { FileName = "smime.p7s", Content = new MimeContent(new MemoryStream(new byte[] { 1, 2, 3 })) });
            // The envelope's sender and subject differ from the inner message's, so the metadata
            // checks below show which one acquisition uses.
            MimeMessage busta = new MimeMessage { Subject = "POSTA CERTIFICATA: Offerta", Date = data, Body = firmato };
            busta.From.Add(new MailboxAddress("Per conto di: ditta@pec.example.com", "posta-certificata@pec.provider.it"));
            busta.To.Add(new MailboxAddress("", "protocollo@pec.example.com"));
            server.Aggiungi(busta);

            string msg;
            documentoAcquisito[] docs = Acquisisci("13", ServerImap.Password, out msg);

            documentoAcquisito d = Assert.Single(docs);
            // Only the inner message's PDF becomes a document; the text, the XML receipt and the
            // signature do not.
            FileInfo pdf = Assert.Single(d.documenti);
            Assert.Equal("%PDF-1.4 offerta.pdf", File.ReadAllText(pdf.FullName));
            // Sender and subject come from postacert.eml, not from the envelope.
            Metadati(d, pdf, "Ditta Srl", "ditta@pec.example.com", "Offerta");
            // The envelope message itself is marked Seen.
            Assert.True(Assert.Single(server.Flag()).HasFlag(MessageFlags.Seen));
        }

        [Fact]
        public void PasswordErrataDaNullEIlMessaggio()
        {
            server.Aggiungi(Messaggio("Mario Rossi", "mario.rossi@example.com", "Fattura"));
            string msg;
            // A wrong password makes recuperaDocumenti return null with the authentication message
            // instead of throwing.
            Assert.Null(Acquisisci("3", "sbagliata1", out msg));
            Assert.Equal("Autenticazione al server di posta non riuscita", msg);
            // Nothing was fetched, so the message stays unseen for a later run.
            Assert.False(Assert.Single(server.Flag()).HasFlag(MessageFlags.Seen));
        }
    }
}
