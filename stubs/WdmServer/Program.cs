// Stand-in for the WDM driver manager: lists its drivers and prints each send-card command
// instead of passing it on to a controller. Settings come from the command line:
// --urls http://127.0.0.1:8090 --Drivers:0=1001 [--Drivers:1=...]
var builder = WebApplication.CreateBuilder(args);
var app = builder.Build();
var drivers = app.Configuration.GetSection("Drivers").Get<uint[]>() ?? [];

app.MapGet("/drivers", () => new { drivers = drivers.Select(d => new { deviceSerialNumberDec = d }) });

app.MapPost("/drivers/{serial}/controllers/{uuid}/card", (uint serial, Guid uuid, SendCard request) =>
{
    if (!drivers.Contains(serial))
    {
        return Results.NotFound($"No driver {serial}");
    }

    Console.WriteLine($"Send card: driver={serial} controller={uuid} door={request.u32Door} card={Convert.ToHexString(request.card ?? [])} bits={request.u8BitCount}");
    return Results.Ok();
});

app.Run();

record SendCard(int u32Door, byte[]? card, int u8BitCount);
