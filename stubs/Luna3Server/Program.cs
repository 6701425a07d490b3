// Stand-in for the face recognition server (storage/matching API and event WebSocket) that
// 013 Luna3Recognition calls. Keeps everything in memory; start it with the port: Luna3Server 5103
using System.Text.Json;
using System.Text.Json.Serialization;
using FaceServerStub;
using Microsoft.AspNetCore.Mvc;

var app = Luna3Server.ServerApp.Build(int.Parse(args[0]));
app.Run();

namespace Luna3Server
{
    public class Person
    {
        public string Id { get; set; } = Guid.NewGuid().ToString();
        public DateTime CreateTime { get; set; } = DateTime.UtcNow;
        public List<string> Lists { get; set; } = [];
        public List<string> Descriptors { get; set; } = [];
        public string UserData { get; set; } = string.Empty;
        public string ExternalId { get; set; } = string.Empty;
    }

    public record PersonData(string? UserData, string? ExternalId);

    public record Rect(int X, int Y, int Width, int Height);

    public record DescrFace(double Score, string Id, Rect Rect, [property: JsonPropertyName("rectISO")] Rect RectIso);

    public record Candidate(double Similarity, string PersonId, string DescriptorId, string UserData);

    /// <summary>
    /// Routes under /{version}/ as the plug-in calls them (X-Auth-Token required), the event WebSocket at /ws
    /// and the stand-in's own camera route POST /frames?camera_id=&amp;camera_name=&amp;list_id= (raw image
    /// body), which makes a descriptor of the frame, matches it and pushes the event to the WebSockets.
    /// </summary>
    public static class ServerApp
    {
        private static readonly JsonSerializerOptions JsonOptions = new() { PropertyNamingPolicy = JsonNamingPolicy.SnakeCaseLower };

        public static WebApplication Build(int port)
        {
            var builder = WebApplication.CreateBuilder();
            builder.WebHost.UseUrls($"http://127.0.0.1:{port}");
            builder.Services.ConfigureHttpJsonOptions(o => o.SerializerOptions.PropertyNamingPolicy = JsonNamingPolicy.SnakeCaseLower);
            var app = builder.Build();
            app.UseWebSockets();

            var gate = new object();
            var descriptors = new Dictionary<string, FaceImage>();
            var persons = new Dictionary<string, Person>();
            var sockets = new EventSockets();

            // Best match of a descriptor against a person's linked descriptors.
            Candidate? Match(FaceImage face, Person person) => person.Descriptors
                .Select(d => new Candidate(face.Similarity(descriptors[d]), person.Id, d, person.UserData))
                .MaxBy(c => c.Similarity);

            string NewDescriptor(FaceImage face)
            {
                var id = Guid.NewGuid().ToString();
                descriptors[id] = face;
                return id;
            }

            var api = app.MapGroup("/{version:int}");
            // Only checks that X-Auth-Token is present and non-empty, so any value passes, whereas
            // the real server checks the token itself.
            api.AddEndpointFilter(async (context, next) =>
                string.IsNullOrEmpty(context.HttpContext.Request.Headers["X-Auth-Token"]) ? Results.Unauthorized() : await next(context));

            api.MapPost("/storage/descriptors", async (HttpRequest request) =>
            {
                var face = FaceImage.ParseBase64(await new StreamReader(request.Body).ReadToEndAsync());
                if (face == null)
                {
                    return Results.BadRequest(new { error = "image cannot be decoded" });
                }
                lock (gate)
                {
                    // One face per image, its rectangle the whole image.
                    var rect = new Rect(0, 0, face.Width, face.Height);
                    DescrFace[] faces = face.HasFace ? [new DescrFace(face.Score, NewDescriptor(face), rect, rect)] : [];
                    return Results.Created((string?)null, new { faces });
                }
            });

            api.MapPost("/storage/persons", (PersonData data) =>
            {
                var person = new Person { UserData = data.UserData ?? string.Empty, ExternalId = data.ExternalId ?? string.Empty };
                lock (gate)
                {
                    persons[person.Id] = person;
                }
                return Results.Created((string?)null, new { person_id = person.Id });
            });

            api.MapGet("/storage/persons/{id}", (string id) =>
            {
                lock (gate)
                {
                    return persons.TryGetValue(id, out var person) ? Results.Json(person) : Results.NotFound();
                }
            });

            api.MapPatch("/storage/persons/{id}", (string id, PersonData data) =>
            {
                lock (gate)
                {
                    if (!persons.TryGetValue(id, out var person))
                    {
                        return Results.NotFound();
                    }
                    person.UserData = data.UserData ?? person.UserData;
                    person.ExternalId = data.ExternalId ?? person.ExternalId;
                    return Results.NoContent();
                }
            });

            api.MapDelete("/storage/persons/{id}", (string id) =>
            {
                lock (gate)
                {
                    return persons.Remove(id) ? Results.NoContent() : Results.NotFound();
                }
            });

            api.MapGet("/storage/persons/{id}/linked_descriptors", (string id) =>
            {
                lock (gate)
                {
                    return persons.TryGetValue(id, out var person) ? Results.Json(new { descriptors = person.Descriptors }) : Results.NotFound();
                }
            });

            // Attach and detach of descriptors and lists: the "do" query value picks the action.
            IResult Link(string id, string? linkId, string? action, Func<Person, List<string>> links, bool mustExist)
            {
                lock (gate)
                {
                    if (!persons.TryGetValue(id, out var person) || string.IsNullOrEmpty(linkId) || (mustExist && !descriptors.ContainsKey(linkId)))
                    {
                        return Results.NotFound();
                    }
                    var list = links(person);
                    switch (action)
                    {
                        case "attach":
                            if (!list.Contains(linkId))
                            {
                                list.Add(linkId);
                            }
                            return Results.NoContent();
                        case "detach":
                            return list.Remove(linkId) ? Results.NoContent() : Results.NotFound();
                        default:
                            return Results.BadRequest(new { error = "do must be attach or detach" });
                    }
                }
            }

            api.MapPatch("/storage/persons/{id}/linked_descriptors", (string id, [FromQuery(Name = "descriptor_id")] string? descriptorId, [FromQuery(Name = "do")] string? action) =>
                Link(id, descriptorId, action, p => p.Descriptors, true));

            api.MapPatch("/storage/persons/{id}/linked_lists", (string id, [FromQuery(Name = "list_id")] string? listId, [FromQuery(Name = "do")] string? action) =>
                Link(id, listId, action, p => p.Lists, false));

            // A list exists as the persons linked to it; count is the list total, persons one page of it.
            api.MapGet("/storage/lists/{id}", (string id, [FromQuery(Name = "page_size")] int? pageSize, int? page) =>
            {
                int size = Math.Max(pageSize ?? 10, 1);
                lock (gate)
                {
                    var members = persons.Values.Where(p => p.Lists.Contains(id)).OrderBy(p => p.CreateTime).ToList();
                    var pageItems = members.Skip((Math.Max(page ?? 1, 1) - 1) * size).Take(size);
                    return Results.Json(new { count = members.Count, persons = pageItems, list_data = string.Empty });
                }
            });

            api.MapGet("/storage/portraits/{id}", (string id) =>
            {
                lock (gate)
                {
                    return descriptors.TryGetValue(id, out var face) ? Results.File(face.Data, face.MimeType) : Results.NotFound();
                }
            });

            api.MapPost("/matching/verify", ([FromQuery(Name = "descriptor_id")] string? descriptorId, [FromQuery(Name = "person_id")] string? personId) =>
            {
                lock (gate)
                {
                    if (descriptorId == null || personId == null || !descriptors.TryGetValue(descriptorId, out var face) || !persons.TryGetValue(personId, out var person))
                    {
                        return Results.NotFound();
                    }
                    var candidate = Match(face, person);
                    return Results.Json(new { candidates = candidate == null ? [] : new[] { candidate } });
                }
            });

            app.Map("/ws", async (HttpContext context) =>
            {
                if (!context.WebSockets.IsWebSocketRequest)
                {
                    return Results.BadRequest();
                }
                await sockets.Serve(await context.WebSockets.AcceptWebSocketAsync(), context.RequestAborted);
                return Results.Empty;
            });

            app.MapPost("/frames", async (HttpRequest request, [FromQuery(Name = "camera_id")] string? cameraId, [FromQuery(Name = "camera_name")] string? cameraName, [FromQuery(Name = "list_id")] string? listId) =>
            {
                using var body = new MemoryStream();
                await request.Body.CopyToAsync(body);
                var face = FaceImage.Parse(body.ToArray());
                if (face == null || !face.HasFace)
                {
                    return Results.UnprocessableEntity(new { error = "no face in the frame" });
                }
                object message;
                lock (gate)
                {
                    var candidates = persons.Values
                        .Where(p => listId == null || p.Lists.Contains(listId))
                        .Select(p => Match(face, p)).OfType<Candidate>()
                        .OrderByDescending(c => c.Similarity).Take(3).ToList();
                    message = new
                    {
                        timestamp = (DateTime.UtcNow - DateTime.UnixEpoch).TotalSeconds,
                        event_type = "search",
                        result = new { candidates, face = new { score = face.Score, id = Guid.NewGuid().ToString() } },
                        template = new { descriptor_id = NewDescriptor(face) },
                        candidate = new { list_id = listId ?? string.Empty },
                        authorization = new { token_data = cameraName ?? string.Empty, token_id = cameraId ?? string.Empty },
                        source = "frames",
                    };
                }
                var json = JsonSerializer.Serialize(message, JsonOptions);
                int sent = await sockets.Broadcast(json);
                return Results.Content($"{{\"sent\":{sent},\"message\":{json}}}", "application/json");
            });

            return app;
        }
    }
}
