using System;
using System.IO;
using System.Threading;

using NorneRio.DataModel;
using NorneRio.Views;

using Aspose.Pdf;

namespace NorneRio.Class
{
    /// <summary>
    /// Saves an AES-128 encrypted copy of the whole PDF with the -加密 suffix, on a background
    /// thread.
    /// </summary>
    class PdfEncryptUser
    {
        private PdfEncrypt parent;
        private UserFileInfo fileInfo;
        private String outputDir;
        private String password;

        public void taskThreadFunc()
        {
            String fullpath = fileInfo.filePath + @"\" + fileInfo.fileName;
            String filename = fileInfo.fileName.Substring(0, fileInfo.fileName.LastIndexOf('.'));

            //回调通知界面准备开始加密文件
            parent.CallBackUIConvertStart(fileInfo.seq);

            Document pdf = null;
            try
            {
                Stream stream = System.Reflection.Assembly.GetEntryAssembly().GetManifestResourceStream("NorneRio.License.key.lic");
                Aspose.Pdf.License license = new Aspose.Pdf.License();
                license.SetLicense(stream);

                //用户密码和所有者密码相同（非VIP由界面设为0000）
                pdf = new Document(fullpath);
                // The same password serves as both user and owner password; only printing and
                // content extraction are granted.
                pdf.Encrypt(password, password, Permissions.PrintDocument | Permissions.ExtractContent, CryptoAlgorithm.AESx128);
                pdf.Save(outputDir + @"\" + filename + "-加密.pdf");
            }
            catch (Exception ex)
            {
                Console.WriteLine("Exception: " + ex.Message + " , fullPath: " + fullpath);

                //回调通知界面文件加密失败
                parent.CallBackUIConvertFailed(fileInfo.seq);

                // Returning here skips the finish callback, so only the failure callback is sent.
                return;
            }
            finally
            {
                pdf?.Dispose();
            }

            Console.WriteLine("encrypt finish .");
            parent.CallBackUIConvertFinsh(fileInfo.seq);
        }

        public PdfEncryptUser(PdfEncrypt parent, UserFileInfo fileInfo, String outputDir, String password)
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
