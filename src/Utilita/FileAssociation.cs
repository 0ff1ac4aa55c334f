using Microsoft.Win32;

namespace UrbiUpComponent.Utilita
{
    /// <summary>
    /// Associazioni di Windows tra estensione e programma, lette dal registro.
    /// </summary>
    class FileAssociation
    {
        /// <summary>
        /// Restituisce l'eseguibile che apre l'estensione (ad esempio "pdf"), senza argomenti;
        /// "" se l'associazione non esiste.
        /// </summary>
        public string Get(string extension)
        {
            string progId = Registry.GetValue(@"HKEY_CLASSES_ROOT\." + extension.TrimStart('.'), "", null) as string;
            if (string.IsNullOrEmpty(progId))
            {
                return "";
            }
            string comando = Registry.GetValue(@"HKEY_CLASSES_ROOT\" + progId + @"\shell\open\command", "", null) as string;
            if (string.IsNullOrEmpty(comando))
            {
                return "";
            }
            comando = comando.Trim();
            if (comando.StartsWith("\""))
            {
                return comando.Substring(1, comando.IndexOf('"', 1) - 1);
            }
            int fine = comando.ToLower().IndexOf(".exe");
            return fine < 0 ? comando : comando.Substring(0, fine + 4);
        }
    }
}
