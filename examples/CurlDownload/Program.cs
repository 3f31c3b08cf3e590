/*
 * Takes a URL and an optional target file, sends a HEAD request to print the status and length,
 * then downloads into the file through the same handle. A console line shows the byte count while
 * the download runs. The exit code is 2 for bad usage, 1 for any exception and 0 on success.
 */
using System;
using libCUrlSharp.Wrapper.EasyInterface;

namespace CurlDownload
{
    /// <summary>
    /// Downloads the URL given on the command line into a file: HEAD first, then the download
    /// with the running byte count.
    /// </summary>
    static class Program
    {
        static int Main(string[] args)
        {
            if (args.Length < 1)
            {
                Console.Error.WriteLine("usage: CurlDownload.exe URL [FILE]");
                return 2;
            }
            string file = args.Length > 1 ? args[1] : System.IO.Path.GetFullPath(System.IO.Path.GetFileName(new Uri(args[0]).AbsolutePath));
            try
            {
                using (var curl = new CurlEasyHttp())
                {
                    curl.HeadRequest(args[0]);
                    Console.WriteLine("status " + curl.StatusCode + ", Content-Length " + curl.ContentLength);
                    // The leading carriage return makes each new count overwrite the same console
                    // line.
                    curl.SetDownloadSizeCallback(size => Console.Write("\r" + size + " bytes"));
                    curl.Download(args[0], file);
                    // Ends the line that the size callback kept rewriting, so the summary starts
                    // on a fresh line.
                    Console.WriteLine();
                    Console.WriteLine("saved " + file + " (" + new System.IO.FileInfo(file).Length + " bytes)");
                }
                return 0;
            }
            catch (Exception e)
            {
                Console.WriteLine("error: " + e.Message);
                return 1;
            }
        }
    }
}
