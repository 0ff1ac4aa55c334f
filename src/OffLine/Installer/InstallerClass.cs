/*
 * Installer hooks that stop the running application before install or uninstall, set up a local
 * account, a shared folder and a trusted root certificate after commit, and undo these before
 * uninstall. The constructor subscribes to the Committed and BeforeUninstall events;
 * OnBeforeInstall handles the pre-install stop. Account and folder work is delegated to elevated
 * helper executables next to this assembly, which report back through a log file that this class
 * reads line by line and then deletes. Every step catches its own errors and shows a warning, so a
 * failure in one step never aborts the install or uninstall.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Configuration.Install;
using System.Diagnostics;
using System.Linq;
using System.DirectoryServices.AccountManagement;
using System.IO;
using System.Windows.Forms;
using UrbiUpComponent;
using System.Collections;
using System.Reflection;
using System.Security.Cryptography.X509Certificates;


namespace OffLine.Installer
{
   /// <summary>
   /// RunInstaller(true) lets installer tooling and setup custom actions find this class and run
   /// it.
   /// </summary>
   [RunInstaller(true)]
    public class InstallerClass : System.Configuration.Install.Installer
    {
        public InstallerClass()
        {
            // Committed is raised only after the whole installation has been committed, so the
            // helper executable and certificate file are already in place when the handler runs.
            this.Committed += new InstallEventHandler(InstallerClass_Committed);
            // BeforeUninstall runs while the installed files still exist, which the handler needs
            // because it reads the removal helper and the .cer file from the install folder.
            this.BeforeUninstall += new InstallEventHandler(InstallerClass_BeforeUninstall);
        }

        protected override void OnBeforeInstall(IDictionary savedState)
        {
            // Only the first process returned by the name lookup is stopped.
            if (Process.GetProcessesByName("UrbiUp").Length > 0)
            {
                try
                {
                    Process attivo = Process.GetProcessesByName("UrbiUp")[0];
                    // Waiting for exit after Kill keeps the process from holding file locks while
                    // setup replaces files; any failure, such as access denied, only shows a
                    // warning and installation goes on.
                    attivo.Kill();
                    attivo.WaitForExit();
                }
                catch
                {
                    MessageBox.Show("ATTENZIONE: UrbiUp è attivo!\r\nL'installazione potrebbe non andare a buon fine!\r\nVerificare la versione al termine al termine dell'installazione\r\ned eventualmente ripeterla dopo essere usciti da UrbiUp.",
                        "Informazione",
                        MessageBoxButtons.OK,
                        MessageBoxIcon.Warning);
                }
            }

            // The base call raises the BeforeInstall event, so it comes after the process has been
            // stopped.
            base.OnBeforeInstall(savedState);
        }

        private void InstallerClass_Committing(object sender, InstallEventArgs e)
        {
        }

        private void InstallerClass_BeforeUninstall(object sender, InstallEventArgs e)
        {
            if (Process.GetProcessesByName("UrbiUp").Length > 0)
                {
                try
                {
                    Process attivo = Process.GetProcessesByName("UrbiUp")[0];
                    attivo.Kill();
                    attivo.WaitForExit();
                }
                catch
                {
                    MessageBox.Show("ATTENZIONE: UrbiUp è attivo!\r\nLa disinstallazione potrebbe non andare a buon fine!\r\nVerificare che tutti i file vengano eliminati.",
                        "Informazione",
                        MessageBoxButtons.OK,
                        MessageBoxIcon.Warning);
                }
            }

            // The three deletions are independent; each missing folder is skipped and each failed
            // deletion only warns.
            cancellaCartella(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + @"\UrbiUpTmp\");
            cancellaCartella(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + @"\UrbiUp\");
            cancellaCartella(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + @"\UrbiUp\");

            bool utenteDaEliminare = false;
            try
            {
                using (var pc = new PrincipalContext(ContextType.Machine))
                {
                    // FindByIdentity returns null for a missing account; any lookup exception
                    // leaves the flag false, so the user is never asked.
                    utenteDaEliminare = UserPrincipal.FindByIdentity(pc, IdentityType.SamAccountName, "urbiupuser") != null;
                }
            }
            catch (Exception)
            {
                //La stessa è già stata cancellata o non è mai stata creata. 
                //Ignora errore
            }

            

            // Short-circuit order: the prompt appears only if the account exists, deletion runs
            // only on Yes, and the warning appears only if cancellaUtente reports failure.
            if (utenteDaEliminare &&
                MessageBox.Show("Eliminare l'utente utilizzato da UrbiUp?\r\n\r\nSelezionare 'No' nel caso in cui sullo stesso PC, UrbiUp sia utilizzato da più utenti diversi.",
                    "Cancellazione utente",
                    MessageBoxButtons.YesNo,
                    MessageBoxIcon.Question) == DialogResult.Yes
                && !cancellaUtente())
            {
                MessageBox.Show("ATTENZIONE: si è verificato un errore nella eliminazione dell'utente di UrbiUp!\r\nRimuoverlo manualmente al termine della disinstallazione!\r\n\r\nNome utente: urbiupuser",
                    "Informazione",
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Warning);
            }

            try
            {
                // The certificate is loaded from the same .cer file that the commit step added, so
                // Remove matches the installed entry; writing to the LocalMachine Root store needs
                // administrator rights.
                X509Certificate2 certificato = new X509Certificate2(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + @"\certificatoDaBrowser.cer");
                X509Store archivio = new X509Store(StoreName.Root, StoreLocation.LocalMachine);
                archivio.Open(OpenFlags.ReadWrite);
                archivio.Remove(certificato);
                archivio.Close();
            }
            catch (Exception)
            {
                MessageBox.Show("ATTENZIONE: si è verificato un errore nella disinstallazione del certificato HTTPS locale!\r\nConsultare il manuale per l'installazione manuale",
                       "Informazione",
                       MessageBoxButtons.OK,
                       MessageBoxIcon.Warning);
                return;
            }
            
        }

        private void InstallerClass_Committed(object sender, InstallEventArgs e)
        {
  
            // creaUtente catches all of its own exceptions, so the certificate step below always
            // runs.
            creaUtente();

            try
            {
                // Adding a certificate to LocalMachine Root makes it trusted by every user of the
                // machine; any exception shows a warning pointing to manual installation.
                X509Certificate2 certificato = new X509Certificate2(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + @"\certificatoDaBrowser.cer");
                X509Store archivio = new X509Store(StoreName.Root, StoreLocation.LocalMachine);
                archivio.Open(OpenFlags.ReadWrite);
                archivio.Add(certificato);
                archivio.Close();
            }
            catch (Exception e1)
            {
                MessageBox.Show("ATTENZIONE: si è verificato un errore nell'installazione del certificato HTTPS locale!\r\nConsultare il manuale per l'installazione manuale",
                       "Informazione",
                       MessageBoxButtons.OK,
                       MessageBoxIcon.Warning);
                return;
            }

            
        }

        /// <summary>
        /// Returns true only when the elevated helper wrote a log whose first line is exactly "OK";
        /// a missing log, a refused elevation or any other exception returns false.
        /// </summary>
        private bool cancellaUtente()
        {
            try
            {
                //Lancia programma esterno per la cancellazione dell'utente
                //L'esecuzione di quel programma necessita di elevazione dei privilegi, quindi verrà lanciato con il parametro runas

                String dirCorrente = System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location);

                // Makes the folder holding this assembly the current directory, the same folder
                // the helper executable and its log file are taken from.
                System.IO.Directory.SetCurrentDirectory(dirCorrente);


                // Stop the process from opening a new window
                Process processo = new Process();
                // The runas verb requests elevation and needs UseShellExecute set to true; if the
                // user declines the prompt, Start throws and the catch returns false.
                processo.StartInfo = new ProcessStartInfo()
                                 {
                                     FileName = Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location) + @"\CancellaUtente.exe",
                                     UseShellExecute = true,
                                     CreateNoWindow = true,
                                     WindowStyle = System.Diagnostics.ProcessWindowStyle.Hidden,
                                     Verb = "runas"
                                 };

                //Eseguie CancellaUtente
                processo.Start();
                // Blocking until the helper exits ensures the log file is complete before it is
                // opened.
                processo.WaitForExit(); //Attende la fine dell'esecuzione

                //Legge il file di log creato da CancellaUtente. Se all'interno è presente "OK" allora la cancellazione ha avuto successo, altrimenti fallimento.
                System.IO.StreamReader inFile = new System.IO.StreamReader(System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location) + @"\cancellazioneUtenteLog.txt");
                // Only the first line is checked; an empty file makes ReadLine return null, which
                // is not "OK", so the result is false.
                string messaggioOutput = inFile.ReadLine();
                inFile.Close();
                System.IO.FileInfo fil = new System.IO.FileInfo(System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location) + @"\cancellazioneUtenteLog.txt");
                // Deleting the log after reading keeps a later run from seeing an outdated result.
                fil.Delete();

                if (messaggioOutput != "OK")
                {
                    return false;
                }

                return true;

                
            }
            catch (Exception e1)
            {
                return false;
                
            }
        }

        private void creaUtente()
        {

            // Skips the helper entirely when both the account and the data folder already exist.
            if (!creaUtenteRichiesto())
            {
                return;
            }

            try
            {
                //Lancia programma esterno per la creazione dell'utente con relativi permessi e della cartella condivisa
                //L'esecuzione di quel programma necessita di elevazione dei privilegi, quindi verrà lanciato con il parametro runas

                String dirCorrente = System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location);

                System.IO.Directory.SetCurrentDirectory(dirCorrente);


                // Stop the process from opening a new window
                Process processo = new Process();
                processo.StartInfo = new ProcessStartInfo()
                                 {
                                     FileName = Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location) + @"\CreaUtente.exe",
                                     UseShellExecute = true,
                                     CreateNoWindow = true,
                                     WindowStyle = System.Diagnostics.ProcessWindowStyle.Hidden,
                                     Verb = "runas"
                                 };

                //Eseguie CreaUtente
                processo.Start();
                // The helper writes two lines: the first reports the account, the second the
                // shared folder.
                processo.WaitForExit(); //Attende la fine dell'esecuzione

                
                //Legge il file di log creato da CreaUtente. Se all'interno è presente "OK" allora l'esecuzione ha avuto successo, altrimenti fallimento.
                System.IO.StreamReader inFile = new System.IO.StreamReader(System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location) + @"\creazioneUtenteLog.txt");
                string messaggioOutput = inFile.ReadLine();
                // If the log has only one line, this is null and the StartsWith call on it throws,
                // which the outer catch reports as a generic error.
                string messaggioOutput2 = inFile.ReadLine();
                inFile.Close();
                System.IO.FileInfo fil = new System.IO.FileInfo(System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location) + @"\creazioneUtenteLog.txt");
                fil.Delete();

                // Only lines starting with "KO::" are treated as failures; "OK" or any other text
                // shows nothing.
                if (messaggioOutput.StartsWith("KO::"))
                {
                    // The prefix is four characters, so "KO::Accesso negato" yields "Accesso
                    // negato", while a bare "KO::" yields an empty string and selects the message
                    // without detail.
                    String dettaglioErrore = messaggioOutput.Substring(4);
                    if (dettaglioErrore.Length > 0)
                    {
                        MessageBox.Show("ATTENZIONE: si è verificato un errore nella creazione dell'utente richiesto da UrbiUp!\r\n " +
                            dettaglioErrore + "\r\n\r\n" +
                            "Crearlo manualmente al termine dell'installazione!\r\n\r\n" +
                            "Nome utente: urbiupuser\r\n" +
                            "Password: " + Utils.urbiuppwd,
                            "Informazione",
                            MessageBoxButtons.OK,
                            MessageBoxIcon.Warning);
                    }
                    else
                    {
                        MessageBox.Show("ATTENZIONE: si è verificato un errore nella creazione dell'utente richiesto da UrbiUp!\r\n" +
                         "Crearlo manualmente al termine dell'installazione!\r\n\r\n" +
                         "Nome utente: urbiupuser\r\n" +
                         "Password: " + Utils.urbiuppwd,
                         "Informazione",
                         MessageBoxButtons.OK,
                         MessageBoxIcon.Warning);
                    }
                }

                // The folder result is checked even when the account failed, so both warnings can
                // appear in turn.
                if (messaggioOutput2.StartsWith("KO::"))
                {
                    String dettaglioErrore = messaggioOutput2.Substring(4);
                    if (dettaglioErrore.Length > 0)
                    {
                        MessageBox.Show("ATTENZIONE: si è verificato un errore nella creazione della cartella condivisa!\r\n" +
                            dettaglioErrore + "\r\n\r\n" +
                            "E' possibile che l'utente non disponga delle informazioni o permessi necessari",
                            "Informazione",
                            MessageBoxButtons.OK,
                            MessageBoxIcon.Warning);
                    }
                    else
                    {
                        MessageBox.Show("ATTENZIONE: si è verificato un errore nella creazione della cartella condivisa!\r\n" +
                         "E' possibile che l'utente non disponga delle informazioni o permessi necessari",
                         "Informazione",
                         MessageBoxButtons.OK,
                         MessageBoxIcon.Warning);
                    }

                }
            }
            catch (Exception e1)
            {
                MessageBox.Show("ATTENZIONE: si è verificato un errore nella creazione dell'utente o della cartella condivisa!\r\n + " + e1.Message +
                          "\r\nE' possibile che l'utente non disponga delle informazioni o permessi necessari",
                          "Informazione",
                          MessageBoxButtons.OK,
                          MessageBoxIcon.Warning);
            }

        }

        /// <summary>
        /// Verifica se è necessario creare l'utente e la cartella condivisa.
        /// </summary>
        private bool creaUtenteRichiesto()
        {
            // A lookup exception leaves this false, so an unreadable account store leads to
            // creation being requested.
            bool utenteEsistente = false;
            try
            {
                using (var pc = new PrincipalContext(ContextType.Machine))
                {
                    utenteEsistente = UserPrincipal.FindByIdentity(pc, IdentityType.SamAccountName, "urbiupuser") != null;
                }
            }
            catch (Exception)
            {
                //Ignora errore
            }

            // This is the same folder that InstallerClass_BeforeUninstall deletes, so its absence
            // after an uninstall forces creation again.
            DirectoryInfo cartella = new DirectoryInfo(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + @"\UrbiUpTmp\");

            // Both conditions must hold to skip; for example, an existing account with a missing
            // folder still returns true and runs the helper again.
            if (utenteEsistente && cartella.Exists)
            {
                //In questo caso l'utente e la cartella esistono già, non è necessario crearli.
                return false;
            }

            return true;
        }

        /// <summary>
        /// Deletes the folder recursively; a folder that does not exist is a no-op, and a failed
        /// deletion shows a warning with the full path.
        /// </summary>
        private void cancellaCartella(String nomeCartella)
        {
            DirectoryInfo cartella = new DirectoryInfo(nomeCartella);
            if (cartella.Exists)
            {
                try
                {
                    cartella.Delete(true);
                }
                catch (Exception)
                {
                    MessageBox.Show("Impossibile eliminare la cartella temporanea " + cartella.FullName + "\r\nEliminarla manualmente!",
                        "Attenzione",
                        MessageBoxButtons.OK,
                        MessageBoxIcon.Warning);
                }

            }
        }
        
        public override void Install(IDictionary savedState)
        {
            base.Install(savedState);
        }
        
        /// <summary>
        /// base.Commit raises the Committing and Committed events, which is how
        /// InstallerClass_Committed gets called.
        /// </summary>
        public override void Commit(IDictionary savedState)
        {
            
            base.Commit(savedState);
        }
     
        /// <summary>
        /// Rollback adds no cleanup of its own; the account and certificate steps only run after
        /// commit, so they have not happened yet at this point.
        /// </summary>
        public override void Rollback(IDictionary savedState)
        {
            base.Rollback(savedState);
        }

    }
}
