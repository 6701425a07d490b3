/*
 * Runs the DeletePersons console program in-process with the plug-in setting swapped for one run,
 * and returns what it printed. Run changes the shared configuration, the console input and the
 * console output, and restores all three in finally, so later tests see the original values even
 * when Main throws.
 */
using System.Reflection;
using GarvaNex.Common.Models;
using Microsoft.Extensions.Configuration;

namespace GarvaNex.FaceEmulator.Tests;

/// <summary>
/// 010 run as from the console, with the plug-in named in appsettings.json beside the tests.
/// </summary>
public class DeletePersonsTests
{
    private static async Task<string> Run(string plugin)
    {
        // The private static Root is read by reflection. Its Lazy value is the live configuration,
        // so writing a key here changes what Main reads.
        var settings = ((Lazy<IConfigurationRoot>)typeof(Configuration).GetField("Root", BindingFlags.Static | BindingFlags.NonPublic)!.GetValue(null)!).Value;
        string? named = settings["Replicator:FaceRecognition"];
        var (input, output) = (Console.In, Console.Out);
        var written = new StringWriter();
        settings["Replicator:FaceRecognition"] = plugin;
        // The two newlines answer the program's two "Press any key" prompts.
        Console.SetIn(new StringReader("\n\n"));
        Console.SetOut(written);
        try
        {
            await DeletePersons.Program.Main();
        }
        finally
        {
            Console.SetIn(input);
            Console.SetOut(output);
            settings["Replicator:FaceRecognition"] = named;
        }
        return written.ToString();
    }

    [Fact]
    public async Task DeletesAllPersonsAfterEnter()
    {
        string output = await Run("FaceRecognitionEmulator");

        Assert.Contains("Press any key to delete all persons from FaceRecognitionEmulator...", output);
        Assert.Contains("Persons deleted", output);
        Assert.Contains("Press any key to exit...", output);
    }

    [Fact]
    public async Task PluginErrors()
    {
        // A plug-in assembly that cannot be found stops the run before any prompt. Common loads
        // but deletes nothing, yet the exit prompt still shows.
        string missing = await Run("Missing");
        Assert.Contains("Failed to load assembly", missing);
        Assert.DoesNotContain("Press any key", missing);

        string notRecognition = await Run("Common");
        Assert.DoesNotContain("Persons deleted", notRecognition);
        Assert.Contains("Press any key to exit...", notRecognition);
    }
}
