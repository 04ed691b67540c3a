using System;
using System.Diagnostics;
using System.IO;
using Xunit;

// Each case runs the host stand-in under Mono in a fresh folder, with the host and its template
// in one folder and the proxy's assembly in another, as the proxy allows.
public class ProxyTests : IDisposable
{
    const string Proxy = "CH_DE_Graben_unverbaut_gemaess_EN1610_V2020.dll";
    const string Library = "588c0ec4a6db4cc38ca980d63af68026_Proxy.dll";
    /// <summary>
    /// Read once from the build output; tests copy it, or an edited form of it, into the host
    /// folder.
    /// </summary>
    static readonly string Template = File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "ProxyDllTemplate.tpl"));

    readonly string folder;
    readonly string hostFolder;
    readonly string proxyFolder;
    readonly string templateFile;
    readonly string libraryFile;

    public ProxyTests()
    {
        folder = Directory.CreateTempSubdirectory().FullName;
        hostFolder = Directory.CreateDirectory(Path.Combine(folder, "host")).FullName;
        proxyFolder = Directory.CreateDirectory(Path.Combine(folder, "proxy")).FullName;
        templateFile = Path.Combine(hostFolder, "ProxyDllTemplate.tpl");
        // The library is expected beside the proxy's assembly, not beside the host or the
        // template.
        libraryFile = Path.Combine(proxyFolder, Library);
        File.Copy(Path.Combine(AppContext.BaseDirectory, "Host.exe"), Path.Combine(hostFolder, "Host.exe"));
        File.Copy(Path.Combine(AppContext.BaseDirectory, Proxy), Path.Combine(proxyFolder, Proxy));
    }

    public void Dispose() => Directory.Delete(folder, true);

    (int Exit, string Output, string Error) RunHost()
    {
        var start = new ProcessStartInfo("mono", [Path.Combine(hostFolder, "Host.exe"), Path.Combine(proxyFolder, Proxy)])
        {
            RedirectStandardOutput = true,
            RedirectStandardError = true,
        };
        using Process host = Process.Start(start)!;
        // Standard error is read asynchronously while standard output is drained, so a full error
        // pipe cannot block the host and hang the test.
        var error = host.StandardError.ReadToEndAsync();
        string output = host.StandardOutput.ReadToEnd();
        host.WaitForExit();
        return (host.ExitCode, output, error.Result);
    }

    /// <summary>
    /// Gives the exact line printed for one forwarded call; splitting output on '\n' leaves a
    /// trailing empty element after the last line.
    /// </summary>
    static string Call(string method) =>
        $"{method} CH_DE_Graben_unverbaut_gemaess_EN1610_V2020 588c0ec4a6db4cc38ca980d63af68026 13.0.613.0";

    [Fact]
    public void FirstRunBuildsLibraryBesideProxyAndForwardsTheFourCalls()
    {
        File.WriteAllText(templateFile, Template);

        var run = RunHost();

        Assert.Equal(0, run.Exit);
        Assert.Equal(new[] { Call("GetLogicalNames"), Call("GetInputParameters"), Call("GetOutputParameters"), Call("Draw"), "" },
            run.Output.Split('\n'));
        Assert.True(File.Exists(libraryFile));
        Assert.False(File.Exists(Path.Combine(hostFolder, Library)));
    }

    [Fact]
    public void LibraryIsRebuiltOnlyFromANewerTemplateAndKeptWithoutOne()
    {
        File.WriteAllText(templateFile, Template);
        RunHost();
        var built = new DateTime(2020, 1, 1);
        // Backdating the library lets the template's write time be set equal to it, or one second
        // later.
        File.SetLastWriteTime(libraryFile, built);
        // The edit prefixes each printed line with "edited ", so a rebuild shows up in the output.
        File.WriteAllText(templateFile, Template.Replace("method + ", "\"edited \" + method + "));

        // An equal write time is not newer, so the existing library is still used.
        File.SetLastWriteTime(templateFile, built);
        Assert.Equal(Call("GetLogicalNames"), RunHost().Output.Split('\n')[0]);

        File.SetLastWriteTime(templateFile, built.AddSeconds(1));
        Assert.Equal("edited " + Call("GetLogicalNames"), RunHost().Output.Split('\n')[0]);

        // Without a template, the last built library is kept and still loaded.
        File.Delete(templateFile);
        var run = RunHost();
        Assert.Equal(0, run.Exit);
        Assert.Contains("edited " + Call("Draw"), run.Output);
    }

    [Fact]
    public void HostFailsWithoutTemplateAndLibraryOrWithATemplateThatDoesNotCompile()
    {
        var run = RunHost();
        Assert.NotEqual(0, run.Exit);
        Assert.Contains("ProxyDllTemplate.tpl", run.Error);

        File.WriteAllText(templateFile, "class Broken {");
        run = RunHost();
        Assert.NotEqual(0, run.Exit);
        Assert.Contains("Failed to compile assembly from source!", run.Error);
        Assert.Contains("error CS1525", run.Error);
        // A failed compile leaves no library behind.
        Assert.False(File.Exists(libraryFile));
    }

    [Fact]
    public void MissingMethodFailsOnlyItsOwnCall()
    {
        // Making Draw private fails only the fourth call: three lines print first, then the host
        // exits non-zero.
        File.WriteAllText(templateFile, Template.Replace("public void Draw()", "void Unused()"));

        var run = RunHost();

        Assert.NotEqual(0, run.Exit);
        Assert.Equal(new[] { Call("GetLogicalNames"), Call("GetInputParameters"), Call("GetOutputParameters"), "" },
            run.Output.Split('\n'));
    }
}
