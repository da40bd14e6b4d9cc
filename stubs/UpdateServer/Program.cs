// Stand-in for the update server, which can't be reached from here. Its one argument is a folder:
// it serves FOLDER/Content/update.zip and answers the update check by whether that file exists.
using System.IO;
using System.Net;
using System.Text;

var zip = Path.Combine(args[0], "Content", "update.zip");
var listener = new HttpListener();
listener.Prefixes.Add("http://localhost:5000/");
listener.Start();
while (true)
{
    var context = listener.GetContext();
    var response = context.Response;
    var path = context.Request.Url.AbsolutePath;
    if (path == "/api/Games/CheckUpdateApp")
    {
        response.ContentType = "application/json";
        response.OutputStream.Write(Encoding.UTF8.GetBytes(File.Exists(zip) ? "\"1\"" : "\"0\""));
    }
    else if (path == "/Content/update.zip" && File.Exists(zip))
    {
        using var file = File.OpenRead(zip);
        response.ContentLength64 = file.Length;
        file.CopyTo(response.OutputStream);
    }
    else
    {
        response.StatusCode = 404;
    }
    response.Close();
}
