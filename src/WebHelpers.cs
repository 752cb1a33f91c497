/*
 * Streams a URL into a caller's stream in 80 KiB reads. After each write it reports progress and
 * then checks the cancel token.
 */
using System;
using System.IO;
using System.Net;
using System.Threading;

namespace PaintDotNet.Setup
{
    public static class WebHelpers
    {
        public static void DownloadFile(Uri uri, Stream output, EventHandler<ProgressEventArgs> progressCallback, CancellationToken cancelToken)
        {
            // SETUP_DOWNLOAD_MIRROR, when set, serves every path in place of its own host.
            string mirror = Environment.GetEnvironmentVariable("SETUP_DOWNLOAD_MIRROR");
            if (!string.IsNullOrEmpty(mirror))
            {
                uri = new Uri(mirror.TrimEnd('/') + uri.AbsolutePath);
            }

            WebRequest request = WebRequest.Create(uri);
            using (WebResponse response = request.GetResponse())
            using (Stream input = response.GetResponseStream())
            {
                long length = response.ContentLength;
                long total = 0;
                byte[] buffer = new byte[81920];
                int count;

                while ((count = input.Read(buffer, 0, buffer.Length)) > 0)
                {
                    output.Write(buffer, 0, count);
                    total += count;
                    // ContentLength is -1 when unknown, which yields a null percent. 40960 bytes
                    // read of 81920 gives 50.
                    progressCallback(null, new ProgressEventArgs(length > 0 ? 100.0 * total / length : (double?)null));
                    // The token is checked only after a write, so a token canceled beforehand
                    // still lets the request and one read happen. An empty body never enters the
                    // loop and so never throws.
                    cancelToken.ThrowIfCancellationRequested();
                }
            }
        }
    }
}
