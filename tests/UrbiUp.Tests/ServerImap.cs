using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Threading;
using MailKit;
using MailKit.Net.Imap;
using MailKit.Security;
using MimeKit;

namespace UrbiUp.Tests
{
    /// <summary>
    /// A real dovecot (Debian's dovecot-imapd) on a free loopback port with a throwaway
    /// configuration in a temp folder: plain-text login without SSL, one passwd-file user, maildir
    /// owned by the system user "mail" (dovecot refuses uid 0 for mail access). Started with
    /// `dovecot -F -c conf` as a child process, stopped on Dispose. A missing dovecot makes the
    /// constructor throw, so the tests fail instead of being skipped.
    /// </summary>
    public sealed class ServerImap : IDisposable
    {
        public const string Host = "127.0.0.1";
        public const string Utente = "utente1";
        public const string Password = "segreto1";
        public int Porta { get; private set; }
        public string Cartella { get; private set; }
        private readonly Process processo;

        [DllImport("libc", SetLastError = true)]
        private static extern int chmod(string path, uint mode);
        [DllImport("libc", SetLastError = true)]
        private static extern int kill(int pid, int sig);

        public ServerImap()
        {
            Cartella = Path.Combine(Path.GetTempPath(), "urbiup-imap-" + Guid.NewGuid().ToString("N"));
            foreach (string sotto in new[] { "run", "state", "mail" })
                Directory.CreateDirectory(Path.Combine(Cartella, sotto));
            // The auth process (user dovecot) must traverse the folder; the mail user must write
            // its maildir under "mail".
            chmod(Cartella, Convert.ToUInt32("755", 8));
            chmod(Path.Combine(Cartella, "mail"), Convert.ToUInt32("777", 8));
            File.WriteAllText(Path.Combine(Cartella, "users"), Utente + ":{PLAIN}" + Password + "\n");
            Porta = PortaLibera();
            string conf = Path.Combine(Cartella, "dovecot.conf");
            File.WriteAllText(conf, string.Join("\n", new[] {
                "protocols = imap",
                "listen = " + Host,
                "base_dir = " + Path.Combine(Cartella, "run"),
                "state_dir = " + Path.Combine(Cartella, "state"),
                "log_path = " + Path.Combine(Cartella, "dovecot.log"),
                "ssl = no",
                "disable_plaintext_auth = no",
                "auth_mechanisms = plain login",
                "auth_failure_delay = 0",
                "first_valid_uid = 1",
                "mail_location = maildir:" + Path.Combine(Cartella, "mail") + "/%u",
                "passdb {", "  driver = passwd-file", "  args = scheme=PLAIN " + Path.Combine(Cartella, "users"), "}",
                "userdb {", "  driver = static", "  args = uid=mail gid=mail home=" + Path.Combine(Cartella, "mail") + "/%u", "}",
                "service imap-login {",
                "  inet_listener imap {", "    address = " + Host, "    port = " + Porta, "  }",
                "  inet_listener imaps {", "    port = 0", "  }",
                "}", "" }));
            // /usr/sbin is not on an ordinary user's PATH on Debian.
            string eseguibile = File.Exists("/usr/sbin/dovecot") ? "/usr/sbin/dovecot" : "dovecot";
            try
            {
                processo = Process.Start(new ProcessStartInfo(eseguibile, "-F -c " + conf) { UseShellExecute = false });
            }
            catch (Exception)
            {
                Directory.Delete(Cartella, true);
                throw;
            }
            // Ready when a login succeeds (the listener may accept before auth is up).
            for (int i = 0; ; i++)
            {
                try
                {
                    using (ImapClient c = Connetti()) { }
                    break;
                }
                catch (Exception e)
                {
                    if (processo.HasExited || i >= 100)
                    {
                        string log = Log();
                        Dispose();
                        throw new InvalidOperationException("dovecot non avviato: " + e.Message + "\n" + log, e);
                    }
                    Thread.Sleep(200);
                }
            }
        }

        private static int PortaLibera()
        {
            TcpListener l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int porta = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return porta;
        }

        public string Log()
        {
            string log = Path.Combine(Cartella, "dovecot.log");
            return File.Exists(log) ? File.ReadAllText(log) : "";
        }

        private ImapClient Connetti()
        {
            ImapClient c = new ImapClient();
            try
            {
                c.Connect(Host, Porta, SecureSocketOptions.None);
                c.Authenticate(Utente, Password);
                c.Inbox.Open(FolderAccess.ReadWrite);
                return c;
            }
            catch
            {
                c.Dispose();
                throw;
            }
        }

        /// <summary>Puts the messages in INBOX as unseen (appended with no flags).</summary>
        public void Aggiungi(params MimeMessage[] messaggi)
        {
            using (ImapClient c = Connetti())
                foreach (MimeMessage m in messaggi)
                    c.Inbox.Append(m, MessageFlags.None);
        }

        /// <summary>The flags of every message in INBOX, in order.</summary>
        public List<MessageFlags> Flag()
        {
            using (ImapClient c = Connetti())
                return c.Inbox.Count == 0 ? new List<MessageFlags>()
                    : c.Inbox.Fetch(0, -1, MessageSummaryItems.Flags).Select(s => s.Flags ?? MessageFlags.None).ToList();
        }

        /// <summary>Deletes every message in INBOX.</summary>
        public void Svuota()
        {
            using (ImapClient c = Connetti())
            {
                if (c.Inbox.Count == 0) return;
                c.Inbox.AddFlags(c.Inbox.Search(MailKit.Search.SearchQuery.All), MessageFlags.Deleted, true);
                c.Inbox.Expunge();
            }
        }

        public void Dispose()
        {
            try
            {
                if (!processo.HasExited)
                {
                    // SIGTERM lets the master stop its children; kill only if it does not exit.
                    kill(processo.Id, 15);
                    if (!processo.WaitForExit(10000)) processo.Kill();
                }
            }
            finally
            {
                processo.Dispose();
                try { Directory.Delete(Cartella, true); } catch (Exception) { }
            }
        }
    }
}
