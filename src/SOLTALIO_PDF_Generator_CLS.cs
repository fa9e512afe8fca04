/*
 * Turns a job folder of scanned images and PDFs into one merged PDF. Each call builds the folder
 * path from the static OriginalPath and DocumentsPath roots plus caller segments, which
 * CheckPathSegment vets first. Matching JPG, TIFF and PNG files become intermediate PDFs with one
 * image per A4 page, written into the job folder. Every matching PDF there, intermediates
 * included, is then merged into one file under the documents root, and the intermediates are
 * deleted. The roots and the four layout strings are process-wide statics and must be set before
 * GDLGeneratePDF or GDLCallCenterPDF runs.
 */
using System;
using System.IO;
using System.Text;
using iTextSharp.text.pdf;
using iTextSharp.text;  

namespace WelleVik
{
    public class SOLTALIO_PDF_Generator_CLS
    {
        public string TaskId = "";
        public string WorkingDir = "";
        public string SOLTALIO_id_taken = "";

        /// <summary>
        /// CheckDirStructure creates any of these folders that are missing; the static generators
        /// set only PDFFinalizedPath and PDFJobsPath on the instance they create.
        /// </summary>
        public string LogFilePath = "";
        public string PDFFinalizedPath = "";
        public string PDFErrorPath = "";
        public string PDFJobsPath = "";
        public string PDFWorkingPath = "";

        public string VDO3GDL = "";
        public string PDFLogsPath = "";
        public string VDO3ThreadTimeout = "";

        /// <summary>
        /// Roots shared by every call; segments are appended with no separator added, so each root
        /// must already end with one.
        /// </summary>
        private static string m_strOriginalPath;
        private static string m_strDocumentsPath;

        /// <summary>
        /// Layout margins kept as text and parsed with Convert.ToInt32 for every image placed: a
        /// null value reads as 0 and non-numeric text throws FormatException.
        /// </summary>
        private static string m_strPDFImgXCoordinate;
        private static string m_strPDFImgYCoordFromBottom;
        private static string m_strPDFImgWidthPicMinus;
        private static string m_strPDFImgHeightPicMinus;

        /// <summary>
        /// Jobs root: GDLGeneratePDF and GDLCallCenterPDF look for source images and PDFs beneath
        /// this path.
        /// </summary>
        public static string OriginalPath
        {
            get
            {
                return m_strOriginalPath;
            }
            set
            {
                m_strOriginalPath = value;
            }
        }

        /// <summary>
        /// Output root: the merged PDF is written beneath this path.
        /// </summary>
        public static string DocumentsPath
        {
            get
            {
                return m_strDocumentsPath;
            }
            set
            {
                m_strDocumentsPath = value;
            }
        }

        public static string oXCoordinate
        {
            get
            {
                return SOLTALIO_PDF_Generator_CLS.m_strPDFImgXCoordinate;
            }
            set
            {
                SOLTALIO_PDF_Generator_CLS.m_strPDFImgXCoordinate = value;
            }
        }

        public static string oYCoordFromBottom
        {
            get
            {
                return SOLTALIO_PDF_Generator_CLS.m_strPDFImgYCoordFromBottom;
            }
            set
            {
                SOLTALIO_PDF_Generator_CLS.m_strPDFImgYCoordFromBottom = value;
            }
        }

        public static string oWidthPicMinus
        {
            get
            {
                return SOLTALIO_PDF_Generator_CLS.m_strPDFImgWidthPicMinus;
            }
            set
            {
                SOLTALIO_PDF_Generator_CLS.m_strPDFImgWidthPicMinus = value;
            }
        }

        public static string oHeightPicMinus
        {
            get
            {
                return SOLTALIO_PDF_Generator_CLS.m_strPDFImgHeightPicMinus;
            }
            set
            {
                SOLTALIO_PDF_Generator_CLS.m_strPDFImgHeightPicMinus = value;
            }
        }
        /// <summary>
        /// InitializeComponent has an empty body, so construction leaves every instance field at
        /// its empty-string default.
        /// </summary>
        public SOLTALIO_PDF_Generator_CLS()
        {
            InitializeComponent();
        }
        /// <summary>
        /// Opens a document sized like the PDF's first page (rotation applied), then creates or
        /// truncates image.jpg in the process's current directory and closes it.
        /// </summary>
        private static void PDFThumbNail(string filepath)
        {
            iTextSharp.text.pdf.PdfReader reader = new iTextSharp.text.pdf.PdfReader(filepath);
            iTextSharp.text.Document document = new iTextSharp.text.Document(reader.GetPageSizeWithRotation(1));
            document.Open(); 
            using (FileStream outFile = new FileStream("image.jpg", FileMode.Create))
            {
                outFile.Close(); 
            }
        }
        /// <summary>
        /// Writes each page of the PDF to its own file beside the source; "scan.pdf" with 3 pages
        /// yields scan_1.pdf, scan_2.pdf and scan_3.pdf.
        /// </summary>
        private static void PDFSplit(string filepath)
        {
            iTextSharp.text.pdf.PdfReader reader = null;
            int pageNo = 1;
            int totalfile = 0;
            
            reader = new iTextSharp.text.pdf.PdfReader(filepath);
            reader.RemoveUnusedObjects();
            totalfile = reader.NumberOfPages;
            
            string ext = System.IO.Path.GetExtension(filepath);

            for (int splfile = 1; splfile <= totalfile; splfile++)
            {
                iTextSharp.text.pdf.PdfReader reader1 = new iTextSharp.text.pdf.PdfReader(filepath);
                // The new name replaces the file-name part of the full path, stripping ".pdf" and
                // appending "_" plus the 1-based page number and the original extension.
                string newfile = filepath.Replace(System.IO.Path.GetFileName(filepath), System.IO.Path.GetFileName(filepath).Replace(".pdf", "") + "_" + splfile + ext);
                reader1.RemoveUnusedObjects();
                iTextSharp.text.Document document = new iTextSharp.text.Document(reader.GetPageSizeWithRotation(pageNo));
                PdfCopy writer = new PdfCopy(document, new FileStream(newfile, FileMode.Create));
                
                document.Open();
                // Runs once per outer pass, so pageNo advances in step with splfile and each
                // output file holds exactly one page.
                for (int i = 1; i <= 1; i++)
                {
                    PdfImportedPage page = writer.GetImportedPage(reader1, pageNo);
                    writer.SetFullCompression();
                    writer.AddPage(page);
                    pageNo++;
                }
                document.Close();
                writer.Close();
                reader1.Close();
                reader.Close();
            }
        }
        /// <summary>
        /// Places each image on its own A4 page in the order of sourceFiles, shrinking it to fit
        /// the area left after oWidthPicMinus and oHeightPicMinus.
        /// </summary>
        private static void PDFAddImages(string destinationFile, string[] sourceFiles)
        {
            // Removes every "*", so a wildcard mask passed in as part of the file name still
            // produces a valid file name.
            destinationFile = destinationFile.Replace("*","");


            int xCor = 0;
            Document oDocSplit = new Document(PageSize.A4, 15f, 15f, 15f, 15f);
            try
            {
                PdfWriter.GetInstance(oDocSplit, new FileStream(destinationFile, FileMode.Create));
                oDocSplit.Open();
                int index = 0;
                string filename = null;
                while (index < sourceFiles.Length)
                {
                    filename = sourceFiles[index];
                    iTextSharp.text.Image image = iTextSharp.text.Image.GetInstance(filename);
                    image.CompressionLevel = 10;

                    double dWidthPic = image.Width;
                    double dHeightPic = image.Height;
                    double dPicRatio = dWidthPic / dHeightPic;

                    // With oWidthPicMinus "35" and oHeightPicMinus "42" the usable area is 560 by
                    // 800 points, a ratio of 0.7.
                    double dWidthA4 = (PageSize.A4.Width - Convert.ToInt32(SOLTALIO_PDF_Generator_CLS.oWidthPicMinus)); // Default width of a4 = 595.0
                    double dHeightA4 = (PageSize.A4.Height - Convert.ToInt32(SOLTALIO_PDF_Generator_CLS.oHeightPicMinus)); // Default height of a4 = 842.0
                    double dA4Ratio = dWidthA4 / dHeightA4;

                    double dToSetWidth = 0;
                    double dToSetHeight = 0;

                    #region Set Image Adjustment
                    // Images smaller than the area in both directions keep their own size; the
                    // comparison is strict, so an image exactly as wide as the area goes through
                    // the scaling branch.
                    if (dWidthPic < dWidthA4 && dHeightPic < dHeightA4)
                    {
                        dToSetWidth = dWidthPic;
                        dToSetHeight = dHeightPic;
                    }
                    else
                    {
                        // The side that overflows more decides the scale: a 1200x900 image (ratio
                        // 1.33 > 0.7) becomes 560x420, while a 900x1200 image (0.75 > 0.7) also
                        // takes the full width, 560x747.
                        if (dPicRatio > dA4Ratio)
                        {
                            dToSetWidth = dWidthA4;
                            dToSetHeight = dWidthA4 * (dHeightPic / dWidthPic);
                        }
                        else
                        {
                            dToSetWidth = dHeightA4 * (dWidthPic/dHeightPic);
                            dToSetHeight = dHeightA4;
                        }
                    }
                    #endregion 
                    // Centres the image across the usable width, but never left of oXCoordinate: a
                    // 400-wide image gives (560-400)/2 = 80, while a 560-wide image gives 0 and is
                    // moved to oXCoordinate.
                    xCor = (Convert.ToInt32(dWidthA4)- Convert.ToInt32(dToSetWidth))/2;
                    if (xCor < Convert.ToInt32(SOLTALIO_PDF_Generator_CLS.oXCoordinate))
                    {
                        xCor = Convert.ToInt32(SOLTALIO_PDF_Generator_CLS.oXCoordinate);
                    }
                    // iText measures y from the page bottom, so a 420-high image goes at 800-420 =
                    // 380 and its top edge sits oHeightPicMinus points below the page top.
                    image.SetAbsolutePosition(xCor, Convert.ToInt32(dHeightA4 - dToSetHeight));
                    // Setting A4 before NewPage fixes the size of the page about to start; iText
                    // adds no page for NewPage while the current page is still empty, so the first
                    // image does not leave a blank page.
                    oDocSplit.SetPageSize(PageSize.A4);
                    oDocSplit.NewPage();
                    image.ScaleAbsolute(Convert.ToInt32(dToSetWidth), Convert.ToInt32(dToSetHeight));
                    oDocSplit.Add(image);
                    index++;
                }
                oDocSplit.Close();
            }
            catch (DocumentException exc)
            {
                // Only DocumentException is written to standard error before being rethrown; other
                // exceptions, such as an unreadable image, propagate without this message.
                Console.Error.WriteLine(exc.Message);
                throw;
            }
        }
        /// <summary>
        /// Stamps the first file of sourceFiles at the bottom-left corner of page 1 of
        /// destinationFile and writes the result to destinationFile + "00", leaving the original
        /// file unchanged.
        /// </summary>
        private static void PDFAddImages0(string destinationFile, string[] sourceFiles)
        {
            try
            {
                using (FileStream originalPDFs = new FileStream(destinationFile, FileMode.Open, FileAccess.Read, FileShare.Read))
                using (FileStream imageFile = new FileStream(sourceFiles[0], FileMode.Open, FileAccess.Read, FileShare.Read))
                using (FileStream newFile = new FileStream(destinationFile + "00", FileMode.Create, FileAccess.Write, FileShare.None))
                {
                    PdfReader reader = new PdfReader(originalPDFs);
                    PdfStamper stamper = new PdfStamper(reader, newFile);
                    PdfContentByte cb = stamper.GetOverContent(1);
                    iTextSharp.text.Image image = iTextSharp.text.Image.GetInstance(imageFile);
                    image.SetAbsolutePosition(0, 0);
                    cb.AddImage(image);
                    stamper.Close();
                }
            }
            catch (Exception exc)
            {
                // Failures are not rethrown; the message is passed to SOLTALIO_GDL_PDF.AddInfo and
                // execution returns to the caller.
                SOLTALIO_GDL_PDF objGDLPDF = new SOLTALIO_GDL_PDF();
                objGDLPDF.AddInfo("SOLTALIO GDL Error" + exc.Message);
                objGDLPDF = null;
            }
        }
        /// <summary>
        /// Concatenates every page of each PDF in sourceFiles, in array order, into
        /// destinationFile; errors are reported through AddInfo instead of being thrown.
        /// </summary>
        private static void PDFMergeFiles(string destinationFile, string[] sourceFiles)
        {
            try
            {
                int f = 0;
                Document document = null;
                PdfCopy writer = null;
                PdfReader reader;
                while (f < sourceFiles.Length)
                {
                    reader = new PdfReader(sourceFiles[f]);
                    int n = reader.NumberOfPages;

                    // The first source fixes the opening page size and creates the output file;
                    // PdfCopy keeps each later page at its own size.
                    if (f == 0)
                    {
                        document = new Document(reader.GetPageSizeWithRotation(1));
                        writer = new PdfCopy(document, new FileStream(destinationFile, FileMode.Create, FileAccess.Write));
                        document.Open();  
                    }
                    // Pre-incrementing makes page run from 1 to n, matching the 1-based page
                    // numbers of PdfReader.
                    for (int page = 0; page < n; )
                    {
                        ++page;
                        PdfImportedPage ip = writer.GetImportedPage(reader, page);
                        writer.AddPage(ip);
                    }
                    // Form fields are copied only from sources that carry an AcroForm.
                    PrAcroForm form = reader.AcroForm;
                    if (form != null)
                        writer.CopyAcroForm(reader);
                    ++f;
                 
                }
                // With an empty sourceFiles, document is still null here; the
                // NullReferenceException is caught and logged and no output file is created.
                document.Close();
            }
            catch (Exception exc)
            {
                SOLTALIO_GDL_PDF objGDLPDF = new SOLTALIO_GDL_PDF();
                objGDLPDF.AddInfo("SOLTALIO GDL Error" + exc.Message);
                objGDLPDF = null;
            }
        }
        /// <summary>
        /// Creates each missing working folder and the folder that holds the log file.
        /// </summary>
        private void CheckDirStructure()
        {
            if (!System.IO.Directory.Exists(PDFFinalizedPath))
            {
                System.IO.Directory.CreateDirectory(PDFFinalizedPath);
            }
            if (!System.IO.Directory.Exists(PDFErrorPath))
            {
                System.IO.Directory.CreateDirectory(PDFErrorPath);
            }
            if (!System.IO.Directory.Exists(PDFJobsPath))
            {
                System.IO.Directory.CreateDirectory(PDFJobsPath);
            }
            if (!System.IO.Directory.Exists(PDFWorkingPath))
            {
                System.IO.Directory.CreateDirectory(PDFWorkingPath);
            }
            // The log folder is the path with its last segment removed: "C:\logs\run.txt" splits
            // to last item "run.txt", leaving "C:\logs\".
            string[] ary = LogFilePath.Split(Path.DirectorySeparatorChar);
            int last = ary.Length;
            if (!System.IO.Directory.Exists(LogFilePath.Replace(ary[last - 1], "")))
            {
                System.IO.Directory.CreateDirectory(LogFilePath.Replace(ary[last - 1], ""));
            }
        }

        private void InitializeComponent()
        {
        }

        /// <summary>
        /// Rejects a segment that could leave its folder level: ".", "..", or any text with a
        /// directory or volume separator throws ArgumentException; null returns without error.
        /// </summary>
        private static void CheckPathSegment(string segment)
        {
            if (segment == null)
            {
                return;
            }
            if (segment == "." || segment == ".." ||
                segment.IndexOfAny(new char[] { Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar, Path.VolumeSeparatorChar }) >= 0)
            {
                throw new ArgumentException("Invalid path segment: " + segment);
            }
        }
        // Codigo del tema de la generacion de PDFs
        public static void GDLGeneratePDF(string Id_cliente, string id_proveedor,string id_legajo, string tipodoc_ver, string strName)
        {
            try
            {
                // All segments are checked before any path is built; a null segment passes and
                // joins the path as empty text.
                CheckPathSegment(Id_cliente);
                CheckPathSegment(id_proveedor);
                CheckPathSegment(id_legajo);
                CheckPathSegment(tipodoc_ver);
                CheckPathSegment(strName);

                SOLTALIO_PDF_Generator_CLS objPDFGenerate = new SOLTALIO_PDF_Generator_CLS();
                // With DocumentsPath "D:\docs\" and segments "C1", "P2", "L3" the output folder is
                // "D:\docs\C1\P2\L3\".
                objPDFGenerate.PDFFinalizedPath = DocumentsPath + Id_cliente + "\\" + id_proveedor + "\\" + id_legajo + "\\";
                objPDFGenerate.PDFJobsPath = OriginalPath + Id_cliente + "\\" + id_proveedor + "\\" + id_legajo + "\\";

                // tipodoc_ver acts as a file-name prefix, so "FAC" selects every JPG whose name
                // starts with FAC.
                string[] jpgFilePaths = System.IO.Directory.GetFiles(objPDFGenerate.PDFJobsPath, tipodoc_ver + "*.jpg");

                if (jpgFilePaths.Length > 0)
                {
                    // The intermediate name starts with the same prefix, so "FAC_zjpg.pdf" is
                    // matched by the "FAC*.pdf" search below and merged with the other PDFs.
                    PDFAddImages(objPDFGenerate.PDFJobsPath + tipodoc_ver + "_zjpg.pdf", jpgFilePaths);
                }

                string[] tiffFilePaths = System.IO.Directory.GetFiles(objPDFGenerate.PDFJobsPath, tipodoc_ver + "*.tiff");

                if (tiffFilePaths.Length > 0)
                {
                    PDFAddImages(objPDFGenerate.PDFJobsPath + tipodoc_ver + "_ztif.pdf", tiffFilePaths);
                }
                string[] pngFilePaths = System.IO.Directory.GetFiles(objPDFGenerate.PDFJobsPath, tipodoc_ver + "*.png");

                if (pngFilePaths.Length > 0)
                {
                    PDFAddImages(objPDFGenerate.PDFJobsPath + tipodoc_ver + "_zpng.pdf", pngFilePaths);
                }


                // This search must follow the image conversions so their intermediate PDFs are
                // included; the merged file goes to the output folder, not the jobs folder, so it
                // is not picked up here.
                string[] pdfFilePaths = System.IO.Directory.GetFiles(objPDFGenerate.PDFJobsPath, tipodoc_ver + "*.pdf");
                PDFMergeFiles(objPDFGenerate.PDFFinalizedPath + tipodoc_ver + "_" + strName +".pdf", pdfFilePaths);
                pdfFilePaths = null;

                // Each intermediate is deleted separately after the merge; File.Delete does not
                // throw for a missing file, and any other failure is ignored so cleanup continues.
                try
                {
                    System.IO.File.Delete(objPDFGenerate.PDFJobsPath + tipodoc_ver + "_zpng.pdf");
                }
                catch 
                {
                }
                try
                {
                    System.IO.File.Delete(objPDFGenerate.PDFJobsPath + tipodoc_ver + "_zjpg.pdf");
                }
                catch
                {
                }
                try
                {
                    System.IO.File.Delete(objPDFGenerate.PDFJobsPath + tipodoc_ver + "_ztif.pdf");
                }
                catch
                {
                }
                objPDFGenerate = null;
            }
            catch
            {
                // Exceptions from path checks, a missing jobs folder or image conversion reach the
                // caller, and any intermediates already written stay on disk; merge errors do not
                // arrive here because PDFMergeFiles reports them itself.
                throw;
            }
        }
        
        //CALL CENTER
        public static void GDLCallCenterPDF(string Id_informe, string tipodoc, string strName, string strMask)
        {
            try
            {
                // strMask is vetted like the other segments, so it may hold wildcards but no
                // separators.
                CheckPathSegment(Id_informe);
                CheckPathSegment(tipodoc);
                CheckPathSegment(strName);
                CheckPathSegment(strMask);

                SOLTALIO_PDF_Generator_CLS objPDFGenerate = new SOLTALIO_PDF_Generator_CLS();
                objPDFGenerate.PDFFinalizedPath = DocumentsPath + Id_informe + "\\" + tipodoc + "\\";
                // With DocumentsPath "D:\docs\", Id_informe "R7" and tipodoc "T1" the output
                // folder is "D:\docs\R7\T1\".
                objPDFGenerate.PDFJobsPath = OriginalPath + Id_informe + "\\" + tipodoc + "\\";

                // Where the intermediate files of a mask other than "*" get their type marker.
                int iMarker = Math.Max(strMask.IndexOf('*'), 0);
                // The mask forms the whole name pattern, so "INF*" searches for "INF*.jpg" and "*"
                // for every JPG in the folder.
                string[] jpgFilePaths = System.IO.Directory.GetFiles(objPDFGenerate.PDFJobsPath, strMask + ".jpg");

                if (jpgFilePaths.Length > 0)
                {
                    // With the "*" mask the intermediate name carries no mask. With any other mask
                    // "_zjpg" goes before its first "*", or first when it has none, so runs with
                    // different masks do not overwrite each other's files and a mask with a "*"
                    // still matches the name once PDFAddImages removes the "*".
                    if (strMask == "*")
                    {
                        PDFAddImages(objPDFGenerate.PDFJobsPath + "_zjpg.pdf", jpgFilePaths);
                    }
                    else
                    {
                        // With mask "INF*", iMarker is 3, giving "INF_zjpg*.pdf", which
                        // PDFAddImages saves as "INF_zjpg.pdf"; mask "ABC" gives iMarker 0 and
                        // "_zjpgABC.pdf".
                        PDFAddImages(objPDFGenerate.PDFJobsPath + strMask.Insert(iMarker, "_zjpg") + ".pdf", jpgFilePaths);
                    }
                }

                string[] tiffFilePaths = System.IO.Directory.GetFiles(objPDFGenerate.PDFJobsPath, strMask + ".tiff");

                if (tiffFilePaths.Length > 0)
                {
                    if (strMask == "*")
                    {
                        PDFAddImages(objPDFGenerate.PDFJobsPath + "_ztif.pdf", tiffFilePaths);
                    }
                    else
                    {
                        PDFAddImages(objPDFGenerate.PDFJobsPath + strMask.Insert(iMarker, "_ztif") + ".pdf", tiffFilePaths);
                    }
                   
                    
                }
                string[] pngFilePaths = System.IO.Directory.GetFiles(objPDFGenerate.PDFJobsPath, strMask + ".png");

                if (pngFilePaths.Length > 0)
                {
                    if (strMask == "*")
                    {
                        PDFAddImages(objPDFGenerate.PDFJobsPath + "_zpng.pdf", pngFilePaths);
                    }
                    else
                    {
                        PDFAddImages(objPDFGenerate.PDFJobsPath + strMask.Insert(iMarker, "_zpng") + ".pdf", pngFilePaths);
                    }
                }


                // The same mask selects the PDFs to merge, and it includes the intermediate files
                // just written whenever the mask holds a "*".
                string[] pdfFilePaths = System.IO.Directory.GetFiles(objPDFGenerate.PDFJobsPath, strMask + ".pdf");
                // The merged file is named after strName alone, so two calls with the same strName
                // and folder overwrite each other's output.
                PDFMergeFiles(objPDFGenerate.PDFFinalizedPath + strName + ".pdf", pdfFilePaths);
                pdfFilePaths = null;

                try
                {
                    // Deletes by pattern rather than by exact name: "*_zpng*.pdf" matches this
                    // run's file and any other PDF in the folder carrying the marker, including
                    // those from other masks.
                    foreach (string tempFile in System.IO.Directory.GetFiles(objPDFGenerate.PDFJobsPath, "*_zpng*.pdf"))
                    {
                        System.IO.File.Delete(tempFile);
                    }
                }
                catch
                {
                }
                try
                {
                    foreach (string tempFile in System.IO.Directory.GetFiles(objPDFGenerate.PDFJobsPath, "*_zjpg*.pdf"))
                    {
                        System.IO.File.Delete(tempFile);
                    }
                }
                catch
                {
                }
                try
                {
                    foreach (string tempFile in System.IO.Directory.GetFiles(objPDFGenerate.PDFJobsPath, "*_ztif*.pdf"))
                    {
                        System.IO.File.Delete(tempFile);
                    }
                }
                catch
                {
                }
                objPDFGenerate = null;
            }
            catch
            {
                // Exceptions from path checks, a missing jobs folder or image conversion reach the
                // caller, and any intermediates already written are left in the folder.
                throw;
            }
        }
    }
}
