/*
 * Tests each VisirRecognition operation against the shared server from VisirFixture. Results are
 * checked through the plug-in's own reads and by inspecting the server's Store under its Sync
 * lock. Some tests first clear the static token and category id, so the path taken when nothing is
 * cached yet runs. Similarity compares two images with FaceServerStub's FaceImage, and Face with
 * the extra ellipse gives a second shot of an enrolled face.
 */
using System.Reflection;
using FaceServerStub;
using GarvaNex.Common.Interfaces;
using SkiaSharp;
using static GarvaNex.Visir.Tests.VisirFixture;

namespace GarvaNex.Visir.Tests;

/// <summary>
/// The plug-in's jobs against the stand-in server.
/// </summary>
[Collection("Visir")]
public class VisirRecognitionTests(VisirFixture server)
{
    private readonly VisirRecognition.VisirRecognition _visir = new();

    private VisirServer.Card Card(string id)
    {
        // The Store is read under Sync, the same lock taken elsewhere before reading its
        // collections.
        lock (server.Store.Sync)
        {
            return server.Store.Cards.Single(c => c.Id == id);
        }
    }

    /// <summary>
    /// Clears the token and category id the instances share, as in a process that has made no call yet.
    /// </summary>
    private static void AsInAFreshProcess()
    {
        foreach (string field in new[] { "_token", "_categoryId" })
        {
            // The fields are static and shared by all instances, so setting them to empty undoes
            // what earlier tests cached.
            typeof(VisirRecognition.VisirRecognition).GetField(field, BindingFlags.Static | BindingFlags.NonPublic)!.SetValue(null, string.Empty);
        }
    }

    [Fact]
    public async Task CreatePerson_FirstCall_AddsCardInCategoryWithMainPhotoAndCardCode()
    {
        AsInAFreshProcess();
        string id = await _visir.CreatePerson(Person("Create", "5001"), Face(1));

        var card = Card(id);
        Assert.Equal("Create John Q (123)", card.Name);
        // The store holds a single category, the one the server was started with, and the new card
        // must be filed there.
        Assert.Equal(server.Store.Categories.Single().Id, card.PersonCardCategoryId);
        Assert.NotNull(card.MainImageMetadataId);
        // Exactly one property value must exist, holding the card number given.
        Assert.Equal("5001", Assert.Single(card.PropertyValues).Value);
    }

    private static double Similarity(SKImage a, SKImage b) =>
        FaceImage.Parse(a.Encode().ToArray())!.Similarity(FaceImage.Parse(b.Encode().ToArray())!);

    [Fact]
    public async Task CreatePerson_PhotoWithoutFace_DeletesTheCardAgainAndGivesAnEmptyId()
    {
        using var flat = new SKBitmap(64, 64);
        flat.Erase(SKColors.Gray);
        int before = (await _visir.GetAllPersonIds()).Count;

        // A flat grey image has no face, so creation must return an empty id and leave the listed
        // count unchanged.
        Assert.Equal(string.Empty, await _visir.CreatePerson(Person("Flat"), SKImage.FromBitmap(flat)));

        Assert.Equal(before, (await _visir.GetAllPersonIds()).Count);
        lock (server.Store.Sync)
        {
            // The card made before the face check stays in the store marked deleted, so every Flat
            // card must have IsDeleted set.
            Assert.All(server.Store.Cards.Where(c => c.Name.StartsWith("Flat")), c => Assert.True(c.IsDeleted));
        }
    }

    [Fact]
    public async Task UpdatePerson_RenamesKeepsCategoryAddsFirstPhotoAndCardCode()
    {
        // The person is created without a photo, so UpdatePerson supplies the first image.
        string id = await _visir.CreatePerson(Person("Before", "6001"), null!);

        Assert.True(await _visir.UpdatePerson(id, Person("After", "6002"), Face(2)));

        var card = Card(id);
        Assert.Equal("After John Q (123)", card.Name);
        Assert.Equal(server.Store.Categories.Single().Id, card.PersonCardCategoryId);
        Assert.NotNull(card.MainImageMetadataId);
        Assert.Equal("6002", Assert.Single(card.PropertyValues).Value);
    }

    [Fact]
    public async Task UpdatePerson_NewPhotoReplacesTheImagesAndNoPhotoKeepsThem()
    {
        string id = await _visir.CreatePerson(Person("Replaced"), Face(15));

        await _visir.UpdatePerson(id, Person("Replaced"), Face(16));
        var replaced = await _visir.GetPersonPhoto(id);
        await _visir.UpdatePerson(id, Person("Replaced"), null!);
        var kept = await _visir.GetPersonPhoto(id);

        // Both reads must resemble seed 16: a null photo in the second update keeps the image
        // instead of clearing it.
        Assert.InRange(Similarity(replaced, Face(16)), 0.95, 1.0);
        Assert.InRange(Similarity(kept, Face(16)), 0.95, 1.0);
        lock (server.Store.Sync)
        {
            // The card has a single image left, so the new photo replaced the first one instead of
            // being added.
            Assert.Single(server.Store.Images, i => i.PersonCardId == id);
        }
    }

    [Fact]
    public async Task GetPerson_ReadsNamesAndSsnoBack()
    {
        string id = await _visir.CreatePerson(Person("Doe"), Face(3));

        var person = await _visir.GetPerson(id);

        Assert.Equal(("Doe", "John", "Q", "123"), (person.LastName, person.FirstName, person.MiddleName, person.SSNO));
    }

    [Fact]
    public async Task GetPersonPhoto_DownloadsTheMainImage()
    {
        var photo = Face(4);
        string id = await _visir.CreatePerson(Person("Photo"), photo);

        var downloaded = await _visir.GetPersonPhoto(id);

        Assert.NotNull(downloaded);
        Assert.Equal((photo.Width, photo.Height), (downloaded.Width, downloaded.Height));
    }

    [Fact]
    public async Task GetAllPersonIds_ListsOnlyCardsNotDeleted()
    {
        string kept = await _visir.CreatePerson(Person("Kept"), Face(5));
        string deleted = await _visir.CreatePerson(Person("Gone"), Face(6));
        await _visir.DeletePerson(deleted);

        var ids = await _visir.GetAllPersonIds();

        Assert.Contains(kept, ids);
        Assert.DoesNotContain(deleted, ids);
        // DeletePerson marks the card deleted in the store, and GetAllPersonIds leaves it out.
        Assert.True(Card(deleted).IsDeleted);
    }

    [Fact]
    public async Task GetPersonsCount_CountsTheListedIds()
    {
        long before = await _visir.GetPersonsCount();
        await _visir.CreatePerson(Person("Counted"), Face(7));

        Assert.Equal(before + 1, await _visir.GetPersonsCount());
    }

    [Fact]
    public async Task DeleteAllPersons_FirstCall_EmptiesTheCategoryForGood()
    {
        await _visir.CreatePerson(Person("All1"), Face(8));
        await _visir.CreatePerson(Person("All2"), Face(9));
        // Clearing the cached state sends DeleteAllPersons down its first-call path.
        AsInAFreshProcess();

        await _visir.DeleteAllPersons();

        Assert.Equal(0, await _visir.GetPersonsCount());
        lock (server.Store.Sync)
        {
            // Afterwards the store holds no cards at all, deleted ones included, so this path
            // removes cards instead of marking them.
            Assert.Empty(server.Store.Cards);
        }
    }

    [Fact]
    public async Task SearchFace_FindsTheEnrolledPersonAndNobodyForAStranger()
    {
        await _visir.CreatePerson(Person("Other"), Face(10));
        string id = await _visir.CreatePerson(Person("Wanted"), Face(11));

        // Seed 11 with the extra ellipse should match Wanted, while seed 12 was never enrolled.
        var found = await _visir.SearchFace(Face(11, extra: true), "Entrance");
        var stranger = await _visir.SearchFace(Face(12), "Entrance");

        Assert.Equal(id, found.PersonId);
        Assert.Equal("Entrance", found.CameraName);
        Assert.InRange(found.Score, 0.8, 1.0);
        // With no match the result is still an object, only its PersonId is null.
        Assert.Null(stranger.PersonId);
    }

    [Fact]
    public async Task VerifyPerson_ScoresTheDetectedFaceAgainstTheGivenPersonOnly()
    {
        string verified = await _visir.CreatePerson(Person("Verified"), Face(13));
        string other = await _visir.CreatePerson(Person("Other"), Face(14));
        // The detected face id comes from posting the frame to the server's camera route.
        string detected = (await server.PostFrame(Face(13, extra: true)))["detectedFaceId"]!.GetValue<string>();

        Assert.InRange(await _visir.VerifyPerson(verified, new RecognitionEventData { DetectedFaceId = detected }), 0.8, 1.0);
        // The other person scores exactly 0, so only the given person is compared with the
        // detected face.
        Assert.Equal(0, await _visir.VerifyPerson(other, new RecognitionEventData { DetectedFaceId = detected }));
    }
}
