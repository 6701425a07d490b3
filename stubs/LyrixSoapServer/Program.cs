// Stand-in for the card-library integration SOAP service: answers the logon and getCards envelopes
// (SOAP 1.1), keeps the sessions it hands out and returns the cards of its settings. Settings come
// from the command line: --urls http://127.0.0.1:8091 --UserName admin --Password admin --Cards:0=1001
using System.Collections.Concurrent;
using System.Xml.Linq;

XNamespace soap = "http://schemas.xmlsoap.org/soap/envelope/";
XNamespace ns = "http://cardlibrary2.webservices.integration.css.aamsystems.com";

var builder = WebApplication.CreateBuilder(args);
var app = builder.Build();
var sessions = new ConcurrentDictionary<string, string>();
var cards = app.Configuration.GetSection("Cards").Get<long[]>() ?? [];

app.MapPost("/{**path}", async (HttpRequest request) =>
{
    var envelope = await XDocument.LoadAsync(request.Body, LoadOptions.None, request.HttpContext.RequestAborted);
    var operation = envelope.Root?.Element(soap + "Body")?.Elements().FirstOrDefault();
    string Arg(string name) => operation?.Elements().FirstOrDefault(e => e.Name.LocalName == name)?.Value ?? string.Empty;

    switch (operation?.Name.LocalName)
    {
        case "logon":
            if (Arg("aUserName") != app.Configuration["UserName"] || Arg("aPassword") != app.Configuration["Password"])
            {
                return Fault("Incorrect user name or password");
            }
            var session = Guid.NewGuid().ToString();
            sessions[session] = Arg("aUserName");
            return Reply(new XElement(ns + "logonResponse", new XElement(ns + "logonReturn", session)));
        case "getCards":
            if (!sessions.ContainsKey(Arg("aSession")))
            {
                return Fault("Unknown session");
            }
            return Reply(new XElement(ns + "getCardsResponse",
                cards.Select(c => new XElement(ns + "getCardsReturn", new XElement(ns + "cardNumber", c)))));
        default:
            return Fault($"Operation {operation?.Name.LocalName} is not supported", "Client", false);
    }
});

app.Run();

IResult Reply(XElement body, int statusCode = 200) =>
    Results.Content(new XDocument(new XElement(soap + "Envelope", new XAttribute(XNamespace.Xmlns + "soap", soap), new XElement(soap + "Body", body))).ToString(),
        "text/xml; charset=utf-8", null, statusCode);

// An IncorrectLogonException fault is sent as the "fault" detail element.
IResult Fault(string text, string code = "Server", bool logonFault = true) =>
    Reply(new XElement(soap + "Fault",
        new XElement("faultcode", $"soap:{code}"),
        new XElement("faultstring", text),
        logonFault ? new XElement("detail", new XElement(ns + "fault")) : null), 500);
