// Stand-in for Aspose.Pdf (a paid library that is not served): only the members NorneRio calls,
// doing the work through PDFsharp (pages, save, encryption) and PdfPig (text and images).
using System;
using System.IO;
using PdfSharp.Pdf;
using PdfSharp.Pdf.IO;
using PdfSharp.Pdf.Security;

namespace Aspose.Pdf
{
    // Licenses nothing and never throws: without a key the library works as unlicensed.
    public class License
    {
        public void SetLicense(Stream licenseStream)
        {
        }
    }

    public class InvalidPasswordException : Exception
    {
        public InvalidPasswordException(string message) : base(message)
        {
        }
    }

    public partial class Document : IDisposable
    {
        internal PdfDocument pdf;
        private byte[] source;
        private readonly string password;
        private PdfDocument importView;
        private byte[] saved;

        public PageCollection Pages { get; private set; }

        public Document()
        {
            Fonts.Setup();
            pdf = new PdfDocument();
            Pages = new PageCollection(this);
        }

        public Document(string filename) : this(filename, null)
        {
        }

        public Document(string filename, string password)
        {
            Fonts.Setup();
            source = File.ReadAllBytes(filename);
            this.password = password;
            try
            {
                pdf = Open(PdfDocumentOpenMode.Modify);
            }
            catch (InvalidPasswordException)
            {
                // PDFsharp changes a protected document only with its owner password; with none, or with the password
                // that opens it, the pages are read and copied into a new document.
                pdf = new PdfDocument();
                foreach (PdfPage page in ImportView().Pages)
                    pdf.AddPage(page);
            }
            Pages = new PageCollection(this);
        }

        private PdfDocument Open(PdfDocumentOpenMode mode)
        {
            try
            {
                return PdfReader.Open(new MemoryStream(source), password, mode,
                    args => { throw new InvalidPasswordException("The document is protected by a password."); });
            }
            catch (PdfReaderException ex) when (ex.Message.IndexOf("password", StringComparison.OrdinalIgnoreCase) >= 0)
            {
                throw new InvalidPasswordException(ex.Message);
            }
        }

        // The document as PDFsharp reads it for copying pages into another document.
        internal PdfDocument ImportView()
        {
            if (importView == null)
            {
                if (source == null)
                    source = ToBytes();
                importView = Open(PdfDocumentOpenMode.Import);
            }
            return importView;
        }

        // The document's bytes as they stand now, for the readers (PdfPig, PDFium) that work on a copy.
        // PDFsharp saves a document only once (it cannot change after that): later calls give the same bytes.
        internal byte[] ToBytes()
        {
            if (saved == null)
            {
                MemoryStream stream = new MemoryStream();
                Save(stream);
                saved = stream.ToArray();
            }
            return saved;
        }

        public void Encrypt(string userPassword, string ownerPassword, Permissions permissions, CryptoAlgorithm cryptoAlgorithm)
        {
            pdf.SecuritySettings.UserPassword = userPassword;
            pdf.SecuritySettings.OwnerPassword = string.IsNullOrEmpty(ownerPassword) ? userPassword : ownerPassword;
            pdf.SecuritySettings.PermitPrint = (permissions & Permissions.PrintDocument) != 0;
            pdf.SecuritySettings.PermitModifyDocument = (permissions & Permissions.ModifyContent) != 0;
            pdf.SecuritySettings.PermitExtractContent = (permissions & Permissions.ExtractContent) != 0;
            pdf.SecuritySettings.PermitAnnotations = (permissions & Permissions.ModifyTextAnnotations) != 0;
            pdf.SecuritySettings.PermitFormsFill = (permissions & Permissions.FillForm) != 0;
            pdf.SecuritySettings.PermitAssembleDocument = (permissions & Permissions.AssembleDocument) != 0;
            pdf.SecuritySettings.PermitFullQualityPrint = (permissions & Permissions.PrintingQuality) != 0;
            PdfDefaultEncryption[] encryptions = { PdfDefaultEncryption.V2With40Bits, PdfDefaultEncryption.V2With128Bits,
                PdfDefaultEncryption.V4UsingAES, PdfDefaultEncryption.V5 };
            pdf.SecurityHandler.SetEncryption(encryptions[(int)cryptoAlgorithm]);
        }

        public void Decrypt()
        {
            pdf.SecurityHandler.SetEncryption(PdfDefaultEncryption.None);
        }

        public void Save(string outputFileName)
        {
            using (FileStream stream = File.Create(outputFileName))
                Save(stream);
        }

        public void Save(Stream outputStream)
        {
            foreach (Page page in Pages)
                page.Flush();
            pdf.Save(outputStream, false);
        }

        public void Dispose()
        {
            pdf.Dispose();
            if (importView != null)
                importView.Dispose();
        }
    }

    [Flags]
    public enum Permissions
    {
        PrintDocument = 4,
        ModifyContent = 8,
        ExtractContent = 16,
        ModifyTextAnnotations = 32,
        FillForm = 256,
        ExtractContentWithDisabilities = 512,
        AssembleDocument = 1024,
        PrintingQuality = 2048
    }

    public enum CryptoAlgorithm
    {
        RC4x40,
        RC4x128,
        AESx128,
        AESx256
    }
}
