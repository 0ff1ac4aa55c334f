/*
 * Email-derived acquisition source whose overrides give fixed answers: recuperaDocumenti sets both
 * out strings to empty and returns null without using the progress window, deletion is not
 * requested, and acquired documents are reported as deletable.
 */
using System.Configuration.Install;
using UrbiUpComponentServer;

namespace UrbiUpComponent.FontiEsterne.FontiPossibili
{
    class pop3 : email
    {
        /// <summary>
        /// Assigned only by the parameterized constructor; the parameterless constructor leaves it
        /// null.
        /// </summary>
        parametriAcquisizione Parametri;

        public pop3() { }

        public pop3(parametriAcquisizione parametri)
        {
            Parametri = parametri;
        }

        public override documentoAcquisito[] recuperaDocumenti(out string messaggioRitorno, out string eccezione, FinestraAvanzamento fa)
        {
            
            messaggioRitorno = "";
            eccezione = "";
            return null;

        }

        public override bool richiediCancellazioneDocumenti()
        {
            return false;
        }

        public override bool documentiAcquisitiCancellabili()
        {
            return true;
        }
    }
}
