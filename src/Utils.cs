using System;
using System.Diagnostics;
using System.DirectoryServices;
using System.DirectoryServices.AccountManagement;
using System.IO;
using System.Management;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Threading;
using System.Security.Cryptography.X509Certificates;
using UrbiUpComponent.Utilita;
using HtmlAgilityPack;

namespace UrbiUpComponent
{
    /// <summary>
    /// Classe di utilità contente funzioni generali
    /// </summary>
    static class Utils
    {
        /// <summary>
        /// metodo che verifica se l'applicazione relativa all'estensione specificata è in esecuzione
        /// </summary>
        /// <param name="extension">l'estensione da verificare</param>
        /// <returns>vero/falso</returns>
        public static bool IsOpened(string extension)
        {
            // Returns true if a process with the associated executable's name is running. When the
            // urbiupuser account exists, only processes owned by that account count. A custom
            // association whose file exists decides the result on its own, with no fallback to the
            // Windows association.
            Process[] isOpen = null;
            FileInfo fileEseguibile = null;
            string esc = "";
            string[] splittedStr;

            // La relativa associazione potrebbe essere ad un altro eseguibile oltre a quella di default

            // Se devono essere verificate le associazioni personalizzate si controllano
            // quelle specificate dall'utente
            if (usaAssociazioniPersonalizzate)
            {
                // Si cerca l'associazione specificata per l'estensione
                esc = AssociazioneFileUtil.getEseguibile(extension.ToLower());

                if (esc != "")
                {
                    // Se l'associazione esiste e l'eseguibile di default esiste
                    // si verifica se l'applicazione relativa è in esecuzione
                    if (File.Exists(esc))
                    {
                        fileEseguibile = new FileInfo(esc);

                        // The process name is the file name without its extension, because
                        // GetProcessesByName takes no ".exe". For example, "editor.exe" gives
                        // "editor".
                        isOpen = Process.GetProcessesByName(fileEseguibile.Name.Substring(0, fileEseguibile.Name.Length - fileEseguibile.Extension.Length));
                        foreach (Process p in isOpen)
                        {
                            // The account check runs again for every matching process, and each
                            // call may query the domain or the local account store.
                            if (Utils.utenteUrbiUpEsistente())
                            {
                                if (GetProcessUserByPID(p.Id) == "urbiupuser")
                                {
                                    return true;
                                }
                            }
                            else
                            {
                                return true;
                            }
                        }
                        return false;
                    }
                }
            }

            // In caso che non siano specificate associazioni personalizzate tramite la classe Associazione Utile
            // o che non esistano per l'estensione specificata
            // si verifica se l'applicazione relativa all'estensione del file è attualmente in esecuzione                    
            try
            {
                // Le associazioni di Windows
                FileAssociation fa = new FileAssociation();
                // Uses the last path segment up to its first dot. For example,
                // "C:\Tools\app.v2.exe" gives "app". Any exception, such as from a missing
                // association, ends in false.
                splittedStr = fa.Get(extension.ToLower()).Split('\\');

                // Si verifica se l'applicazione associata all'estensione 
                // è attualmente in esecuzione
                if (splittedStr != null)
                {
                    isOpen = Process.GetProcessesByName(splittedStr[splittedStr.Length - 1].Split('.')[0]);
                    foreach (Process p in isOpen)
                    {
                        if (Utils.utenteUrbiUpEsistente())
                        {
                            if (GetProcessUserByPID(p.Id) == "urbiupuser")
                            {
                                return true;
                            }
                        }
                        else
                        {
                            return true;
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
            return false;
        }

        /// <summary>
        /// metodo che verifica se l'applicazione relativa all'estensione passata è già in esecuzione
        /// </summary>
        /// <param name="extension"></param>
        /// <returns></returns>
        public static bool IsOpenedNoUrbiUser(string extension)
        {
            // Same lookup as IsOpened, but any running process with the name counts, whoever owns
            // it.
            Process[] isOpen = null;

            FileInfo fileEseguibile = null;
            string esc = "";
            string[] splittedStr;

            // La relativa associazione potrebbe essere ad un altro eseguibile oltre a quella di default

            // Se devono essere verificate le associazioni personalizzate si controllano
            // quelle specificate dall'utente
            if (usaAssociazioniPersonalizzate)
            {
                // Si cerca l'associazione specificata per l'estensione
                esc = AssociazioneFileUtil.getEseguibile(extension.ToLower());

                if (esc != "")
                {
                    // Se l'associazione esiste e l'eseguibile di default esiste
                    // si verifica se l'applicazione relativa è in esecuzione
                    if (File.Exists(esc))
                    {
                        fileEseguibile = new FileInfo(esc);

                        isOpen = Process.GetProcessesByName(fileEseguibile.Name.Substring(0, fileEseguibile.Name.Length - fileEseguibile.Extension.Length));
                        foreach (Process p in isOpen)
                        {
                            return true;
                        }
                        return false;
                    }
                }
            }

            // In caso che non siano specificate associazioni personalizzate tramite la classe Associazione Utile
            // o che non esistano per l'estensione specificata
            // si verifica se l'applicazione relativa all'estensione del file è attualmente in esecuzione           
            try
            {
                // Le associazioni di Windows
                FileAssociation fa = new FileAssociation();
                splittedStr = fa.Get(extension.ToLower()).Split('\\');

                // Si verifica se l'applicazione associata all'estensione 
                // è attualmente in esecuzione
                if (splittedStr != null)
                {
                    isOpen = Process.GetProcessesByName(splittedStr[splittedStr.Length - 1].Split('.')[0]);
                    foreach (Process p in isOpen)
                    {
                        return true;
                    }
                }
            }
            catch (Exception)
            {
            }

            return false;
        }

        /// <summary>
        /// Metodo che crea una directory con le condizioni necessarie per essere condivisa con utenti locali
        /// </summary>
        public static bool creaDirectoryCondivisa()
        {
            // Returns true only when the folder did not exist and was created with the extra rule
            // added. An existing folder returns false, as does any error.
            DirectoryInfo temp = new DirectoryInfo(CARTELLA_URBIUPUSER);
            if (!temp.Exists)
            {
                try
                {
                    SecurityIdentifier usersSid = new SecurityIdentifier(WellKnownSidType.BuiltinUsersSid, null);
                    DirectoryInfo ds = Directory.CreateDirectory(temp.FullName);
                    DirectorySecurity dsec = ds.GetAccessControl();
                    // Grants Modify to built-in Users. InheritOnly means the rule applies to the
                    // files and subfolders created inside, not to the folder itself.
                    FileSystemAccessRule aux = new FileSystemAccessRule(usersSid, FileSystemRights.Modify, InheritanceFlags.ContainerInherit | InheritanceFlags.ObjectInherit, PropagationFlags.InheritOnly, AccessControlType.Allow);
                    bool resModify;
                    dsec.ModifyAccessRule(AccessControlModification.Add, aux, out resModify);
                    ds.SetAccessControl(dsec);

                    return resModify;
                }
                catch (Exception)
                {
                    return false;
                }
            }
            return false;
        }

        /// <summary>
        /// Metodo che a partire dal PID di un processo restituisce l'utente a cui il processo appartiene
        /// </summary>
        /// <param name="PID">il PID del processo</param>
        /// <returns>l'utente del processo</returns>
        public static string GetProcessUserByPID(int PID)
        {
            string User = string.Empty;
            try
            {
                // PID is an int, so the query text contains only digits. An empty string is
                // returned when no process matches, when no owner name comes back, or when WMI
                // throws.
                ManagementObjectSearcher mos = new ManagementObjectSearcher(new ObjectQuery("Select * from Win32_Process Where ProcessID = '" + PID.ToString() + "'"));
                if (mos.Get().Count == 0)
                    return "";
                foreach (ManagementObject mo in mos.Get())
                {
                    String[] OwnerInfo = new String[2];
                    // GetOwner fills index 0 with the user name and index 1 with the domain. Only
                    // the name is returned, so callers match "urbiupuser" in any domain.
                    mo.InvokeMethod("GetOwner", OwnerInfo);
                    User = OwnerInfo[0];
                    if (User == null)
                        return "";
                    return User;
                }
            }
            catch { }
            return "";
        }

        /// <summary>
        /// Metodo che controlla se l'utente fittizio è presente nel sistema
        /// </summary>
        /// <returns></returns>
        public static bool utenteUrbiUpEsistente()
        {
            bool esiste = false;
            try
            {
                if (usaDominio)
                {
                    if (nomeDominio != "")
                    {
                        try
                        {
                            using (var context = new PrincipalContext(ContextType.Domain, nomeDominio))
                            {
                                esiste = UserPrincipal.FindByIdentity(context, IdentityType.SamAccountName, "urbiupuser") != null;
                            }
                        }
                        catch (Exception e)
                        {
                            if (scriviFileLog)
                            {
                                scriviLog("PADEDIT:   Errore funzione Utils/utenteUrbiUpEsistente/verifica utente fittizio presente con dominio. Test 1: " + e.Message + " - " + e.StackTrace);
                            }
                        }

                        if (!esiste)
                        {
                            string adPath = string.Format("WinNT://{0}/{1},user", nomeDominio, "urbiupuser");

                            try
                            {
                                esiste = DirectoryEntry.Exists(adPath);
                            }
                            catch (Exception e)
                            {
                                esiste = false;

                                if (scriviFileLog)
                                {
                                    scriviLog("PADEDIT:   Errore funzione Utils/utenteUrbiUpEsistente/verifica utente fittizio presente con dominio. Test 2: " + e.Message + " - " + e.StackTrace);
                                }
                            }
                        }
                    }
                }
                else
                {
                    // Outside domain mode only the local machine accounts are searched.
                    using (var context = new PrincipalContext(ContextType.Machine))
                    {
                        esiste = UserPrincipal.FindByIdentity(context, IdentityType.SamAccountName, "urbiupuser") != null;
                    }
                }
            }
            catch (Exception e)
            {
                if (scriviFileLog)
                {
                    scriviLog("PADEDIT:   Errore funzione Utils/utenteUrbiUpEsistente/verifica utente fittizio presente. " + e.Message + " - " + e.StackTrace);
                }
            }
            return esiste;
        }

        /// <summary>
        /// Metodo che controlla se l'utente che sta eseguendo il programma è amministratore
        /// </summary>
        /// <returns></returns>
        public static bool sonoAmministratore()
        {
            // Under UAC, a non-elevated token of an administrator account is not reported as being
            // in the Administrator role, so this returns false.
            WindowsIdentity identity = WindowsIdentity.GetCurrent();
            WindowsPrincipal principal = new WindowsPrincipal(identity);

            if (!principal.IsInRole(WindowsBuiltInRole.Administrator))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Metodo che scrive un messaggio all'interno del file di log
        /// </summary>
        /// <param name="messaggio">il messaggio da scrivere</param>
        public static void scriviLog(string messaggio)
        {
            // Appends one line, prefixed with the local time, to cartellaBase + fileLog. Failures
            // are swallowed, so logging never throws. StreamWriter does not create folders, so
            // nothing is written while cartellaBase is missing.
            StreamWriter w = null;
            try
            {
                w = new StreamWriter(cartellaBase + fileLog, true);
                w.WriteLine(DateTime.Now.ToString() + " - " + messaggio);
                w.Close();
            }
            catch (Exception)
            {
                if(w != null)
                    w.Close();
            }
        }

        /// <summary>
        /// Metodo che cancella un file
        /// </summary>
        /// <param name="nomeFile">il file da cancellare</param>
        public static void cancellaFile(string nomeFile)
        {
            try
            {
                // FileInfo.Delete does not throw for a missing file. Other errors are logged and
                // not rethrown.
                FileInfo tmp = new FileInfo(nomeFile);
                tmp.Delete();
            }
            catch (Exception exc)
            {
                if (scriviFileLog)
                {
                    Utils.scriviLog("SERVER:   Errore funzione cancellaFile " + exc.Message + " - " + exc.StackTrace);
                }
            }
        }

        /// <summary>
        /// Metodo che cancella una cartella
        /// </summary>
        /// <param name="nomeCartella">la cartella da cancellare</param>
        /// <param name="nomeFile">il file da cancellare</param>
        public static void cancellaCartella(string nomeCartella, string nomeFile)
        {
            try
            {
                // cartellaDocumenti and cartellaBase are shared, so for them only nomeFile is
                // removed. Any other non-blank folder is deleted recursively with all its
                // contents. The test is an exact string comparison, so another spelling of the
                // same path counts as a different folder.
                if (nomeCartella != Utils.cartellaDocumenti && nomeCartella != Utils.cartellaBase)
                {
                    //cancello la cartella del thread che ho concluso
                    if (nomeCartella != null && nomeCartella.Trim() != "")
                    {
                        DirectoryInfo di = new DirectoryInfo(nomeCartella);
                        di.Delete(true);
                    }
                }
                else
                {
                    if (nomeFile != null && nomeFile.Trim() != "")
                    {
                        Utils.cancellaFile(nomeFile);
                    }
                    return;
                }
            }
            catch (Exception exc)
            {
                if (scriviFileLog)
                {
                    Utils.scriviLog("SERVER:   Errore funzione cancellaCartella " + exc.Message + " - " + exc.StackTrace);
                }
            }
        }

        /// <summary>
        /// Metodo che decodifica le varie info per il login
        /// </summary>
        /// <param name="login">Il codice criptato per il login</param>
        /// <param name="user">User restituito</param>
        /// <param name="pwd">Password restituita</param>
        /// <param name="token">Token restituita</param>
        public static void decodificaLogin(string login, out string user, out string pwd, out string token)
        {
            // The decrypted text is split on '^'. Fields 1 and 2 give user and password. Field 3,
            // trimmed, becomes the token only when there are exactly five fields; otherwise token
            // is null. Fewer than three fields throws IndexOutOfRangeException.
            string[] info = Rotor.Decrypt(login).Split('^');

            user = info[1];
            pwd = info[2];


            if (info.Length == 5)
            {
                token = info[3].Trim();
            }
            else
            {
                token = null;
            }
        }

        /// <summary>
        /// Metodo che aspetta fino a che un file non sarà rilasciato
        /// </summary>
        /// <param name="file">il file su cui attendere</param>
        public static void attendiFineLock(FileInfo file)
        {
            // Blocks the calling thread with no timeout, checking every 500 ms until the file can
            // be opened exclusively.
            while (Utils.IsFileLocked(file))
            {
                Thread.CurrentThread.Join(500);
            }
            if (scriviFileLog)
            {
                scriviLog("UTILS:   Il lock del file è stato rilasciato");
            }
            // Waits one more second after the release and checks again. If another process has
            // locked the file in the meantime, the whole wait starts over through recursion.
            Thread.CurrentThread.Join(1000);

            //controllo se nel frattempo il lock è stato richiesto di nuovo
            if (Utils.IsFileLocked(file))
            {
                if (scriviFileLog)
                {
                    scriviLog("UTILS:   Il lock del file è stato rilasciato. Individuato nuovo lock. Attesa del rilascio del lock per invio file");
                }
                attendiFineLock(file);
            }
        }

        /// <summary>
        /// Verifica se un file è usato
        /// </summary>
        /// <param name="file">il file</param>
        /// <returns>vero/falso</returns>
        public static bool IsFileLocked(FileInfo file)
        {
            FileStream stream = null;
            try
            {
                // An exclusive read-write open succeeds only when no other handle is open. A
                // missing file or folder counts as unlocked, and any other IOException counts as
                // locked. Access denied is not an IOException, so it reaches the caller.
                stream = file.Open(FileMode.Open, FileAccess.ReadWrite, FileShare.None);
            }
            catch (FileNotFoundException)
            {
                //il file non c'è più: nessun lock da attendere
                return false;
            }
            catch (DirectoryNotFoundException)
            {
                return false;
            }
            catch (IOException)
            {
                //il lock è ancora attivo
                return true;
            }
            finally
            {
                if (stream != null)
                    stream.Close();
            }
            //il lock è stato rilasciato
            return false;
        }

        /// <summary>
        /// Verifica se un file esiste
        /// </summary>
        /// <param name="nomefile">il nome del file da verificare</param>
        /// <returns>vero/falso</returns>
        public static bool fileExists(string nomefile)
        {
            // A null or blank name returns false without touching the file system.
            if (nomefile == null)
            {
                return false;
            }
            if (nomefile.Trim() == "")
            {
                return false;
            }

            FileInfo tmp = new FileInfo(nomefile);
            return tmp.Exists;
        }

        /// <summary>
        /// metodo che controlla se l'html del file, se generato da office, è filtrato
        /// </summary>
        /// <param name="nomefile">il file</param>
        /// <returns></returns>
        public static bool checkHtmlFiltrato(string nomefile)
        {
            // Returns false if the text lacks the exact lowercase "<html>" tag, so "<html
            // lang=...>" alone does not match. Returns false if a Microsoft generator meta
            // mentions neither the HTML filter nor "filtered". Returns false on a read or parse
            // error. Everything else, including files with no generator meta, returns true.
            StreamReader reader = null;
            try
            {
                reader = new StreamReader(nomefile);
                string tmpHtml = reader.ReadToEnd();

                if (!tmpHtml.ToLower().Contains("<html>"))
                {
                    return false;
                }

                HtmlDocument doc = new HtmlDocument();
                doc.LoadHtml(tmpHtml);

                HtmlNodeCollection nodi = doc.DocumentNode.SelectNodes("//meta");
                if (nodi != null)
                {
                    foreach (HtmlNode nodo in nodi)
                    {
                        string name = nodo.GetAttributeValue("name", null);

                        if (name != null && name.ToLower() == "generator")
                        {
                            string content = nodo.GetAttributeValue("content", null);
                            if (content != null && content.ToLower().Contains("microsoft"))
                            {
                                content = content.ToLower();
                                if (!content.Contains("microsoft office html filter") && !content.Contains("filtered"))
                                {
                                    return false;
                                }
                            }
                        }
                    }
                }

                return true;
            }
            catch (Exception ex)
            {
                if (scriviFileLog)
                {
                    scriviLog("CHECKHTMLFILTRATO:   Errore controllo html filtrato: " + ex.Message);
                }
            }
            finally
            {
                if (reader != null)
                {
                    reader.Close();
                }
            }
            return false;
        }

        /// <summary>
        /// Metodo che controlla l'encoding del file passato
        /// </summary>
        /// <param name="nomefile">il file</param>
        /// <param name="encoding">l'encoding</param>
        /// <returns></returns>
        public static bool checkEncoding(string nomefile, string encoding)
        {
            // Every http-equiv Content-Type meta must contain the encoding, ignoring case. For
            // example, "text/html; charset=windows-1252" passes for "windows-1252". A file with no
            // such meta returns true, while a read or parse error returns false.
            StreamReader reader = null;
            try
            {
                reader = new StreamReader(nomefile);
                string tmpHtml = reader.ReadToEnd();

                HtmlDocument doc = new HtmlDocument();
                doc.LoadHtml(tmpHtml);

                HtmlNodeCollection nodi = doc.DocumentNode.SelectNodes("//meta");
                if (nodi != null)
                {
                    foreach (HtmlNode nodo in nodi)
                    {
                        string http = nodo.GetAttributeValue("http-equiv", null);
                        if (http != null && http.ToLower() == "content-type")
                        {
                            string content = nodo.GetAttributeValue("content", null);
                            if (content == null || !content.ToLower().Contains(encoding.ToLower()))
                            {
                                return false;

                            }
                        }
                    }
                }
                return true;

            }
            catch (Exception ex)
            {
                if (scriviFileLog)
                {
                    scriviLog("CHECKENCODING:   Errore controllo encoding html: " + ex.Message);
                }
            }
            finally
            {
                if (reader != null)
                {
                    reader.Close();
                }
            }
            return false;
        }


        /// <summary>
        /// Ritorna il nome della cartella contenente
        /// il documento della sessione
        /// </summary>
        /// <returns></returns>
        public static string getCartellaSessione()
        {
            try
            {
                // The folder name comes from the current short date and time, with "/" changed to
                // "-" and ":" changed to ".", so it is a valid folder name. The format follows the
                // current culture, and sessions started in the same minute share a folder.
                string cartella = Utils.cartellaDocumenti + DateTime.Now.ToShortDateString().Replace("/", "-") + "_" + DateTime.Now.ToShortTimeString().Replace(":", ".") + "\\";
                DirectoryInfo AppDir = new DirectoryInfo(cartella);
                if (!AppDir.Exists)
                {
                    AppDir.Create();
                    // DirectoryInfo caches Exists, so a new instance is needed to see the folder
                    // just created.
                    AppDir = new DirectoryInfo(cartella);
                }

                // If creation did not take effect, the shared documents folder is used instead.
                if (!AppDir.Exists)
                {
                    cartella = Utils.cartellaDocumenti;
                }
                return cartella;
            }
            catch (Exception e)
            {
                if (scriviFileLog)
                {
                    scriviLog("GETCARTELLASESSIONE:   Errore in fase di creazione cartella sessione: " + e.Message);
                }
                return Utils.cartellaDocumenti;
            }
        }

        /// <summary>
        /// Il percorso con il separatore del sistema, per le chiamate native (GDI+) che non
        /// accettano la barra rovesciata fuori da Windows
        /// </summary>
        public static string percorsoNativo(string percorso)
        {
            // On Windows the separator is already the backslash, so the string comes back
            // unchanged.
            return percorso.Replace('\\', Path.DirectorySeparatorChar);
        }

        #region REGION CARTELLE

        /// <summary>
        /// These paths end with a backslash, so file names are appended directly. For example,
        /// cartellaBase + fileLog gives "...\UrbiUp\log.txt".
        /// </summary>
        public static string CARTELLA_BASE_UTENTE = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\UrbiUp\\";
        public static string CARTELLA_BASE_COMUNE = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "\\UrbiUp\\";
        /// <summary>
        /// The current directory is read once, when the class is initialised, and is not updated if
        /// it changes later.
        /// </summary>
        public static string CARTELLA_INSTALLAZIONE = Environment.CurrentDirectory;
        public static string CARTELLA_URBIUPUSER = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "\\UrbiUpTmp\\";
        #endregion

        #region VARIABILI LOCALI

        /// <summary>
        /// Static fields are initialised in text order. CARTELLA_BASE_UTENTE must stay above this
        /// line, or the value read here is null.
        /// </summary>
        public static string cartellaBase = CARTELLA_BASE_UTENTE;                
        /// <summary>
        /// Computed once from the starting cartellaBase, so a later change to cartellaBase does not
        /// change this folder. CARTELLA_TEMPORANEI can sit below because a const is not subject to
        /// initialisation order.
        /// </summary>
        public static string cartellaDocumenti = cartellaBase + CARTELLA_TEMPORANEI;
        
        public const string CARTELLA_TEMPORANEI = "tmp\\";

        #endregion

        #region PARAMETRI CHIAVI REGISTRY

        //variabili valorizzate con i parametri di configurazione
        public static bool scriviFileLog = true;

        /// <summary>
        /// These defaults stay in effect until configuration values are assigned to the fields.
        /// </summary>
        public static bool usaAssociazioniPersonalizzate = false;
        public static bool usaDominio = false;
        public static bool usaUrbiUpUser = false;

        public static string nomeDominio = "";
        public static string urbiuppwd = "urbiuppwd";

        public static bool mantieniRisposteUrbi = false;
        #endregion

        /// <summary>
        /// Nome del file di log
        /// </summary>
        public const string fileLog = "log.txt";
        /// <summary>
        /// Nome del documento contenente il manuale
        /// </summary>
        public const string nomeManuale = "ManualeUrbiUp.pdf";
        /// <summary>
        /// Indica se URBI utilizza HTTP o HTTPS
        /// </summary>
        public static string protocollo = "HTTP";
    }
}
