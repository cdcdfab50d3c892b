using System.Text;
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
    public async Task ServerStartsAnswersAndStops()
    {
        string folder;
        using (var server = new TestServer())
        {
            folder = server.Folder;
            using var client = new HttpClient();
            var response = await client.GetAsync(server.Url + "/no-such-path");
            Assert.Equal(System.Net.HttpStatusCode.NotFound, response.StatusCode);
            Assert.True(File.Exists(Path.Combine(folder, "Data", "CyveTor.db")));
        }

        var log = File.ReadAllText(Path.Combine(folder, "Logs", "server.log"));
        Assert.Contains("Stopping server (test)", log);
        Assert.Contains("Application stopped.", log);
    }

    [Fact]
    public void DataProtectionKeysAreEncryptedKeptAndCorruptOnesRemoved()
    {
        var folder = Directory.CreateTempSubdirectory("cyvetor-").FullName;
        var appSettings = new Oblatix.CyveTor.Shared.AppSettings.GlobalAppSettings(new ConfigurationBuilder()
            .AddInMemoryCollection(new Dictionary<string, string?> { ["Server:DataDir"] = folder }).Build());
        KeyMaterialLoader.InitializeKey();
        KeyMaterialLoader.InitializeIv();
        IDataProtector Protector()
        {
            var services = new ServiceCollection();
            services.AddCyveTorDataProtection(AutofacConfiguratorFactory.Create(appSettings, new(Array.Empty<string>())).Configure().GetRequiredService<IContainer>());
            return services.BuildServiceProvider().GetRequiredService<IDataProtectionProvider>().CreateProtector("test");
        }

        var protectedValue = Protector().Protect("secret");
        var keyFile = Assert.Single(Directory.GetFiles(Path.Combine(folder, "DataProtection-Keys")));
        Assert.DoesNotContain("<key", File.ReadAllText(keyFile, Encoding.Latin1));
        Assert.Equal("secret", Protector().Unprotect(protectedValue));

        var corrupted = Path.Combine(folder, "DataProtection-Keys", "corrupted.protected.xml");
        File.WriteAllText(corrupted, "not a key");
        Protector().Protect("other");
        Assert.False(File.Exists(corrupted));
    }

    [Fact]
    public void SamplingProcessorKeepsExcludedTelemetryInFull()
    {
        var passed = new List<ITelemetry>();
        var processor = new ExtendedSamplingTelemetryProcessor(new Collector(passed), new[] { "Microsoft" }, SeverityLevel.Warning);
        var category = new TraceTelemetry("a") { Properties = { ["CategoryName"] = "microsoft.AspNetCore.Hosting" } };
        var severe = new TraceTelemetry("b", SeverityLevel.Error);
        var other = new TraceTelemetry("c", SeverityLevel.Information) { Properties = { ["CategoryName"] = "Oblatix" } };
        foreach (var telemetry in new[] { category, severe, other })
        {
            processor.Process(telemetry);
        }

        Assert.Equal(new ITelemetry[] { category, severe, other }, passed);
        Assert.Equal(new double?[] { 100, 100, null }, new ISupportSampling[] { category, severe, other }.Select(t => t.SamplingPercentage));
    }

    [Theory]
    [InlineData(50, true)]
    [InlineData(150, false)]
    [InlineData(-1, false)]
    public void SamplingChainIsBuiltOnlyForAPercentage(double percentage, bool built)
    {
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
        var stream = new MemoryStream();
        await Items().WriteToNdJsonStreamAsync(stream);
        Assert.Equal("{\"name\":\"a\",\"count\":1}\n{\"name\":\"b\",\"count\":2}\n", Encoding.UTF8.GetString(stream.ToArray()));

        static async IAsyncEnumerable<Item> Items()
        {
            yield return new Item("a", 1);
            await Task.Yield();
            yield return new Item("b", 2);
        }
    }

    [Fact]
    public void JsonConsoleOutputWritesWarningsAndErrorsOnly()
    {
        var original = Console.Out;
        var originalOutput = ConsoleWriter.Output;
        var output = new StringWriter();
        Console.SetOut(output);
        try
        {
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

        Assert.Equal("{\"Type\":\"Warning\",\"Message\":\"Disk full\"}" + Environment.NewLine, output.ToString());
    }

    [Fact]
    public void LicenseKeyHashIsTheBase64Md5OfTheKey()
    {
        Assert.Equal("CY9rzUYh03PK3k6DJie09g==", LicenseKeyHashGenerator.GenerateHash("test"));
    }

    [Fact]
    public void LicenseDescriptorRoundTrips()
    {
        Assert.Equal(LicenseDescriptor.Empty, LicenseDescriptor.Parse("1"));
        Assert.Equal("1", LicenseDescriptor.Empty.ToDisplayString());
        var descriptor = LicenseDescriptor.Parse("ORDER-GUID");
        Assert.Equal(LicenseDescriptor.Create("ORDER", "GUID"), descriptor);
        Assert.Equal("ORDER-GUID", descriptor.ToDisplayString());
        Assert.Null(LicenseDescriptor.Parse(" "));
        Assert.Equal("", LicenseDescriptor.Create(" ORDER ", null).ToDisplayString());
    }

    [Fact]
    public void CryptoSettingsCannotRunWithoutItsHiddenValues()
    {
        var error = Assert.Throws<InvalidOperationException>(() => new CryptoSettings());
        Assert.Equal("Hidden value 7 is not available here.", error.Message);
    }

    public record Item(string Name, int Count);

    private class Collector(List<ITelemetry> passed) : ITelemetryProcessor
    {
        public void Process(ITelemetry item) => passed.Add(item);
    }
}
