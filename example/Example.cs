using System;
using System.Configuration;
using System.IO;

namespace WelleVik
{
    /// <summary>
    /// Starts one of the library's PDF jobs as its caller does: the paths come from the arguments
    /// and the image settings from App.config.
    /// </summary>
    public class Example
    {
        public static int Main(string[] args)
        {
            bool bGdl = args.Length == 8 && args[0] == "gdl";
            bool bCallCenter = args.Length == 7 && args[0] == "callcenter";
            if (!bGdl && !bCallCenter)
            {
                Console.Error.WriteLine("usage: Example.exe gdl ORIGINAL DOCUMENTS CLIENT SUPPLIER CASE TYPE NAME");
                Console.Error.WriteLine("       Example.exe callcenter ORIGINAL DOCUMENTS REPORT TYPE NAME MASK");
                return 1;
            }

            // The library joins its roots and segments by plain concatenation, and Mono maps the
            // "\\" it joins with only in absolute paths.
            SOLTALIO_PDF_Generator_CLS.OriginalPath = Path.GetFullPath(args[1]).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
            SOLTALIO_PDF_Generator_CLS.DocumentsPath = Path.GetFullPath(args[2]).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
            SOLTALIO_PDF_Generator_CLS.oXCoordinate = ConfigurationManager.AppSettings["PDFImgXCoordinate"];
            SOLTALIO_PDF_Generator_CLS.oWidthPicMinus = ConfigurationManager.AppSettings["PDFImgWidthPicMinus"];
            SOLTALIO_PDF_Generator_CLS.oHeightPicMinus = ConfigurationManager.AppSettings["PDFImgHeightPicMinus"];

            if (bGdl)
            {
                SOLTALIO_PDF_Generator_CLS.GDLGeneratePDF(args[3], args[4], args[5], args[6], args[7]);
            }
            else
            {
                SOLTALIO_PDF_Generator_CLS.GDLCallCenterPDF(args[3], args[4], args[5], args[6]);
            }
            return 0;
        }
    }
}
