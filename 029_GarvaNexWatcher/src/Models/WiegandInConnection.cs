/*
 * Listens on a Wiegand input port for an access point and forwards every received card code as a
 * card event. The listener decodes the raw code with the configured input and target formats into
 * a binary digit string and converts it to a decimal card number. The event is sent even when
 * decoding fails or yields nothing. Each start uses a fresh cancellation source.
 */
namespace GarvaNex.Watcher.Models;

using System;
using System.Threading;
using System.Threading.Tasks;
using Common.Constants;
using Common.Services;
using Services;

public class WiegandInConnection : ListenerConnectionBase
{
    private CancellationTokenSource? _cancellation;

    public WiegandInConnection(Logger logger, string wiegandInPortUrl, AccessPoint accessPoint, int messageWaitingTimeSeconds)
        : base(logger, accessPoint, messageWaitingTimeSeconds)
    {
        _parameters.PortUrl = wiegandInPortUrl;
        _parameters.MessageWaitingTimeSeconds = messageWaitingTimeSeconds;
        _isEnabled = true;
    }

    public override async Task StartAsync()
    {
        _cancellation?.Dispose();
        _cancellation = new CancellationTokenSource();
        ResetTime();

        await ListenerTasksService.StartListenerTaskAsync(
            _logger, _parameters, WiegandInListener,
            nameof(WiegandInListener),
            v => _isStarted = v, v => _isEnabled = v,
            v => _requestLastTime = v, v => _lastMessageTime = v,
            StopAsync,
            _cancellation.Token);
    }

    private void WiegandInListener(string cardCode, string accessPointName)
    {
        var cardEvent = new CardEventArgs { AccessPointName = accessPointName, CardCode = cardCode };

        // Decoding errors are logged and swallowed, so the card event is still sent, only without
        // CardNumber.
        try
        {
            // Decode returns a binary digit string.
            var binaryNumber = CardFormatter.Decode(cardCode, _wiegandInputFormats, _wiegandTargetFormat);

            if (!string.IsNullOrEmpty(binaryNumber))
            {
                // Parses base 2 into a long and writes it in decimal, e.g. "1011" becomes "11";
                // more than 64 digits throws, and the catch below handles it.
                cardEvent.CardNumber = Convert.ToInt64(binaryNumber, 2).ToString();
            }
        }
        catch (Exception ex)
        {
            _logger.LogAccessPoint(NLog.LogLevel.Error, accessPointName, $"WiegandInListener: {ex.Message}");
        }

        _logger.LogAccessPoint(NLog.LogLevel.Trace, accessPointName, $"Card received: code {cardCode}, cardNumber {cardEvent.CardNumber}");

        NetwiegandReceiver.SendCardEvent(cardEvent);
    }

    public override async Task StopAsync()
    {
        await ListenerTasksService.StopListenerTaskAsync(_logger, _parameters, nameof(WiegandInListener), 
            v => _isStarted = v,
            _cancellation);
    }

    public override bool ShouldStart() => !IsStarted;
}
