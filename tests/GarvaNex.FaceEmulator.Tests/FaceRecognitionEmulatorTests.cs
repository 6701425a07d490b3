/*
 * Checks the emulator's in-memory person store through its public calls: creating, updating and
 * deleting persons, a cap on how many are kept, the sample photos, and scoring. xUnit builds a new
 * class instance for each test, so each test starts with an empty store.
 */
using GarvaNex.Common.Interfaces;
using SkiaSharp;

namespace GarvaNex.FaceEmulator.Tests;

/// <summary>
/// 012's person store, as the Replicator and the Watcher call it.
/// </summary>
public class FaceRecognitionEmulatorTests
{
    private readonly FaceRecognitionEmulator.FaceRecognitionEmulator _store = new();

    /// <summary>
    /// This is a blank 8×8 image. The assertions here depend on ids and names, not on pixels.
    /// </summary>
    private static SKImage Photo() => SKImage.FromBitmap(new SKBitmap(8, 8));

    [Fact]
    public async Task Persons_CreateUpdateGetDelete()
    {
        string id = await _store.CreatePerson(new PersonInfo { FirstName = "Ann" }, Photo());
        string other = await _store.CreatePerson(new PersonInfo { FirstName = "Bob" }, Photo());
        Assert.NotEqual(id, other);
        Assert.Equal("Ann", (await _store.GetPerson(id)).FirstName);

        Assert.True(await _store.UpdatePerson(id, new PersonInfo { FirstName = "Anna" }, Photo()));
        Assert.Equal("Anna", (await _store.GetPerson(id)).FirstName);
        Assert.False(await _store.UpdatePerson("unknown", new PersonInfo(), Photo()));

        await _store.DeletePerson(other);
        // Deleting an unknown id does not throw. GetPerson on a deleted id returns a PersonInfo
        // with no name rather than null.
        await _store.DeletePerson("unknown");
        Assert.Equal([id], await _store.GetAllPersonIds());
        Assert.Null((await _store.GetPerson(other)).FirstName);

        await _store.DeleteAllPersons();
        Assert.Equal(0, await _store.GetPersonsCount());
    }

    [Fact]
    public async Task GetPersonsCount_KeepsAtMostHundred()
    {
        // The test makes 103 creations against a cap of 100. Both the count and the id list stop
        // at 100.
        for (int i = 0; i < 103; i++)
        {
            await _store.CreatePerson(new PersonInfo(), Photo());
        }

        Assert.Equal(100, await _store.GetPersonsCount());
        Assert.Equal(100, (await _store.GetAllPersonIds()).Count);
    }

    [Fact]
    public async Task Photos_AreTheEmbeddedSample()
    {
        // Any id gives the embedded sample. The detected photo has the same size as the person
        // photo.
        using var person = await _store.GetPersonPhoto("any");
        using var detected = await _store.GetDetectedPhoto("any");

        Assert.True(person!.Width > 0 && person.Height > 0);
        Assert.Equal((person.Width, person.Height), (detected.Width, detected.Height));
    }

    [Fact]
    public async Task VerifyAndSearch()
    {
        string id = await _store.CreatePerson(new PersonInfo(), Photo());
        var seen = new RecognitionEventData { CameraName = "Gate" };

        // A known id scores between 0 and 0.9999999, so it is never a full 1. An unknown id scores
        // exactly 0, and SearchFace finds nothing.
        double score = await _store.VerifyPerson(id, seen);
        Assert.InRange(score, 0, 0.9999999);
        Assert.Equal(0.0, await _store.VerifyPerson("unknown", seen));
        Assert.Null(await _store.SearchFace(Photo(), "Gate"));
    }
}
