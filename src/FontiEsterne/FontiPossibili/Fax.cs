/*
 * Fax acquisition source whose retrieval returns null with empty message and error strings. It
 * neither asks for deletion of documents nor reports acquired ones as deletable, and it never
 * reads its stored parameters.
 */
using System.Windows.Forms;


namespace UrbiUpComponent.FontiEsterne.FontiPossibili
{
    class Fax : fonte_generica
    {
        private parametriAcquisizione Parametri;

        public Fax() { }
        public Fax(parametriAcquisizione parametri)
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
