/*
 * Receives syslog datagrams over UDP and raises MessageReceived for each one that parses. Start
 * binds the socket and runs a receive loop on the thread pool. Each datagram is decoded as UTF-8,
 * split by a regex into priority, header and message, and passed to handlers on the loop's thread.
 * Stop cancels the token and closes the socket, which ends the loop. Start can be called again
 * because it creates a new token and socket.
 */
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;

using GarvaNex.Common.Models;
using GarvaNex.Common.Interfaces;

namespace GarvaNex.Common.Services
{
    public sealed class Listener
    {
        private CancellationTokenSource _cancelation;

        private UdpClient? _udpClient;

        private readonly Logger _logger = new("Listener");
        /// <summary>
        /// The priority in angle brackets and the header (a "Mmm dd hh:mm:ss" timestamp followed by
        /// a space-free host name) are both optional. Whatever remains is MSG, so a line with no
        /// header falls through whole into MSG.
        /// </summary>
        private readonly Regex msgRegex = new(@"
		(\<(?<PRI>\d{1,3})\>){0,1}
		(?<HDR>
		  (?<TIMESTAMP>
			(?<MMM>Jan|Feb|Mar|Apr|May|Jun|Jul|Aug|Sep|Oct|Nov|Dec)\s
			(?<DD>[ 0-9][0-9])\s
			(?<HH>[0-9]{2})\:(?<MM>[0-9]{2})\:(?<SS>[0-9]{2})
		  )\s
		  (?<HOSTNAME>
			[^ ]+?
		  )\s
		){0,1}
		(?<MSG>.*)
		", RegexOptions.Compiled | RegexOptions.IgnorePatternWhitespace);

        private readonly IPAddress _address;
        private readonly int _port;

        public delegate void MessageReceivedEventHandler(SyslogMessage e);

        public event MessageReceivedEventHandler? MessageReceived;

        /// <summary>
        /// "any" in any letter case binds to all local addresses; any other text must parse as an
        /// IP address.
        /// </summary>
        public Listener(string address, int port)
        {
            _cancelation = new CancellationTokenSource();

            IPAddress? ipAdd = null;
            if (address.ToUpper() != "ANY")
            {
                if (!IPAddress.TryParse(address, out ipAdd))
                {
                    throw new ArgumentException("IP address is not valid.", "address");
                }
            }

            if (port < 0 || port > 65535)
            {
                throw new ArgumentOutOfRangeException("port", "Port must be between 1 and 65535.");
            }

            if (ipAdd == null)
            {
                ipAdd = IPAddress.Any;
            }


            _address = ipAdd;
            _port = port;
        }


        public void Start()
        {
            // A new token source is created so that a Stop followed by Start has a token that is
            // not yet cancelled.
            _cancelation = new CancellationTokenSource();

            _udpClient = new UdpClient(new IPEndPoint(_address, _port));
            _udpClient.Client.ReceiveBufferSize = 1048576; //1MB

            // The loop is not awaited, so Start returns at once. Errors inside the loop are logged
            // there and do not reach the caller.
            Task.Run(ListenAsync);

            _logger.Write(LogType.Trace, "Listener started");
        }

        public bool IsActive => _udpClient != null && !_cancelation.IsCancellationRequested;

        private async ValueTask ListenAsync()
        {
            while (true)
            {
                try
                {
                    if (_udpClient == null || _cancelation.IsCancellationRequested)
                    {
                        break;
                    }
                    // Waits for the next datagram; cancelling the token ends this wait with
                    // OperationCanceledException.
                    var result = await _udpClient.ReceiveAsync(_cancelation.Token);
                    var baseMessage = Encoding.UTF8.GetString(result.Buffer);

                    var syslogMsg = ParseSyslogMessage(baseMessage);

                    if (syslogMsg != null)
                    {
                        // Handlers run synchronously on the receive loop, so a slow handler delays
                        // reading the next datagram.
                        MessageReceived?.Invoke(syslogMsg);
                    }
                }
                catch (OperationCanceledException)
                {
                    _logger.Write(LogType.Trace, "Listener stopped.");
                    break;
                }
                catch (Exception ex)
                {
                    // Other errors, including exceptions thrown by handlers, are logged and the
                    // loop continues.
                    _logger.Write(LogType.Error, ex.Message, ex);
                }
            }
        }

        /// <summary>
        /// "&lt;13&gt;Mar  5 08:01:02 host1 hello" yields priority 13, a timestamp of 5 March in
        /// the current year at 08:01:02, host "host1" and text "hello". Plain "hello" yields
        /// priority 0, the current time, an empty host and text "hello".
        /// </summary>
        private SyslogMessage? ParseSyslogMessage(string message)
        {
            var match = msgRegex.Match(message);     //Parse message with regex
            if (match == null || string.IsNullOrEmpty(message))   //If we weren't able to parse the syslog message then exit here
            {
                return null;
            }

            // A missing or non-numeric priority leaves the value at 0.
            int.TryParse(match.Groups["PRI"].Value, out var priority);
            var timestamp = DateTime.Now;
            var hostName = string.Empty;
            string messageText;

            if (!string.IsNullOrEmpty(match.Groups["HDR"].Value))
            {
                if (!string.IsNullOrEmpty(match.Groups["TIMESTAMP"].Value))      //If the HDR timestamp was specified then try setting the timestamp to that 
                {
                    try
                    {
                        // The year is not sent, so the current year is used. An impossible date
                        // such as 31 Feb is logged and the receive time is kept.
                        timestamp = new DateTime(DateTime.Now.Year, MonthNumber(match.Groups["MMM"].Value), int.Parse(match.Groups["DD"].Value),
                            int.Parse(match.Groups["HH"].Value), int.Parse(match.Groups["MM"].Value), int.Parse(match.Groups["SS"].Value));
                    }
                    catch (ArgumentException ex)
                    {
                        _logger.Write(LogType.Error, ex.Message, ex);
                    }
                }

                if (!string.IsNullOrEmpty(match.Groups["HOSTNAME"].Value))       //If the HDR hostname was specified then set the host to sat
                {
                    hostName = match.Groups["HOSTNAME"].Value;
                }
            }

            // Sometimes there is no message
            messageText = match.Groups["MSG"].Value ?? string.Empty;

            return new SyslogMessage(priority, timestamp, hostName, messageText);
        }

        /// <summary>
        /// Only the first three letters count, in any case; the input must be at least three
        /// characters long. The regex only matches the twelve English abbreviations.
        /// </summary>
        private static int MonthNumber(string monthName)
        {
            var lcMonthName = monthName.ToLower().Substring(0, 3);

            return lcMonthName switch
            {
                "jan" => 1,
                "feb" => 2,
                "mar" => 3,
                "apr" => 4,
                "may" => 5,
                "jun" => 6,
                "jul" => 7,
                "aug" => 8,
                "sep" => 9,
                "oct" => 10,
                "nov" => 11,
                "dec" => 12,
                _ => throw new Exception("Unrecognised month name: " + monthName)
            };
        }

        /// <summary>
        /// Cancelling first ends the pending receive, so the loop exits through its cancellation
        /// branch.
        /// </summary>
        public void Stop()
        {
            _cancelation.Cancel();
            _udpClient?.Close();
            _udpClient?.Dispose();
            _cancelation.Dispose();
        }
    }
}
