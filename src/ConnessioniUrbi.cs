using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Xml;

namespace UrbiUpComponent
{
    /// <summary>
    /// Connessioni HTTP verso il server documentale Urbi.
    /// </summary>
    static class ConnessioniUrbi
    {
        /// <summary>
        /// Invia il file e i parametri POST in multipart/form-data alla funzione del modulo, con i
        /// parametri GET in query string e le credenziali del login in HTTP Basic. Una risposta
        /// di errore HTTP (ad esempio 401) arriva come WebException.
        /// </summary>
        public static HttpWebResponse inviaFile(ParametriInvioAdUrbi p)
        {
            string user, pwd, token;
            Utils.decodificaLogin(p.login, out user, out pwd, out token);

            Uri modulo = new Uri(Utils.protocollo.ToLower() + "://" + p.host + "/" + p.Modulo + "/");
            string query = string.Join("&", (p.parametriGet ?? new List<KeyValuePair<string, string>>())
                .Select(kv => Uri.EscapeDataString(kv.Key) + "=" + Uri.EscapeDataString(kv.Value ?? "")));
            HttpWebRequest richiesta = (HttpWebRequest)WebRequest.Create(new Uri(modulo, p.funzione).AbsoluteUri + "?" + query);
            richiesta.Method = "POST";
            richiesta.Headers[HttpRequestHeader.Authorization] = "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes(user + ":" + pwd));
            string separatore = "----UrbiUp" + DateTime.Now.Ticks.ToString("x");
            richiesta.ContentType = "multipart/form-data; boundary=" + separatore;

            using (Stream corpo = richiesta.GetRequestStream())
            {
                foreach (KeyValuePair<string, string> campo in p.parametriPost ?? new List<KeyValuePair<string, string>>())
                {
                    scrivi(corpo, "--" + separatore + "\r\nContent-Disposition: form-data; name=\"" + campo.Key + "\"\r\n\r\n" + campo.Value + "\r\n");
                }
                if (p.file != null)
                {
                    scrivi(corpo, "--" + separatore + "\r\nContent-Disposition: form-data; name=\"" + p.nomeCampoFile + "\"; filename=\"" + p.file.Name
                        + "\"\r\nContent-Type: application/octet-stream\r\n\r\n");
                    using (FileStream contenuto = p.file.OpenRead())
                    {
                        contenuto.CopyTo(corpo);
                    }
                    scrivi(corpo, "\r\n");
                }
                scrivi(corpo, "--" + separatore + "--\r\n");
            }
            return (HttpWebResponse)richiesta.GetResponse();
        }

        private static void scrivi(Stream s, string testo)
        {
            byte[] b = Encoding.UTF8.GetBytes(testo);
            s.Write(b, 0, b.Length);
        }

        /// <summary>
        /// Legge il corpo della risposta; falso se contiene una delle parole chiave (senza
        /// distinguere maiuscole e minuscole).
        /// </summary>
        public static bool rispostaOK(HttpWebResponse response, out string risposta, List<string> paroleChiave)
        {
            using (StreamReader lettore = new StreamReader(response.GetResponseStream()))
            {
                risposta = lettore.ReadToEnd();
            }
            string testo = risposta.ToLower();
            return !paroleChiave.Any(parola => testo.Contains(parola.ToLower()));
        }

        /// <summary>
        /// Legge la risposta XML: falso, con il testo dell'elemento, se c'è uno dei tag di errore;
        /// altrimenti i testi degli elementi di ciascun tag richiesto.
        /// </summary>
        public static bool getTagsFromXMLResponse(HttpWebResponse response, List<string> tags, out Dictionary<string, List<string>> valori, out string messaggio, List<string> tagsErrore)
        {
            valori = new Dictionary<string, List<string>>();
            messaggio = "";
            XmlDocument documento = new XmlDocument();
            using (Stream s = response.GetResponseStream())
            {
                documento.Load(s);
            }
            foreach (string tag in tagsErrore)
            {
                XmlNodeList errori = documento.GetElementsByTagName(tag);
                if (errori.Count > 0)
                {
                    messaggio = errori[0].InnerText;
                    return false;
                }
            }
            foreach (string tag in tags)
            {
                valori[tag] = documento.GetElementsByTagName(tag).Cast<XmlNode>().Select(n => n.InnerText).ToList();
            }
            return true;
        }
    }
}
