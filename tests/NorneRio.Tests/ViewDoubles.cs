// Doubles of the program's WPF views: just the callbacks and fields that the workers use.
using System;
using System.Collections.Generic;
using System.Threading;
using Xunit;

namespace NorneRio.Views
{
    /// <summary>
    /// Records which task IDs each callback was called with. The lists are locked because workers
    /// may call back from other threads.
    /// </summary>
    public class ViewDouble
    {
        public readonly List<int> started = new List<int>();
        public readonly List<int> finished = new List<int>();
        public readonly List<int> failed = new List<int>();
        /// <summary>
        /// Counts ends, whether finished or failed. It starts at zero so that WaitEnd blocks until
        /// one arrives.
        /// </summary>
        private readonly SemaphoreSlim ends = new SemaphoreSlim(0);

        public void CallBackUIConvertStart(int taskID)
        {
            lock (started) started.Add(taskID);
        }

        public void CallBackUIConvertFinsh(int taskID)
        {
            lock (finished) finished.Add(taskID);
            ends.Release();
        }

        public void CallBackUIConvertFailed(int taskID)
        {
            lock (failed) failed.Add(taskID);
            ends.Release();
        }

        // Waits until the worker reports its end, then says whether it finished.
        public bool WaitEnd()
        {
            // The timeout turns a hung worker into a failed test instead of a stuck run.
            Assert.True(ends.Wait(TimeSpan.FromSeconds(120)), "the worker never reported its end");
            // True only if no task of this double has failed so far, including tasks that ended
            // before this wait.
            return failed.Count == 0;
        }
    }

    public class FileToPdf : ViewDouble { }
    public class PdfToFile : ViewDouble { }
    public class PdfToImage : ViewDouble { }
    public class ImageToPdf : ViewDouble { }
    public class PdfCompress : ViewDouble { }
    public class PdfSplit : ViewDouble { }
    public class PdfEncrypt : ViewDouble { }
    public class PdfDecrypt : ViewDouble { }
    public class PdfPageExtract : ViewDouble { }
    public class PdfImageExtract : ViewDouble { }

    public class PdfWatermark : ViewDouble
    {
        public int pos;
        public string watermarkStr;
    }
}
