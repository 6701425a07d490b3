/*
 * Reads the driver manager's list of drivers and posts card commands to one controller. Each URL
 * is built from the configured host and, for a send, from the driver serial number and the
 * controller UUID.
 */
using Newtonsoft.Json;
using System.Text;
using TalvaTix.CardEmulation.Dto;

namespace TalvaTix.CardEmulation;

/// <summary>
/// Talks to the driver manager over HTTP with JSON bodies.
/// </summary>
public class LyrixCardEmulator : ILyrixCardEmulator
{
    /// <summary>
    /// A single static client is shared by every instance and every call.
    /// </summary>
    private static readonly HttpClient HttpClient = new();

    public async Task<GetControllersResponseDto> GetControllersAsync(DriverManagerOptions driverManagerOptions, CancellationToken cancellationToken = default)
    {
        using var response = await HttpClient.GetAsync($"http://{driverManagerOptions.Host}/drivers", cancellationToken);
        // A non-success status throws HttpRequestException before the body is read.
        response.EnsureSuccessStatusCode();
        var json = await response.Content.ReadAsStringAsync(cancellationToken);
        // A body of JSON null yields an empty response with no drivers instead of null.
        return JsonConvert.DeserializeObject<GetControllersResponseDto>(json) ?? new GetControllersResponseDto();
    }

    public async Task SendCardAsync(DriverManagerOptions driverManagerOptions, ControllerOptions controllerOptions, SendCardRequest sendCardRequest, CancellationToken cancellationToken = default)
    {
        var url = $"http://{driverManagerOptions.Host}/drivers/{controllerOptions.SerialNumber}/controllers/{controllerOptions.Uuid}/card";
        // Newtonsoft.Json writes the byte[] card property as a Base64 string.
        using var content = new StringContent(JsonConvert.SerializeObject(sendCardRequest), Encoding.UTF8, "application/json");
        using var response = await HttpClient.PostAsync(url, content, cancellationToken);
        response.EnsureSuccessStatusCode();
    }
}
