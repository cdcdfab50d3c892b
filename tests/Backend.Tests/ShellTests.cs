/*
 * Tests the server shell end to end and in isolated pieces. One test starts the built server as a
 * child dotnet process, probes it over HTTP and stops it with SIGTERM. The others check encrypted
 * data-protection key storage, the Application Insights sampling processor and how it is wired in,
 * NDJSON streaming, JSON console output, license-key hashing and license descriptor parsing.
 * Process-wide statics are shared between tests, such as key material, the XmlEncryptor key and
 * IV, and ConsoleWriter.Output, so the console test puts its changes back in a finally block.
 */
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;
using System.Xml.Linq;
using Autofac;
using Microsoft.ApplicationInsights.Channel;
using Microsoft.ApplicationInsights.DataContracts;
using Microsoft.ApplicationInsights.Extensibility;
using Microsoft.AspNetCore.DataProtection;
using Oblatix.CyveTor.Server;
using Oblatix.CyveTor.Server.AppInsights;
using Oblatix.CyveTor.Server.Licensing;
using Oblatix.CyveTor.Server.Ui;
using Oblatix.CyveTor.Shared.ConsoleWriting;

namespace Backend.Tests;

public class ShellTests
{
    [Fact]
    public async Task ServerStartsAnswersAndStopsOnSigterm()
    {
        // A fresh temp folder holds the child server's Data and Logs directories, so repeated runs
        // never read each other's files.
        var folder = Directory.CreateTempSubdirectory("cyvetor-").FullName;
        // Binding to port 0 lets the OS pick a free loopback port; the listener is stopped at once
        // so the child server can bind that same port through --Server:Url.
        var listener = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
        listener.Start();
        var url = $"http://127.0.0.1:{((System.Net.IPEndPoint)listener.LocalEndpoint).Port}";
        listener.Stop();
        // Standard output is redirected so the start and stop banners can be asserted. Each
        // ArgumentList entry reaches the child as exactly one argument, with no quoting needed for
        // paths.
        var start = new ProcessStartInfo("dotnet") { RedirectStandardOutput = true };
        foreach (var argument in new[] { Path.Combine(AppContext.BaseDirectory, "Backend.dll"), $"--Server:DataDir={folder}/Data", $"--Server:LogsDir={folder}/Logs", $"--Server:Url={url}" })
        {
            start.ArgumentList.Add(argument);
        }

        using var server = Process.Start(start)!;
        // Reading starts right away and runs in the background, so the child never blocks on a
        // full stdout pipe; the task only completes once the child closes its output.
        var output = server.StandardOutput.ReadToEndAsync();
        using var client = new HttpClient();
        HttpResponseMessage? response = null;
        // Polls at most 100 times, waiting 100 ms after each refused connection, so the server
        // gets roughly ten seconds to start listening; any HTTP response, even an error, ends the
        // loop.
        for (var i = 0; i < 100 && response == null; i++)
        {
            try
            {
                response = await client.GetAsync(url + "/no-such-path");
            }
            catch (HttpRequestException)
            {
                await Task.Delay(100);
            }
        }

        // A 404 for an unmapped path proves the routing pipeline answered, not only the socket.
        Assert.Equal(System.Net.HttpStatusCode.NotFound, response!.StatusCode);
        // Signal 15 is SIGTERM, and kill returns 0 when the signal was delivered; this needs a
        // libc-based OS.
        Assert.Equal(0, kill(server.Id, 15));
        Assert.True(server.WaitForExit(30_000));
        // Both banners are awaited on the same completed output task, so the second await does not
        // read again.
        Assert.Contains("CyveTor Server 1.0.0 started.", await output);
        Assert.Contains("CyveTor Server 1.0.0 stopped.", await output);
        // The server's own log file must record which signal triggered the shutdown.
        Assert.Contains("Stopping server (SIGTERM)", File.ReadAllText(Path.Combine(folder, "Logs", "server.log")));
    }

    /// <summary>
    /// POSIX kill is called directly because Process.Kill sends SIGKILL on Unix, which would skip
    /// the graceful shutdown under test.
    /// </summary>
    [DllImport("libc", SetLastError = true)]
    private static extern int kill(int pid, int signal);

    [Fact]
    public void DataProtectionKeysAreEncryptedKeptAndCorruptOnesRemoved()
    {
        var folder = Directory.CreateTempSubdirectory("cyvetor-").FullName;
        // Only DataDir is configured, so the key ring lands in the DataProtection-Keys folder
        // inside the temp folder.
        var appSettings = new Oblatix.CyveTor.Shared.AppSettings.GlobalAppSettings(new ConfigurationBuilder()
            .AddInMemoryCollection(new Dictionary<string, string?> { ["Server:DataDir"] = folder }).Build());
        // The process-wide key and IV must exist before any key XML is encrypted or decrypted.
        KeyMaterialLoader.InitializeKey();
        KeyMaterialLoader.InitializeIv();
        // Each call builds a new container and provider, so every Protect or Unprotect reloads the
        // key ring from disk instead of reusing one in memory.
        IDataProtector Protector()
        {
            var services = new ServiceCollection();
            services.AddCyveTorDataProtection(AutofacConfiguratorFactory.Create(appSettings, new(Array.Empty<string>())).Configure().GetRequiredService<IContainer>());
            return services.BuildServiceProvider().GetRequiredService<IDataProtectionProvider>().CreateProtector("test");
        }

        var protectedValue = Protector().Protect("secret");
        var keyFile = Assert.Single(Directory.GetFiles(Path.Combine(folder, "DataProtection-Keys")));
        // Latin1 maps every byte to one char, so arbitrary ciphertext decodes without error; the
        // missing "<key" shows the XML is not written in plain text.
        Assert.DoesNotContain("<key", File.ReadAllText(keyFile, Encoding.Latin1));
        // A second, separate provider can read what the first protected, so the key was persisted
        // and can be read back.
        Assert.Equal("secret", Protector().Unprotect(protectedValue));

        // A file in the key folder that does not decrypt is removed the next time the key ring is
        // loaded.
        var corrupted = Path.Combine(folder, "DataProtection-Keys", "corrupted.protected.xml");
        File.WriteAllText(corrupted, "not a key");
        Protector().Protect("other");
        Assert.False(File.Exists(corrupted));

        var element = new XElement("key", "same");
        // Encrypting the same element twice gives different bytes, so the ciphertext of a key file
        // never repeats for equal XML.
        Assert.NotEqual(XmlEncryptor.Encrypt(element), XmlEncryptor.Encrypt(element));
        // Key files written with the process-wide IV alone are still read.
        using var aes = Aes.Create();
        // These calls replace the process-wide key and IV for the rest of the run; other tests
        // call InitializeKey and InitializeIv again before they use the encryptor.
        XmlEncryptor.SetKey(aes.Key);
        XmlEncryptor.SetIv(aes.IV);
        Assert.Equal("old", XmlEncryptor.Decrypt(aes.EncryptCbc("<key>old</key>"u8, aes.IV)).Value);
    }

    [Fact]
    public void SamplingProcessorKeepsExcludedTelemetryInFull()
    {
        var passed = new List<ITelemetry>();
        // Collector is the next processor in the chain. Categories starting with "Microsoft" and
        // items at Warning or above are excluded from sampling.
        var processor = new ExtendedSamplingTelemetryProcessor(new Collector(passed), new[] { "Microsoft" }, SeverityLevel.Warning);
        // The lower-case prefix still matches, so category matching ignores case.
        var category = new TraceTelemetry("a") { Properties = { ["CategoryName"] = "microsoft.AspNetCore.Hosting" } };
        var severe = new TraceTelemetry("b", SeverityLevel.Error);
        // An Information trace from a category that is not excluded takes the normal sampling
        // path.
        var other = new TraceTelemetry("c", SeverityLevel.Information) { Properties = { ["CategoryName"] = "Oblatix" } };
        foreach (var telemetry in new[] { category, severe, other })
        {
            processor.Process(telemetry);
        }

        Assert.Equal(new ITelemetry[] { category, severe, other }, passed);
        // Excluded items are stamped with 100 percent so they are counted in full; the sampled
        // item passes with its percentage left unset.
        Assert.Equal(new double?[] { 100, 100, null }, new ISupportSampling[] { category, severe, other }.Select(t => t.SamplingPercentage));
    }

    /// <summary>
    /// A valid 50 percent builds the sampling chain; 150 is outside 0 to 100, so no sampling
    /// processor is added.
    /// </summary>
    [Theory]
    [InlineData(50, true)]
    [InlineData(150, false)]
    public void SamplingChainIsBuiltOnlyForAPercentage(double percentage, bool built)
    {
        // TelemetryConfiguration is registered as an instance, so the test reads the same object
        // that ConfigureAppInsights changes.
        var services = new ServiceCollection().AddLogging().AddSingleton(new TelemetryConfiguration())
            .Configure<AppInsightsSamplingSettings>(s => { s.Percentage = percentage; s.ExcludedCategories = new[] { "Microsoft" }; })
            .BuildServiceProvider();
        new ApplicationBuilder(services).ConfigureAppInsights();
        var processors = services.GetRequiredService<TelemetryConfiguration>().DefaultTelemetrySink.TelemetryProcessors;
        Assert.Equal(built, processors.Any(p => p is ExtendedSamplingTelemetryProcessor));
    }

    [Fact]
    public async Task ItemsAreWrittenAsNdJson()
    {
        // Expected output is one compact camelCase JSON object per line, and every line, the last
        // one too, ends in "\n".
        var stream = new MemoryStream();
        await Items().WriteToNdJsonStreamAsync(stream);
        Assert.Equal("{\"name\":\"a\",\"count\":1}\n{\"name\":\"b\",\"count\":2}\n", Encoding.UTF8.GetString(stream.ToArray()));

        static async IAsyncEnumerable<Item> Items()
        {
            yield return new Item("a", 1);
            // Task.Yield forces a real asynchronous continuation between the two items, so the
            // writer has to await the sequence.
            await Task.Yield();
            yield return new Item("b", 2);
        }
    }

    [Fact]
    public void JsonConsoleOutputWritesWarningsAndErrorsOnly()
    {
        // Console.Out and ConsoleWriter.Output are process-wide, so both are saved and restored in
        // finally even when a write throws.
        var original = Console.Out;
        var originalOutput = ConsoleWriter.Output;
        var output = new StringWriter();
        Console.SetOut(output);
        try
        {
            // Info output is dropped by the JSON writer. The two Warning fragments, Continue and
            // then NewLine, are joined and come out as one object when the line ends.
            ConsoleWriter.Output = new JsonSerializedConsoleWriterOutput();
            ConsoleWriter.Info("started", ConsoleLineEnding.NewLine, ConsoleLogging.DoNotLogOutput);
            ConsoleWriter.Warning("Disk ", ConsoleLineEnding.Continue, ConsoleLogging.DoNotLogOutput);
            ConsoleWriter.Warning("full", ConsoleLineEnding.NewLine, ConsoleLogging.DoNotLogOutput);
        }
        finally
        {
            Console.SetOut(original);
            ConsoleWriter.Output = originalOutput;
        }

        // Here the property names are PascalCase, unlike the NDJSON writer's camelCase.
        Assert.Equal("{\"Type\":\"Warning\",\"Message\":\"Disk full\"}" + Environment.NewLine, output.ToString());
    }

    [Fact]
    public void LicenseKeyHashIsTheBase64Md5OfTheKeyFromManyThreads()
    {
        // A fixed known value for a single input.
        Assert.Equal("CY3lcOFb32LI6u4EEem64q==", LicenseKeyHashGenerator.GenerateHash("test"));
        // Hashes 20,000 distinct keys on up to four threads and compares each result with MD5
        // computed separately over UTF-8 and Base64-encoded, so any shared hashing state would
        // show up as mismatches.
        var keys = Enumerable.Range(0, 20_000).Select(i => $"key-{i}").ToArray();
        var hashes = new string[keys.Length];
        Parallel.For(0, keys.Length, new ParallelOptions { MaxDegreeOfParallelism = 4 }, i => hashes[i] = LicenseKeyHashGenerator.GenerateHash(keys[i]));
        Assert.Equal(keys.Select(k => Convert.ToBase64String(MD5.HashData(Encoding.UTF8.GetBytes(k)))), hashes);
    }

    [Fact]
    public void LicenseDescriptorRoundTrips()
    {
        // "1" is the text of the empty descriptor in both directions.
        Assert.Equal(LicenseDescriptor.Empty, LicenseDescriptor.Parse("1"));
        Assert.Equal("1", LicenseDescriptor.Empty.ToDisplayString());
        // A hyphenated value splits into its two parts and prints back as the same text.
        var descriptor = LicenseDescriptor.Parse("ORDER-GUID");
        Assert.Equal(LicenseDescriptor.Create("ORDER", "GUID"), descriptor);
        Assert.Equal("ORDER-GUID", descriptor.ToDisplayString());
        // Blank input yields null, not Empty.
        Assert.Null(LicenseDescriptor.Parse(" "));
        // With no second part the display text is empty, even when the first part is not blank.
        Assert.Equal("", LicenseDescriptor.Create(" ORDER ", null).ToDisplayString());
    }

    /// <summary>
    /// A record, so it compares by value and serializes its two properties.
    /// </summary>
    public record Item(string Name, int Count);

    /// <summary>
    /// Last link of the processor chain; it records every item in the order it arrives.
    /// </summary>
    private class Collector(List<ITelemetry> passed) : ITelemetryProcessor
    {
        public void Process(ITelemetry item) => passed.Add(item);
    }
}
