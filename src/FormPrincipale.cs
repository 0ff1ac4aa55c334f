using System;
using System.Linq;
using System.Windows.Forms;
using Griffin.Net.Protocols.Http;
using UrbiUpComponentServer;

namespace UrbiUpComponent
{
    /// <summary>
    /// Finestra principale: avvia il server locale a cui si rivolge la pagina web, mostra dove
    /// ascolta e apre le opzioni dello scanner. Alla chiusura il server si ferma.
    /// </summary>
    public partial class FormPrincipale : Form
    {
        /// <summary>
        /// La richiesta in corso di servizio (il server ne serve una alla volta)
        /// </summary>
        public static HttpRequest richiestaOriginale;
        /// <summary>
        /// La risposta per la pagina, composta da determinaCallback o callbackFallita
        /// </summary>
        public static string risposta;

        private ServerLocale server;

        public FormPrincipale()
        {
            InitializeComponent();
            server = new ServerLocale(this, ServerLocale.PORTA);
            labelServer.Text = "Server in ascolto su " + server.Indirizzo;
        }

        private void FormPrincipale_Load(object sender, EventArgs e)
        {
            // Avviato qui perché le richieste passano dal thread della finestra, che deve avere il suo handle.
            server.Avvia();
        }

        private void FormPrincipale_FormClosed(object sender, FormClosedEventArgs e)
        {
            server.Ferma();
        }

        private void opzioniScannerBtn_Click(object sender, EventArgs e)
        {
            using (Scanner.OpzioniScanner opzioni = new Scanner.OpzioniScanner())
            {
                opzioni.ShowDialog(this);
            }
        }

        /// <summary>
        /// Dati comuni dei documenti restituiti alla pagina
        /// </summary>
        public class padedit
        {
            public string login;
            public string callback;
            public string host;
        }

        /// <summary>
        /// Documento memorizzato in via definitiva: testata e versione assegnate dal server
        /// </summary>
        public class padeditDocum : padedit
        {
            public string archivio;
            public string testata;
            public string versione;
        }

        /// <summary>
        /// Documenti inviati come file: i riferimenti restituiti dal server
        /// </summary>
        public class padeditDocFisi : padedit
        {
            public string NumDoc;
        }

        /// <summary>
        /// Risponde alla pagina con esito KO e nessun messaggio.
        /// </summary>
        public static void callbackFallita()
        {
            Griffin.Net.Protocols.Http.Messages.Parameter callback = richiestaOriginale == null ? null : richiestaOriginale.QueryString.Get("callback");
            risposta = componiRisposta(callback == null ? "" : callback.Value, "KO", "");
        }

        /// <summary>
        /// Compone la risposta per la pagina: KO con il messaggio quando non c'è un documento,
        /// altrimenti OK con testata e versione (tipologia "scan") o con i riferimenti NumDoc.
        /// </summary>
        public static void determinaCallback(string tipologia, string callback, string messaggio, padedit documento)
        {
            if (documento == null)
            {
                risposta = componiRisposta(callback, "KO", messaggio);
            }
            else if (tipologia == "scan")
            {
                padeditDocum doc = (padeditDocum)documento;
                risposta = componiRisposta(callback, "OK", doc.testata, doc.versione);
            }
            else
            {
                risposta = componiRisposta(callback, "OK", ((padeditDocFisi)documento).NumDoc);
            }
        }

        /// <summary>
        /// callback('v1','v2',...), con i valori scritti come stringhe JavaScript.
        /// </summary>
        private static string componiRisposta(string callback, params string[] valori)
        {
            return callback + "(" + string.Join(",", valori.Select(v => "'" + (v ?? "").Replace("\\", "\\\\").Replace("'", "\\'").Replace("\r", "\\r").Replace("\n", "\\n") + "'")) + ")";
        }
    }
}
