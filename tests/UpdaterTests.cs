/*
 * Each test gets a fresh temp folder and its own update server process, started in the constructor
 * and killed in Dispose. Program's update check and download therefore run against real HTTP on
 * port 5000.
 */
using System.Diagnostics;
using System.IO.Compression;
using System.Net.NetworkInformation;
using System.Text;
using MeldaTor;
using Xunit;

public class UpdaterTests : IDisposable
{
    readonly string folder = Directory.CreateTempSubdirectory().FullName;
    readonly Process server;

    public UpdaterTests()
    {
        server = Process.Start("dotnet", new[] { Path.Combine(AppContext.BaseDirectory, "UpdateServer.dll"), folder });
        // Polls every 100 ms until port 5000 is listening, or until the server exits, so that no
        // request is sent before the server is ready.
        while (!server.HasExited && !IPGlobalProperties.GetIPGlobalProperties().GetActiveTcpListeners().Any(point => point.Port == 5000))
            Thread.Sleep(100);
    }

    public void Dispose()
    {
        server.Kill();
        server.WaitForExit();
    }

    [Fact]
    public void MainDownloadsAndExtractsTheUpdate()
    {
        // Without this provider, GetEncoding(932) below throws on .NET Core.
        Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
        var content = Guid.NewGuid().ToString();
        Directory.CreateDirectory(Path.Combine(folder, "Content"));
        using (var zip = ZipFile.Open(Path.Combine(folder, "Content", "update.zip"), ZipArchiveMode.Create, Encoding.GetEncoding(932)))
        using (var writer = new StreamWriter(zip.CreateEntry("データ/更新.txt").Open()))
            writer.Write(content);
        Environment.SetEnvironmentVariable("UPDATE_URL", "http://localhost:5000/Content/update.zip");
        typeof(Program).Assembly.EntryPoint.Invoke(null, new object[] { new string[0] });
        Assert.Equal(content, File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "データ", "更新.txt")));
        // The server answers this path with 404, so the test fails if the entry point throws on a
        // failed download.
        Environment.SetEnvironmentVariable("UPDATE_URL", "http://localhost:5000/none");
        File.Delete(Program.dir_file);
        typeof(Program).Assembly.EntryPoint.Invoke(null, new object[] { new string[0] });
    }

    [Fact]
    public void CheckUpdateAppIsFalseWithoutAnUpdateOrAServer()
    {
        Assert.False(Program.CheckUpdateApp());
        var baseUrl = Program.BaseUrl;
        // Nothing normally listens on port 1. BaseUrl is restored before the assert, so a failure
        // doesn't leave it changed.
        Program.BaseUrl = "http://localhost:1";
        var answer = Program.CheckUpdateApp();
        Program.BaseUrl = baseUrl;
        Assert.False(answer);
    }
}
