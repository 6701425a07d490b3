using System.Text.Json.Nodes;
using GarvaNex.Common.Interfaces;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.DependencyInjection;
using SkiaSharp;
using VisirServer;

namespace GarvaNex.Visir.Tests;

/// <summary>
/// Starts the stand-in server on a free loopback port (category Staff, template Access with field CardCode,
/// camera Entrance) and points appsettings.json beside the tests at it before the plug-in reads it.
/// </summary>
public sealed class VisirFixture : IAsyncLifetime
{
    private WebApplication _app = null!;

    public Store Store { get; private set; } = null!;
    public string BaseUrl { get; private set; } = string.Empty;

    public async Task InitializeAsync()
    {
        _app = Program.Build(["0", "--category", "Staff", "--template", "Access", "--field", "CardCode", "--camera", "Entrance"]);
        await _app.StartAsync();
        Store = _app.Services.GetRequiredService<Store>();
        BaseUrl = _app.Urls.First();
        string file = Path.Combine(AppContext.BaseDirectory, "appsettings.json");
        var settings = JsonNode.Parse(File.ReadAllText(file))!;
        settings["server"] = new Uri(BaseUrl).Authority;
        File.WriteAllText(file, settings.ToJsonString());
    }

    public async Task DisposeAsync()
    {
        await _app.StopAsync();
        await _app.DisposeAsync();
    }

    /// <summary>
    /// A camera frame through the stand-in's own route; returns its answer (detectedFaceId, candidates, delivered).
    /// </summary>
    public async Task<JsonNode> PostFrame(SKImage frame)
    {
        using var client = new HttpClient();
        var response = await client.PostAsync(BaseUrl + "/stand-in/cameras/Entrance/frames", new ByteArrayContent(frame.Encode(SKEncodedImageFormat.Jpeg, 95).ToArray()));
        response.EnsureSuccessStatusCode();
        return JsonNode.Parse(await response.Content.ReadAsStringAsync())!;
    }

    /// <summary>
    /// A synthetic face: grey ellipses placed by the seed; extra adds one more small ellipse, as another
    /// shot of the same face.
    /// </summary>
    public static SKImage Face(int seed, bool extra = false)
    {
        var random = new Random(seed);
        using var bitmap = new SKBitmap(96, 96);
        using (var canvas = new SKCanvas(bitmap))
        {
            canvas.Clear(SKColors.Gray);
            using var paint = new SKPaint { IsAntialias = true };
            for (int i = 0; i < 8; i++)
            {
                paint.Color = new SKColor((byte)random.Next(256), (byte)random.Next(256), (byte)random.Next(256));
                canvas.DrawOval(random.Next(96), random.Next(96), 8 + random.Next(30), 8 + random.Next(30), paint);
            }
            if (extra)
            {
                paint.Color = SKColors.White;
                canvas.DrawOval(10, 10, 3, 3, paint);
            }
        }
        return SKImage.FromEncodedData(SKImage.FromBitmap(bitmap).Encode(SKEncodedImageFormat.Jpeg, 95));
    }

    public static PersonInfo Person(string lastName, string cardNumber = "1001")
    {
        return new PersonInfo { LastName = lastName, FirstName = "John", MiddleName = "Q", SSNO = "123", CardNumber = cardNumber };
    }
}

[CollectionDefinition("Visir")]
public sealed class VisirCollection : ICollectionFixture<VisirFixture>
{
}
