/*
 * Checks a local web API for an application update and, when the reply is 1, downloads an update
 * zip and unpacks it over the program's own folder. Main prepares a temp folder under the user's
 * roaming app data, then CheckUpdateApp decides whether DownloadUpdate runs. The download reports
 * progress through event handlers. The completion handler calls Extract with the static dir_file
 * path, which is set just before the download starts.
 */
using Downloader;
using RestSharp;
using SharpCompress.Archives;
using SharpCompress.Archives.Zip;
using SharpCompress.Common;
using SharpCompress.Readers;
using System;
using System.IO;
using System.Text;
using System.Timers;

namespace MeldaTor
{
    class Program
    {

        public static string appdata = "";
        public static string torralio_dir_app_data = "";
        public static string dir_file = "";

        static void Main(string[] args)
        {
            // UTF-8 output lets the non-ASCII status messages print correctly.
            Console.OutputEncoding = Encoding.UTF8;

            appdata = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
            torralio_dir_app_data = Path.Combine(appdata, "TORRALIOApp", "Temps_update");
            // The folder must exist before the downloader writes update.zip into it.
            if (!Directory.Exists(torralio_dir_app_data)) Directory.CreateDirectory(torralio_dir_app_data);
            if (CheckUpdateApp()) DownloadUpdate();
        }
        public static void DownloadUpdate()
        {
            var downloader = new DownloadService();
            downloader.DownloadStarted += Downloader_DownloadStarted;
            downloader.DownloadProgressChanged += Downloader_DownloadProgressChanged;
            downloader.DownloadFileCompleted += Downloader_DownloadFileCompleted;
            // When the UPDATE_URL environment variable is set, it replaces the built-in address.
            string downloadUrl = Environment.GetEnvironmentVariable("UPDATE_URL") ?? "https://updates.example/Content/update.zip";
            dir_file = Path.Combine(torralio_dir_app_data, "update.zip");
           var task= downloader.DownloadFileTaskAsync(downloadUrl, dir_file);
            // Waiting keeps Main from returning, and the process from ending, before the download
            // task finishes.
            task.Wait();
        }
        static void Downloader_DownloadStarted(object sender, DownloadStartedEventArgs e)
        {
            Console.WriteLine("Đang tiến hành tải xuống ...");
        }
        static void Downloader_DownloadFileCompleted(object sender, System.ComponentModel.AsyncCompletedEventArgs e)
        {
            // A cancelled or failed download is never extracted.
            if (e.Cancelled || e.Error != null) return;
            Console.WriteLine();
            Console.WriteLine("Donwload hoàn thành");
            Extract(dir_file, AppDomain.CurrentDomain.BaseDirectory);
        }
        static void Downloader_DownloadProgressChanged(object sender, DownloadProgressChangedEventArgs e)
        {
            // For 512 of 2048 bytes received this gives 25, and the carriage return on the next
            // line rewrites the same console line.
            var percent = Math.Round((double)e.ReceivedBytesSize / e.TotalBytesToReceive * 100, 0);
            Console.Write("\r{0} %", "Tiến trình: " + percent.ToString());

        }
        static void Extract(string path,string path_ex)
        {
            var options = new ReaderOptions();
            Console.WriteLine("Đang tiến hành giải nén file ...");
            var encoding = Encoding.GetEncoding(932);
           
            options.ArchiveEncoding = new ArchiveEncoding();
            // Entry names are decoded with code page 932 instead of the default, and the offset
            // and count arguments are ignored.
            options.ArchiveEncoding.CustomDecoder = (data, x, y) =>
            {
                return encoding.GetString(data);
            };

    
            using var archive = ZipArchive.Open(path, options);
            foreach (var entry in archive.Entries)
            {
                // Entries keep their folder paths and replace any same-named files in the
                // program's base directory.
                entry.WriteToDirectory(path_ex, new ExtractionOptions { ExtractFullPath = true, Overwrite = true });
            }
            Console.WriteLine("Hoàn thành ...");
            
        }
        public static string BaseUrl = "http://localhost:5000";
        public static bool CheckUpdateApp()
        {
            var options = new RestClientOptions(BaseUrl);
            var client = new RestClient(options);
            var request = new RestRequest("api/Games/CheckUpdateApp", Method.Get);
            var response = client.ExecuteGet(request);
            if (response.IsSuccessful)
            {
                // Quotes and literal backslash-n sequences are removed, so a JSON string reply
                // such as "1" becomes 1. Any other text, or a failed request, means no update.
                var s = response.Content.Replace("\\n", "").Replace("\"", "").Trim();
                if (s == "1") return true;
                else return false;
            }
            else
            {
                return false;
            }
        }
    }
}
