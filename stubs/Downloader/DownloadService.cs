// Stand-in for the Downloader package, which is not served here: only what src/Program.cs uses.
// It downloads for real with HttpClient.
using System;
using System.ComponentModel;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;

namespace Downloader
{
    /// <summary>
    /// The started arguments carry no data in this stub, unlike the Downloader package, whose
    /// started event reports the file name and total size.
    /// </summary>
    public class DownloadStartedEventArgs : EventArgs { }

    public class DownloadProgressChangedEventArgs : EventArgs
    {
        public long ReceivedBytesSize { get; init; }
        public long TotalBytesToReceive { get; init; }
    }

    public class DownloadService
    {
        public event EventHandler<DownloadStartedEventArgs> DownloadStarted;
        public event EventHandler<DownloadProgressChangedEventArgs> DownloadProgressChanged;
        public event EventHandler<AsyncCompletedEventArgs> DownloadFileCompleted;

        public async Task DownloadFileTaskAsync(string address, string fileName)
        {
            Exception error = null;
            try
            {
                using var client = new HttpClient();
                using var response = await client.GetAsync(address, HttpCompletionOption.ResponseHeadersRead);
                response.EnsureSuccessStatusCode();
                DownloadStarted?.Invoke(this, new DownloadStartedEventArgs());
                long total = response.Content.Headers.ContentLength ?? -1, received = 0;
                using var body = await response.Content.ReadAsStreamAsync();
                using var file = File.Create(fileName);
                var buffer = new byte[81920];
                for (int read; (read = await body.ReadAsync(buffer)) > 0;)
                {
                    await file.WriteAsync(buffer.AsMemory(0, read));
                    received += read;
                    DownloadProgressChanged?.Invoke(this, new DownloadProgressChangedEventArgs { ReceivedBytesSize = received, TotalBytesToReceive = total });
                }
            }
            catch (Exception e)
            {
                error = e;
            }
            // Cancelled is always false here, because this stub offers no cancellation, unlike the
            // package.
            DownloadFileCompleted?.Invoke(this, new AsyncCompletedEventArgs(error, false, null));
        }
    }
}
