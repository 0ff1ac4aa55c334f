/*
 * FTP acquisition source that checks and normalizes the connection settings before retrieval, and
 * can download a single remote file into the session folder. recuperaDocumenti requires host, user
 * and password, then rewrites host and folder in the stored parameters. scaricaFile builds its
 * download URL from those rewritten values, so it relies on that normalization having run first.
 * Acquired documents are reported deletable, but no deletion is requested.
 */
using System;
using System.Windows.Forms;
using System.IO;
using System.Net;
using UrbiUpComponent.FontiEsterne;

namespace UrbiUpComponent.FontiEsterne.FontiPossibili
{
    class Ftp : fonte_generica
    {
        private parametriAcquisizione Parametri;

        public Ftp() { }
        public Ftp(parametriAcquisizione parametri)
        {

            Parametri = parametri;

        }

        
        public override bool richiediCancellazioneDocumenti()
        {
            return false;
        }
        public override bool documentiAcquisitiCancellabili()
        {
            return true;
        }
        public override documentoAcquisito[] recuperaDocumenti(out string messaggioRitorno, out string eccezione, FinestraAvanzamento fa)
        {
            eccezione = "";
            messaggioRitorno = "";
            documentoAcquisito[] res = null;
            // The required settings are checked in turn. The first one that is null or empty ends
            // the call, with the same text in both out strings.
            if (Parametri.serverHost == null || Parametri.serverHost == "")
            {
                messaggioRitorno = "Server non specificato";
                eccezione = "Server non specificato";
                return null;
            }
            if (Parametri.serverUser == null || Parametri.serverUser == "")
            {
                messaggioRitorno = "Utente non specificato";
                eccezione = "Utente non specificato";
                return null;
            }
            if (Parametri.serverPassword == null || Parametri.serverPassword == "")
            {
                messaggioRitorno = "Password non specificata";
                eccezione = "Password non specificata";
                return null;
            }
            try
            {
                int k = int.Parse(Parametri.serverPort);
            }
            catch (Exception e)
            {
            }
            // Normalization lets host and folder join cleanly in scaricaFile: every trailing slash
            // is removed from the host, and the folder ends with a slash but loses any leading
            // ones. Example: host "srv/" and folder "/in" become "srv" and "in/", and a folder of
            // "/" becomes empty. Running it again changes nothing.
            if (Parametri.serverHost.EndsWith("/"))
            {
                Parametri.serverHost = Parametri.serverHost.TrimEnd('/');
            }
            if (!Parametri.serverFolder.EndsWith("/"))
            {
                Parametri.serverFolder += "/";
            }
            if (Parametri.serverFolder.StartsWith("/"))
            {
                Parametri.serverFolder = Parametri.serverFolder.TrimStart('/');
            }
            return res;
        }

        
        private FileInfo scaricaFile(string nomeFileFTP, string pathFileFTP)
        {
            // The temporary name joins session folder, source id, source name and the current tick
            // count with no separator added, so the folder string must already end with one. The
            // ticks keep repeated downloads apart.
            string tempFile = getCartellaSessione() + Parametri.idFonte + Parametri.Fonte + DateTime.Now.Ticks.ToString() + ".txt";
            FileInfo info;
            try
            {
                FileStream FileStreamLocal = new FileStream(tempFile, FileMode.Create);
                FtpWebRequest FTPRequest = (FtpWebRequest)FtpWebRequest.Create(new Uri("ftp://" + Parametri.serverHost + "/" + Parametri.serverFolder + pathFileFTP + "/" + nomeFileFTP));
                FTPRequest.Method = System.Net.WebRequestMethods.Ftp.DownloadFile;
                FTPRequest.UseBinary = true;
                FTPRequest.Credentials = new NetworkCredential(Parametri.serverUser, Parametri.serverPassword);
                FtpWebResponse response = (FtpWebResponse)FTPRequest.GetResponse();
                Stream stream = response.GetResponseStream();
                long cl = response.ContentLength;
                int buffer = 2048;
                int readCount;
                byte[] ftpBuffer = new byte[buffer];
                readCount = stream.Read(ftpBuffer, 0, buffer);
                while (readCount > 0)
                {
                    FileStreamLocal.Write(ftpBuffer, 0, readCount);
                    readCount = stream.Read(ftpBuffer, 0, buffer);
                }

                stream.Close();
                FileStreamLocal.Close();
                response.Close();
            }
            catch (Exception e)
            {
            }
            // The local file is created before the request is sent, so a download that fails after
            // that point still returns a FileInfo. Exceptions are swallowed, and the result is
            // null only if the file was never created.
            info = new FileInfo(tempFile);
            if (info.Exists)
            {
                return info;
            }
            return null;
        }
    }
}
