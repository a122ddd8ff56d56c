// Stand-in for the game's update and crash-report web services (https://updates.example/update/, the files it lists, https://reports.example/Crash/); written from the game's callers.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;

using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.FileProviders;

// Settings (command line --Name=value or environment): UpdateDir, ReportDir, CertFile, KeyFile, Port, BaseUrl.
WebApplicationBuilder Builder = WebApplication.CreateBuilder(args);

string UpdateDir = Path.GetFullPath(Builder.Configuration["UpdateDir"] ?? "updates");
string ReportDir = Path.GetFullPath(Builder.Configuration["ReportDir"] ?? "reports");
string CertFile = Builder.Configuration["CertFile"] ?? "certs/server.crt";
string KeyFile = Builder.Configuration["KeyFile"] ?? "certs/server.key";
int Port = int.Parse(Builder.Configuration["Port"] ?? "443");
// UpdaterForm downloads each listed file from BaseUrl + its path.
string BaseUrl = Builder.Configuration["BaseUrl"] ?? "https://updates.example/files/";

// A plain text file in UpdateDir naming, one a line, the program files an update deletes; it is not served as an update.
const string DELETE_LIST = "deletes.txt";

Directory.CreateDirectory(UpdateDir);
Directory.CreateDirectory(ReportDir);

X509Certificate2 Certificate = X509Certificate2.CreateFromPemFile(CertFile, KeyFile);
Builder.WebHost.ConfigureKestrel(InOptions =>
{
    InOptions.Listen(IPAddress.Loopback, Port, InListen => InListen.UseHttps(Certificate));
});

WebApplication App = Builder.Build();

// The update files, under the path part of BaseUrl.
App.UseStaticFiles(new StaticFileOptions
{
    FileProvider = new PhysicalFileProvider(UpdateDir),
    RequestPath = new PathString(new Uri(BaseUrl).AbsolutePath.TrimEnd('/')),
    ServeUnknownFileTypes = true,
});

// UpdateHelper.GetCheckData posts Product, Files ("path|hash" lines, SHA-512 as hex, paths as "./Content/...")
// and UserFiles (file endings joined by '|', never touched). Files in UpdateDir that the client lacks or
// holds with another hash are the updates; paths are relative to the program folder with '/'.
App.MapPost("/update/", async (HttpRequest InRequest) =>
{
    IFormCollection Form = InRequest.HasFormContentType ? await InRequest.ReadFormAsync() : FormCollection.Empty;

    bool HasFileList = Form.ContainsKey("Files");
    Dictionary<string, string> ClientHashes = new Dictionary<string, string>(StringComparer.Ordinal);
    foreach (string Line in Form["Files"].ToString().Split('\n', StringSplitOptions.RemoveEmptyEntries))
    {
        int Bar = Line.LastIndexOf('|');
        if (Bar > 0)
        {
            ClientHashes[NormalizePath(Line.Substring(0, Bar))] = Line.Substring(Bar + 1).Trim();
        }
    }
    string[] UserEndings = Form["UserFiles"].ToString().Split('|', StringSplitOptions.RemoveEmptyEntries);

    List<string> Updates = new List<string>();
    long Size = 0;
    foreach (string FilePath in Directory.GetFiles(UpdateDir, "*", SearchOption.AllDirectories))
    {
        string Name = NormalizePath(Path.GetRelativePath(UpdateDir, FilePath));
        if (Name == DELETE_LIST || IsUserFile(Name, UserEndings))
        {
            continue;
        }
        if (ClientHashes.TryGetValue(Name, out string ClientHash) && string.Equals(ClientHash, HashFile(FilePath), StringComparison.OrdinalIgnoreCase))
        {
            continue;
        }
        Updates.Add(Name);
        Size += new FileInfo(FilePath).Length;
    }

    // UpdaterForm moves each deleted file aside and fails on a missing one, so only files the client lists are named.
    List<string> Deletes = new List<string>();
    string DeleteListPath = Path.Combine(UpdateDir, DELETE_LIST);
    if (File.Exists(DeleteListPath))
    {
        foreach (string Line in File.ReadAllLines(DeleteListPath))
        {
            string Name = NormalizePath(Line.Trim());
            if (Name.Length == 0 || IsUserFile(Name, UserEndings) || (HasFileList && !ClientHashes.ContainsKey(Name)))
            {
                continue;
            }
            Deletes.Add(Name);
        }
    }

    // UpdateForm treats any reply that is not four "::" parts with a number first as "no updates".
    if (Updates.Count == 0 && Deletes.Count == 0)
    {
        return "false";
    }
    return Size + "::" + BaseUrl + "::" + string.Join(":", Deletes) + "::" + string.Join(":", Updates);
});

// CrashForm posts ProjectName and Log and reports success only for a body of "true".
int ReportCount = 0;
App.MapPost("/Crash/", async (HttpRequest InRequest) =>
{
    IFormCollection Form = InRequest.HasFormContentType ? await InRequest.ReadFormAsync() : FormCollection.Empty;
    string ProjectName = Form["ProjectName"].ToString();
    string Log = Form["Log"].ToString();

    StringBuilder SafeName = new StringBuilder();
    foreach (char Char in ProjectName)
    {
        SafeName.Append(char.IsLetterOrDigit(Char) ? Char : '_');
    }
    string FileName = DateTime.UtcNow.ToString("yyyyMMdd-HHmmss-fff") + "-" + Interlocked.Increment(ref ReportCount) + "-" + SafeName + ".txt";
    await File.WriteAllTextAsync(Path.Combine(ReportDir, FileName), "ProjectName: " + ProjectName + "\n\n" + Log);
    return "true";
});

App.Run();

// "./Content/a.png" and "Content\a.png" both become "Content/a.png".
static string NormalizePath(string InPath)
{
    string Name = InPath.Replace('\\', '/');
    while (Name.StartsWith("./", StringComparison.Ordinal))
    {
        Name = Name.Substring(2);
    }
    return Name;
}

static bool IsUserFile(string InName, string[] InEndings)
{
    foreach (string Ending in InEndings)
    {
        if (InName.EndsWith(Ending, StringComparison.Ordinal))
        {
            return true;
        }
    }
    return false;
}

static string HashFile(string InPath)
{
    using (FileStream Stream = File.OpenRead(InPath))
    {
        return Convert.ToHexStringLower(SHA512.HashData(Stream));
    }
}
