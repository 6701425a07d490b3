using GarvaNex.Common.Interfaces;
using GarvaNex.Luna5Recognition;
using Microsoft.AspNetCore.Builder;
using System.Reflection;
using WebSocket4Net;

namespace GarvaNex.Luna.Tests;

/// <summary>
/// 014 against stubs/Luna5Server, a fresh one for each test.
/// </summary>
[Collection("StandIn")]
public class Luna5RecognitionTests : LunaRecognitionTests<Luna5Recognition.Luna5Recognition>
{
    /// <summary>
    /// Checks Luna5Recognition and its RecognitionEvents against the Luna 5 stub server, built for
    /// each test through BuildServer. Unlike the Luna 3 client, SearchFace here returns a match,
    /// and the events need an account header besides the licence. The tests cover search and
    /// verify, licensed events, renaming without losing the photo, and Stop halting reconnects.
    /// </summary>
    protected override WebApplication BuildServer(int port) => Luna5Server.ServerApp.Build(port);

    [Fact]
    public async Task SearchFace_FindsThePerson_AndVerifyPersonScoresTheEventAgainstPersons()
    {
        var id = await _luna.CreatePerson(StandIn.Person, StandIn.Face());
        var otherId = await _luna.CreatePerson(StandIn.Person, StandIn.OtherFace());

        var found = await _luna.SearchFace(StandIn.Face(), "camera");

        // The match carries the person id, a name built as "last first (number)" from
        // StandIn.Person, and the camera passed in. Its detected face then scores above 0.9
        // against the person and below 0.5 against the other one.
        Assert.Equal((id, "Ivanov Ivan (123-45)", "camera"), (found!.PersonId, found.PersonName, found.CameraName));
        Assert.True(await _luna.VerifyPerson(id, found) > 0.9);
        Assert.True(await _luna.VerifyPerson(otherId, found) < 0.5);
        Assert.NotNull(await _luna.GetDetectedPhoto(found.DetectedFaceId!));
        // A faceless image yields no match.
        Assert.Null(await _luna.SearchFace(StandIn.Blank(), "camera"));
    }

    [Fact]
    public async Task RecognitionEvents_RefuseWithoutLicence_AndBehindItRaiseTheMatchOfAFrame()
    {
        var id = await _luna.CreatePerson(StandIn.Person, StandIn.Face());

        var refusal = Assert.Throws<Exception>(() => new RecognitionEvents());
        // The events also need the Luna-Account-Id header. The frame's query uses source and
        // handler_id in place of the camera and list fields.
        var events = StandIn.BehindLicence<RecognitionEvents>([new("Luna-Account-Id", "test-account")]);
        var e = await StandIn.EventFromFrame(events, "source=Gate&handler_id=test-handler", StandIn.Face());

        Assert.Contains("HtBioLunaFeature", refusal.Message);
        Assert.Equal((id, "Gate"), (e.PersonId, e.CameraName));
        Assert.True(e.Score > 0.9);
    }

    [Fact]
    public async Task UpdatePerson_WithoutAPhotoOrAFaceInIt_RenamesAndKeepsThePhoto()
    {
        // A 200×260 photo is used so its width can later show that the stored photo was kept.
        var id = await _luna.CreatePerson(StandIn.Person, StandIn.Face(200, 260));

        Assert.True(await _luna.UpdatePerson(id, new PersonInfo { LastName = "Petrov", FirstName = "Petr" }, null));
        Assert.Equal("Petrov", (await _luna.GetPerson(id))!.LastName);
        // A faceless photo still renames the person, and the width check shows the original photo
        // stays. An unknown id returns false.
        Assert.True(await _luna.UpdatePerson(id, new PersonInfo { LastName = "Sidorov", FirstName = "Petr" }, StandIn.Blank()));
        Assert.Equal("Sidorov", (await _luna.GetPerson(id))!.LastName);
        Assert.Equal(200, (await _luna.GetPersonPhoto(id))!.Width);
        Assert.False(await _luna.UpdatePerson("unknown", StandIn.Person, null));
    }

    [Fact]
    public async Task RecognitionEvents_Stop_HaltsTheReconnectTimer()
    {
        var events = StandIn.BehindLicence<RecognitionEvents>([new("Luna-Account-Id", "test-account")]);
        var socket = (WebSocket)typeof(RecognitionEvents).GetField("_webSocket", BindingFlags.Instance | BindingFlags.NonPublic)!.GetValue(events)!;
        ((System.Timers.Timer)typeof(RecognitionEvents).GetField("_reconnectTimer", BindingFlags.Instance | BindingFlags.NonPublic)!.GetValue(events)!).Interval = 200;

        // With a 200 ms interval, the 1500 ms wait spans several timer ticks. The socket must stay
        // Closed through all of them.
        await events.Start();
        await events.Stop();
        await Task.Delay(1500);

        Assert.Equal(WebSocketState.Closed, socket.State);
    }
}
