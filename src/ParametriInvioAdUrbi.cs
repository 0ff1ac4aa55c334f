using System.Collections.Generic;
using System.IO;

namespace UrbiUpComponent
{
    /// <summary>
    /// Dati di un invio di file al server documentale Urbi.
    /// </summary>
    class ParametriInvioAdUrbi
    {
        /// <summary>
        /// Server (host[:porta]) e codice di login criptato con Rotor
        /// </summary>
        public string host;
        public string login;
        /// <summary>
        /// Modulo chiamante (PADSCAN, PADACQUISISCI) e funzione relativa al modulo
        /// </summary>
        public string Modulo;
        public string funzione;
        /// <summary>
        /// Campo del form multipart che porta il file
        /// </summary>
        public string nomeCampoFile;
        public List<KeyValuePair<string, string>> parametriGet;
        public List<KeyValuePair<string, string>> parametriPost;
        public FileInfo file;
    }
}
