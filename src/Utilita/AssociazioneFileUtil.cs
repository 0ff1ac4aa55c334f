/*
 * Maps file extensions to executable paths, stored as "extension;path" lines in associazioni.ini
 * under Utils.cartellaBase. caricaAssociazioni loads the file into a shared static dictionary, and
 * getEseguibile looks entries up in it. setAssociazioni replaces the dictionary and rewrites the
 * whole file. getEseguibile returns "" until caricaAssociazioni or setAssociazioni has been
 * called.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;

namespace UrbiUpComponent.Utilita
{
    class AssociazioneFileUtil
    {
        static string fileAssociazioni = "associazioni.ini";
        static Dictionary<string, string> associazioni;

        public static void caricaAssociazioni()
        {
            associazioni = AssociazioneFileUtil.getAssociazioniDaFile();
        }



        public static Dictionary<string, string> getAssociazioni()
        {
            return AssociazioneFileUtil.associazioni;
        }



        /// <summary>
        /// Returns null both when the file is missing (an empty one is created) and on a read
        /// error, so a later getEseguibile then returns "".
        /// </summary>
        public static Dictionary<string, string> getAssociazioniDaFile()
        {
            Dictionary<string, string> dictEstEse = new Dictionary<string, string>();
            try
            {
                FileInfo fileAss = new FileInfo(Utils.cartellaBase + fileAssociazioni);
                if (!fileAss.Exists)
                {
                    fileAss.Create().Close();
                    return null;
                }

                StreamReader lettura = new StreamReader(Utils.cartellaBase + fileAssociazioni);

                while (!lettura.EndOfStream)
                {
                    try
                    {
                        // A line with no ';' throws IndexOutOfRange and is skipped by the inner
                        // catch. A line whose executable path does not exist is also dropped.
                        String[] campi = lettura.ReadLine().Split(';');
                        if (new FileInfo(campi[1]).Exists)
                        {
                            // Keys are lowercased, so "PDF;path" is stored as "pdf". If an
                            // extension repeats, Add throws and the inner catch keeps the first
                            // entry.
                            dictEstEse.Add(campi[0].ToLower(), campi[1]);
                        }

                    }
                    catch (Exception)
                    {

                    }
                }
                lettura.Close();
                return dictEstEse;
            }
            catch (Exception ex)
            {
                if (Utils.scriviFileLog)
                    Utils.scriviLog("AssociazioneFileUtil:    errore caricamento associazioni" + ex.Message + " - " + ex.StackTrace);
                return null;
            }
        }

        public static bool setAssociazioni(Dictionary<string, string> d)
        {
            try
            {
                // The dictionary is replaced before the write is attempted, so a write failure
                // still leaves the new map active in memory. Keys are written exactly as given and
                // only become lowercase on the next load.
                associazioni = d;
                StreamWriter save = new StreamWriter(Utils.cartellaBase + fileAssociazioni);
                foreach (KeyValuePair<string, string> entry in associazioni)
                {
                        save.WriteLine(entry.Key + ";" + entry.Value);
                }
                save.Close();
                return true;
            }
            catch (Exception ex)
            {
                if (Utils.scriviFileLog)
                    Utils.scriviLog("AssociazioneFileUtil:    errore salvataggio associazioni" + ex.Message + " - " + ex.StackTrace);
                return false;
            }

        }

        public static String getEseguibile(string estensione)
        {
            if (associazioni == null || associazioni.Count == 0)
                return "";

            string eseguibile = "";

            // The lookup uses the dictionary's default comparer, which is case-sensitive. Entries
            // loaded from the file have lowercase keys, so "PDF" misses where "pdf" matches.
            if(!associazioni.TryGetValue(estensione, out eseguibile))
                return "";            

            return eseguibile;
        }


    }
}
