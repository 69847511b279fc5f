/*
 * Reads a file's length in bytes and turns a byte count into a two-decimal string with a B, K, M
 * or G suffix, where each unit is 1024 of the one below it.
 */
using System.IO;

namespace NorneRio.Class
{
    class FileTools
    {
        //获取文件大小
        public static long GetFileSize(string fullPath)
        {
            // A missing file yields 0 rather than an exception, which the formatter shows as "0.00
            // B".
            long size = 0;
            if (File.Exists(fullPath))
            {
                FileInfo fileInfo = new FileInfo(fullPath);
                size = fileInfo.Length;
            }

            return size;
        }

        //格式化文件大小
        public static string FileSizeFormat(long size)
        {
            string ret = "";

            // For example, 1536 falls in the K range and becomes 1536/1024 = "1.50 K". Values
            // below 1024, including negatives, stay in bytes.
            if (size < 1024)
            {
                //最小单位B
                ret = size.ToString("F2") + " B";
            }
            else if (size >= 1024 && size < 1048576)
            {
                //最小单位K
                ret = ((double)size / 1024).ToString("F2") + " K";
            }
            else if (size >= 1048576 && size < 1073741824)
            {
                //最小单位M
                ret = ((double)size / 1024 / 1024).ToString("F2") + " M";
            }
            else if (size >= 1073741824)
            {
                //最小单位G
                ret = ((double)size / 1024 / 1024 / 1024).ToString("F2") + " G";
            }

            return ret;
        }
    }
}
