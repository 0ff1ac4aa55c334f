/*
 * Runs the built UrbiUp.exe through Mono's installutil twice, install and then uninstall. After
 * each step it checks the two side effects that step must create or remove: the UrbiUpTmp folder
 * under the common application data folder, and the certificatoDaBrowser.cer certificate in the
 * machine's trusted root store.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Security.Cryptography.X509Certificates;
using Xunit;

namespace UrbiUp.Tests
{
    /// <summary>
    /// The installer class under Mono's installutil, as the README runs it.
    /// </summary>
    public class InstallerTest
    {
        private static readonly string cartella = AppDomain.CurrentDomain.BaseDirectory;

        private static int InstallUtil(string argomenti)
        {
            // Runs in the test output folder, where UrbiUp.exe and the certificate file sit. A run
            // still going after two minutes is killed and reported as -1, so the exit-code check
            // fails.
            using (Process p = Process.Start(new ProcessStartInfo("mono", "/usr/lib/mono/4.5/installutil.exe " + argomenti) { WorkingDirectory = cartella, UseShellExecute = false }))
            {
                // A warning box would wait for an answer: that counts as a failure.
                if (!p.WaitForExit(120000))
                {
                    p.Kill();
                    return -1;
                }
                return p.ExitCode;
            }
        }

        private static bool NelloStore(X509Certificate2 certificato)
        {
            X509Store archivio = new X509Store(StoreName.Root, StoreLocation.LocalMachine);
            archivio.Open(OpenFlags.ReadOnly);
            // Matches by thumbprint in the LocalMachine Root store, opened read-only.
            bool trovato = archivio.Certificates.Find(X509FindType.FindByThumbprint, certificato.Thumbprint, false).Count > 0;
            archivio.Close();
            return trovato;
        }

        [Fact]
        public void InstallUtil_InstallaCertificatoECartellaPoiLiRimuove()
        {
            X509Certificate2 certificato = new X509Certificate2(Path.Combine(cartella, "certificatoDaBrowser.cer"));
            string condivisa = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "UrbiUpTmp");

            Assert.Equal(0, InstallUtil("UrbiUp.exe"));
            Assert.True(Directory.Exists(condivisa));
            Assert.True(NelloStore(certificato));

            // Uninstall runs only after a successful install and must undo both effects.
            Assert.Equal(0, InstallUtil("/u UrbiUp.exe"));
            Assert.False(Directory.Exists(condivisa));
            Assert.False(NelloStore(certificato));
        }
    }
}
