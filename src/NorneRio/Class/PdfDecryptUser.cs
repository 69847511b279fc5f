using System;
using System.IO;
using System.Threading;

using NorneRio.DataModel;
using NorneRio.Views;

using Aspose.Pdf;

namespace NorneRio.Class
{
    /// <summary>
    /// Opens a password-protected PDF with the given password and saves a decrypted copy with the
    /// -解密 suffix.
    /// </summary>
    class PdfDecryptUser
    {
        private PdfDecrypt parent;
        private UserFileInfo fileInfo;
        private String outputDir;
        private String password;

        public void taskThreadFunc()
        {
            String fullpath = fileInfo.filePath + @"\" + fileInfo.fileName;
            String filename = fileInfo.fileName.Substring(0, fileInfo.fileName.LastIndexOf('.'));

            //回调通知界面准备开始解密文件
            parent.CallBackUIConvertStart(fileInfo.seq);

            Document pdf = null;
            try
            {
                Stream stream = System.Reflection.Assembly.GetEntryAssembly().GetManifestResourceStream("NorneRio.License.key.lic");
                Aspose.Pdf.License license = new Aspose.Pdf.License();
                license.SetLicense(stream);

                //密码错误时打开文档抛出InvalidPasswordException
                pdf = new Document(fullpath, password);
                // Decrypt runs on a document already opened with the password, before saving.
                pdf.Decrypt();
                pdf.Save(outputDir + @"\" + filename + "-解密.pdf");
            }
            catch (Exception ex)
            {
                Console.WriteLine("Exception: " + ex.Message + " , fullPath: " + fullpath);

                //回调通知界面文件解密失败
                parent.CallBackUIConvertFailed(fileInfo.seq);

                // Returning here skips the finish callback, so only the failure callback is sent.
                return;
            }
            finally
            {
                pdf?.Dispose();
            }

            Console.WriteLine("decrypt finish .");
            parent.CallBackUIConvertFinsh(fileInfo.seq);
        }

        public PdfDecryptUser(PdfDecrypt parent, UserFileInfo fileInfo, String outputDir, String password)
        {
            this.parent = parent;
            this.fileInfo = fileInfo;
            this.outputDir = outputDir;
            this.password = password;

            Thread thread = new Thread(taskThreadFunc);
            thread.IsBackground = true;
            thread.Start();
        }
    }
}
