// Stand-in for the face recognition server (detector, extractor, faces, matcher, handler events and event
// WebSocket) that 014 Luna5Recognition calls. Keeps everything in memory; start it with the port: Luna5Server 5105
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.Json.Serialization;
using FaceServerStub;
using Microsoft.AspNetCore.Mvc;

var app = Luna5Server.ServerApp.Build(int.Parse(args[0]));
app.Run();

namespace Luna5Server
{
    public class Face
    {
        public string FaceId { get; set; } = Guid.NewGuid().ToString();
        public DateTime CreateTime { get; set; } = DateTime.UtcNow;
        public string AccountId { get; set; } = string.Empty;
        public string EventId { get; set; } = string.Empty;
        public string UserData { get; set; } = string.Empty;
        public string ExternalId { get; set; } = string.Empty;
        public string Avatar { get; set; } = string.Empty;
        public List<string> Lists { get; set; } = [];

        [JsonIgnore]
        public string AttributeId { get; set; } = string.Empty;
    }

    /// <summary>
    /// An extracted descriptor: the sample it was taken from.
    /// </summary>
    public record Attribute(string SampleId, FaceImage Image);

    public record Candidate(double Similarity, Face Face);

    public record Match(string Label, List<Candidate> Candidates);

    public record FaceAttributes(double Score, List<string> Samples, string AttributeId);

    public record Event(string EventId, string Source, List<string> Samples, FaceAttributes FaceAttributes, List<Match> Matches);

    public record Message(
        [property: JsonPropertyName("event-time")] DateTime EventTime,
        Event Event,
        string HandlerId,
        [property: JsonPropertyName("Luna-Request-id")] string LunaRequestId);

    /// <summary>
    /// Routes under /{version}/ as the plug-in calls them (Luna-Account-Id required), the event WebSocket at /ws
    /// and the stand-in's own camera route POST /frames?source=&amp;handler_id= (raw image body). An event made
    /// through a handler or a frame is matched against all faces and pushed to the WebSockets.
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
            var samples = new Dictionary<string, FaceImage>();
            var attributes = new Dictionary<string, Attribute>();
            var faces = new Dictionary<string, Face>();
            var events = new Dictionary<string, Attribute>();
            var sockets = new EventSockets();

            // Similarity of an image to each face that has a descriptor, best first.
            List<Candidate> MatchFaces(FaceImage image, IEnumerable<Face> candidates) => candidates
                .Where(f => attributes.ContainsKey(f.AttributeId))
                .Select(f => new Candidate(image.Similarity(attributes[f.AttributeId].Image), f))
                .OrderByDescending(c => c.Similarity).ToList();

            string NewSample(FaceImage image)
            {
                var id = Guid.NewGuid().ToString();
                samples[id] = image;
                return id;
            }

            string NewAttribute(string sampleId)
            {
                var id = Guid.NewGuid().ToString();
                attributes[id] = new Attribute(sampleId, samples[sampleId]);
                return id;
            }

            // A handler event: the frame's sample and descriptor, kept for the matcher, and its top matches.
            async Task<Event?> CreateEvent(FaceImage image, string handlerId, string? source)
            {
                if (!image.HasFace)
                {
                    return null;
                }
                Event created;
                lock (gate)
                {
                    var sampleId = NewSample(image);
                    var attributeId = NewAttribute(sampleId);
                    var eventId = Guid.NewGuid().ToString();
                    events[eventId] = attributes[attributeId];
                    var match = new Match(string.Empty, MatchFaces(image, faces.Values).Take(3).ToList());
                    created = new Event(eventId, source ?? string.Empty, [sampleId], new FaceAttributes(image.Score, [sampleId], attributeId), [match]);
                }
                await sockets.Broadcast(JsonSerializer.Serialize(new Message(DateTime.UtcNow, created, handlerId, Guid.NewGuid().ToString()), JsonOptions));
                return created;
            }

            var api = app.MapGroup("/{version:int}");
            // Only checks that Luna-Account-Id is present and non-empty, so any value passes,
            // whereas the real server checks the account.
            api.AddEndpointFilter(async (context, next) =>
                string.IsNullOrEmpty(context.HttpContext.Request.Headers["Luna-Account-Id"]) ? Results.Unauthorized() : await next(context));

            api.MapPost("/detector", async (HttpRequest request, int version) =>
            {
                var image = FaceImage.ParseBase64(await new StreamReader(request.Body).ReadToEndAsync());
                if (image == null)
                {
                    return Results.Json(new { succeeded_images = Array.Empty<object>(), failed_images = new[] { new { filename = "0", error = "image cannot be decoded" } } });
                }
                var found = new List<object>();
                if (image.HasFace)
                {
                    lock (gate)
                    {
                        var sampleId = NewSample(image);
                        found.Add(new
                        {
                            detection = new { rect = new { x = 0, y = 0, width = image.Width, height = image.Height }, landmarks5 = Array.Empty<int[]>() },
                            url = $"{request.Scheme}://{request.Host}/{version}/samples/{sampleId}",
                            sample_id = sampleId,
                        });
                    }
                }
                return Results.Json(new { succeeded_images = new[] { new { filename = "0", samples = found } }, failed_images = Array.Empty<object>() });
            });

            api.MapPost("/extractor", (List<string> sampleIds) =>
            {
                lock (gate)
                {
                    if (sampleIds.Any(id => !samples.ContainsKey(id)))
                    {
                        return Results.BadRequest(new { error = "unknown sample" });
                    }
                    return Results.Json(sampleIds.Select(id => new { score = samples[id].Score, samples = new[] { id }, attribute_id = NewAttribute(id) }).ToList());
                }
            });

            // Sets the fields the body carries; the descriptor comes as attribute_id or as "attribute": {"attribute_id": ...}.
            IResult? Apply(Face face, JsonObject body)
            {
                var attributeId = (string?)body["attribute_id"];
                if (string.IsNullOrEmpty(attributeId) && body["attribute"] is JsonObject attribute)
                {
                    attributeId = (string?)attribute["attribute_id"];
                }
                if (!string.IsNullOrEmpty(attributeId))
                {
                    if (!attributes.ContainsKey(attributeId))
                    {
                        return Results.BadRequest(new { error = "unknown attribute" });
                    }
                    face.AttributeId = attributeId;
                }
                face.UserData = (string?)body["user_data"] ?? face.UserData;
                face.ExternalId = (string?)body["external_id"] ?? face.ExternalId;
                face.Avatar = (string?)body["avatar"] ?? face.Avatar;
                face.EventId = (string?)body["event_id"] ?? face.EventId;
                if (body["lists"] is JsonArray lists)
                {
                    face.Lists = lists.Select(l => (string?)l).OfType<string>().ToList();
                }
                return null;
            }

            api.MapPost("/faces", (HttpRequest request, int version, JsonObject body) =>
            {
                var face = new Face { AccountId = request.Headers["Luna-Account-Id"].ToString() };
                lock (gate)
                {
                    var error = Apply(face, body);
                    if (error != null)
                    {
                        return error;
                    }
                    faces[face.FaceId] = face;
                }
                return Results.Created((string?)null, new { face_id = face.FaceId, url = $"{request.Scheme}://{request.Host}/{version}/faces/{face.FaceId}" });
            });

            api.MapPatch("/faces/{id}", (string id, JsonObject body) =>
            {
                lock (gate)
                {
                    return !faces.TryGetValue(id, out var face) ? Results.NotFound() : Apply(face, body) ?? Results.NoContent();
                }
            });

            api.MapGet("/faces/{id}", (string id) =>
            {
                lock (gate)
                {
                    return faces.TryGetValue(id, out var face) ? Results.Json(face) : Results.NotFound();
                }
            });

            api.MapDelete("/faces/{id}", (string id) =>
            {
                lock (gate)
                {
                    return faces.Remove(id) ? Results.NoContent() : Results.NotFound();
                }
            });

            IEnumerable<Face> InList(string? listId) => faces.Values.Where(f => listId == null || f.Lists.Contains(listId)).OrderBy(f => f.CreateTime);

            api.MapGet("/faces/count", ([FromQuery(Name = "list_id")] string? listId) =>
            {
                lock (gate)
                {
                    return Results.Json(InList(listId).Count());
                }
            });

            api.MapGet("/faces", ([FromQuery(Name = "list_id")] string? listId, [FromQuery(Name = "page_size")] int? pageSize, int? page) =>
            {
                int size = Math.Max(pageSize ?? 10, 1);
                lock (gate)
                {
                    return Results.Json(InList(listId).Skip((Math.Max(page ?? 1, 1) - 1) * size).Take(size).ToList());
                }
            });

            api.MapGet("/samples/{id}", (string id) =>
            {
                lock (gate)
                {
                    return samples.TryGetValue(id, out var image) ? Results.File(image.Data, image.MimeType) : Results.NotFound();
                }
            });

            // Matches each reference (an event) against the candidate faces given by id.
            api.MapPost("/matcher", (JsonObject body) =>
            {
                // Candidates are taken only from the explicit ids in candidates.ids, and unknown
                // ids are silently dropped; the real matcher also selects candidates by filters
                // such as a list.
                var ids = (body["candidates"]?["ids"] as JsonArray)?.Select(i => (string?)i).OfType<string>().ToList() ?? [];
                var succeeded = new List<object>();
                var failed = new List<object>();
                lock (gate)
                {
                    foreach (var reference in (body["references"] as JsonArray ?? []).OfType<JsonObject>())
                    {
                        var referenceId = (string?)reference["id"] ?? string.Empty;
                        // Only references of type event are matched, and any other type goes to
                        // failed_matches as not found; the real matcher also takes other reference
                        // types, such as faces.
                        if ((string?)reference["type"] != "event" || !events.TryGetValue(referenceId, out var attribute))
                        {
                            failed.Add(new { reference_id = referenceId, error = "reference not found" });
                            continue;
                        }
                        var candidates = MatchFaces(attribute.Image, ids.Where(faces.ContainsKey).Select(id => faces[id])).ToList();
                        succeeded.Add(new { reference_id = referenceId, matches = new[] { new Match(string.Empty, candidates) } });
                    }
                }
                return Results.Json(new { succeeded_matches = succeeded, failed_matches = failed });
            });

            api.MapPost("/handlers/{handlerId}/events", async (HttpRequest request, string handlerId, string? source) =>
            {
                var image = FaceImage.ParseBase64(await new StreamReader(request.Body).ReadToEndAsync());
                if (image == null)
                {
                    return Results.BadRequest(new { error = "image cannot be decoded" });
                }
                var created = await CreateEvent(image, handlerId, source);
                var handlerEvents = created == null ? [] : new[]
                {
                    new { event_id = created.EventId, source = created.Source, samples = created.Samples, attributes = created.FaceAttributes, matches = created.Matches },
                };
                return Results.Created((string?)null, new { events = handlerEvents });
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

            app.MapPost("/frames", async (HttpRequest request, string? source, [FromQuery(Name = "handler_id")] string? handlerId) =>
            {
                using var body = new MemoryStream();
                await request.Body.CopyToAsync(body);
                var image = FaceImage.Parse(body.ToArray());
                var created = image == null ? null : await CreateEvent(image, handlerId ?? string.Empty, source);
                return created == null ? Results.UnprocessableEntity(new { error = "no face in the frame" }) : Results.Json(created);
            });

            return app;
        }
    }
}
