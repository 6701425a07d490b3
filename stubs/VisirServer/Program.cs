// Stand-in for the face recognition platform server that 025 VisirRecognition calls (users, person cards,
// biometric search, cameras, notifications and the events WebSocket), on loopback; no face model.
using System.Collections.Concurrent;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using FaceServerStub;
using Microsoft.AspNetCore.Http.Features;

namespace VisirServer
{
    public static class Program
    {
        private static readonly JsonSerializerOptions Json = new(JsonSerializerDefaults.Web);

        /// <summary>
        /// VisirServer PORT [--category NAME]... [--template NAME --field NAME]... [--camera NAME]... [--threshold 0.8]
        /// </summary>
        public static void Main(string[] args)
        {
            Build(args).Run();
        }

        public static WebApplication Build(string[] args)
        {
            var store = new Store();
            Template? template = null;
            for (int i = 1; i + 1 < args.Length; i += 2)
            {
                string value = args[i + 1];
                switch (args[i])
                {
                    case "--category":
                        store.Categories.Add(new Category { Name = value });
                        break;
                    case "--template":
                        store.Templates.Add(template = new Template { Name = value });
                        break;
                    case "--field":
                        store.Entries.Add(new TemplateEntry { PropertyTemplateId = template!.Id, Name = value, DisplayName = value });
                        break;
                    case "--camera":
                        store.Cameras.Add(new Camera { DisplayName = value, SystemName = value });
                        break;
                    case "--threshold":
                        store.Threshold = double.Parse(value, System.Globalization.CultureInfo.InvariantCulture);
                        break;
                    default:
                        throw new ArgumentException("Unknown option " + args[i]);
                }
            }

            var builder = WebApplication.CreateBuilder();
            builder.WebHost.UseUrls("http://127.0.0.1:" + int.Parse(args[0]));
            builder.Services.AddSingleton(store);
            var app = builder.Build();
            var sockets = new ConcurrentDictionary<string, EventSockets>();
            app.UseWebSockets();

            // Every API route wants a token from connect/token as "Authorization: Bearer"; an unknown $filter
            // form answers 400.
            app.Use(async (ctx, next) =>
            {
                string path = ctx.Request.Path.Value ?? string.Empty;
                if (!path.StartsWith("/users-service/connect/") && !path.StartsWith("/stand-in/") && !path.StartsWith("/notifications-service/ws")
                    && TokenOf(ctx, store) == null)
                {
                    ctx.Response.StatusCode = StatusCodes.Status401Unauthorized;
                    return;
                }
                try
                {
                    await next();
                }
                catch (FormatException e)
                {
                    ctx.Response.StatusCode = StatusCodes.Status400BadRequest;
                    await ctx.Response.WriteAsJsonAsync(new { error = e.Message });
                }
            });

            app.MapPost("/users-service/connect/token", async (HttpRequest request) =>
            {
                var form = await request.ReadFormAsync();
                // Only the password grant is answered here, and any non-empty username, password
                // and client_id get a token without a credential check. An OAuth2 server offering
                // this grant validates the credentials, and one that hands out a refresh token
                // also takes the refresh_token grant, which this stub refuses with 400.
                if (form["grant_type"] != "password")
                {
                    return Results.BadRequest(new { error = "unsupported_grant_type" });
                }
                if (string.IsNullOrEmpty(form["username"]) || string.IsNullOrEmpty(form["password"]) || string.IsNullOrEmpty(form["client_id"]))
                {
                    return Results.BadRequest(new { error = "invalid_grant" });
                }
                string token = Guid.NewGuid().ToString("N");
                lock (store.Sync)
                {
                    store.Tokens[token] = form["username"]!;
                }
                // The reply names a one-hour lifetime, but the stored token never expires. The
                // refresh token is not kept anywhere, so it can never be redeemed here.
                return Results.Json(new JsonObject
                {
                    ["access_token"] = token,
                    ["token_type"] = "Bearer",
                    ["expires_in"] = 3600,
                    ["refresh_token"] = Guid.NewGuid().ToString("N"),
                    ["scope"] = "offline_access",
                });
            });

            const string users = "/users-service/api/v2";
            app.MapGet(users + "/ApiClients", (HttpRequest request) => List(store, store.ApiClients, request, "ApiClients"));
            app.MapPost(users + "/ApiClients", (JsonObject client) =>
            {
                lock (store.Sync)
                {
                    string? clientId = client["clientId"]?.GetValue<string>();
                    if (string.IsNullOrEmpty(clientId) || store.ApiClients.Any(c => c["clientId"]?.GetValue<string>() == clientId))
                    {
                        return Results.Conflict();
                    }
                    store.ApiClients.Add(client);
                    return Results.Json(client, statusCode: StatusCodes.Status201Created);
                }
            });

            const string cards = "/person-cards-service/api/v2";
            app.MapGet(cards + "/PersonCardCategories", (HttpRequest request) => List(store, store.Categories, request, "PersonCardCategories"));
            app.MapGet(cards + "/PropertyTemplates", (HttpRequest request) => List(store, store.Templates, request, "PropertyTemplates"));
            app.MapGet(cards + "/PropertyTemplateEntries", (HttpRequest request) => List(store, store.Entries, request, "PropertyTemplateEntries"));
            app.MapGet(cards + "/PersonCards", (HttpRequest request) => List(store, store.Cards, request, "PersonCards"));
            app.MapGet(cards + "/PersonCardImages", (HttpRequest request) =>
            {
                lock (store.Sync)
                {
                    return List(store, store.Images.Where(i => i.PersonCardId != null).ToList(), request, "PersonCardImages");
                }
            });

            app.MapPost(cards + "/PersonCards", (HttpContext ctx, Card body) =>
            {
                lock (store.Sync)
                {
                    if (!store.Categories.Any(c => c.Id == body.PersonCardCategoryId && !c.IsDeleted))
                    {
                        return Results.BadRequest(new { error = "Unknown personCardCategoryId" });
                    }
                    var card = new Card { Name = body.Name, PersonCardCategoryId = body.PersonCardCategoryId, CreatedBy = store.Tokens[TokenOf(ctx, store)!] };
                    store.Cards.Add(card);
                    return Results.Json(card, Json, statusCode: StatusCodes.Status201Created);
                }
            });

            app.MapGet(cards + "/PersonCards/{id}", (string id) =>
            {
                lock (store.Sync)
                {
                    var card = store.Cards.FirstOrDefault(c => c.Id == id);
                    return card == null ? Results.NotFound() : Results.Json(card, Json);
                }
            });

            app.MapPut(cards + "/PersonCards/{id}", (string id, Card body) =>
            {
                lock (store.Sync)
                {
                    var card = store.Cards.FirstOrDefault(c => c.Id == id);
                    if (card == null)
                    {
                        return Results.NotFound();
                    }
                    if (body.Id != id || !store.Categories.Any(c => c.Id == body.PersonCardCategoryId))
                    {
                        return Results.BadRequest(new { error = "id or personCardCategoryId does not match" });
                    }
                    card.Name = body.Name;
                    card.PersonCardCategoryId = body.PersonCardCategoryId;
                    card.DateModified = DateTime.Now;
                    return Results.Json(card, Json);
                }
            });

            // OData key form PersonCards(id): the card goes to the deleted ones until PersonCardsDeletePermanently.
            app.MapDelete(cards + "/PersonCards({id})", (string id) =>
            {
                lock (store.Sync)
                {
                    var card = store.Cards.FirstOrDefault(c => c.Id == id && !c.IsDeleted);
                    if (card == null)
                    {
                        return Results.NotFound();
                    }
                    card.IsDeleted = true;
                    card.DateModified = DateTime.Now;
                    return Results.NoContent();
                }
            });

            app.MapPost(cards + "/PersonCards/BatchDelete", (HttpRequest request) =>
            {
                var clauses = ParseFilter(request.Query["$filter"].ToString());
                lock (store.Sync)
                {
                    var deleted = store.Cards.Where(c => !c.IsDeleted && Matches(ToNode(c), clauses)).ToList();
                    deleted.ForEach(c => c.IsDeleted = true);
                    return Results.Json(new { value = deleted.Count });
                }
            });

            app.MapPost(cards + "/PersonCards/PersonCardsDeletePermanently", () =>
            {
                lock (store.Sync)
                {
                    var ids = store.Cards.Where(c => c.IsDeleted).Select(c => c.Id).ToHashSet();
                    store.Cards.RemoveAll(c => ids.Contains(c.Id));
                    store.Images.RemoveAll(i => i.PersonCardId != null && ids.Contains(i.PersonCardId));
                    return Results.Json(new { value = ids.Count });
                }
            });

            app.MapPost(cards + "/PersonCards/{id}/AddImage", async (HttpRequest request, string id, bool? isMain) =>
            {
                var face = await ReadImage(request, "File");
                if (face == null || !face.HasFace)
                {
                    return Results.BadRequest(new { error = "No face found in the image" });
                }
                lock (store.Sync)
                {
                    var card = store.Cards.FirstOrDefault(c => c.Id == id && !c.IsDeleted);
                    if (card == null)
                    {
                        return Results.NotFound();
                    }
                    var image = new Image { PersonCardId = id, Face = face };
                    store.Images.Add(image);
                    if (isMain == true || card.MainImageMetadataId == null)
                    {
                        card.MainImageMetadataId = image.Id;
                    }
                    return Results.Json(image, Json, statusCode: StatusCodes.Status201Created);
                }
            });

            app.MapPost(cards + "/PersonCards/{id}/SetTemplate", (string id, PropertyTemplateBody body) =>
            {
                lock (store.Sync)
                {
                    var card = store.Cards.FirstOrDefault(c => c.Id == id && !c.IsDeleted);
                    if (card == null)
                    {
                        return Results.NotFound();
                    }
                    if (!store.Templates.Any(t => t.Id == body.TemplateId)
                        || body.PropertyValues.Any(v => !store.Entries.Any(e => e.Id == v.PropertyTemplateEntryId && e.PropertyTemplateId == body.TemplateId)))
                    {
                        return Results.BadRequest(new { error = "Unknown template or entry" });
                    }
                    card.ActivePropertyTemplateId = body.TemplateId;
                    card.PropertyValues = body.PropertyValues;
                    return Results.Json(card, Json);
                }
            });

            app.MapDelete(cards + "/PersonCardImages/{id}", (string id) =>
            {
                lock (store.Sync)
                {
                    var image = store.Images.FirstOrDefault(i => i.Id == id && i.PersonCardId != null);
                    if (image == null)
                    {
                        return Results.NotFound();
                    }
                    store.Images.Remove(image);
                    var card = store.Cards.First(c => c.Id == image.PersonCardId);
                    if (card.MainImageMetadataId == id)
                    {
                        card.MainImageMetadataId = store.Images.FirstOrDefault(i => i.PersonCardId == card.Id)?.Id;
                    }
                    return Results.NoContent();
                }
            });

            // A card image or a detected face; the URL needs no token. Without a face model the crop is the
            // whole image.
            app.MapGet(cards + "/PersonCardImages/{id}/GetImageUrl", (HttpRequest request, string id) =>
            {
                lock (store.Sync)
                {
                    return store.Images.Any(i => i.Id == id)
                        ? Results.Json(new JsonObject { ["@odata.context"] = Context(request, "Edm.String"), ["value"] = $"{request.Scheme}://{request.Host}/stand-in/images/{id}" })
                        : Results.NotFound();
                }
            });

            app.MapGet("/stand-in/images/{id}", (string id) =>
            {
                lock (store.Sync)
                {
                    var image = store.Images.FirstOrDefault(i => i.Id == id);
                    return image == null ? Results.NotFound() : Results.Bytes(image.Face.Data, image.Face.MimeType);
                }
            });

            const string search = "/biometric-api-service/api/v2/Search";
            app.MapPost(search + "/SearchImage", async (HttpRequest request, string? categoryIds) =>
            {
                var face = await ReadImage(request, "Image");
                var faceResults = new JsonArray();
                if (face != null && face.HasFace)
                {
                    faceResults.Add(new JsonObject
                    {
                        ["faceInfo"] = new JsonObject { ["x"] = 0, ["y"] = 0, ["width"] = face.Width, ["height"] = face.Height },
                        ["searchResults"] = SearchResults(store, face, categoryIds),
                    });
                }
                return Results.Json(new JsonObject { ["faceResults"] = faceResults });
            });

            app.MapPost(search + "/SearchDetectedFace", (string detectedFaceId, string? categoryIds) =>
            {
                FaceImage? face;
                lock (store.Sync)
                {
                    face = store.Images.FirstOrDefault(i => i.Id == detectedFaceId)?.Face;
                }
                return face == null
                    ? Results.NotFound()
                    : Results.Json(new JsonObject { ["searchResults"] = SearchResults(store, face, categoryIds) });
            });

            app.MapGet("/camera-service/api/v2/Devices", (HttpRequest request) => List(store, store.Cameras, request, "Devices"));

            const string notifications = "/notifications-service/api/v2/Subscriptions";
            app.MapGet(notifications + "/GetSubscriptionsByToken", (HttpContext ctx) =>
            {
                lock (store.Sync)
                {
                    return Results.Json(store.Subscriptions.Where(s => s.Token == TokenOf(ctx, store)).ToList(), Json);
                }
            });

            app.MapPost(notifications + "/AddSubscription", (HttpContext ctx, AddSubscriptionBody body) =>
            {
                if (body.Filters.Any(f => f.Operator != "Eq"))
                {
                    return Results.BadRequest(new { error = "Only the Eq operator is served" });
                }
                var subscription = new Subscription { Token = TokenOf(ctx, store)!, EntityType = body.Entity, DeliveryMethod = body.DeliveryMethod, Tag = body.Tag };
                foreach (var f in body.Filters)
                {
                    var filter = new Filter { SubscriptionId = subscription.Id, Property = f.Property, Operator = f.Operator };
                    filter.Values.AddRange(f.Values.Select(v => new FilterValue { FilterId = filter.Id, Value = v }));
                    subscription.Filters.Add(filter);
                }
                lock (store.Sync)
                {
                    store.Subscriptions.Add(subscription);
                }
                return Results.Json(subscription, Json);
            });

            app.MapDelete(notifications + "/DeleteSubscription", (HttpContext ctx, string subscriptionId) =>
            {
                lock (store.Sync)
                {
                    return store.Subscriptions.RemoveAll(s => s.Id == subscriptionId && s.Token == TokenOf(ctx, store)) > 0 ? Results.NoContent() : Results.NotFound();
                }
            });

            // The events socket: ws://HOST/notifications-service/ws?token=TOKEN gets the events of that token's
            // subscriptions.
            app.Map("/notifications-service/ws", async (HttpContext ctx) =>
            {
                string token = ctx.Request.Query["token"].ToString();
                bool known;
                lock (store.Sync)
                {
                    known = store.Tokens.ContainsKey(token);
                }
                if (!ctx.WebSockets.IsWebSocketRequest || !known)
                {
                    ctx.Response.StatusCode = known ? StatusCodes.Status400BadRequest : StatusCodes.Status401Unauthorized;
                    return;
                }
                using var socket = await ctx.WebSockets.AcceptWebSocketAsync();
                await sockets.GetOrAdd(token, _ => new EventSockets()).Serve(socket, ctx.RequestAborted);
            });

            // The stand-in's own route: a camera frame (image bytes as the body) is matched against all cards
            // and a MatchListV2 event goes to each subscription whose filters it passes.
            app.MapPost("/stand-in/cameras/{cameraId}/frames", async (HttpRequest request, string cameraId) =>
            {
                using var body = new MemoryStream();
                await request.Body.CopyToAsync(body);
                var face = FaceImage.Parse(body.ToArray());
                Camera? camera;
                lock (store.Sync)
                {
                    camera = store.Cameras.FirstOrDefault(c => c.Id == cameraId || c.DisplayName == cameraId);
                }
                if (camera == null)
                {
                    return Results.NotFound();
                }
                if (face == null || !face.HasFace)
                {
                    return Results.BadRequest(new { error = "No face found in the frame" });
                }
                var detected = new Image { CameraId = camera.Id, Face = face };
                var payload = MatchPayload(store, detected, request);
                var deliveries = new List<(string token, string message)>();
                lock (store.Sync)
                {
                    store.Images.Add(detected);
                    foreach (var s in store.Subscriptions.Where(s => s.IsActive && s.EntityType == "MatchListV2" && s.DeliveryMethod == "WebSocket"))
                    {
                        if (s.Filters.All(f => Values(payload, f.Property.Split('.')).Any(v => f.Values.Any(fv => fv.Value == v))))
                        {
                            var message = new JsonObject
                            {
                                ["subscriptionId"] = s.Id,
                                ["subscriptionToken"] = s.Token,
                                ["entityType"] = "MatchListV2",
                                ["payload"] = payload.DeepClone(),
                            };
                            deliveries.Add((s.Token, message.ToJsonString()));
                        }
                    }
                }
                int delivered = 0;
                foreach (var (token, message) in deliveries)
                {
                    if (sockets.TryGetValue(token, out var open))
                    {
                        delivered += await open.Broadcast(message);
                    }
                }
                return Results.Json(new JsonObject { ["detectedFaceId"] = detected.Id, ["candidates"] = payload["candidates"]!.DeepClone(), ["delivered"] = delivered });
            });

            return app;
        }

        private static string? TokenOf(HttpContext ctx, Store store)
        {
            string header = ctx.Request.Headers.Authorization.ToString();
            string token = header.StartsWith("Bearer ") ? header["Bearer ".Length..].Trim() : string.Empty;
            lock (store.Sync)
            {
                return store.Tokens.ContainsKey(token) ? token : null;
            }
        }

        private static string Context(HttpRequest request, string entitySet)
        {
            return $"{request.Scheme}://{request.Host}{request.PathBase}/$metadata#{entitySet}";
        }

        /// <summary>
        /// An OData list: the items passing $filter, cut to the $select fields.
        /// </summary>
        private static IResult List<T>(Store store, List<T> items, HttpRequest request, string entitySet)
        {
            var clauses = ParseFilter(request.Query["$filter"].ToString());
            string[] select = request.Query["$select"].ToString().Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
            var value = new JsonArray();
            lock (store.Sync)
            {
                foreach (var item in items)
                {
                    var node = (object?)item as JsonObject ?? ToNode(item);
                    if (!Matches(node, clauses))
                    {
                        continue;
                    }
                    value.Add(select.Length == 0
                        ? node.DeepClone()
                        : new JsonObject(node.Where(p => select.Contains(p.Key, StringComparer.OrdinalIgnoreCase)).Select(p => KeyValuePair.Create(p.Key, p.Value?.DeepClone()))));
                }
            }
            return Results.Json(new JsonObject { ["@odata.context"] = Context(request, entitySet), ["value"] = value });
        }

        private static JsonObject ToNode<T>(T item)
        {
            return JsonSerializer.SerializeToNode(item, Json)!.AsObject();
        }

        /// <summary>
        /// The $filter forms served: "prop eq value" clauses joined by "and", in optional parentheses.
        /// </summary>
        private static List<(string property, string value)> ParseFilter(string filter)
        {
            var clauses = new List<(string, string)>();
            string text = filter.Trim();
            if (text.StartsWith('(') && text.EndsWith(')'))
            {
                text = text[1..^1];
            }
            if (text.Length == 0)
            {
                return clauses;
            }
            foreach (string part in Regex.Split(text, @"\s+and\s+", RegexOptions.IgnoreCase))
            {
                // The value may be quoted or bare and cannot hold spaces or quotes, so eq 'a b'
                // answers 400. OData string literals are always quoted and may hold spaces and
                // doubled quotes.
                var match = Regex.Match(part.Trim(), @"^(\w+)\s+eq\s+'?([^'\s]*)'?$", RegexOptions.IgnoreCase);
                if (!match.Success)
                {
                    throw new FormatException("Unsupported $filter: " + filter);
                }
                clauses.Add((match.Groups[1].Value, match.Groups[2].Value));
            }
            return clauses;
        }

        private static bool Matches(JsonObject node, List<(string property, string value)> clauses)
        {
            foreach (var (property, value) in clauses)
            {
                var field = node.FirstOrDefault(p => string.Equals(p.Key, property, StringComparison.OrdinalIgnoreCase));
                if (field.Key == null)
                {
                    throw new FormatException("Unknown property in $filter: " + property);
                }
                string text = field.Value == null ? "null" : field.Value.ToJsonString().Trim('"');
                // Values compare case-insensitively here, so 'abc' passes a filter for 'ABC', and
                // a null field matches the word null. OData eq on strings is case-sensitive.
                if (!string.Equals(text, value, StringComparison.OrdinalIgnoreCase))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// The values at a dotted path of a subscription filter; "_Item_" stands for every element of a list.
        /// </summary>
        private static IEnumerable<string> Values(JsonNode? node, IEnumerable<string> path)
        {
            if (!path.Any())
            {
                return node == null ? [] : [node.ToJsonString().Trim('"')];
            }
            string step = path.First();
            var rest = path.Skip(1);
            if (step == "_Item_")
            {
                return node is JsonArray list ? list.SelectMany(i => Values(i, rest)) : [];
            }
            var field = (node as JsonObject)?.FirstOrDefault(p => string.Equals(p.Key, step, StringComparison.OrdinalIgnoreCase));
            return field?.Key == null ? [] : Values(field.Value.Value, rest);
        }

        private static async Task<FaceImage?> ReadImage(HttpRequest request, string field)
        {
            if (!request.HasFormContentType)
            {
                return null;
            }
            var file = (await request.ReadFormAsync()).Files[field];
            if (file == null)
            {
                return null;
            }
            using var data = new MemoryStream();
            await file.CopyToAsync(data);
            return FaceImage.Parse(data.ToArray());
        }

        private static JsonArray SearchResults(Store store, FaceImage face, string? categoryIds)
        {
            var ids = (categoryIds ?? string.Empty).Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
            return new JsonArray(new JsonObject
            {
                ["errorCode"] = 0,
                ["areaId"] = Store.AreaId,
                ["errorMessage"] = null,
                ["appliedScoreThreshold"] = store.Threshold,
                ["appliedMaxCandidates"] = Store.MaxCandidates,
                ["candidates"] = new JsonArray(store.Search(face, ids).ToArray<JsonNode?>()),
            });
        }

        private static JsonObject MatchPayload(Store store, Image detected, HttpRequest request)
        {
            var found = store.Search(detected.Face, Array.Empty<string>());
            var candidates = new JsonArray();
            foreach (var c in found)
            {
                candidates.Add(new JsonObject
                {
                    ["score"] = c["score"]!.GetValue<double>(),
                    ["id"] = Guid.NewGuid().ToString(),
                    ["personCardId"] = c["personCardId"]!.GetValue<string>(),
                    ["personCardImageId"] = c["imageId"]!.GetValue<string>(),
                    ["categoryId"] = c["categoryId"]!.GetValue<string>(),
                });
            }
            JsonObject? card = null;
            if (found.Count > 0)
            {
                lock (store.Sync)
                {
                    var first = store.Cards.First(c => c.Id == found[0]["personCardId"]!.GetValue<string>());
                    card = ToNode(first);
                    card["dateModified"] = (first.DateModified ?? first.DateCreated).ToString("o");
                }
            }
            string url = $"{request.Scheme}://{request.Host}/stand-in/images/{detected.Id}";
            return new JsonObject
            {
                ["id"] = Guid.NewGuid().ToString(),
                ["trackId"] = Guid.NewGuid().ToString(),
                ["cameraId"] = detected.CameraId,
                ["areaId"] = Store.AreaId,
                ["detectedFaceId"] = detected.Id,
                ["candidates"] = candidates,
                ["faceRectangle"] = new JsonObject { ["x"] = "0", ["y"] = "0", ["width"] = detected.Face.Width.ToString(), ["height"] = detected.Face.Height.ToString() },
                ["fullFrameUrl"] = url,
                ["cropImageUrl"] = url,
                ["faceQuality"] = detected.Face.Score,
                ["repeatSound"] = false,
                ["firstCandidateCard"] = card,
                ["firstCandidate"] = candidates.Count > 0 ? candidates[0]!.DeepClone() : null,
                ["isActiveFirstCandidate"] = candidates.Count > 0,
                ["timestamp"] = detected.DateCreated.ToString("o"),
            };
        }
    }
}
