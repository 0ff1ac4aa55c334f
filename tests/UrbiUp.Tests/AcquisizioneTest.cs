/*
 * Sends GET requests for PADACQUISISCI to the program's local server, with the external source set
 * to a new folder of text files. It then checks what DocServerStandIn archived, what stayed in the
 * folder, the callback text and the message boxes that the shared Ambiente recorded. Each test
 * makes its own folder and takes the next archive number before its request, so files that earlier
 * tests left in the shared archive are not counted.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using Xunit;

namespace UrbiUp.Tests
{
    /// <summary>
    /// GET /PADACQUISISCI through the local server, with a local folder as the external source.
    /// </summary>
    [Collection("Programma")]
    public class AcquisizioneTest
    {
        private readonly Ambiente a;

        /// <summary>
        /// xUnit passes the one Ambiente shared by the whole collection, so the archive folder and
        /// Messaggi carry over from test to test.
        /// </summary>
        public AcquisizioneTest(Ambiente a)
        {
            this.a = a;
        }

        /// <summary>
        /// Builds the query for one acquisition. It uses source id 7 of kind cartella reading
        /// serverFolder, the default tipologia 9 and the valid encrypted login unless a test passes
        /// others. The callback name cb becomes the prefix of each answer text checked below, and
        /// host sends the upload to DocServerStandIn's address.
        /// </summary>
        private Dictionary<string, string> Parametri(string cartella, string tipologia = "9", string login = null)
        {
            return new Dictionary<string, string>
            {
                { "idFonte", "7" }, { "Fonte", "cartella" }, { "tipologia", tipologia }, { "serverFolder", cartella },
                { "login", login ?? Ambiente.Login }, { "callback", "cb" }, { "host", Ambiente.HostDocumentale }
            };
        }

        /// <summary>
        /// Writes one file per argument (doc0.txt, doc1.txt, and so on) into a uniquely named
        /// folder. An empty string gives an empty file, and the trailing slash lets callers append
        /// file names directly.
        /// </summary>
        private string Cartella(params string[] contenuti)
        {
            string cartella = a.Cartella + "fonte" + System.Guid.NewGuid().ToString("N") + "/";
            Directory.CreateDirectory(cartella);
            for (int i = 0; i < contenuti.Length; i++)
            {
                File.WriteAllText(cartella + "doc" + i + ".txt", contenuti[i]);
            }
            return cartella;
        }

        [Fact]
        public void CartellaLocale_InviaIFileLiCancellaERispondeConINomi()
        {
            string cartella = Cartella("primo", "secondo");
            // Taken before the request so that Archiviati(n) sees only the files this request
            // stored.
            int n = a.ProssimoArchiviato();

            string risposta = a.Risposta("PADACQUISISCI", Parametri(cartella));

            // Each entry pairs a stored file with its field dump, so two entries mean one upload
            // per source file.
            List<KeyValuePair<string, string>> archiviati = a.Archiviati(n);
            Assert.Equal(2, archiviati.Count);
            // The contents are compared after sorting, so the check does not depend on the order
            // in which the files were sent.
            Assert.Equal(new[] { "primo", "secondo" }, archiviati.Select(f => File.ReadAllText(f.Key)).OrderBy(t => t));
            // The field dump holds query and form fields as name=value lines, so these lines prove
            // that the request function and the source id reached the server.
            Assert.All(archiviati, f => Assert.Contains("REQUEST_FUNCTION=PR_sendFontiEsterne", f.Value));
            Assert.All(archiviati, f => Assert.Contains("PRCORE_IdFonte=7", f.Value));
            // Once the uploads succeed, the source files are gone from the folder.
            Assert.Empty(Directory.GetFiles(cartella));
            // An answer such as cb('OK','doc0.txt§doc1.txt') loses its prefix, then its trailing
            // quote and parenthesis, and splitting on § gives the two names.
            string[] nomi = risposta.Substring("cb('OK','".Length).TrimEnd(')', '\'').Split('§');
            Assert.Equal(new[] { "doc0.txt", "doc1.txt" }, nomi.OrderBy(x => x));
        }

        [Fact]
        public void RichiesteSbagliate_RispondonoKOo404()
        {
            // Login is removed from the query altogether, and the answer must be the missing-user
            // message.
            Dictionary<string, string> senzaLogin = Parametri(Cartella("x"));
            senzaLogin.Remove("login");
            Assert.Equal("cb('KO','Utente Urbi non specificato')", a.Risposta("PADACQUISISCI", senzaLogin));
            // Nothing in these tests creates manca/, so the folder check fails.
            Assert.Equal("cb('KO','Cartella specificata inesistente o inaccessibile')", a.Risposta("PADACQUISISCI", Parametri(a.Cartella + "manca/")));
            // Tipologia 99 only has to give some KO answer; its text is not checked.
            Assert.StartsWith("cb('KO',", a.Risposta("PADACQUISISCI", Parametri(Cartella("x"), "99")));
            // Any page other than PADACQUISISCI gets HTTP 404 instead of a callback text.
            Assert.Equal(HttpStatusCode.NotFound, a.Richiedi("ALTRO", Parametri("")).Result.StatusCode);
        }

        [Fact]
        public void FileRifiutati_RestanoNellaCartellaConIlMessaggio()
        {
            // DocServerStandIn rejects a zero-length upload with "Nessun file ricevuto". The
            // callback still says OK with no names, and the error appears only as a message box.
            string cartella = Cartella("");
            int n = a.ProssimoArchiviato();
            Assert.Equal("cb('OK','')", a.Risposta("PADACQUISISCI", Parametri(cartella)));
            Assert.NotNull(a.UltimoMessaggio("Nessun file ricevuto"));

            // The same user with a wrong password, encrypted the same way as Ambiente.Login, so
            // the server refuses the credentials.
            string loginErrato = UrbiUpComponent.Rotor.Encrypt("X^" + Ambiente.Utente + "^SBAGLIATA^X");
            File.WriteAllText(cartella + "doc0.txt", "contenuto");
            Assert.Equal("cb('OK','')", a.Risposta("PADACQUISISCI", Parametri(cartella, "9", loginErrato)));
            Assert.Contains("Credenziali di autenticazione errate", a.UltimoMessaggio("doc0.txt"));
            // A refused file stays in the source folder, and nothing new is archived.
            Assert.True(File.Exists(cartella + "doc0.txt"));
            Assert.Empty(a.Archiviati(n));
        }
    }
}
