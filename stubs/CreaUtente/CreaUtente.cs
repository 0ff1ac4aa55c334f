// Stand-in for CreaUtente.exe, the operating system's account administration that the installer
// runs on commit. The account is not created here (the host has no such account service): line 1 of
// the log says OK. The shared folder is created for real, and line 2 tells how that went. The log
// goes to the current folder, which the installer sets to its own before starting this program.
using System;
using System.IO;

namespace CreaUtente
{
    static class Program
    {
        static void Main()
        {
            string esitoCartella = "OK";
            try
            {
                Directory.CreateDirectory(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "UrbiUpTmp"));
            }
            catch (Exception e)
            {
                esitoCartella = "KO::" + e.Message;
            }
            File.WriteAllLines("creazioneUtenteLog.txt", new[] { "OK", esitoCartella });
        }
    }
}
