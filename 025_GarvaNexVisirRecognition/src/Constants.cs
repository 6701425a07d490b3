/*
 * Holds the host-relative paths of the backend services (person cards, biometric search, cameras,
 * users, notifications). Each value starts with a slash, so it still needs a scheme and host
 * before it can be sent. Values containing {0} or {1} are composite format strings whose ids must
 * be filled in first, while the rest are used as written.
 */
namespace GarvaNex.VisirRecognition
{
    public static class Constants
    {
        public const string PersonCard = "/person-cards-service/api/v2/PersonCards/{0}";
        public const string GetPersonCardImageUrl = "/person-cards-service/api/v2/PersonCardImages/{0}/GetImageUrl?crop=true";
        /// <summary>
        /// The OData filter is already percent-encoded (%20 for each space), so only the category
        /// id is substituted into it.
        /// </summary>
        public const string BatchDeletePersonCards = "/person-cards-service/api/v2/PersonCards/BatchDelete?$filter=personCardCategoryId%20eq%20{0}";
        public const string PersonCards = "/person-cards-service/api/v2/PersonCards/";
        public const string DeletePermanently = "/person-cards-service/api/v2/PersonCards/PersonCardsDeletePermanently";
        /// <summary>
        /// An OData query that selects just the id of the non-deleted cards in one category.
        /// Composite formatting reads a single brace as a placeholder, so any literal brace added
        /// to a filter like this must be doubled.
        /// </summary>
        public const string GetAllPersonIds = "/person-cards-service/api/v2/PersonCards/?$filter=(PersonCardCategoryId eq {0} and isDeleted eq false)&$select=id";
        public const string SearchImage = "/biometric-api-service/api/v2/Search/SearchImage?Mode=LargestFace&CategoryIds={0}";
        public const string CameraList = "/camera-service/api/v2/Devices";
        public const string SearchDetectedFace = "/biometric-api-service/api/v2/Search/SearchDetectedFace?DetectedFaceId={0}&CategoryIds={1}";
        public const string GetPersonCardImageIds = "/person-cards-service/api/v2/PersonCardImages/?$filter=(PersonCardId eq {0})&$select=id";
        public const string PersonCardImage = "/person-cards-service/api/v2/PersonCardImages/{0}";
        public const string CreateToken = "/users-service/connect/token#create_token";
        public const string GetPropertyTemplateEntries = "/person-cards-service/api/v2/PropertyTemplateEntries";
        public const string GetPropertyTemplates = "/person-cards-service/api/v2/PropertyTemplates";
        public const string SetPropertyTemplate = "/person-cards-service/api/v2/PersonCards/{0}/SetTemplate";
        public const string ApiClients = "/users-service/api/v2/ApiClients/";
        /// <summary>
        /// Both image flags are fixed in the query string: every call adds the image as main and
        /// turns off the duplicate check.
        /// </summary>
        public const string AddImageToPersonCard = "/person-cards-service/api/v2/PersonCards/{0}/AddImage?IsMain=true&IsCheckDuplicateEnabled=false";
        public const string DeleteSubscription = "/notifications-service/api/v2/Subscriptions/DeleteSubscription?subscriptionId={0}";
        public const string GetSubscriptions = "/notifications-service/api/v2/Subscriptions/GetSubscriptionsByToken";
        public const string PersonCardCategories = "/person-cards-service/api/v2/PersonCardCategories/";
        public const string AddSubscription = "/notifications-service/api/v2/Subscriptions/AddSubscription";
    }
}
