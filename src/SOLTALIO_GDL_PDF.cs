/*
 * Reads job folder and log settings from application configuration, and offers helpers that pull a
 * name or type out of a file path, load a request XML document and append timestamped lines to a
 * log. DeriveFileType and DeriveFileName parse paths the same way. When either finds an empty
 * part, it copies the file into PDFErrorPath, deletes the original and throws, so the caller loses
 * the input from its first place. Deriving from MarshalByRefObject lets other application domains
 * use an instance by reference.
 */
using System;
using System.Timers;
using System.Xml;
using System.IO;
using iTextSharp.text;
using iTextSharp.text.pdf;

namespace WelleVik
{
	public class SOLTALIO_GDL_PDF : MarshalByRefObject
	{
		public string LocalFileName = "";
		public FileStream myFileStream = null;

        /// <summary>
        /// These settings are read when an instance is created, and Get returns null for a missing
        /// key. PDFErrorPath is joined straight onto a file name, so it needs a trailing separator.
        /// </summary>
        public string PDFFinalizedPath = System.Configuration.ConfigurationSettings.AppSettings.Get("PDFFinalizedPath");
        public string PDFErrorPath = System.Configuration.ConfigurationSettings.AppSettings.Get("PDFErrorPath");
        public string PDFJobsPath = System.Configuration.ConfigurationSettings.AppSettings.Get("PDFJobsPath");
        public string PDFWorkingPath = System.Configuration.ConfigurationSettings.AppSettings.Get("PDFWorkingPath");
        public string LogFilePath = System.Configuration.ConfigurationSettings.AppSettings.Get("LogFilePath");
        public string VDO3GDL = System.Configuration.ConfigurationSettings.AppSettings.Get("VDO3GDL");
        public string PDFLogsPath = System.Configuration.ConfigurationSettings.AppSettings.Get("PDFLogsPath");
        public string VDO3ThreadTimeout = System.Configuration.ConfigurationSettings.AppSettings.Get("VDO3ThreadTimeout");

        /// <summary>
        /// Recupera a extenção do arquivo passado como parâmetro
        /// </summary>
        public string GetExtension(string fileName)
        {
            // Only a dot past the first character counts, so ".pdf" gives an empty result and
            // "a.b.pdf" gives "PDF".
            int ultimoPonto = fileName.LastIndexOf(".");
            string extensao = "";
            if (ultimoPonto > 0) extensao = fileName.Substring(ultimoPonto);
            // After the Substring, the only dot left is the leading one.
            extensao = extensao.Replace(".", "");
            return extensao.ToUpper();//Retirar o . que a maioria armazena
        }

        /// <param name="DistUrl">Url do Arquivo .DIST que contém os parâmetros da requisição</param>
        public XmlDocument RequestParameters(string DistUrl)
        {
            XmlDocument Request = new XmlDocument();
            XmlReaderSettings settings = new XmlReaderSettings();
            // DOCTYPE declarations are skipped and, with no resolver, no outside resources are
            // fetched while loading.
            settings.DtdProcessing = DtdProcessing.Ignore;
            settings.XmlResolver = null;
            using (XmlReader reader = XmlReader.Create(DistUrl, settings))
            {
                Request.Load(reader);
            }

            return Request;
        }

        public void AddInfo(string Texto)
        {
            // Append mode creates the log if it is absent, and ReadWrite sharing lets other
            // handles keep it open meanwhile.
            FileStream MyFile = new FileStream(LogFilePath, FileMode.Append, FileAccess.Write, FileShare.ReadWrite);
            StreamWriter SR = new StreamWriter(MyFile);

            SR.WriteLine(DateTime.Now.ToString() + " " + Texto);
            SR.Flush();
            // Closing the writer also closes the FileStream under it.
            SR.Close();
        }

        /// <summary>
        /// Works like the instance overload but writes to the given file, and needs no instance.
        /// </summary>
        public static void AddInfo(string Texto,string FileName)
        {
            FileStream MyFile = new FileStream(FileName, FileMode.Append, FileAccess.Write, FileShare.ReadWrite);
            StreamWriter SR = new StreamWriter(MyFile);

            SR.WriteLine(DateTime.Now.ToString() + " " + Texto);
            SR.Flush();
            SR.Close();
        }

        public string DeriveFileType(string fileName)
        {
            string fileType = "";
            string[] Parts;
            // A bare name with no separator is split on dots as a whole.
            if (fileName.IndexOf(System.IO.Path.DirectorySeparatorChar) != -1)
            {
                string[] TempParts = fileName.Split(System.IO.Path.DirectorySeparatorChar);
                string LastSegment = TempParts[TempParts.Length - 1];
                Parts = LastSegment.Split('.');
            }
            else
            {
                Parts = fileName.Split('.');
            }

            // The text after the last dot is taken. A name without a dot, such as "report", is
            // returned whole, so only a trailing dot, as in "report.", leaves this empty.
            fileType = Parts[Parts.Length - 1];

            if (fileType == "")
            {
                string[] CopyParts = fileName.Split(System.IO.Path.DirectorySeparatorChar);
                // Overwrite is true, so an older error copy with the same name is replaced.
                System.IO.File.Copy(fileName, PDFErrorPath + CopyParts[CopyParts.Length - 1], true);
                System.IO.File.Delete(fileName);
                throw new Exception("Invalid file name passed to DeriveFileType().");
            }

            return fileType;
        }

        /// <summary>
        /// Parses the path the same way as DeriveFileType, but keeps every dot-separated part
        /// except the last.
        /// </summary>
        public string DeriveFileName(string fileName)
        {
            string _fileName = "";
            string[] Parts;
            if (fileName.IndexOf(System.IO.Path.DirectorySeparatorChar) != -1)
            {
                string[] TempParts = fileName.Split(System.IO.Path.DirectorySeparatorChar);
                string LastSegment = TempParts[TempParts.Length - 1];
                Parts = LastSegment.Split('.');
            }
            else
            {
                Parts = fileName.Split('.');
            }

            // Takes all before the last dot of the final path segment, so "a.b.pdf" gives "a.b".
            _fileName = string.Join(".", Parts, 0, Parts.Length - 1);

            // Names such as ".pdf" or "report", with no dot, leave it empty.
            if (_fileName == "")
            {
                string[] CopyParts = fileName.Split(System.IO.Path.DirectorySeparatorChar);
                System.IO.File.Copy(fileName, PDFErrorPath + CopyParts[CopyParts.Length - 1], true);
                System.IO.File.Delete(fileName);
                throw new Exception("Invalid file name passed to DeriveFileName().");
            }

            return _fileName;
        }

        /// <summary>
        /// The configuration fields are filled before this empty body runs.
        /// </summary>
        public SOLTALIO_GDL_PDF() { }
	}
}
