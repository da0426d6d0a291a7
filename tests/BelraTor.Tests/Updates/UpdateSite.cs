/*
 * Builds a throwaway update environment for updater tests: a temp root holding the live app, a
 * publish folder and a "site" folder served over loopback HTTP. Release lays out both app copies
 * and runs the built updater's pack command so its output lands in Served. StageAsync then has the
 * client download from that server. Updater runs the updater program as a child process, and
 * Dispose closes the listener and client before deleting the root.
 */
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using BelraTor.Updates;

namespace BelraTor.Tests.Updates;

/// <summary>
/// A temp folder with an app at 1.0.0 ("trader" beside its staging folders), and a static file
/// server on loopback for what the updater's pack writes into Served.
/// </summary>
internal sealed class UpdateSite : IDisposable
{
    public const string Product = "trader";
    private readonly HttpListener _listener = new();

    public UpdateSite()
    {
        Root = Directory.CreateTempSubdirectory("belrator-update-").FullName;
        // Binding port 0 lets the OS pick a free port; the probe is stopped so HttpListener can
        // take the same port under Source.
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        Source = $"http://127.0.0.1:{((IPEndPoint)probe.LocalEndpoint).Port}/";
        probe.Stop();
        _listener.Prefixes.Add(Source);
        _listener.Start();
        // The serving loop is not awaited and runs until Dispose closes the listener.
        _ = ServeAsync();
    }

    public string Root { get; }
    public string Source { get; }
    public string Served => Path.Combine(Root, "site");
    public string Live => Path.Combine(Root, Product);
    public string Publish => Path.Combine(Root, "publish");
    public UpdatePaths Paths => new(Live);
    public HttpClient Http { get; } = new();

    public static string Key
    {
        get
        {
            var folder = AppContext.BaseDirectory;
            while (!File.Exists(Path.Combine(folder, "BelraTor.slnx"))) folder = Path.GetDirectoryName(folder)!;
            return Path.Combine(folder, "stubs", "UpdateSource", "update-key.pem");
        }
    }

    private async Task ServeAsync()
    {
        while (true)
        {
            HttpListenerContext context;
            // GetContextAsync throws once the listener is closed, which ends the loop.
            try { context = await _listener.GetContextAsync(); }
            catch (Exception) { return; }
            // A request path maps under Served, so "/a/b.json" reads Root/site/a/b.json.
            var file = Path.Combine(Served, context.Request.Url!.AbsolutePath.TrimStart('/'));
            if (File.Exists(file)) await context.Response.OutputStream.WriteAsync(File.ReadAllBytes(file));
            else context.Response.StatusCode = 404;
            // A missing file is answered as an empty 404.
            context.Response.Close();
        }
    }

    /// <summary>
    /// Lays out the live app at 1.0.0 and packs 2.0.0. Each copy's program adds its version to
    /// ran.txt; a ready one then signals as UpdateReady.Signal does, the other exits at once.
    /// </summary>
    public void Release(bool ready = true)
    {
        App(Live, "1.0.0", true);
        App(Publish, "2.0.0", ready);
        Assert.Equal(0, Updater("pack", "--product", Product, "--version", "2.0.0", "--input", Publish, "--exe", "app.sh", "--key", Key, "--out", Served).Code);
    }

    private void App(string folder, string version, bool ready)
    {
        Directory.CreateDirectory(Path.Combine(folder, "lib"));
        File.WriteAllText(Path.Combine(folder, "lib", "data.txt"), version);
        // Both copies append to ran.txt in Root, one level above their own folder, so one file
        // records every run in order. A ready copy writes its process id to the file named by
        // BELRATOR_UPDATE_READY; a non-ready one exits with code 3.
        Script(Path.Combine(folder, "app.sh"), $"echo {version} >> \"$(dirname \"$0\")/../ran.txt\"\n"
            + (ready ? "[ -n \"$BELRATOR_UPDATE_READY\" ] && echo $$ > \"$BELRATOR_UPDATE_READY\"\n" : "exit 3\n"));
        // Lets UpdateChannel.Read on the live folder find this product and this server in
        // StageAsync.
        UpdateChannel.Write(folder, Product, Source);
    }

    public static void Script(string path, string body)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(path)!);
        File.WriteAllText(path, "#!/bin/sh\n" + body);
        // Sets the user execute bit on Unix so the script can be launched directly.
        if (!OperatingSystem.IsWindows()) File.SetUnixFileMode(path, File.GetUnixFileMode(path) | UnixFileMode.UserExecute);
    }

    /// <summary>Stages 2.0.0 as the app's UpdateClient does before it starts the updater.</summary>
    public async Task StageAsync()
    {
        var client = new UpdateClient(UpdateChannel.Read(Live)!, UpdateKeys.BuiltIn(), Http);
        await client.StageAsync((await client.CheckAsync(new Version(1, 0, 0), default))!, null, default);
    }

    /// <summary>Runs the built updater program.</summary>
    public static (int Code, string Out, string Error) Updater(params string[] args)
    {
        var info = new ProcessStartInfo(Environment.GetEnvironmentVariable("DOTNET_HOST_PATH") ?? "dotnet")
        {
            RedirectStandardOutput = true,
            RedirectStandardError = true,
        };
        info.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "BelraTor.Updater.dll"));
        foreach (var arg in args) info.ArgumentList.Add(arg);
        using var process = Process.Start(info)!;
        // Stdout is read asynchronously while stderr is read here, so neither pipe can fill and
        // stall the child before WaitForExit.
        var output = process.StandardOutput.ReadToEndAsync();
        var error = process.StandardError.ReadToEnd();
        process.WaitForExit();
        return (process.ExitCode, output.Result, error);
    }

    /// <summary>The id of a process that has exited: the app the updater waits for.</summary>
    public static int GonePid()
    {
        // "true" exits at once, leaving an id with no running process behind it.
        using var process = Process.Start("true")!;
        process.WaitForExit();
        return process.Id;
    }

    public static async Task<string> WaitForText(string file)
    {
        // Polls every 100 ms, for about ten seconds at most, then reads anyway, which throws if
        // the file never appeared.
        for (var i = 0; i < 100 && !File.Exists(file); i++) await Task.Delay(100);
        return File.ReadAllText(file);
    }

    public void Dispose()
    {
        _listener.Close();
        Http.Dispose();
        // If deletion fails with an IOException, the temp folder is left in place.
        try { Directory.Delete(Root, true); }
        catch (IOException) { }
    }
}
