using GarvaNex.Common.Interfaces;
using GarvaNex.Luna5Recognition;
using Microsoft.AspNetCore.Builder;

namespace GarvaNex.Luna.Tests;

/// <summary>
/// 014 against stubs/Luna5Server, a fresh one for each test.
/// </summary>
[Collection("StandIn")]
public class Luna5RecognitionTests : LunaRecognitionTests<Luna5Recognition.Luna5Recognition>
{
    protected override WebApplication BuildServer(int port) => Luna5Server.ServerApp.Build(port);

    [Fact]
    public async Task SearchFace_FindsThePerson_AndVerifyPersonScoresTheEventAgainstPersons()
    {
        var id = await _luna.CreatePerson(StandIn.Person, StandIn.Face());
        var otherId = await _luna.CreatePerson(StandIn.Person, StandIn.OtherFace());

        var found = await _luna.SearchFace(StandIn.Face(), "camera");

        Assert.Equal((id, "Ivanov Ivan (123-45)", "camera"), (found!.PersonId, found.PersonName, found.CameraName));
        Assert.True(await _luna.VerifyPerson(id, found) > 0.9);
        Assert.True(await _luna.VerifyPerson(otherId, found) < 0.5);
        Assert.NotNull(await _luna.GetDetectedPhoto(found.DetectedFaceId!));
        Assert.Null(await _luna.SearchFace(StandIn.Blank(), "camera"));
    }

    [Fact]
    public async Task RecognitionEvents_RefuseWithoutLicence_AndBehindItRaiseTheMatchOfAFrame()
    {
        var id = await _luna.CreatePerson(StandIn.Person, StandIn.Face());

        var refusal = Assert.Throws<Exception>(() => new RecognitionEvents());
        var events = StandIn.BehindLicence<RecognitionEvents>([new("Luna-Account-Id", "test-account")]);
        var e = await StandIn.EventFromFrame(events, "source=Gate&handler_id=test-handler", StandIn.Face());

        Assert.Contains("HtBioLunaFeature", refusal.Message);
        Assert.Equal((id, "Gate"), (e.PersonId, e.CameraName));
        Assert.True(e.Score > 0.9);
    }
}
