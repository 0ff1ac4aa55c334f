/*
 * Abstract base for acquisition sources. Subclasses supply the deletion flags and retrieval, while
 * the base keeps a session folder that starts as Utils.cartellaDocumenti until setCartellaSessione
 * replaces it.
 */
using System.Windows.Forms;
using UrbiUpComponent.FontiEsterne;

namespace UrbiUpComponent.FontiEsterne
{
    abstract class fonte_generica
    {
        private string cartellaSessione = Utils.cartellaDocumenti;
        public fonte_generica()
        {
        }
        public abstract bool richiediCancellazioneDocumenti();
        public abstract bool documentiAcquisitiCancellabili();
        public abstract documentoAcquisito[] recuperaDocumenti(out string messaggioRitorno, out string eccezione, FinestraAvanzamento fa);
        public void setCartellaSessione(string cartella)
        {
            this.cartellaSessione = cartella;
        }
        public string getCartellaSessione()
        {
            return cartellaSessione;
        }
    }
}
