using LyrixApiReference;

namespace GarvaNex.Lyrix.Tests;

public class CardlibClientTests
{
    [Fact]
    public async Task LogonThenGetCards_ThroughTheClient_ReturnsTheServiceCards()
    {
        using var service = new StandIn("LyrixSoapServer", "--UserName", "operator", "--Password", "secret", "--Cards:0=5001", "--Cards:1=5002");
        var client = new CardlibIntegrationService2Client(CardlibIntegrationService2Client.EndpointConfiguration.CardlibIntegrationService2Port,
            $"http://127.0.0.1:{service.Port}/services/CardlibIntegrationService2Port");

        var session = await client.logonAsync("operator", "secret");
        var cards = await client.getCardsAsync(session, "1");

        Assert.Equal(new long[] { 5001, 5002 }, cards.getCardsReturn.Select(c => c.cardNumber));
        await client.CloseAsync();
    }
}
