/*
 * Mail acquisition source whose retrieval returns null with empty message and error strings. It
 * asks for no deletion but reports acquired documents as deletable, and it never reads its stored
 * parameters.
 */
using System.Windows.Forms;
using UrbiUpComponent.FontiEsterne;

namespace UrbiUpComponent.FontiEsterne.FontiPossibili
{
   class email : fonte_generica
    {
        private parametriAcquisizione Parametri;

        public email() { }
        public email(parametriAcquisizione parametri)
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
            return true;
        }
    }
}
