using GarvaNex.Common.Interfaces;
using Microsoft.AspNetCore.Builder;

namespace GarvaNex.Luna.Tests;

/// <summary>
/// The jobs both plug-ins share, each against a fresh stand-in; T is the plug-in.
/// </summary>
public abstract class LunaRecognitionTests<T> : IAsyncLifetime where T : IFaceRecognition, new()
{
    private WebApplication _server = null!;
    protected T _luna = default!;

    protected abstract WebApplication BuildServer(int port);

    public async Task InitializeAsync()
    {
        // Reading StandIn.Port runs StandIn's static initialiser by this point at the latest, and
        // that initialiser writes the port into appsettings.json. So the file is written and the
        // server is up before the plug-in is constructed below.
        _server = BuildServer(StandIn.Port);
        await _server.StartAsync();
        _luna = new T();
    }

    public async Task DisposeAsync()
    {
        await _server.StopAsync();
        await _server.DisposeAsync();
    }

    [Fact]
    public async Task CreatePerson_EnrolsAFaceInTheList_AndNotAFaintOneOrAnImageWithoutOne()
    {
        var id = await _luna.CreatePerson(StandIn.Person, StandIn.Face());

        Assert.NotEmpty(id);
        // Both enrolments that find no usable face give an empty id, and the last assertion checks
        // that they add nobody to the list.
        Assert.Equal("", await _luna.CreatePerson(StandIn.Person, StandIn.Face(faint: true)));
        Assert.Equal("", await _luna.CreatePerson(StandIn.Person, StandIn.Blank()));
        Assert.Equal([id], await _luna.GetAllPersonIds());
    }

    [Fact]
    public async Task GetPerson_AndGetPersonPhoto_ReadBackTheEnrolment()
    {
        var id = await _luna.CreatePerson(StandIn.Person, StandIn.Face(200, 260));

        var person = await _luna.GetPerson(id);
        var photo = await _luna.GetPersonPhoto(id);

        Assert.Equal(("Ivanov", "Ivan", "123-45"), (person!.LastName, person.FirstName, person.SSNO));
        Assert.Equal((200, 260), (photo!.Width, photo.Height));
    }

    [Fact]
    public async Task UpdatePerson_RenamesAndReplacesThePhoto_AndIsFalseForAnUnknownId()
    {
        var id = await _luna.CreatePerson(StandIn.Person, StandIn.Face());

        Assert.True(await _luna.UpdatePerson(id, new PersonInfo { LastName = "Petrov", FirstName = "Petr" }, StandIn.OtherFace(240, 300)));
        Assert.Equal("Petrov", (await _luna.GetPerson(id))!.LastName);
        Assert.Equal(240, (await _luna.GetPersonPhoto(id))!.Width);
        Assert.False(await _luna.UpdatePerson("unknown", StandIn.Person, StandIn.Face()));
    }

    [Fact]
    public async Task GetPersonsCount_GetAllPersonIds_AndDeleteAllPersons_GoOverEveryPage()
    {
        var ids = new List<string>();
        for (int i = 0; i < 101; i++)
        {
            ids.Add(await _luna.CreatePerson(StandIn.Person, StandIn.Face()));
        }

        Assert.Equal(101, await _luna.GetPersonsCount());
        // All 101 ids must come back, in enrolment order.
        Assert.Equal(ids, await _luna.GetAllPersonIds());
        await _luna.DeleteAllPersons();
        Assert.Equal(0, await _luna.GetPersonsCount());
    }

    [Fact]
    public async Task DeletePerson_RemovesThePerson_AndPassesOverAnUnknownId()
    {
        var id = await _luna.CreatePerson(StandIn.Person, StandIn.Face());

        await _luna.DeletePerson(id);
        await _luna.DeletePerson(id);

        Assert.Empty(await _luna.GetAllPersonIds());
        await Assert.ThrowsAnyAsync<Exception>(() => _luna.GetPerson(id));
    }
}
