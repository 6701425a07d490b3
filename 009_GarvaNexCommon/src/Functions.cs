using System.Net;
using System.Text;
using GarvaNex.Common.Interfaces;
using Microsoft.Extensions.Hosting.Systemd;
using Microsoft.Extensions.Hosting.WindowsServices;
using SkiaSharp;

namespace GarvaNex.Common;

/// <summary>
/// Helpers shared by the services, plug-ins and tools: HTTP requests, images, person names.
/// </summary>
public static class Functions
{
    /// <summary>
    /// Sends a request and returns the response body. The key "Bearer" in headers is sent as the
    /// Authorization header. An HTTP error throws an Exception whose InnerException is the
    /// WebException that carries the response.
    /// </summary>
    public static async Task<string> MakeRequest(HttpMethod method, string url, Dictionary<string, string>? headers = null,
        string? contentType = null, string? body = null, int? timeoutMs = null, string? user = null, string? password = null)
    {
        return Encoding.UTF8.GetString(await Send(method, url, headers, contentType, body, timeoutMs, user, password));
    }

    /// <summary>
    /// Downloads an image; null when the response is not an image.
    /// </summary>
    public static async Task<SKImage?> DownloadImage(string url, Dictionary<string, string>? headers)
    {
        return SKImage.FromEncodedData(await Send(HttpMethod.Get, url, headers, null, null, null, null, null));
    }

#pragma warning disable SYSLIB0014 // WebRequest keeps the WebException with its response that callers check
    private static async Task<byte[]> Send(HttpMethod method, string url, Dictionary<string, string>? headers,
        string? contentType, string? body, int? timeoutMs, string? user, string? password)
    {
        var request = (HttpWebRequest)WebRequest.Create(url);
        request.Method = method.Method;
        if (timeoutMs.HasValue)
        {
            request.Timeout = timeoutMs.Value;
        }
        if (user != null)
        {
            request.Credentials = new NetworkCredential(user, password);
        }
        foreach (var header in headers ?? new())
        {
            if (header.Key == "Bearer")
            {
                request.Headers[HttpRequestHeader.Authorization] = "Bearer " + header.Value;
            }
            else
            {
                request.Headers[header.Key] = header.Value;
            }
        }
        if (contentType != null)
        {
            request.ContentType = contentType;
        }
        try
        {
            if (body != null)
            {
                var data = Encoding.UTF8.GetBytes(body);
                using var stream = await request.GetRequestStreamAsync();
                await stream.WriteAsync(data);
            }
            using var response = await request.GetResponseAsync();
            using var memory = new MemoryStream();
            await response.GetResponseStream().CopyToAsync(memory);
            return memory.ToArray();
        }
        catch (WebException e)
        {
            var text = string.Empty;
            if (e.Response != null)
            {
                using var reader = new StreamReader(e.Response.GetResponseStream());
                text = await reader.ReadToEndAsync();
            }
            throw new Exception($"{method} {url}: {e.Message} {text}".TrimEnd(), e);
        }
    }
#pragma warning restore SYSLIB0014

    public static string BitmapToBase64(SKImage image)
    {
        using var data = image.Encode(SKEncodedImageFormat.Jpeg, 100);
        return Convert.ToBase64String(data.ToArray());
    }

    public static SKBitmap? Base64ToBitmap(string base64)
    {
        return SKBitmap.Decode(Convert.FromBase64String(base64));
    }

    /// <summary>
    /// Scales the image down so that its longer side is maxSize; a smaller image is returned as is.
    /// </summary>
    public static SKImage ResizeImageIfTooBig(this SKImage image, int maxSize)
    {
        var longer = Math.Max(image.Width, image.Height);
        if (longer <= maxSize)
        {
            return image;
        }
        using var bitmap = SKBitmap.FromImage(image);
        using var resized = ResizeImage(bitmap, image.Width * maxSize / longer, image.Height * maxSize / longer);
        return SKImage.FromBitmap(resized);
    }

    /// <summary>
    /// Scales the bitmap to fit inside width x height, keeping its proportions.
    /// </summary>
    public static SKBitmap ResizeTemplate(SKBitmap bitmap, float width, float height)
    {
        var scale = Math.Min(width / bitmap.Width, height / bitmap.Height);
        return ResizeImage(bitmap, Math.Max(1, (int)(bitmap.Width * scale)), Math.Max(1, (int)(bitmap.Height * scale)));
    }

    public static SKBitmap ResizeImage(SKBitmap bitmap, int width, int height)
    {
        return bitmap.Resize(new SKImageInfo(width, height), SKFilterQuality.High);
    }

    /// <summary>
    /// Breaks the text into lines no wider than maxWidth, at spaces and line breaks.
    /// </summary>
    public static List<string> WrapText(SKPaint paint, string text, int maxWidth)
    {
        var lines = new List<string>();
        foreach (var paragraph in text.Split('\n'))
        {
            var line = string.Empty;
            foreach (var word in paragraph.Split(' ', StringSplitOptions.RemoveEmptyEntries))
            {
                var candidate = line.Length == 0 ? word : line + " " + word;
                if (line.Length > 0 && paint.MeasureText(candidate) > maxWidth)
                {
                    lines.Add(line);
                    candidate = word;
                }
                line = candidate;
            }
            lines.Add(line);
        }
        return lines;
    }

    /// <summary>
    /// "Last First Middle (SSNO)", empty parts left out; the SSNO only when withSsno.
    /// </summary>
    public static string GetFullName(PersonInfo person, bool withSsno)
    {
        var parts = new List<string?> { person.LastName, person.FirstName, person.MiddleName };
        if (withSsno && !string.IsNullOrEmpty(person.SSNO))
        {
            parts.Add($"({person.SSNO})");
        }
        return string.Join(" ", parts.Where(p => !string.IsNullOrEmpty(p)));
    }

    /// <summary>
    /// Reads back what GetFullName wrote.
    /// </summary>
    public static PersonInfo ParsePersonInfo(string userData)
    {
        var person = new PersonInfo();
        var names = (userData ?? string.Empty).Split(' ', StringSplitOptions.RemoveEmptyEntries).ToList();
        if (names.Count > 0 && names[^1].StartsWith('(') && names[^1].EndsWith(')'))
        {
            person.SSNO = names[^1].Trim('(', ')');
            names.RemoveAt(names.Count - 1);
        }
        person.LastName = names.ElementAtOrDefault(0);
        person.FirstName = names.ElementAtOrDefault(1);
        person.MiddleName = names.Count > 2 ? string.Join(" ", names.Skip(2)) : null;
        return person;
    }

    public static bool IsRunningAsService()
    {
        return OperatingSystem.IsWindows() ? WindowsServiceHelpers.IsWindowsService() : SystemdHelpers.IsSystemdService();
    }
}
