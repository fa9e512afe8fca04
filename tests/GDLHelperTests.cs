/*
 * Tests the SOLTALIO_GDL_PDF helpers one by one. They cover loading a .DIST request without its
 * external DTD, timestamped log lines in the default and a named log, and splitting a path into
 * extension, type and name. When a name has no usable type or name, the file is moved to
 * PDFErrorPath. Each test gets a fresh folder, made by its constructor under a new GUID, because
 * xUnit builds a new instance per test.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml;
using Xunit;

namespace WelleVik.Tests
{
    public class GDLHelperTests
    {
        private readonly string m_strRoot = Path.Combine(Path.GetTempPath(), "soltalio-" + Guid.NewGuid().ToString("N"));
        private readonly SOLTALIO_GDL_PDF m_objGDLPDF = new SOLTALIO_GDL_PDF();

        public GDLHelperTests()
        {
            Directory.CreateDirectory(m_strRoot);
        }

        [Fact]
        public void RequestParameters_LoadsTheDistFileWithoutItsExternalDtd()
        {
            // Were the DTD read, the job element would get its default attribute.
            File.WriteAllText(Path.Combine(m_strRoot, "job.dtd"), "<!ATTLIST job leaked CDATA \"yes\">");
            // The SYSTEM id is relative, so it would resolve to the job.dtd written next to the
            // .DIST file.
            File.WriteAllText(Path.Combine(m_strRoot, "job.DIST"), "<!DOCTYPE job SYSTEM \"job.dtd\"><job><client>c1</client></job>");

            XmlDocument request = m_objGDLPDF.RequestParameters(Path.Combine(m_strRoot, "job.DIST"));

            Assert.Equal("c1", request.SelectSingleNode("/job/client").InnerText);
            // The ATTLIST would default leaked to "yes", so its absence shows that the DTD was not
            // read.
            Assert.False(request.DocumentElement.HasAttribute("leaked"));
        }

        [Fact]
        public void AddInfo_AppendsATimestampedLine()
        {
            string strNamed = Path.Combine(m_strRoot, "named.log");
            string strText = "line " + Guid.NewGuid();

            m_objGDLPDF.AddInfo(strText);
            // Writing "first" before the text makes the text the second line, index 1, of the
            // named log.
            SOLTALIO_GDL_PDF.AddInfo("first", strNamed);
            SOLTALIO_GDL_PDF.AddInfo(strText, strNamed);

            foreach (string strLine in new[] { File.ReadAllLines(m_objGDLPDF.LogFilePath).Last(), File.ReadAllLines(strNamed)[1] })
            {
                Assert.EndsWith(" " + strText, strLine);
                // Everything before the final space and the text must parse as a date, or Parse
                // throws and the test fails.
                DateTime.Parse(strLine.Substring(0, strLine.Length - strText.Length - 1));
            }
        }

        [Fact]
        public void FileNameParts_OfGoodNames()
        {
            // The extension is the part after the last dot, upper-cased, so "report.v2.pdf" gives
            // "PDF"; a name that is only ".pdf" gives "". A dot in a directory, as in "dir.x", is
            // not taken, and the name keeps its inner dots.
            Assert.Equal("PDF", m_objGDLPDF.GetExtension("dir/report.v2.pdf"));
            Assert.Equal("", m_objGDLPDF.GetExtension(".pdf"));
            Assert.Equal("pdf", m_objGDLPDF.DeriveFileType("dir.x/report.pdf"));
            Assert.Equal("report.v2", m_objGDLPDF.DeriveFileName("dir.x/report.v2.pdf"));
        }

        [Fact]
        public void FileNameParts_MoveAnInvalidNameToPDFErrorPath()
        {
            // The expected moved paths below are this folder plus the bare file name.
            m_objGDLPDF.PDFErrorPath = m_strRoot + "/errors/";
            Directory.CreateDirectory(m_objGDLPDF.PDFErrorPath);
            File.WriteAllText(m_strRoot + "/report.", "x");
            File.WriteAllText(m_strRoot + "/.pdf", "y");

            // "report." has an empty type and ".pdf" an empty name; each must throw exactly
            // Exception, not a subclass.
            Assert.Throws<Exception>(() => m_objGDLPDF.DeriveFileType(m_strRoot + "/report."));
            Assert.Throws<Exception>(() => m_objGDLPDF.DeriveFileName(m_strRoot + "/.pdf"));

            Assert.Equal("x", File.ReadAllText(m_strRoot + "/errors/report."));
            Assert.Equal("y", File.ReadAllText(m_strRoot + "/errors/.pdf"));
            // Together with the content checks, this shows the files were moved, not copied.
            Assert.False(File.Exists(m_strRoot + "/report.") || File.Exists(m_strRoot + "/.pdf"));
        }
    }
}
