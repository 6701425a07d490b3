// Stand-in for the door face terminal (a device): the two routes 016 LunaFastTerminal calls, behind
// Basic authentication (a 401 challenge makes the client send its credentials):
// GET /ISAPI/AccessControl/RemoteControl/door/capabilities and PUT /ISAPI/AccessControl/RemoteControl/door/1.
using System.Collections.Concurrent;
using System.Net;
using System.Text;
using System.Xml.Linq;

namespace LunaFastTerminalStub
{
    public class Terminal
    {
        private const string DoorPath = "/ISAPI/AccessControl/RemoteControl/door/1";
        private const string CapabilitiesPath = "/ISAPI/AccessControl/RemoteControl/door/capabilities";

        private readonly HttpListener _listener = new();
        private readonly string _authorization;

        /// <summary>
        /// Each door command taken: (open or close, the text shown).
        /// </summary>
        public ConcurrentQueue<(string Cmd, string Text)> Commands { get; } = new();

        public string Door { get; private set; } = "close";

        public event Action<string>? Log;

        public Terminal(int port, string user, string password)
        {
            _listener.Prefixes.Add($"http://127.0.0.1:{port}/");
            _authorization = "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes($"{user}:{password}"));
        }

        public void Start()
        {
            _listener.Start();
            _ = Task.Run(async () =>
            {
                while (_listener.IsListening)
                {
                    try
                    {
                        var context = await _listener.GetContextAsync();
                        using var response = context.Response;
                        var (status, body) = Handle(context.Request);
                        response.StatusCode = status;
                        response.KeepAlive = false;
                        if (status == 401)
                        {
                            response.AddHeader("WWW-Authenticate", "Basic realm=\"LunaFastTerminal\"");
                        }
                        response.ContentType = "application/xml";
                        var data = Encoding.UTF8.GetBytes(body);
                        response.OutputStream.Write(data);
                    }
                    catch (Exception e) when (_listener.IsListening)
                    {
                        Log?.Invoke(e.Message);
                    }
                    catch (Exception)
                    {
                        // Stopped.
                    }
                }
            });
        }

        public void Stop()
        {
            _listener.Stop();
        }

        private (int, string) Handle(HttpListenerRequest request)
        {
            var path = request.Url!.AbsolutePath;
            if (request.Headers["Authorization"] != _authorization)
            {
                Log?.Invoke($"{request.HttpMethod} {path}: 401, asks for credentials");
                request.InputStream.CopyTo(Stream.Null);
                return (401, Status(4, "Unauthorized"));
            }
            if (path == CapabilitiesPath && request.HttpMethod == "GET")
            {
                Log?.Invoke($"GET {path}: door {Door}");
                return (200, $"<RemoteControlDoor><doorNo>1</doorNo><state>{Door}</state><cmd opt=\"open,close\"/></RemoteControlDoor>");
            }
            if (path == DoorPath && request.HttpMethod == "PUT")
            {
                using var reader = new StreamReader(request.InputStream, Encoding.UTF8);
                var body = reader.ReadToEnd();
                try
                {
                    var root = XDocument.Parse(body).Root!;
                    var cmd = root.Element("cmd")?.Value ?? string.Empty;
                    var text = root.Element("selfDefineInfo")?.Value ?? string.Empty;
                    if (cmd != "open" && cmd != "close")
                    {
                        Log?.Invoke($"PUT {path}: 400, unknown cmd '{cmd}'");
                        return (400, Status(4, "Invalid Content"));
                    }
                    Door = cmd;
                    Commands.Enqueue((cmd, text));
                    Log?.Invoke($"PUT {path}: door {cmd}, shows '{text}'");
                    return (200, Status(1, "OK"));
                }
                catch (System.Xml.XmlException e)
                {
                    Log?.Invoke($"PUT {path}: 400, {e.Message}");
                    return (400, Status(6, "Invalid XML Content"));
                }
            }
            Log?.Invoke($"{request.HttpMethod} {path}: 404");
            return (404, Status(4, "Invalid Operation"));
        }

        private static string Status(int code, string text)
        {
            return $"<ResponseStatus><statusCode>{code}</statusCode><statusString>{text}</statusString></ResponseStatus>";
        }
    }
}
