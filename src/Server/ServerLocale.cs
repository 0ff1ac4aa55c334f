/*
 * Runs a loopback HTTP server for the web page, serving only the PADSCAN and PADACQUISISCI paths.
 * The listener thread puts the request in FormPrincipale's static fields, posts the work to the
 * main window's thread with BeginInvoke, and waits on a ManualResetEvent until the work signals
 * that it is done. The work writes the JavaScript callback into FormPrincipale.risposta. If
 * nothing was written, a KO callback is sent instead. Scanning signals completion when its form is
 * disposed. Acquisition fetches documents from an external source, sends them to Urbi, deletes the
 * accepted ones where allowed, and clears the session folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Griffin.Net.Protocols.Http;
using Griffin.Net.Protocols.Http.Messages;
using UrbiUpComponent;
using UrbiUpComponent.FontiEsterne;

namespace UrbiUpComponentServer
{
    /// <summary>
    /// Server HTTP locale pilotato dalla pagina web. Serve una richiesta alla volta: il lavoro
    /// (scansione o acquisizione) gira sul thread della finestra principale e la risposta parte
    /// quando il lavoro è finito.
    /// </summary>
    class ServerLocale
    {
        public const int PORTA = 8085;

        private readonly Control finestra;
        private readonly int porta;
        private HttpListener listener;

        public ServerLocale(Control finestra, int porta)
        {
            this.finestra = finestra;
            this.porta = porta;
        }

        public string Indirizzo
        {
            // Matches where Avvia binds: the loopback address on the same port.
            get { return "http://127.0.0.1:" + porta + "/"; }
        }

        public void Avvia()
        {
            listener = new HttpListener();
            listener.RequestReceived += richiestaRicevuta;
            // Bound to loopback only, so just processes on this machine can reach the server.
            listener.Start(System.Net.IPAddress.Loopback, porta);
        }

        public void Ferma()
        {
            if (listener != null)
            {
                listener.Stop();
            }
        }

        private void richiestaRicevuta(object sender, RequestEventArgs e)
        {
            // A path such as "/padscan/" becomes "PADSCAN", so the match ignores case and
            // surrounding slashes.
            string pagina = e.Request.Path.Trim('/').ToUpper();
            if (pagina != "PADSCAN" && pagina != "PADACQUISISCI")
            {
                e.Response.StatusCode = 404;
                e.Response.Body = "Pagina non trovata";
                return;
            }

            FormPrincipale.richiestaOriginale = e.Request;
            // Cleared so that a callback left over from an earlier request is never sent for this
            // one.
            FormPrincipale.risposta = null;
            ManualResetEvent fine = new ManualResetEvent(false);
            // BeginInvoke returns at once and needs the window's handle, which is why Avvia is
            // called from the Load handler.
            finestra.BeginInvoke(new Action(() =>
            {
                try
                {
                    if (pagina == "PADSCAN")
                    {
                        // The event is passed in because a scan may finish after this lambda has
                        // already returned.
                        scansiona(e.Request.QueryString, fine);
                    }
                    else
                    {
                        acquisisci(e.Request.QueryString);
                        fine.Set();
                    }
                }
                catch (Exception ex)
                {
                    Utils.scriviLog("SERVER:   Errore nella richiesta " + e.Request + ": " + ex.Message + " - " + ex.StackTrace);
                    // Signalled here so the listener thread does not wait forever; the null
                    // risposta then becomes a KO.
                    fine.Set();
                }
            }));
            // Blocks the listener thread with no timeout until the posted work calls Set.
            fine.WaitOne();

            // Un lavoro terminato senza risposta vale come fallito.
            if (FormPrincipale.risposta == null)
            {
                FormPrincipale.callbackFallita();
            }
            // The body is a call such as cb('OK','12_a.pdf'), which the page runs as a script.
            e.Response.ContentType = "text/javascript";
            e.Response.Body = FormPrincipale.risposta;
        }

        /// <summary>
        /// Con view_interface S la finestra di scansione è modale; con N la scansione parte dal
        /// costruttore e il lavoro finisce quando la finestra si chiude.
        /// </summary>
        private void scansiona(ParameterCollection pc, ManualResetEvent fine)
        {
            List<FileInfo> nonCancellati = new List<FileInfo>();
            ComunicazioneUtente cu = new ComunicazioneUtente();
            FormScansione form = new FormScansione(pc, ref nonCancellati, ref cu);
            // With S, ShowDialog returns only after the form closes, and the Dispose that follows
            // makes IsDisposed true, so the event is signalled immediately.
            if (pc.Get("view_interface").Value.Equals("S"))
            {
                form.ShowDialog();
                form.Dispose();
            }
            if (form.IsDisposed)
            {
                fine.Set();
            }
            else
            {
                // With N, the form may still be open after the constructor, so completion waits
                // for its Disposed event.
                form.Disposed += (s, a) => fine.Set();
            }
        }

        /// <summary>
        /// Recupera i documenti della fonte esterna, li invia a Urbi, cancella dalla fonte quelli
        /// accettati (se la fonte lo chiede e lo consente) e risponde con i loro nomi.
        /// </summary>
        private void acquisisci(ParameterCollection pc)
        {
            parametriAcquisizione p = new parametriAcquisizione(pc);
            fonte_esterna fonte = new fonte_esterna(p);
            // An unrecognised source type is answered with KO before anything is read from it.
            if (!fonte.fonteEsternaRiconosciuta)
            {
                FormPrincipale.determinaCallback("acquisizione", p.callback, "Tipologia di fonte esterna non riconosciuta", null);
                return;
            }

            string messaggioRitorno, eccezione;
            FinestraAvanzamento fa = new FinestraAvanzamento();
            fa.startThread();
            documentoAcquisito[] documenti = fonte.recuperaDocumenti(out messaggioRitorno, out eccezione, fa);
            List<FileInfo> inviati = new List<FileInfo>();
            if (documenti != null && documenti.Length > 0)
            {
                // Only files accepted by Urbi come back; rejected documents are left out of both
                // the deletion and the reply.
                inviati = fonte.inviaDocFisi(documenti, fa);
            }
            fa.stopThread();
            if (Utils.scriviFileLog && !string.IsNullOrEmpty(eccezione))
            {
                Utils.scriviLog("PADACQUISISCI:   " + eccezione);
            }

            // Both flags must be true. ImapMailSource answers false to
            // richiediCancellazioneDocumenti, so its messages are only marked seen and never
            // deleted.
            if (fonte.richiediCancellazioneDocumenti && fonte.documentiAcquisitiCancellabili)
            {
                foreach (FileInfo f in inviati)
                {
                    Utils.cancellaFile(f.FullName);
                }
            }
            // The session folder is removed in every case once sending is over, including when
            // nothing was retrieved.
            Utils.cancellaCartella(fonte.getCartellaSessione(), null);

            // A source with no new messages returns an empty array and an empty message, which
            // still produces a KO with no text.
            if (documenti == null || documenti.Length == 0)
            {
                FormPrincipale.determinaCallback("acquisizione", p.callback, messaggioRitorno, null);
                return;
            }
            FormPrincipale.padeditDocFisi risultato = new FormPrincipale.padeditDocFisi();
            risultato.login = p.login;
            risultato.callback = p.callback;
            risultato.host = p.host;
            // Names are joined with §, for example "12_a.pdf§13_b.pdf".
            risultato.NumDoc = string.Join("§", inviati.Select(f => f.Name));
            FormPrincipale.determinaCallback("acquisizione", p.callback, "", risultato);
        }
    }
}
