/*
 * Generic acquisition source whose overrides give fixed answers: recuperaDocumenti sets both out
 * strings to empty and returns null without using the progress window, and both the deletion
 * request and the deletable flag are false.
 */
using System.Configuration.Install;
using UrbiUpComponentServer;

namespace UrbiUpComponent.FontiEsterne.FontiPossibili
{
    class multifunzione : fonte_generica
    {

        /// <summary>
        /// Assigned only by the parameterized constructor; the parameterless constructor leaves it
        /// null.
        /// </summary>
        parametriAcquisizione Parametri;

        public multifunzione() { }

        public multifunzione(parametriAcquisizione parametri)
        {
            Parametri = parametri;
        }

        public override documentoAcquisito[] recuperaDocumenti(out string messaggioRitorno, out string eccezione, FinestraAvanzamento fa)
        {

            eccezione = "";
            messaggioRitorno = "";
            return null;

        }

        public override bool richiediCancellazioneDocumenti()
        {
            return false;
        }

        public override bool documentiAcquisitiCancellabili()
        {
            return false;
        }


    }
}
