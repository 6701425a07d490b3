using System.Net;
using System.Net.Sockets;
using System.Text;
using GarvaNex.Common.Interfaces;
using GarvaNex.Common.Models;
using GarvaNex.Common.Models.Database;
using GarvaNex.Common.Services;
using SkiaSharp;

namespace GarvaNex.Common.Tests;

public class LicenseTests
{
    [Fact]
    public void UnknownFeatureIsNotFound()
    {
        var info = LicenseManager.GetLicenseInfo("NoSuchFeature");

        Assert.False(info.IsOk);
        Assert.Equal("Not found", info.ExpireString);
        Assert.Contains("NoSuchFeature", info.ErrorMessage);
    }

    [Fact]
    public void KnownFeatureIsRefusedByTheLicenceServer()
    {
        var info = LicenseManager.GetLicenseInfo("HtBioMainFeature");

        Assert.False(info.IsOk);
        Assert.Equal("Unknown", info.ExpireString);
        Assert.StartsWith("Failed to check license", info.ErrorMessage);
    }
}

public class DatabaseServiceTests
{
    [Fact]
    public async Task RelationsAndLastUpdateTimeLiveInTheSqliteFile()
    {
        File.Delete(Path.Combine(AppContext.BaseDirectory, "common-tests.db"));
        using var db = new DatabaseService();
        await db.MigrateAsync();
        Assert.False(db.HasRecords());
        Assert.Equal(new DateTime(1753, 1, 2), await db.GetLastUpdateTime());

        var relations = new List<PersonRelation>
        {
            new() { DataProviderId = "p1", FaceRecognitionId = "f1", CardNum = "100" },
            new() { DataProviderId = "p2", FaceRecognitionId = "f2", CardNum = "200" },
            new() { DataProviderId = "p3", FaceRecognitionId = null, CardNum = "300" },
        };
        await db.UpdateRelations(relations);
        Assert.Empty(relations);
        // The Replicator opens a new service for each change, as here and below.
        using (var next = new DatabaseService())
        {
            await next.UpdateRelations(new List<PersonRelation> { new() { DataProviderId = "p2", FaceRecognitionId = "f2b", CardNum = "201" } });
        }

        Assert.True(db.HasRecords());
        Assert.Equal("f1", await db.SelectFaceRecognitionIdByCardNum("100"));
        Assert.Equal("f2b", await db.SelectFaceRecognitionIdByDataProviderId("p2"));
        Assert.Null(await db.SelectFaceRecognitionIdByCardNum("300"));
        Assert.Equal("201", await db.SelectCard("f2b"));
        Assert.Equal(new[] { "f1", "f2b" }, (await db.GetFaceRecognitionIds()).OrderBy(i => i));
        Assert.Equal(new[] { "p1", "p2" }, (await db.GetDataProviderIds()).OrderBy(i => i));

        using (var next = new DatabaseService())
        {
            await next.RemoveRelations(new List<string> { "p1" });
        }
        Assert.Equal(new[] { "p2" }, await db.GetDataProviderIds());

        var time = new DateTime(2026, 5, 1, 10, 0, 0);
        await db.SetLastUpdateTime(time);
        using (var next = new DatabaseService())
        {
            await next.SetLastUpdateTime(time.AddHours(1));
        }
        Assert.Equal(time.AddHours(1), await db.GetLastUpdateTime());
    }
}

public class ListenerTests
{
    [Fact]
    public async Task SyslogDatagramIsRaisedWithItsParts()
    {
        int port;
        using (var probe = new UdpClient(0))
        {
            port = ((IPEndPoint)probe.Client.LocalEndPoint!).Port;
        }
        var listener = new Listener("127.0.0.1", port);
        var received = new TaskCompletionSource<SyslogMessage>();
        listener.MessageReceived += m => received.TrySetResult(m);
        listener.Start();
        try
        {
            using var client = new UdpClient();
            var data = Encoding.UTF8.GetBytes("<34>Oct  5 22:14:15 reader1 card 4711 at door");
            await client.SendAsync(data, data.Length, "127.0.0.1", port);

            var message = await received.Task.WaitAsync(TimeSpan.FromSeconds(10));
            Assert.Equal(34, message.Priority);
            Assert.Equal("reader1", message.Host);
            Assert.Equal("card 4711 at door", message.Message);
            Assert.Equal(new DateTime(DateTime.Now.Year, 10, 5, 22, 14, 15), message.Timestamp);
        }
        finally
        {
            listener.Stop();
        }
    }

    [Fact]
    public void BadAddressIsRefused()
    {
        Assert.Throws<ArgumentException>(() => new Listener("not-an-ip", 514));
        Assert.Throws<ArgumentOutOfRangeException>(() => new Listener("ANY", 70000));
    }
}

public class CardFormatterTests
{
    private const string Wiegand26 = "pffffffffnnnnnnnnnnnnnnnnp";

    [Fact]
    public void Wiegand26CarriesFacilityNumberAndParity()
    {
        var code = CardFormatter.Encode(12345, Wiegand26, 18);

        Assert.Equal("0" + "00010010" + "0011000000111001" + "1", code);
        Assert.Equal(26, code.Length);
    }

    [Fact]
    public void DecodeReadsTheFormatOfTheCodesLengthIntoTheTarget()
    {
        var code = CardFormatter.Encode(12345, Wiegand26, 18);

        var number = CardFormatter.Decode(code, "nnnnnnnnnnnnnnnnnnnnnnnnnnnnnnnnnn;" + Wiegand26, "ffffffffnnnnnnnnnnnnnnnn");

        Assert.Equal(18L * 65536 + 12345, Convert.ToInt64(number, 2));
        Assert.Equal(string.Empty, CardFormatter.Decode("0101", Wiegand26, "nnnn"));
    }

    [Fact]
    public void VariableLengthWidensAndReverseBytesSwapsTheNumber()
    {
        Assert.Equal("11111111111111111", CardFormatter.Encode(0x1FFFF, "nnnnnnnnnnnnnnnn", 0, false, true));
        Assert.Equal("1111111111111111", CardFormatter.Encode(0x1FFFF, "nnnnnnnnnnnnnnnn", 0, false));
        Assert.Equal("0011010000010010", CardFormatter.Encode(0x1234, "nnnnnnnnnnnnnnnn", 0, false, false, true));
    }
}

public class FunctionsTests
{
    [Fact]
    public void FullNameIsReadBack()
    {
        var person = new PersonInfo { LastName = "Doe", FirstName = "John", MiddleName = "Quincy", SSNO = "123" };

        var back = Functions.ParsePersonInfo(Functions.GetFullName(person, true));

        Assert.Equal("Doe John Quincy (123)", person.GetFullName());
        Assert.Equal("Doe John Quincy", Functions.GetFullName(person, false));
        Assert.Equal(("Doe", "John", "Quincy", "123"), (back.LastName, back.FirstName, back.MiddleName, back.SSNO));
    }

    [Fact]
    public void ImagesAreResizedToFit()
    {
        using var bitmap = new SKBitmap(400, 200);

        Assert.Equal((100, 50), Size(Functions.ResizeTemplate(bitmap, 100f, 100f)));
        using var image = SKImage.FromBitmap(bitmap);
        Assert.Equal(200, image.ResizeImageIfTooBig(200).Width);
        Assert.Same(image, image.ResizeImageIfTooBig(500));
        var back = Functions.Base64ToBitmap(Functions.BitmapToBase64(image))!;
        Assert.Equal((400, 200), Size(back));

        static (int, int) Size(SKBitmap b) => (b.Width, b.Height);
    }

    [Fact]
    public void TextIsWrappedToTheWidth()
    {
        using var paint = new SKPaint { TextSize = 20 };
        var width = (int)paint.MeasureText("alpha beta") + 1;

        var lines = Functions.WrapText(paint, "alpha beta gamma\ndelta", width);

        Assert.Equal(new[] { "alpha beta", "gamma", "delta" }, lines);
    }
}

public class ConfigurationTests
{
    [Fact]
    public void ValuesAreReadFromTopLevelAndGroups()
    {
        Assert.Equal("514", Configuration.GetValue("ListenPort"));
        Assert.Equal(80, Configuration.GetIntValue("Similarity", "Identification"));
        Assert.True(Configuration.GetBoolValue("UseRelay", "Identification"));
        Assert.Null(Configuration.GetValue("Similarity"));
        Assert.Equal(0, Configuration.GetIntValue("Missing", "Identification"));
    }
}

public class ConverterHexImageTests
{
    [Theory]
    [InlineData(1, 8 * 4 * 2)]
    [InlineData(2, 2 * 1 * 8)]
    public async Task EncodedImageDecodesBack(int version, int size)
    {
        using var bitmap = new SKBitmap(8, 4);
        bitmap.Erase(new SKColor(200, 0, 0));
        var data = await ConverterHexImage.EncodeImage(bitmap, version);
        Assert.Equal(size, data.Length);

        var hexPath = Path.GetTempFileName();
        var pngPath = hexPath + ".png";
        await File.WriteAllBytesAsync(hexPath, data);
        // A larger file left at the path is replaced, not written over.
        await File.WriteAllBytesAsync(pngPath, new byte[100000]);
        await ConverterHexImage.DecodeImage(8, 4, hexPath, pngPath, SKEncodedImageFormat.Png, version);

        using var decoded = SKBitmap.Decode(pngPath);
        var pixel = decoded.GetPixel(3, 2);
        Assert.InRange(pixel.Red, 195, 210);
        Assert.InRange(pixel.Green, 0, 8);
        Assert.True(new FileInfo(pngPath).Length < 100000);
    }
}

public class CounterTests
{
    [Fact]
    public void ConcurrentAddsNeverRepeat()
    {
        var counter = new Counter();
        var values = new System.Collections.Concurrent.ConcurrentBag<int>();

        Parallel.For(0, 1000, _ => values.Add(counter.Add()));

        Assert.Equal(Enumerable.Range(1, 1000), values.OrderBy(v => v));
    }
}
