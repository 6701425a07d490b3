// Stand-in for the face recognition platform server that 025 VisirRecognition calls: the in-memory data
// (API clients, tokens, categories, cards, images, property templates, cameras, subscriptions).
using System.Text.Json.Nodes;
using System.Text.Json.Serialization;
using FaceServerStub;

namespace VisirServer
{
    public sealed class Category
    {
        public string Id { get; set; } = Guid.NewGuid().ToString();
        public bool IsDeleted { get; set; }
        public string AreaId { get; set; } = Store.AreaId;
        public string Name { get; set; } = string.Empty;
        public double? CompareThreshold { get; set; }
        public bool IsProcessingEnabled { get; set; } = true;
        public bool IsCheckDuplicateEnabled { get; set; }
    }

    public sealed class PropertyValue
    {
        public string PropertyTemplateEntryId { get; set; } = string.Empty;
        public string Value { get; set; } = string.Empty;
    }

    public sealed class PropertyTemplateBody
    {
        public string TemplateId { get; set; } = string.Empty;
        public List<PropertyValue> PropertyValues { get; set; } = new();
    }

    public sealed class Card
    {
        public string Id { get; set; } = Guid.NewGuid().ToString();
        public bool IsDeleted { get; set; }
        public string Name { get; set; } = string.Empty;
        public string? MainImageMetadataId { get; set; }
        public DateTime DateCreated { get; set; } = DateTime.Now;
        public DateTime? DateModified { get; set; }
        public string PersonCardCategoryId { get; set; } = string.Empty;
        public string CreatedBy { get; set; } = string.Empty;
        public string? ActivePropertyTemplateId { get; set; }
        public List<PropertyValue> PropertyValues { get; set; } = new();
        public string Header => Name;
    }

    /// <summary>
    /// A card's image, or a face detected in a camera frame (no card).
    /// </summary>
    public sealed class Image
    {
        public string Id { get; set; } = Guid.NewGuid().ToString();
        public string? PersonCardId { get; set; }
        public string? CameraId { get; set; }
        public DateTime DateCreated { get; set; } = DateTime.Now;
        [JsonIgnore]
        public FaceImage Face { get; set; } = null!;
    }

    public sealed class Template
    {
        public string Id { get; set; } = Guid.NewGuid().ToString();
        public string AreaId { get; set; } = Store.AreaId;
        public string Name { get; set; } = string.Empty;
        public bool IsDeleted { get; set; }
        public string TemplateString { get; set; } = string.Empty;
    }

    public sealed class TemplateEntry
    {
        public string Id { get; set; } = Guid.NewGuid().ToString();
        public string PropertyTemplateId { get; set; } = string.Empty;
        public string Name { get; set; } = string.Empty;
        public string DisplayName { get; set; } = string.Empty;
        public string PropertyTypeId { get; set; } = "String";
        public bool IsDeleted { get; set; }
        public string AllowedValues { get; set; } = string.Empty;
    }

    public sealed class Camera
    {
        public string Id { get; set; } = Guid.NewGuid().ToString();
        public bool IsDeleted { get; set; }
        public string SystemName { get; set; } = string.Empty;
        public string DisplayName { get; set; } = string.Empty;
        public string Type { get; set; } = "Camera";
        public string LicensedFeatures { get; set; } = "FaceRecognition";
        public string GroupId { get; set; } = string.Empty;
        public DateTime Created { get; set; } = DateTime.Now;
        public bool IsActive { get; set; } = true;
        public string State { get; set; } = "Active";
        public List<string> DetectedObjectTypes { get; set; } = new() { "Face" };
    }

    public sealed class FilterValue
    {
        public string Id { get; set; } = Guid.NewGuid().ToString();
        public string FilterId { get; set; } = string.Empty;
        public string Value { get; set; } = string.Empty;
    }

    public sealed class Filter
    {
        public string Id { get; set; } = Guid.NewGuid().ToString();
        public string SubscriptionId { get; set; } = string.Empty;
        public string Property { get; set; } = string.Empty;
        [JsonPropertyName("@operator")]
        public string Operator { get; set; } = string.Empty;
        public List<FilterValue> Values { get; set; } = new();
    }

    public sealed class Subscription
    {
        public string Id { get; set; } = Guid.NewGuid().ToString();
        public string Token { get; set; } = string.Empty;
        public string EntityType { get; set; } = string.Empty;
        public string DeliveryMethod { get; set; } = string.Empty;
        public bool IsSubscriberRequired { get; set; }
        public string Tag { get; set; } = string.Empty;
        public bool IsActive { get; set; } = true;
        public List<Filter> Filters { get; set; } = new();
    }

    /// <summary>
    /// Body of AddSubscription: filter values are plain strings there.
    /// </summary>
    public sealed class AddSubscriptionBody
    {
        public string Entity { get; set; } = string.Empty;
        public string DeliveryMethod { get; set; } = string.Empty;
        public string Tag { get; set; } = string.Empty;
        public List<AddFilterBody> Filters { get; set; } = new();
    }

    public sealed class AddFilterBody
    {
        public string Property { get; set; } = string.Empty;
        [JsonPropertyName("@operator")]
        public string Operator { get; set; } = string.Empty;
        public List<string> Values { get; set; } = new();
    }

    public sealed class Store
    {
        public const string AreaId = "00000000-0000-0000-0000-000000000001";

        /// <summary>
        /// Lowest similarity a candidate needs; set by --threshold.
        /// </summary>
        public double Threshold { get; set; } = 0.8;
        public const int MaxCandidates = 5;

        public readonly object Sync = new();
        public readonly Dictionary<string, string> Tokens = new();
        public readonly List<JsonObject> ApiClients = new();
        public readonly List<Category> Categories = new();
        public readonly List<Card> Cards = new();
        public readonly List<Image> Images = new();
        public readonly List<Template> Templates = new();
        public readonly List<TemplateEntry> Entries = new();
        public readonly List<Camera> Cameras = new();
        public readonly List<Subscription> Subscriptions = new();

        /// <summary>
        /// The best image of each card not deleted, in the given categories (all when none), scoring at least
        /// Threshold; best first, at most MaxCandidates.
        /// </summary>
        public List<JsonObject> Search(FaceImage probe, ICollection<string> categoryIds)
        {
            lock (Sync)
            {
                return Cards
                    .Where(c => !c.IsDeleted && (categoryIds.Count == 0 || categoryIds.Contains(c.PersonCardCategoryId)))
                    .Select(c => (card: c, best: Images
                        .Where(i => i.PersonCardId == c.Id)
                        .Select(i => (image: i, score: probe.Similarity(i.Face)))
                        .OrderByDescending(s => s.score)
                        .FirstOrDefault()))
                    .Where(m => m.best.image != null && m.best.score >= Threshold)
                    .OrderByDescending(m => m.best.score)
                    .Take(MaxCandidates)
                    .Select(m => new JsonObject
                    {
                        ["score"] = m.best.score,
                        ["categoryId"] = m.card.PersonCardCategoryId,
                        ["personCardId"] = m.card.Id,
                        ["imageId"] = m.best.image.Id,
                    })
                    .ToList();
            }
        }
    }
}
