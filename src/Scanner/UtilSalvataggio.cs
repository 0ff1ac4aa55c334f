/*
 * Turns scanned pages into output files and uploads them. SalvataggioDoc reads the request
 * parameters and picks the format and quality. It splits the page list into documents using the
 * page counts set earlier, names each file from a protocol or from the filename plus an index,
 * writes it as TIFF, PDF or PDF/A, and passes the written paths to one of three upload routines.
 * Pages arrive as file paths (policy "disk") or as in-memory images; for PDF/A, paths are loaded
 * into images first. Page counts and protocols must be set before SalvataggioDoc runs. Upload
 * failures are logged and rethrown as exceptions carrying a user-facing message.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Drawing;
using System.Drawing.Imaging;
using System.Linq;
using System.Net;
using System.Text;
using Griffin.Net.Protocols.Http.Messages;
using PdfSharp.Pdf;
using PdfSharp.Drawing;
using PdfSharp.UniversalAccessibility;
using BitMiracle.LibTiff.Classic;


namespace UrbiUpComponent.Scanner
    {
    /// <summary>
    /// Keeps state for one acquisition: the output folder, the incoming request parameters, and the
    /// per-document page counts and protocols. These last two must be filled through
    /// SettaDimensioniDocumenti, AddPaginaCompleteList and ModificaProtocollo before
    /// SalvataggioDoc, which reads them to split and name the documents.
    /// </summary>
    class UtilSalvataggio
        {
        /// <summary>
        /// Every output file, temporary JPEG and path check is rooted here, with a hard-coded
        /// backslash separator; CancellaFileTemporanei removes this whole folder.
        /// </summary>
        private String cartellaImmaginiCorrente;
        /// <summary>
        /// Read by key in SalvataggioDoc, inviaScansioneToDocumentale and
        /// inviaScansioneOldZscanner; each lookup takes .Value directly, so the keys those methods
        /// read must be present.
        /// </summary>
        private ParameterCollection parametriHttpIn;        
        /// <summary>
        /// Relative name, so it resolves against the process working directory; read only when the
        /// interface was not shown and the request leaves mime or quality empty.
        /// </summary>
        private const string fileConfigurazioneScanner = "configScanner.ini";
        // Pagine di ciascun documento (documenti misti) e protocolli che danno il nome ai documenti
        private List<int> dimensioniDocumenti = new List<int>();
        /// <summary>
        /// Entry d names document d in SalvataggioDoc; extra entries are ignored and missing ones
        /// become an empty name.
        /// </summary>
        private List<String> protocolli = new List<String>();

        /// <summary>
        /// Nothing is validated here: the folder string is used as given as a prefix for every path
        /// built later.
        /// </summary>
        public UtilSalvataggio(String cartellaImmaginiCorrente, ParameterCollection parametriHttpIn)
        {
            CartellaImmaginiCorrente = cartellaImmaginiCorrente;
            this.parametriHttpIn = parametriHttpIn;
        }

        public String CartellaImmaginiCorrente
        {
            get { return cartellaImmaginiCorrente; }
            set { cartellaImmaginiCorrente = value; }
        }

        /// <summary>
        /// Numero di pagine di ciascun documento, nell'ordine: "3|2" sono tre pagine e poi due.
        /// </summary>
        public void SettaDimensioniDocumenti(string[] lunghezzeDoc)
        {
            // Replaces any earlier list instead of appending. Example: {"3", " 2"} becomes [3, 2].
            // A non-numeric entry makes int.Parse throw FormatException. Zero or negative counts
            // are kept here but skipped when the pages are split.
            dimensioniDocumenti = lunghezzeDoc.Select(l => int.Parse(l.Trim())).ToList();
        }

        /// <summary>
        /// Registra il protocollo del documento successivo.
        /// </summary>
        public void AddPaginaCompleteList(String protocollo)
        {
            // Each call appends, so the n-th call names the n-th document in upload order.
            protocolli.Add(protocollo);
        }

        /// <summary>
        /// Imposta il protocollo del documento corrente (l'ultimo registrato).
        /// </summary>
        public void ModificaProtocollo(String protocollo)
        {
            // With no protocol registered yet, the value becomes the first entry, so the first
            // document still gets a name.
            if (protocolli.Count == 0)
            {
                protocolli.Add(protocollo);
            }
            else
            {
                // Overwrites only the last entry; earlier documents keep their protocols.
                protocolli[protocolli.Count - 1] = protocollo;
            }
        }

        /// <summary>
        /// Divide le pagine in documenti secondo le dimensioni impostate; le pagine che avanzano
        /// (o tutte, senza dimensioni) formano l'ultimo documento.
        /// </summary>
        private List<List<T>> dividiInDocumenti<T>(List<T> pagine)
        {
            // Worked example with counts [3, 2]: 6 pages give [0..2], [3..4], [5]; 4 pages give
            // [0..2], [3]; no counts give one document with every page. GetRange returns new
            // lists, so the caller's page list is left as it was.
            List<List<T>> documenti = new List<List<T>>();
            int inizio = 0;
            // Non-positive counts are filtered out; otherwise a 0 would produce an empty document
            // with its own file.
            foreach (int lunghezza in dimensioniDocumenti.Where(l => l > 0))
            {
                // Once all pages are used, any remaining counts produce no documents.
                if (inizio >= pagine.Count)
                {
                    break;
                }
                // Caps the last counted document at the pages left, so more declared pages than
                // scanned never throws in GetRange.
                int numero = Math.Min(lunghezza, pagine.Count - inizio);
                documenti.Add(pagine.GetRange(inizio, numero));
                inizio += numero;
            }
            // Leftover pages become one extra document. The Count == 0 test guarantees at least
            // one list, even an empty one when there are no pages.
            if (inizio < pagine.Count || documenti.Count == 0)
            {
                documenti.Add(pagine.GetRange(inizio, pagine.Count - inizio));
            }
            return documenti;
        }
        
        

        /// <summary>
        /// Parameters: memoryPolicy "disk" selects the path lists, and any other value selects the
        /// image lists. The three list-of-lists arguments and listaProto belong to the caller and
        /// get new entries appended. qualitaIn and formatoIn are used only when view_interface is
        /// "S". The order is: resolve the settings, split, name, write, upload, and, under disk
        /// policy, delete the source pages.
        /// </summary>
        public void SalvataggioDoc(String memoryPolicy, List<List<String>> listaListePathImg, List<String> listaPathImg, List<List<Image>> listaListeImg, List<Image> listaImmagini, List<String> listaProto, String qualitaIn, String formatoIn)
        {
            try
            {
                Console.WriteLine("parametri: " + parametriHttpIn);
                // Required request keys: filename, mime, quality, creation_mode,
                // classe_documentale and view_interface. The value of classe_documentale is the
                // document type passed to the uploads.
                String filename = parametriHttpIn.Get("filename").Value;
                String mime = parametriHttpIn.Get("mime").Value;
                String quality = parametriHttpIn.Get("quality").Value;
                String creationMode = parametriHttpIn.Get("creation_mode").Value;

                String tipoDocumento = parametriHttpIn.Get("classe_documentale").Value;

                // When the interface was shown, the user's format and quality replace the request
                // values entirely, even when they are empty.
                if (parametriHttpIn.Get("view_interface").Value.Equals("S"))
                {
                    mime = formatoIn;
                    quality = qualitaIn;
                }
                else
                {
                    //carico dal file opzioni
                    OpzioniScannerContainer opzCont = new OpzioniScannerContainer();
                    // Without the interface, request values take precedence; the configuration
                    // file only fills values the request left empty.
                    opzCont.caricaOpzioniScanner(fileConfigurazioneScanner);

                    Console.WriteLine("mime da parametro: " + mime);
                    Console.WriteLine("quality da parametro: " + quality);
                    Console.WriteLine("mime da opzioni caricate: " + opzCont.Formato);
                    Console.WriteLine("quality da opzioni caricate: " + opzCont.Qualita);

                    // If both the request and the configuration leave mime empty, it stays empty,
                    // none of the format branches below matches, and no file is written.
                    if (mime.Equals(""))
                    {
                        if (!opzCont.Formato.Equals(""))
                        {
                            mime = opzCont.Formato;
                        }
                    }

                    // quality is later parsed with Convert.ToInt64 in the TIFF and PDF branches,
                    // so an empty or non-numeric value throws FormatException there; the PDF/A
                    // branch never reads it.
                    if (quality.Equals(""))
                    {
                        if (!opzCont.Qualita.Equals(""))
                        {
                            quality = opzCont.Qualita;
                        }
                    }
                }

                // Collects the written output paths in document order; this list, not the page
                // lists, is what gets uploaded.
                List<String> pathFinaleImmagini = new List<String>();

                //aggiungo lista immagini corrente alla lista di liste o di nomi
                if (memoryPolicy.Equals("disk"))
                {
                    // Documents are appended to whatever the caller's list already holds, and the
                    // loops below write every entry in it.
                    listaListePathImg.AddRange(dividiInDocumenti(listaPathImg));
                }
                else
                {
                    listaListeImg.AddRange(dividiInDocumenti(listaImmagini));
                }
                // Ogni documento prende il nome dal protocollo registrato per lui, se c'è
                if (protocolli.Count > 0)
                {
                    // Example: protocols ["A","B"] with three documents append "A", "B", "" to
                    // listaProto. An empty entry makes that document fall back to the
                    // filename-and-index name.
                    int numeroDocumenti = memoryPolicy.Equals("disk") ? listaListePathImg.Count : listaListeImg.Count;
                    for (int d = 0; d < numeroDocumenti; d++)
                    {
                        listaProto.Add(d < protocolli.Count ? protocolli[d] : "");
                    }
                }

                // Each document below overwrites this value with its own name before use.
                String pathImmInUscita = CartellaImmaginiCorrente + "\\" + filename;

                // "tiff" and "pdf" match in any case, while "pdfa" must match exactly. The
                // extension reuses mime as given, so "TIFF" produces ".TIFF" files.
                if ((string.Equals(mime, "tiff", StringComparison.OrdinalIgnoreCase)))
                {
                    //salva TIFF
                    if (memoryPolicy.Equals("disk"))
                    {
                        // k is both the index into listaProto and the numeric suffix. Example:
                        // filename "scan", no protocol, k = 1 gives "<folder>\scan_1.tiff".
                        int k = 0;
                        foreach (List<String> pathDocumento in listaListePathImg)
                        {
                            //nel caso di proto a runtime non importa del mismatch
                            if (listaProto.Count > 0 && !listaProto.ElementAt(k).Equals(""))
                            {
                                pathImmInUscita = CartellaImmaginiCorrente + "\\" + listaProto.ElementAt(k) + "." + mime;
                            }
                            else
                            {
                                pathImmInUscita = CartellaImmaginiCorrente + "\\" + filename + "_" + k + "." + mime;
                            }
                            // Rejects a protocol or filename that resolves outside the folder,
                            // such as one containing "..\", before anything is written.
                            verificaPercorsoInCartella(pathImmInUscita);
                            // Pages come from disk paths here; under Mono this writer hands off to
                            // LibTiff, which ignores the quality value.
                            SaveAsTiffDisk(pathDocumento, pathImmInUscita, Convert.ToInt64(quality));
                            pathFinaleImmagini.Add(pathImmInUscita);
                            k += 1;
                        }
                    }
                    else
                    {

                        // In-memory pages: the Image objects are passed straight to the GDI+
                        // multi-frame TIFF encoder.
                        int k = 0;
                        foreach (List<Image> immaginiDocumento in listaListeImg)
                        {
                            //nel caso di proto a runtime non importa del mismatch
                            if (listaProto.Count > 0 && !(listaProto.ElementAt(k)).Equals(""))
                            {
                                pathImmInUscita = CartellaImmaginiCorrente + "\\" + listaProto.ElementAt(k) + "." + mime;
                            }
                            else
                            {
                                pathImmInUscita = CartellaImmaginiCorrente + "\\" + filename + "_" + k + "." + mime;
                            }

                            verificaPercorsoInCartella(pathImmInUscita);
                            SaveAsTiff(immaginiDocumento, pathImmInUscita, Convert.ToInt64(quality));
                            pathFinaleImmagini.Add(pathImmInUscita);
                            k += 1;
                        }
                    }


                }
                else if ((string.Equals(mime, "pdf", StringComparison.OrdinalIgnoreCase)))
                    {

                    //salva PDF
                    if (memoryPolicy.Equals("disk"))
                    {
                        // Disk-path PDF: each page file is loaded, re-encoded as JPEG at the given
                        // quality and drawn on its own page.
                        int k = 0;
                        foreach (List<String> pathDocumento in listaListePathImg)
                        {
                            //nel caso di proto a runtime non importa del mismatch
                            if (listaProto.Count > 0 && !listaProto.ElementAt(k).Equals(""))
                            {
                                pathImmInUscita = CartellaImmaginiCorrente + "\\" + listaProto.ElementAt(k) + "." + mime;
                            }
                            else
                            {
                                pathImmInUscita = CartellaImmaginiCorrente + "\\" + filename + "_" + k + "." + mime;
                            }

                            verificaPercorsoInCartella(pathImmInUscita);
                            SaveAsPdfDisk(pathDocumento, pathImmInUscita, Convert.ToInt64(quality));
                            pathFinaleImmagini.Add(pathImmInUscita);
                            k += 1;
                        }
                    }
                    else
                    {

                    // SaveAsPdf disposes every Image it draws, so these in-memory pages cannot be
                    // reused after this loop.
                    int k = 0;
                    foreach (List<Image> immaginiDocumento in listaListeImg)
                    {
                        if (listaProto.Count > 0 && !listaProto.ElementAt(k).Equals(""))
                        {
                            pathImmInUscita = CartellaImmaginiCorrente + "\\" + listaProto.ElementAt(k) + "." + mime;
                        }
                        else
                        {
                            pathImmInUscita = CartellaImmaginiCorrente + "\\" + filename + "_" + k + "." + mime;
                        }
                        

                        verificaPercorsoInCartella(pathImmInUscita);
                        SaveAsPdf(immaginiDocumento, pathImmInUscita, Convert.ToInt64(quality));
                        pathFinaleImmagini.Add(pathImmInUscita);
                        k += 1;
                        }
                    }


                    }
                else if (mime.Equals("pdfa"))
                {
                    //salva PDFA
                    if (memoryPolicy.Equals("disk"))
                    {
                        foreach (List<String> pathDocumento in listaListePathImg)
                        {
                            // Loads each page file into an Image and appends it to listaListeImg,
                            // so the loop below writes disk documents too. Any in-memory lists
                            // already in listaListeImg are written as well. SaveAsPdfA disposes
                            // each image, which frees the files for the deletion at the end.
                            listaListeImg.Add(pathDocumento.Select(p => Image.FromFile(Utils.percorsoNativo(p))).ToList());
                        }
                    }
                    // PDF/A takes no quality value; its JPEG encoding uses the encoder's default
                    // settings.
                    int k = 0;
                    foreach (List<Image> immaginiDocumento in listaListeImg)
                    {
                        //nel caso di proto a runtime non importa del mismatch
                        if (listaProto.Count > 0 && !listaProto.ElementAt(k).Equals(""))
                        {
                            pathImmInUscita = CartellaImmaginiCorrente + "\\" + listaProto.ElementAt(k) + "." + mime;
                        }
                        else
                        {
                            pathImmInUscita = CartellaImmaginiCorrente + "\\" + filename + "_" + k + "." + mime;
                        }

                        verificaPercorsoInCartella(pathImmInUscita);
                        // Naming and the folder check follow the same rule as the other formats,
                        // with the extension "pdfa".
                        SaveAsPdfA(immaginiDocumento, pathImmInUscita);
                        pathFinaleImmagini.Add(pathImmInUscita);
                        k += 1;
                    }
                }


                // creation_mode "temp" routes every file through the INSERTTEMP upload together
                // with listaProto. Otherwise exactly one file goes through the single upload, and
                // any other count goes through the multi-document upload.
                if (creationMode.Equals("temp"))
                {
                    inviaScansioneOldZscanner(pathFinaleImmagini, listaProto, tipoDocumento);
                }
                else
                {
                    // Zero files (for example an unmatched mime) also take the multi-document
                    // path, which then uploads nothing and still runs its callback.
                    if (pathFinaleImmagini.Count == 1)
                    {
                        inviaScansioneToDocumentale(pathFinaleImmagini.First(), tipoDocumento);
                    }
                    else
                    {
                        inviaScansioneToDocumentaleMultiDoc(pathFinaleImmagini, tipoDocumento);
                    }
                }


                // Source page files are deleted only after every upload succeeded; any exception
                // skips this, so the pages stay on disk for another attempt.
                if (memoryPolicy.Equals("disk"))
                {
                    //ora che non ci sono piu usi le cancello
                    foreach (List<string> listafiles in listaListePathImg)
                    {
                        foreach (string f in listafiles)
                        {
                            Utils.cancellaFile(f);
                        }
                    }
                }
            }
            catch(Exception ex)
            {                
                // Writes the stack trace to the console and the log, then rethrows to the caller;
                // the deletion of the source pages above does not run.
                Console.WriteLine(ex.StackTrace);
                Utils.scriviLog("Eccezione durante il salvataggio dell'acquisizione: " + ex.Message);
                Utils.scriviLog("Stack trace: " + ex.StackTrace);
                throw ex;
            }
        }

        /// <summary>
        /// GDI+ writes a multi-page TIFF in a fixed order: Save the first frame with MultiFrame,
        /// SaveAdd each later frame with FrameDimensionPage, then SaveAdd with Flush. For 3 pages
        /// that is Save(p0), SaveAdd(p1), SaveAdd(p2), Flush. The images are not disposed here and
        /// stay owned by the caller.
        /// </summary>
        private void SaveAsTiff(List<Image> imgList, String pathSaveImg, long localQuality)
        {
            //prepare parameters
            System.Drawing.Imaging.Encoder encoderSalvataggio = System.Drawing.Imaging.Encoder.SaveFlag;
            System.Drawing.Imaging.Encoder encoderQualita = System.Drawing.Imaging.Encoder.Quality;
            System.Drawing.Imaging.ImageCodecInfo info = GetEncoder(System.Drawing.Imaging.ImageFormat.Tiff);
            System.Drawing.Imaging.EncoderParameters parameters = new System.Drawing.Imaging.EncoderParameters(2);

            // MultiFrame keeps the output file open after the first Save so further frames can be
            // appended.
            parameters.Param[0] =
               new System.Drawing.Imaging.EncoderParameter(encoderSalvataggio, (long)System.Drawing.Imaging.EncoderValue.MultiFrame);
            parameters.Param[1] = new System.Drawing.Imaging.EncoderParameter(encoderQualita, localQuality);

            //lets do it
            Bitmap primaPagina = (Bitmap)imgList.ElementAt(0);
            // The cast requires each page to be a Bitmap. An empty list throws
            // ArgumentOutOfRangeException at ElementAt(0) before any file is created.
            primaPagina.Save(Utils.percorsoNativo(pathSaveImg), info, parameters);

            //change parameters (in the encoderSalvataggio its saveflag now)
            parameters.Param[0] = new
            System.Drawing.Imaging.EncoderParameter(encoderSalvataggio, (long)System.Drawing.Imaging.EncoderValue.FrameDimensionPage);
            // FrameDimensionPage makes each SaveAdd append a new page rather than replace the
            // first.
            parameters.Param[1] = new System.Drawing.Imaging.EncoderParameter(encoderQualita, localQuality);

            for(int j = 1; j < imgList.Count; j++)
            {
                //add the rest of the files
                Bitmap pagina = (Bitmap)imgList.ElementAt(j);
                // Pages are appended through the first page's bitmap, which owns the open encoder
                // stream.
                primaPagina.SaveAdd(pagina, parameters);
            }

            // Flush finalises the multi-frame file; without this call the file stays open and
            // incomplete.
            parameters.Param[0] = new System.Drawing.Imaging.EncoderParameter(encoderSalvataggio, (long)System.Drawing.Imaging.EncoderValue.Flush);

            primaPagina.SaveAdd(parameters);
        }

        /// <summary>
        /// Each image is re-encoded as JPEG at localQuality into a temporary file, loaded back as
        /// an XImage, and drawn over a whole new page. The temporary files are deleted only after
        /// the PDF is saved. Every input Image is disposed.
        /// </summary>
        private void SaveAsPdf(List<Image> imgList, String pathSaveImg, long localQuality)
        {
            System.Drawing.Imaging.ImageCodecInfo jpgInfo = GetEncoder(System.Drawing.Imaging.ImageFormat.Jpeg);
            System.Drawing.Imaging.EncoderParameters parametriJpg = new System.Drawing.Imaging.EncoderParameters(1);
            parametriJpg.Param[0] = new EncoderParameter(System.Drawing.Imaging.Encoder.Quality, localQuality);

            //create an empty list of each individual jpg image
            string[] jpgTemporanei = new string[imgList.Count];//jpgTemporanei size=imgList.Count

            // using disposes the PdfDocument even if a page fails.
            using (PdfDocument document = new PdfDocument())
            {
                int k = 0;

                foreach (Image img in imgList)
                {
                    // add a new page to the document
                    PdfPage page = document.AddPage();

                    // The name depends only on k, so every document reuses immagine_0.jpg,
                    // immagine_1.jpg and so on, overwriting the previous document's files.
                    string filename = CartellaImmaginiCorrente + "\\immagine_" + k + ".jpg";

                    //save jpg within the list
                    img.Save(Utils.percorsoNativo(filename), jpgInfo, parametriJpg);
                    XImage tmp = XImage.FromFile(filename);

                    // get an XGraphics object for drawing
                    XGraphics gfx = XGraphics.FromPdfPage(page);
                    // Drawn at page size, the image is stretched to the page's shape, so its own
                    // aspect ratio is not kept.
                    gfx.DrawImage(tmp, 0, 0, (double)page.Width, (double)page.Height);

                    // Both the source Image and the XImage are released once the page is drawn.
                    img.Dispose();
                    tmp.Dispose();

                    jpgTemporanei[k] = filename;

                    k += 1;
                }

                // Output path is passed unchanged; the JPEG writes above go through
                // Utils.percorsoNativo.
                document.Save(pathSaveImg);
            }

            //after savenig the pdf, delete all the "cache" images named like: immagine_k.jpg
            foreach (string del in jpgTemporanei)
            {
                // Deletion happens only after a successful save; an exception leaves the temporary
                // JPEGs in the folder.
                Utils.cancellaFile(del);
            }
            }

        /// <summary>
        /// PDF/A: ogni immagine, in JPEG, riempie una pagina; le immagini vengono rilasciate.
        /// PDF/A richiede la struttura del documento: le immagini vi entrano come artefatti.
        /// </summary>
        private void SaveAsPdfA(List<Image> imgList, String pathSaveImg)
        {
            using (PdfDocument document = new PdfDocument())
            {
                // Set before any page is added, so the document is built as PDF/A from the start.
                document.SetPdfA();
                UAManager struttura = UAManager.ForDocument(document);
                foreach (Image img in imgList)
                {
                    PdfPage page = document.AddPage();
                    MemoryStream jpg = new MemoryStream();
                    // Encoded with the default JPEG settings, since no EncoderParameters are
                    // passed. The Image is disposed right away because its bytes now live in the
                    // stream.
                    img.Save(jpg, ImageFormat.Jpeg);
                    img.Dispose();
                    // Rewinds the stream, which Save left at its end, so XImage reads the JPEG
                    // from the first byte.
                    jpg.Position = 0;
                    XImage tmp = XImage.FromStream(jpg);
                    XGraphics gfx = XGraphics.FromPdfPage(page);
                    // Marks the drawn image as an artifact in the structure tree; each
                    // BeginArtifact must be closed by the End call that follows.
                    struttura.StructureBuilder.BeginArtifact();
                    gfx.DrawImage(tmp, 0, 0, (double)page.Width, (double)page.Height);
                    struttura.StructureBuilder.End();
                    tmp.Dispose();
                }
                document.Save(pathSaveImg);
            }
        }

        /// <summary>
        /// Disk variant of SaveAsTiff: it follows the same Save, SaveAdd and Flush order, but loads
        /// each page from its path and disposes it as soon as it is appended.
        /// </summary>
        private void SaveAsTiffDisk(List<String> imgList, String pathSaveImg, long localQuality)
        {
            Console.WriteLine("localQuality: " + localQuality);
            // La GDI+ di Mono (libgdiplus) non aggiunge pagine a un TIFF (SaveAdd): lì scrive LibTiff.
            if (Type.GetType("Mono.Runtime") != null)
            {
                // The quality value is not passed on; LibTiff always writes with LZW compression.
                SaveAsTiffLibTiff(imgList, pathSaveImg);
                return;
            }

            //prepare parameters
            System.Drawing.Imaging.Encoder encoderSalvataggio = System.Drawing.Imaging.Encoder.SaveFlag;
            System.Drawing.Imaging.Encoder encoderQualita = System.Drawing.Imaging.Encoder.Quality;
            System.Drawing.Imaging.ImageCodecInfo info = GetEncoder(System.Drawing.Imaging.ImageFormat.Tiff);
            System.Drawing.Imaging.EncoderParameters parameters = new System.Drawing.Imaging.EncoderParameters(2);

            parameters.Param[0] =
               new System.Drawing.Imaging.EncoderParameter(encoderSalvataggio, (long)System.Drawing.Imaging.EncoderValue.MultiFrame);
            parameters.Param[1] = new System.Drawing.Imaging.EncoderParameter(encoderQualita, localQuality);

            //lets do it
            Bitmap primaPagina = (Bitmap)Image.FromFile(Utils.percorsoNativo(imgList.ElementAt(0)));
            // The first page stays loaded because it owns the encoder stream until the Flush
            // below.
            primaPagina.Save(Utils.percorsoNativo(pathSaveImg), info, parameters);

            //change parameters (in the encoderSalvataggio its saveflag now)
            parameters.Param[0] = new
            System.Drawing.Imaging.EncoderParameter(encoderSalvataggio, (long)System.Drawing.Imaging.EncoderValue.FrameDimensionPage);
            parameters.Param[1] = new System.Drawing.Imaging.EncoderParameter(encoderQualita, localQuality);

            for (int j = 1; j < imgList.Count; j++)
            {
                //add the rest of the files
                Bitmap pagina = (Bitmap)Image.FromFile(Utils.percorsoNativo(imgList.ElementAt(j)));
                primaPagina.SaveAdd(pagina, parameters);
                // Disposing right after the append releases the page file, so the caller can
                // delete it later.
                pagina.Dispose();
            }

            parameters.Param[0] = new System.Drawing.Imaging.EncoderParameter(encoderSalvataggio, (long)System.Drawing.Imaging.EncoderValue.Flush);

            primaPagina.SaveAdd(parameters);
            // Disposed only after Flush, which releases the first page file and completes the
            // TIFF.
            primaPagina.Dispose();
        }

        /// <summary>
        /// TIFF multipagina scritto con LibTiff: ogni pagina in RGB a 8 bit, compressione LZW.
        /// </summary>
        private void SaveAsTiffLibTiff(List<String> imgList, String pathSaveImg)
        {
            // Each page is one TIFF directory: its tags are set, its rows written top to bottom,
            // and WriteDirectory closes it. The next round of SetField calls then starts the next
            // page. using closes the file after the last page.
            using (Tiff tiff = Tiff.Open(pathSaveImg, "w"))
            {
                for (int p = 0; p < imgList.Count; p++)
                {
                    using (Bitmap pagina = (Bitmap)Image.FromFile(Utils.percorsoNativo(imgList.ElementAt(p))))
                    {
                        tiff.SetField(TiffTag.IMAGEWIDTH, pagina.Width);
                        tiff.SetField(TiffTag.IMAGELENGTH, pagina.Height);
                        tiff.SetField(TiffTag.SAMPLESPERPIXEL, 3);
                        tiff.SetField(TiffTag.BITSPERSAMPLE, 8);
                        tiff.SetField(TiffTag.PHOTOMETRIC, Photometric.RGB);
                        tiff.SetField(TiffTag.PLANARCONFIG, PlanarConfig.CONTIG);
                        tiff.SetField(TiffTag.COMPRESSION, Compression.LZW);
                        // A single strip holds every row of the page.
                        tiff.SetField(TiffTag.ROWSPERSTRIP, pagina.Height);
                        tiff.SetField(TiffTag.SUBFILETYPE, FileType.PAGE);
                        // PAGENUMBER records the zero-based page index and the total. Example: the
                        // second of 3 pages gets (1, 3).
                        tiff.SetField(TiffTag.PAGENUMBER, p, imgList.Count);
                        // Asking for Format24bppRgb converts any source pixel format to 3 bytes
                        // per pixel, matching the 3 samples of 8 bits declared above.
                        BitmapData dati = pagina.LockBits(new Rectangle(0, 0, pagina.Width, pagina.Height), ImageLockMode.ReadOnly, PixelFormat.Format24bppRgb);
                        // Holds exactly Width*3 bytes. Example: width 101 gives 303 bytes, while
                        // Stride is padded to 304, so the copy below skips the padding byte.
                        byte[] riga = new byte[pagina.Width * 3];
                        for (int y = 0; y < pagina.Height; y++)
                        {
                            // Row y starts at Scan0 + y*Stride; only the pixel bytes are copied,
                            // not the padding.
                            System.Runtime.InteropServices.Marshal.Copy(dati.Scan0 + y * dati.Stride, riga, 0, riga.Length);
                            for (int x = 0; x < riga.Length; x += 3)
                            {
                                // GDI+ tiene i pixel in ordine BGR
                                byte blu = riga[x];
                                // Swaps the first and third byte of each pixel, turning B,G,R into
                                // R,G,B as PHOTOMETRIC RGB expects.
                                riga[x] = riga[x + 2];
                                riga[x + 2] = blu;
                            }
                            tiff.WriteScanline(riga, y);
                        }
                        // Unlocked before the using disposes the bitmap, which also releases the
                        // page file.
                        pagina.UnlockBits(dati);
                        tiff.WriteDirectory();
                    }
                }
            }
        }

        /// <summary>
        /// Disk variant of SaveAsPdf: each page is loaded from its path, written to the same
        /// immagine_k.jpg temporaries, drawn stretched over a whole page, and disposed. The
        /// temporaries are deleted after the save.
        /// </summary>
        private void SaveAsPdfDisk(List<String> imgList, String pathSaveImg, long localQuality)
            {
            Utils.scriviLog("Salvataggio PDF");
            
            System.Drawing.Imaging.ImageCodecInfo jpgInfo = GetEncoder(System.Drawing.Imaging.ImageFormat.Jpeg);
            System.Drawing.Imaging.EncoderParameters parametriJpg = new System.Drawing.Imaging.EncoderParameters(1);
            parametriJpg.Param[0] = new EncoderParameter(System.Drawing.Imaging.Encoder.Quality, localQuality);

            //create an empty list of each individual image
            string[] jpgTemporanei = new string[imgList.Count];//jpgTemporanei size=imgList.Count    

            using (PdfDocument document = new PdfDocument())
            {
                int k = 0;

                foreach (String imgPath in imgList)
                {
                    // Each page file is loaded and disposed within one iteration, so only one page
                    // image is held at a time.
                    Image img = Image.FromFile(Utils.percorsoNativo(imgPath));
                    // add a new page to the document
                    PdfPage page = document.AddPage();

                    string filename = CartellaImmaginiCorrente + "\\immagine_" + k + ".jpg";

                    //save jpg within the list
                    img.Save(Utils.percorsoNativo(filename), jpgInfo, parametriJpg);
                    XImage tmp = XImage.FromFile(filename);

                    // get an XGraphics object for drawing
                    XGraphics gfx = XGraphics.FromPdfPage(page);
                    gfx.DrawImage(tmp, 0, 0, (double)page.Width, (double)page.Height);

                    img.Dispose();
                    tmp.Dispose();

                    jpgTemporanei[k] = filename;

                    k += 1;
                }
                Utils.scriviLog("procedo al salvataggio");
                document.Save(pathSaveImg);
            }

            //after savenig the pdf, delete all the "cache" images named like: immagine_k.jpg
            foreach (string del in jpgTemporanei)
            {
                Utils.cancellaFile(del);
            }
            }

        /// <summary>
        /// GetFullPath resolves ".." segments before the comparison. The trailing backslash forces
        /// a folder boundary: for folder C:\scan, the path C:\scan2\x.pdf fails because "C:\scan\"
        /// is not its prefix. The comparison ignores case. The IOException reaches the catch in
        /// SalvataggioDoc and is rethrown.
        /// </summary>
        private void verificaPercorsoInCartella(String percorso)
        {
            String cartella = Path.GetFullPath(CartellaImmaginiCorrente + "\\");
            String completo = Path.GetFullPath(percorso);
            if (!completo.StartsWith(cartella, StringComparison.OrdinalIgnoreCase))
            {
                throw new IOException("Percorso di salvataggio non valido: " + percorso);
            }
        }

        private ImageCodecInfo GetEncoder(ImageFormat format)
        {
            // Searches the list from ImageCodecInfo.GetImageDecoders for an entry whose FormatID
            // equals the format's Guid; the first match wins and null is returned when there is
            // none.
            foreach (ImageCodecInfo codec in ImageCodecInfo.GetImageDecoders())
            {
                if (codec.FormatID == format.Guid)
                {
                    return codec;
                }
            }
            return null;
        }

        /// <summary>
        /// Builds the INSERT request for one file from the archive and document type of this
        /// request, then hands the upload, the reply check and the callback to invioImmagine.
        /// Exceptions pass through unchanged.
        /// </summary>
        private void inviaScansioneToDocumentale(String pathFileImg, String tipoDocumento)
        {
            try
            {
                FormPrincipale.padeditDocum padeditDocMemorizza = new FormPrincipale.padeditDocum();
                padeditDocMemorizza.login = parametriHttpIn.Get("login").Value;
                padeditDocMemorizza.callback = parametriHttpIn.Get("callback").Value;
                padeditDocMemorizza.host = parametriHttpIn.Get("host").Value;
                padeditDocMemorizza.archivio = parametriHttpIn.Get("archivio").Value;
                
                ParametriInvioAdUrbi pi = new ParametriInvioAdUrbi();
                pi.host = padeditDocMemorizza.host;
                pi.login = padeditDocMemorizza.login;
                // Module, file field name and server function are fixed values shared with the
                // other two upload routines.
                pi.Modulo = "PADSCAN";
                pi.nomeCampoFile = "inputDoc";
                pi.funzione = "../main/xapicore.sto";

                pi.parametriGet = new List<KeyValuePair<string, string>>();
                pi.parametriGet.Add(new KeyValuePair<string, string>("REQUEST_FUNCTION", "UrbiCallGEN"));
                pi.parametriGet.Add(new KeyValuePair<string, string>("DOCORE_CALL", "INSERT"));
                pi.parametriGet.Add(new KeyValuePair<string, string>("DOCORE_archivio", padeditDocMemorizza.archivio));
                pi.parametriGet.Add(new KeyValuePair<string, string>("DOCORE_tipodoc", tipoDocumento));

                invioImmagine(pathFileImg, pi, "scan", padeditDocMemorizza.callback, parametriHttpIn);
            }
            catch(Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Uploads each file in order with INSERT, using login, callback, host and archive from
        /// FormPrincipale.richiestaOriginale rather than parametriHttpIn. It joins the returned
        /// values and runs the callback once at the end. The first failure stops the loop: files
        /// already sent stay sent, later ones are skipped, and no callback runs.
        /// </summary>
        private void inviaScansioneToDocumentaleMultiDoc(List<String> listaPath, String tipoDocumento)
        {
            FinestraAvanzamento finestraavanzamento = new FinestraAvanzamento();
            finestraavanzamento.startThread();
            finestraavanzamento.impostaMassimo(1, "Attendere. Caricamento documenti in corso...");
            
            // Fixed to "scan", so the branch that reads the reply always runs.
            String tipologia = "scan";
            int indiceDocumenti = 0;

            FormPrincipale.padeditDocum padeditDocMemorizza = new FormPrincipale.padeditDocum();
            FormPrincipale.padeditDocum padeditDocRichiesta = new FormPrincipale.padeditDocum();
            
            ParameterCollection paramC = FormPrincipale.richiestaOriginale.QueryString;
            padeditDocRichiesta.login = paramC.Get("login").Value;
            padeditDocRichiesta.callback = paramC.Get("callback").Value;
            padeditDocRichiesta.host = paramC.Get("host").Value;
            padeditDocRichiesta.archivio = paramC.Get("archivio").Value;

            foreach (String fullname in listaPath)
            {
                ParametriInvioAdUrbi pi = new ParametriInvioAdUrbi();
                pi.host = padeditDocRichiesta.host;
                pi.login = padeditDocRichiesta.login;
                pi.Modulo = "PADSCAN";
                pi.nomeCampoFile = "inputDoc";
                pi.funzione = "../main/xapicore.sto";

                pi.parametriGet = new List<KeyValuePair<string, string>>();
                pi.parametriGet.Add(new KeyValuePair<string, string>("REQUEST_FUNCTION", "UrbiCallGEN"));
                pi.parametriGet.Add(new KeyValuePair<string, string>("DOCORE_CALL", "INSERT"));
                pi.parametriGet.Add(new KeyValuePair<string, string>("DOCORE_archivio", padeditDocRichiesta.archivio));
                pi.parametriGet.Add(new KeyValuePair<string, string>("DOCORE_tipodoc", tipoDocumento));

                // A new parameter object per file keeps one file's settings from leaking into the
                // next request.
                pi.file = new FileInfo(fullname);

                HttpWebResponse response = null;
                try
                {
                    response = ConnessioniUrbi.inviaFile(pi);
                    // A null response is skipped without values but still counts toward
                    // indiceDocumenti.
                    if (response != null)
                    {
                        //E' un application/xml... Inizializzo le variabili per recuperare i valori di ritorno 
                        if (response.StatusCode == HttpStatusCode.OK)
                        {
                            Boolean errore = false;
                            String err = "";
                            String errDettagli = "";
                            String message = "";
                            List<String> tagsRitorno = new List<String>();
                            Dictionary<string, List<string>> datiDaRitorno = new Dictionary<string, List<string>>();
                            List<string> attributiRec = new List<string>();
                            attributiRec.Add("testata_out");
                            attributiRec.Add("versione_out");
                            
                            if (tipologia == "scan")
                            {
                                tagsRitorno.Add("error");
                                tagsRitorno.Add("errore");

                                // Returns true with the testata_out and versione_out values in
                                // datiDaRitorno; false means the reply carried an "error" or
                                // "errore" tag, with its text in message.
                                if (ConnessioniUrbi.getTagsFromXMLResponse(response, attributiRec, out datiDaRitorno, out message, tagsRitorno))
                                {
                                    String testata_out = datiDaRitorno["testata_out"].ElementAt(0);
                                    String versione_out = datiDaRitorno["versione_out"].ElementAt(0);

                                    //il padeditdocMemorizza riceve i valori di risposta da utilizzare nel callback
                                    if (indiceDocumenti == 0)
                                    {
                                        padeditDocMemorizza.testata = testata_out;
                                        padeditDocMemorizza.versione = versione_out;
                                    }
                                    else
                                    {
                                        // Joins the values in upload order with "|". Example:
                                        // replies T1/V1 then T2/V2 give testata "T1|T2" and
                                        // versione "V1|V2".
                                        padeditDocMemorizza.testata = padeditDocMemorizza.testata + "|" + testata_out;
                                        padeditDocMemorizza.versione = padeditDocMemorizza.versione + "|" + versione_out;
                                    }
                                }
                                else
                                {
                                    errore = true;
                                    err = message;
                                    errDettagli = tipologia.ToUpper() + ":   Errore funzione chiusura" + tipologia.ToLower() + "/errore riportato nell'XML di risposta. " + message;
                                }
                            }

                            //tutte devono terminare con un errore in uscita
                            if (errore)
                            {
                                if (Utils.scriviFileLog)
                                {
                                    Utils.scriviLog(errDettagli);
                                }
                                finestraavanzamento.stopThread();
                                // Thrown inside the try, so the catch below replaces this message
                                // with the generic "[3]" text unless it mentions 401 or a timeout.
                                throw new Exception(err);
                            }
                        }
                        else
                        {
                            if (Utils.scriviFileLog)
                            {
                                Utils.scriviLog(tipologia.ToUpper() + ":   Errore funzione chiusura" + tipologia.ToLower() + "/elaborazione risposta HTTP. "
                                + response.StatusCode.ToString() + " - " + response.ResponseUri);
                            }

                            finestraavanzamento.stopThread();
                            throw new Exception("Errore nella conferma del caricamento!");
                        }
                    }
                }
                catch (Exception e)
                {
                    //eccezioni tipiche
                    string messaggio;
                    // Maps the exception text to a user message: "401" means bad credentials, any
                    // case of "timeout" means a timeout, and anything else gets the numbered
                    // generic text.
                    if (e.Message.Contains("401"))
                    {
                        messaggio = "Errore nella risposta del server!\r\n\r\nCredenziali di autenticazione errate!";
                    }
                    else if (e.Message.ToUpper().Contains("TIMEOUT"))
                    {
                        messaggio = "Errore nella risposta del server!\r\n\r\nTimeout dell'operazione!";
                    }
                    else
                    {
                        messaggio = "[3] Errore nella risposta del server";
                    }

                    if (Utils.scriviFileLog)
                    {
                        Utils.scriviLog(tipologia.ToUpper() + ":   Errore funzione chiusura" + tipologia.ToLower() + "/elaborazione risposta. " + e.Message + " - " + e.StackTrace);
                    }

                    finestraavanzamento.stopThread();
                    throw new Exception(messaggio);
                }
                finally
                {
                    // Ritorno..
                    if (response != null)
                    {
                        try
                        {
                            // Runs on both success and failure. An error while closing is only
                            // logged, so it never hides the original exception.
                            response.Close();
                        }
                        catch (Exception e)
                        {
                            if (Utils.scriviFileLog)
                            {
                                Utils.scriviLog(tipologia.ToUpper() + ":   Errore funzione chiusura" + tipologia.ToLower() + "/chiusura connessione. " + e.Message + " - " + e.StackTrace);
                            }
                        }
                    }
                }

                indiceDocumenti += 1;
            }

            // Runs once, after every file succeeded, with the joined testata and versione and the
            // callback from the original request.
            FormPrincipale.determinaCallback(tipologia, padeditDocRichiesta.callback, "", padeditDocMemorizza);

            finestraavanzamento.stopThread();
        }

        /// <summary>
        /// Uploads one file and, on a valid reply, runs the callback at once with that file's
        /// testata and versione. Failures are mapped to a user message as in the multi-document
        /// routine, with the "[4]" generic text. The progress window is stopped before every throw
        /// and at the end.
        /// </summary>
        private void invioImmagine(String fullname, ParametriInvioAdUrbi p, String tipologia, String callback, ParameterCollection pc)
        {
            //apro la finestra informativa
            FinestraAvanzamento finestraavanzamento = new FinestraAvanzamento();
            finestraavanzamento.startThread();
            finestraavanzamento.impostaMassimo(1, "Attendere. Caricamento documento in corso...");

            //creo la connessione e carico il file
            p.file = new FileInfo(fullname);
            HttpWebResponse response = null;
            try
            {
                // Setting p.file here is what attaches the file to the prepared request.
                response = ConnessioniUrbi.inviaFile(p);
                if (response != null)
                {
                    if (response.StatusCode == HttpStatusCode.OK)
                    {
                        Boolean errore = false;
                        String err = "";
                        String errDettagli = "";
                        String message = "";
                        List<String> tagsRitorno = new List<String>();
                        Dictionary<string, List<string>> datiDaRitorno = new Dictionary<string, List<string>>();
                        List<string> attributiRec = new List<string>();
                        attributiRec.Add("testata_out");
                        attributiRec.Add("versione_out");

                        if (tipologia == "scan")
                        {
                            tagsRitorno.Add("error");
                            tagsRitorno.Add("errore");

                            if (ConnessioniUrbi.getTagsFromXMLResponse(response, attributiRec, out datiDaRitorno, out message, tagsRitorno))
                            {
                                String testata_out = datiDaRitorno["testata_out"].ElementAt(0);
                                String versione_out = datiDaRitorno["versione_out"].ElementAt(0);

                                FormPrincipale.padeditDocum padeditDocMemorizza = new FormPrincipale.padeditDocum();
                                padeditDocMemorizza.testata = testata_out;
                                padeditDocMemorizza.versione = versione_out;

                                // The callback runs inside the try, so an exception it raises is
                                // also turned into one of the mapped messages.
                                FormPrincipale.determinaCallback(tipologia, callback, "", padeditDocMemorizza);
                            }
                            else
                            {
                                errore = true;
                                err = message;
                                errDettagli = tipologia.ToUpper() + ":   Errore funzione chiusura" + tipologia.ToLower() + "/errore riportato nell'XML di risposta. " + message;
                            }
                        }

                        //tutte devono terminare con un errore in uscita
                        if (errore)
                        {
                            if (Utils.scriviFileLog)
                            {
                                Utils.scriviLog(errDettagli);
                            }
                            finestraavanzamento.stopThread();
                            throw new Exception(err);
                        }
                    }
                    else
                    {
                        if (Utils.scriviFileLog)
                        {
                            Utils.scriviLog(tipologia.ToUpper() + ":   Errore funzione chiusura" + tipologia.ToLower() + "/elaborazione risposta HTTP. "
                                + response.StatusCode.ToString() + " - " + response.ResponseUri);
                        }

                        finestraavanzamento.stopThread();
                        throw new Exception("Errore nella conferma del caricamento!");
                    }
                }
            }
            catch (Exception e)
            {
                //eccezioni tipiche
                string messaggio;
                if (e.Message.Contains("401"))
                {
                    messaggio = "Errore nella risposta del server!\r\n\r\nCredenziali di autenticazione errate!";
                }
                else if (e.Message.ToUpper().Contains("TIMEOUT"))
                {
                    messaggio = "Errore nella risposta del server!\r\n\r\nTimeout dell'operazione!";
                }
                else
                {
                    messaggio = "[4] Errore nella risposta del server";
                }

                if (Utils.scriviFileLog)
                {
                    Utils.scriviLog(tipologia.ToUpper() + ":   Errore funzione chiusura" + tipologia.ToLower() + "/elaborazione risposta. " + e.Message + " - " + e.StackTrace);
                }

                finestraavanzamento.stopThread();
                throw new Exception(messaggio);
            }
            finally
            {
                // Ritorno..
                if (response != null)
                {
                    try
                    {
                        response.Close();
                }
                    catch (Exception e)
                    {
                        if (Utils.scriviFileLog)
                    {
                            Utils.scriviLog(tipologia.ToUpper() + ":   Errore funzione chiusura" + tipologia.ToLower() + "/chiusura connessione. " + e.Message + " - " + e.StackTrace);
                        }
                    }
                }
            }

            // Reached only on success; every error path stops the window before throwing.
            finestraavanzamento.stopThread();
        }

        /// <summary>
        /// Uploads each file with INSERTTEMP using login, callback and host from the original
        /// request. It collects each returned NumDoc and runs one callback with tipologia
        /// "scanOldZScanner" after the last file. With operative_mode "multi_document_cover", every
        /// request also carries the protocol flag and the serial_protocol value.
        /// </summary>
        private void inviaScansioneOldZscanner(List<String> listaPath, List<String> listaProto, String tipoDocumento)
        {
            FinestraAvanzamento finestraavanzamento = new FinestraAvanzamento();
            finestraavanzamento.startThread();
            finestraavanzamento.impostaMassimo(1, "Attendere. Caricamento documenti in corso...");
            
            String tipologia = "scanOldZScanner";
            int indiceDocumenti = 0;
            // Reads operative_mode once; the flag then applies the same way to every file.
            Boolean serialProto = parametriHttpIn.Get("operative_mode").Value.Equals("multi_document_cover");

            FormPrincipale.padeditDocFisi padeditDocMemorizza = new FormPrincipale.padeditDocFisi();
            
            Console.WriteLine("richiestaOriginale: " + FormPrincipale.richiestaOriginale);
            ParameterCollection paramC = FormPrincipale.richiestaOriginale.QueryString;
            padeditDocMemorizza.login = paramC.Get("login").Value;
            padeditDocMemorizza.callback = paramC.Get("callback").Value;
            padeditDocMemorizza.host = paramC.Get("host").Value;

            // Read even when serialProto is false, so the key must exist in every request.
            String serialProtocol = parametriHttpIn.Get("serial_protocol").Value;

            foreach (String fullname in listaPath)
            {
                ParametriInvioAdUrbi pi = new ParametriInvioAdUrbi();
                pi.host = padeditDocMemorizza.host;
                pi.login = padeditDocMemorizza.login;
                pi.Modulo = "PADSCAN";
                pi.nomeCampoFile = "inputDoc";
                pi.funzione = "../main/xapicore.sto";

                pi.parametriGet = new List<KeyValuePair<string, string>>();
                pi.parametriGet.Add(new KeyValuePair<string, string>("REQUEST_FUNCTION", "UrbiCallGEN"));
                // INSERTTEMP takes no archive or document type, unlike the INSERT uploads.
                pi.parametriGet.Add(new KeyValuePair<string, string>("DOCORE_CALL", "INSERTTEMP"));

                //usato nel caso di protocollazione
                if (serialProto)
                {
                    // The same serialProtocol value is sent with every file of the batch.
                    pi.parametriGet.Add(new KeyValuePair<string, string>("DOCORE_ISPROTO", "S"));
                    pi.parametriGet.Add(new KeyValuePair<string, string>("DOCORE_STTHREAD", serialProtocol));
                }

                pi.file = new FileInfo(fullname);

                HttpWebResponse response = null;
                try
                {
                    response = ConnessioniUrbi.inviaFile(pi);
                    if (response != null)
                    {
                        //E' un application/xml... Inizializzo le variabili per recuperare i valori di ritorno 
                        if (response.StatusCode == HttpStatusCode.OK)
                        {
                            Boolean errore = false;
                            String err = "";
                            String errDettagli = "";
                            String message = "";
                            List<String> tagsRitorno = new List<String>();
                            Dictionary<string, List<string>> datiDaRitorno = new Dictionary<string, List<string>>();
                            List<string> attributiRec = new List<string>();
                            attributiRec.Add("NumDoc");
                            
                            if (serialProto)
                            {
                                // STTHREAD is requested from the reply only when protocol flags
                                // were sent.
                                attributiRec.Add("STTHREAD");
                            }

                            if (tipologia.Equals("scanOldZScanner"))
                            {
                                tagsRitorno.Add("error");
                                tagsRitorno.Add("errore");

                                if (ConnessioniUrbi.getTagsFromXMLResponse(response, attributiRec, out datiDaRitorno, out message, tagsRitorno))
                                {
                                    String NumDoc = datiDaRitorno["NumDoc"].ElementAt(0);
                                    
                                    if (serialProto)
                                    {
                                        String STTHREAD = datiDaRitorno["STTHREAD"].ElementAt(0);
                                    }
                                    
                                    //il padeditDocMemorizza riceve i valori di risposta da utilizzare nel callback
                                    if (indiceDocumenti == 0)
                                    {
                                        padeditDocMemorizza.NumDoc = NumDoc;
                                    }
                                    else
                                    {
                                        // Joins the numbers with "§" in upload order. Example:
                                        // replies 12 and 13 give "12§13".
                                        padeditDocMemorizza.NumDoc = padeditDocMemorizza.NumDoc + "§" + NumDoc;
                                    }
                                }
                                else
                                {
                                    errore = true;
                                    err = message;
                                    errDettagli = tipologia.ToUpper() + ":   Errore funzione chiusura" + tipologia.ToLower() + "/errore riportato nell'XML di risposta. " + message;
                                }
                            }
                            
                            //tutte devono terminare con un errore in uscita
                            if (errore)
                            {
                                if (Utils.scriviFileLog)
                                {
                                    Utils.scriviLog(errDettagli);
                                }
                                finestraavanzamento.stopThread();
                                // Caught by the catch below, which replaces the message with the
                                // generic "[5]" text unless it mentions 401 or a timeout.
                                throw new Exception(err);
                            }
                        }
                        else
                        {
                            if (Utils.scriviFileLog)
                            {
                                Utils.scriviLog(tipologia.ToUpper() + ":   Errore funzione chiusura " + tipologia.ToLower() + "/elaborazione risposta HTTP. "
                                + response.StatusCode.ToString() + " - " + response.ResponseUri);
                            }

                            finestraavanzamento.stopThread();
                            throw new Exception("Errore nella conferma del caricamento!");
                        }
                    }
                }
                catch (Exception e)
                {
                    //eccezioni tipiche
                    string messaggio;
                    if (e.Message.Contains("401"))
                    {
                        messaggio = "Errore nella risposta del server!\r\n\r\nCredenziali di autenticazione errate!";
                    }
                    else if (e.Message.ToUpper().Contains("TIMEOUT"))
                    {
                        messaggio = "Errore nella risposta del server!\r\n\r\nTimeout dell'operazione!";
                    }
                    else
                    {
                        messaggio = "[5] Errore nella risposta del server";
                    }

                    if (Utils.scriviFileLog)
                    {
                        Utils.scriviLog(tipologia.ToUpper() + ":   Errore funzione chiusura " + tipologia.ToLower() + "/elaborazione risposta. " + e.Message + " - " + e.StackTrace);
                    }

                    finestraavanzamento.stopThread();
                    throw new Exception(messaggio);
                }
                finally
                {
                    // Ritorno..
                    if (response != null)
                    {
                        try
                        {
                            response.Close();
                        }
                        catch (Exception e)
                        {
                            if (Utils.scriviFileLog)
                            {
                                Utils.scriviLog(tipologia.ToUpper() + ":   Errore funzione chiusura " + tipologia.ToLower() + "/chiusura connessione. " + e.Message + " - " + e.StackTrace);
                            }
                        }
                    }
                }

                indiceDocumenti += 1;
            }

            // The callback comes from the original request and receives the joined NumDoc values;
            // a failure earlier in the loop skips it.
            FormPrincipale.determinaCallback(tipologia, padeditDocMemorizza.callback, "", padeditDocMemorizza);

            finestraavanzamento.stopThread();
        }

        /// <summary>
        /// Deletes the whole folder recursively, including the output files written there, not only
        /// temporary ones. Directory.Delete throws if the folder does not exist.
        /// </summary>
        public void CancellaFileTemporanei()
        {
            Directory.Delete(CartellaImmaginiCorrente, true);
        }

        }
    }
