/*
 * Runs both generator jobs end to end on sample files copied from the data folder beside the test
 * binaries. The constructor points the static OriginalPath and DocumentsPath at orig/ and docs/
 * under a per-test temp root and sets the image settings. JobFolder builds the matching folders
 * under both roots. Merged reopens each output with iTextSharp to count pages or read content
 * streams, after finalizers have released the file.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using iTextSharp.text.pdf;
using Xunit;

// The generator's paths and image settings are static, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace WelleVik.Tests
{
    public class PdfJobTests
    {
        private readonly string m_strRoot = Path.Combine(Path.GetTempPath(), "soltalio-" + Guid.NewGuid().ToString("N"));

        public PdfJobTests()
        {
            // The trailing separators matter because the generator appends its segments to these
            // roots.
            SOLTALIO_PDF_Generator_CLS.OriginalPath = m_strRoot + "/orig/";
            SOLTALIO_PDF_Generator_CLS.DocumentsPath = m_strRoot + "/docs/";
            // The x of 20 and the 40 taken off width and height give the 555 x 802 area and the x
            // of 20 that the placement test expects.
            SOLTALIO_PDF_Generator_CLS.oXCoordinate = "20";
            SOLTALIO_PDF_Generator_CLS.oWidthPicMinus = "40";
            SOLTALIO_PDF_Generator_CLS.oHeightPicMinus = "40";
        }

        // Makes ORIG/folder and DOCS/folder and copies the named test files into the first, each
        // as "data name=job name".
        private string JobFolder(string folder, params string[] files)
        {
            string strJob = Path.Combine(m_strRoot, "orig", folder);
            Directory.CreateDirectory(strJob);
            // The output folder is made up front; a missing one is only logged, as the last test
            // shows.
            Directory.CreateDirectory(Path.Combine(m_strRoot, "docs", folder));
            foreach (string file in files)
            {
                string[] names = file.Split('=');
                // Each pair is "data name=job name", and the data files are read from the folder
                // beside the test assembly.
                File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data", names[0]), Path.Combine(strJob, names[1]));
            }
            return strJob;
        }

        // iTextSharp.LGPLv2.Core's PdfCopy leaves the merged document's stream open, with all
        // written, until the process collects it.
        private static PdfReader Merged(string file)
        {
            GC.Collect();
            GC.WaitForPendingFinalizers();
            return new PdfReader(file);
        }

        [Fact]
        public void GDLGeneratePDF_MergesTheTypesImagesAndPdfs()
        {
            // There are three FAC images, as jpg, png and tiff, plus a two-page FAC pdf, hence 3 +
            // 2 pages. The REM image has another type and is left out.
            string strJob = JobFolder("c1/s1/k1", "big.jpg=FAC_a.jpg", "small.png=FAC_b.png", "small.tif=FAC_c.tiff", "two.pdf=FAC_d.pdf", "small.png=REM_x.png");

            SOLTALIO_PDF_Generator_CLS.GDLGeneratePDF("c1", "s1", "k1", "FAC", "2024");

            PdfReader reader = Merged(m_strRoot + "/docs/c1/s1/k1/FAC_2024.pdf");
            Assert.Equal(3 + 2, reader.NumberOfPages);
            // No per-type intermediate, such as FAC_zjpg.pdf, remains in the job folder.
            Assert.Empty(Directory.GetFiles(strJob, "*_z*.pdf"));

            // A run with only FAC_a.jpg writes over a longer document, and over a longer
            // intermediate that an earlier run left.
            reader.Close();
            // This plants a stale five-page intermediate under the jpg type's name, and the output
            // already has five pages.
            File.Copy(m_strRoot + "/docs/c1/s1/k1/FAC_2024.pdf", strJob + "/FAC_zjpg.pdf");
            foreach (string file in new[] { "FAC_b.png", "FAC_c.tiff", "FAC_d.pdf" })
            {
                File.Delete(Path.Combine(strJob, file));
            }
            SOLTALIO_PDF_Generator_CLS.GDLGeneratePDF("c1", "s1", "k1", "FAC", "2024");
            // One page means both the stale intermediate and the old output were replaced whole,
            // not partly overwritten.
            Assert.Equal(1, Merged(m_strRoot + "/docs/c1/s1/k1/FAC_2024.pdf").NumberOfPages);
        }

        [Fact]
        public void PDFAddImages_ScalesLargeImagesAndCentresSmallOnes()
        {
            JobFolder("c1/s1/k1", "big.jpg=FAC_a.jpg", "small.png=FAC_b.png");

            SOLTALIO_PDF_Generator_CLS.GDLGeneratePDF("c1", "s1", "k1", "FAC", "2024");

            // Each page draws its image as "width 0 0 height x y cm", in the usable 555 x 802 area.
            PdfReader reader = Merged(m_strRoot + "/docs/c1/s1/k1/FAC_2024.pdf");
            string[] placements = Enumerable.Range(1, reader.NumberOfPages)
                .Select(page => Regex.Match(Encoding.ASCII.GetString(reader.GetPageContent(page)), @"\S+ 0 0 \S+ \S+ \S+ cm").Value)
                .OrderBy(placement => placement).ToArray();
            // Sorting makes the check independent of page order. The big image is scaled to the
            // full 555 width, 370 high, at x 20 and y 432 = 802 - 370. The small 100 x 50 image
            // keeps its size at x 227, about (555 - 100) / 2, and y 752 = 802 - 50.
            Assert.Equal(new[] { "100 0 0 50 227 752 cm", "555 0 0 370 20 432 cm" }, placements);
        }

        [Fact]
        public void GDLGeneratePDF_RefusesAParentSegment()
        {
            // Through "..", ORIG/inner/.. would reach the job folder ORIG/s1/k1.
            JobFolder("s1/k1", "small.png=FAC_b.png");
            // Moving the roots one level down makes "inner/.." plus "s1/k1" resolve to the real
            // job folder orig/s1/k1.
            SOLTALIO_PDF_Generator_CLS.OriginalPath = m_strRoot + "/orig/inner/";
            SOLTALIO_PDF_Generator_CLS.DocumentsPath = m_strRoot + "/docs/inner/";
            Directory.CreateDirectory(m_strRoot + "/orig/inner");
            Directory.CreateDirectory(m_strRoot + "/docs/inner");

            Assert.Throws<ArgumentException>(() => SOLTALIO_PDF_Generator_CLS.GDLGeneratePDF("..", "s1", "k1", "FAC", "2024"));

            // The refusal happens before any pdf is written anywhere under docs.
            Assert.Empty(Directory.GetFiles(m_strRoot + "/docs", "*.pdf", SearchOption.AllDirectories));
        }

        [Fact]
        public void GDLCallCenterPDF_MergesWhatTheMaskMatches()
        {
            string strJob = JobFolder("r1/T", "big.jpg=a1.jpg", "small.png=b1.png", "small.tif=a2.tiff", "two.pdf=b2.pdf");

            SOLTALIO_PDF_Generator_CLS.GDLCallCenterPDF("r1", "T", "all", "*");
            // "*1" matches a1.jpg and b1.png, and "a*" matches a1.jpg and a2.tiff, so each gives 2
            // pages; "*" gives 3 images plus 2 pdf pages.
            SOLTALIO_PDF_Generator_CLS.GDLCallCenterPDF("r1", "T", "ones", "*1");
            SOLTALIO_PDF_Generator_CLS.GDLCallCenterPDF("r1", "T", "as", "a*");

            Assert.Equal(3 + 2, Merged(m_strRoot + "/docs/r1/T/all.pdf").NumberOfPages);
            Assert.Equal(2, Merged(m_strRoot + "/docs/r1/T/ones.pdf").NumberOfPages);
            Assert.Equal(2, Merged(m_strRoot + "/docs/r1/T/as.pdf").NumberOfPages);
            // After three runs the job folder still holds only its four inputs, so no intermediate
            // is left behind.
            Assert.Equal(4, Directory.GetFiles(strJob).Length);
            // A missing job folder throws instead of being logged.
            Assert.Throws<DirectoryNotFoundException>(() => SOLTALIO_PDF_Generator_CLS.GDLCallCenterPDF("r9", "T", "none", "*"));
        }

        [Fact]
        public void PDFMergeFiles_LogsAMissingOutputFolder()
        {
            JobFolder("r1/T", "small.png=b1.png");
            Directory.Delete(m_strRoot + "/docs/r1/T");

            // No exception is expected here: the missing output folder is only logged.
            SOLTALIO_PDF_Generator_CLS.GDLCallCenterPDF("r1", "T", "lost", "*");

            Assert.False(Directory.Exists(m_strRoot + "/docs/r1/T"));
            // The error line, carrying the output path, is the last line of the log that a fresh
            // SOLTALIO_GDL_PDF reports.
            string strLine = File.ReadAllLines(new SOLTALIO_GDL_PDF().LogFilePath).Last();
            Assert.Contains("SOLTALIO GDL Error", strLine);
            Assert.Contains(m_strRoot, strLine);
        }
    }
}
