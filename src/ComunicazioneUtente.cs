namespace UrbiUpComponent
{
    /// <summary>
    /// Messaggi che un'operazione lascia al chiamante: il dettaglio dell'errore e il testo per l'utente.
    /// </summary>
    public class ComunicazioneUtente
    {
        public string Errore = "";
        public string Messaggio = "";
    }
}
