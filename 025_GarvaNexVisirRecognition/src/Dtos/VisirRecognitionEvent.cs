/*
 * Models a recognition event. VisirRecognitionEvent wraps the subscription identifiers and a
 * Payload that describes one detected face: its track, camera, area, face rectangle, image URLs,
 * quality, portrait traits and candidates. Unlike the other DTOs these types carry no JsonProperty
 * attributes, so a serializer maps them by their C# property names. FirstCandidate and
 * FirstCandidateCard repeat the shapes of Candidate and a person card in separate types.
 */
namespace GarvaNex.VisirRecognition.Dtos
{
    /// <summary>
    /// Candidate and FirstCandidate have identical properties but are distinct types, so one cannot
    /// be assigned to the other without copying.
    /// </summary>
    public class Candidate
    {
        public double Score { get; set; }
        public string Id { get; set; } = string.Empty;
        public string PersonCardId { get; set; } = string.Empty;
        public string PersonCardImageId { get; set; } = string.Empty;
        public string CategoryId { get; set; } = string.Empty;
    }

    public class FaceRectangle
    {
        /// <summary>
        /// Coordinates are strings here, unlike the int fields of FaceInfo, so any numeric use
        /// needs parsing.
        /// </summary>
        public string X { get; set; } = string.Empty;
        public string Y { get; set; } = string.Empty;
        public string Width { get; set; } = string.Empty;
        public string Height { get; set; } = string.Empty;
    }

    public class FirstCandidate
    {
        public double Score { get; set; } = 0;
        public string Id { get; set; } = string.Empty;
        public string PersonCardId { get; set; } = string.Empty;
        public string PersonCardImageId { get; set; } = string.Empty;
        public string CategoryId { get; set; } = string.Empty;
    }

    public class FirstCandidateCard
    {
        public bool IsDeleted { get; set; } = false;
        public string Id { get; set; } = string.Empty;
        public string Name { get; set; } = string.Empty;
        public DateTime DateCreated { get; set; }
        /// <summary>
        /// Non-nullable, unlike PersonCard.DateModified, so an absent value leaves
        /// default(DateTime) rather than null.
        /// </summary>
        public DateTime DateModified { get; set; }
        public string MainImageMetadataId { get; set; } = string.Empty;
        public string PersonCardCategoryId { get; set; } = string.Empty;
        public string CreatedBy { get; set; } = string.Empty;
        public string Header { get; set; } = string.Empty;
    }

    /// <summary>
    /// Nested objects default to empty instances, except FirstCandidateCard and FirstCandidate:
    /// those stay null when the payload has none.
    /// </summary>
    public class Payload
    {
        public string Id { get; set; } = string.Empty;
        public string TrackId { get; set; } = string.Empty;
        public string CameraId { get; set; } = string.Empty;
        public string AreaId { get; set; } = string.Empty;
        public string DetectedFaceId { get; set; } = string.Empty;
        /// <summary>
        /// Defaults to an empty list, so a payload whose candidates key is absent iterates zero
        /// times instead of throwing.
        /// </summary>
        public List<Candidate> Candidates { get; set; } = new List<Candidate>();
        public string ExternalTrackId { get; set; } = string.Empty;
        public FaceRectangle FaceRectangle { get; set; } = new FaceRectangle();
        public string FullFrameUrl { get; set; } = string.Empty;
        public string CropImageUrl { get; set; } = string.Empty;
        /// <summary>
        /// Defaults to 0, which cannot be told apart from a reported quality of zero.
        /// </summary>
        public double FaceQuality { get; set; } = 0;
        public PortraitCharacteristics PortraitCharacteristics { get; set; } = new PortraitCharacteristics();
        public bool RepeatSound { get; set; }
        public FirstCandidateCard? FirstCandidateCard { get; set; }
        public FirstCandidate? FirstCandidate { get; set; }
        public bool IsActiveFirstCandidate { get; set; }
        public DateTime Timestamp { get; set; }
    }

    public class PortraitCharacteristics
    {
        public double Temperature { get; set; }
        public string Liveness { get; set; } = string.Empty;
        public string MedicalMask { get; set; } = string.Empty;
        public string Gender { get; set; } = string.Empty;
        public double Age { get; set; } = 0;
        public string Beard { get; set; } = string.Empty;
        public string Ethnicity { get; set; } = string.Empty;
    }

    public class VisirRecognitionEvent
    {
        /// <summary>
        /// These three line up by name with the Id, Token and EntityType of Subscription.
        /// </summary>
        public string SubscriptionId { get; set; } = string.Empty;
        public string SubscriptionToken { get; set; } = string.Empty;
        public string EntityType { get; set; } = string.Empty;
        public Payload Payload { get; set; } = new Payload();
    }
}
