/*
 * Connects this program to a face-recognition server's REST API. It logs in with a password grant
 * and keeps one bearer token and one person-card category id in static fields. With these it
 * creates, updates, reads and deletes person cards, uploads face photos, searches faces and lists
 * cameras. Most public operations call GetToken first. On the first call, or after UpdateToken
 * clears the token, GetToken registers an API client, stores the token and resolves the category
 * id, and on every call it replaces the notification subscription. JSON requests go through
 * Functions.MakeRequest, while image uploads build a multipart body by hand and send it through
 * MakeWebRequest.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Web;
using System.IO;
using System.Threading.Tasks;
using SkiaSharp;
using GarvaNex.Common.Services;
using GarvaNex.Common.Models;
using GarvaNex.Common.Interfaces;
using GarvaNex.VisirRecognition.Dtos;
using GarvaNex.Common;
using System.Linq;
using System.Text;
using System.Net.Http.Headers;
using System.Diagnostics;

namespace GarvaNex.VisirRecognition
{
    /// <summary>
    /// Instances share the token and category id through static fields, so setup done by one
    /// instance is visible to all others in the process.
    /// </summary>
    public class VisirRecognition : IFaceRecognition
    {
        private readonly Logger _logger = new Logger("FaceRecognition");
        /// <summary>
        /// Stays empty until GetToken first runs GetCategoryId. After that it filters the
        /// subscription, every person-card query, card creation and both face searches.
        /// </summary>
        private static string _categoryId = string.Empty;
        /// <summary>
        /// An empty value means setup has not run yet. GetToken uses that test to decide whether to
        /// register the client, store a token and resolve the category.
        /// </summary>
        private static string _token = string.Empty;
        /// <summary>
        /// Taken only around the writes to _token in GetToken and UpdateToken. Reads of _token
        /// elsewhere do not take it.
        /// </summary>
        private static readonly object _tokenLock = new object();

        /// <summary>
        /// Each setting is read once, when the instance is created. GetApiUrl joins _schema and
        /// _server into every request URL.
        /// </summary>
        private readonly string _server = Configuration.GetValue("server");
        private readonly string _username = Configuration.GetValue("username");
        private readonly string _password = Configuration.GetValue("password");
        private readonly string _categoryName = Configuration.GetValue("categoryName");
        /// <summary>
        /// The constructor overwrites this value with the process name, so the configured value is
        /// never used in a request.
        /// </summary>
        private readonly string _clientId = Configuration.GetValue("clientId");
        private readonly string _templateName = Configuration.GetValue("templateName");
        private readonly string _extraFieldName = Configuration.GetValue("extraFieldName");
        private readonly string _schema = Configuration.GetValue("schema");
        /// <summary>
        /// The value is in milliseconds: it becomes HttpClient.Timeout in MakeWebRequest and the
        /// timeout argument of the login request. int.Parse throws if the setting is missing or not
        /// an integer, so construction fails.
        /// </summary>
        private readonly int _webRequestTimeout = int.Parse(Configuration.GetValue("webRequestTimeout"));

        public VisirRecognition()
        {
            // The process name becomes the client id used for login, for API client registration
            // and in the subscription log line.
            _clientId = Process.GetCurrentProcess().ProcessName;
        }

        /// <summary>
        /// Builds the single "Bearer" entry that MakeWebRequest turns into an Authorization header
        /// and that Functions.MakeRequest receives. Without a token argument it calls GetToken,
        /// which logs in again and recreates the subscription. The setup methods therefore pass
        /// _token explicitly, so they do not recurse back into GetToken.
        /// </summary>
        private async Task<Dictionary<string, string>> GetAuthHeader(string token = null)
        {
            if(token == null)
            {
                token = await GetToken();
            }

            return new Dictionary<string, string>() {
                { "Bearer", token }
            };
        }

        /// <summary>
        /// A login happens on every call. Its token is stored only while _token is empty; otherwise
        /// the method returns the token stored earlier and the fresh one goes unused.
        /// </summary>
        public async Task<string> GetToken()
        {
            string token = await Login(_username, _password, _clientId);

            // Order matters here. _token is assigned before GetCategoryId because that call
            // authenticates with _token. CreateSubscription runs after both because its filter
            // uses _categoryId and it authenticates with _token.
            if (string.IsNullOrEmpty(_token))
            {
                // Ensures an API client with _clientId exists on the server, creating one if
                // needed.
                await CreateApiClientIfNotExist();

                lock (_tokenLock)
                {
                    _token = token;
                }

                // Becomes empty when no category has the configured name. The subscription filter
                // and all category-scoped requests then carry an empty id.
                _categoryId = await GetCategoryId(_categoryName);
            }

            // Проверка подписки
            // Подписка может пропасть после перезапуска сервера или сбоя службы нотификации
            await CreateSubscription();

            return _token;
        }

        /// <summary>
        /// Clearing _token makes the following GetToken call repeat the full setup: the client
        /// check, storing the new token and resolving the category again.
        /// </summary>
        public async Task<string> UpdateToken()
        {
            lock (_tokenLock)
            {
                // Если токен сбросить, то тогда GetToken получит новый.
                _token = "";
            }

            return await GetToken();
        }

        /// <summary>
        /// Fetches every person-card category and returns the id of the first one whose name
        /// matches exactly, with an ordinal, case-sensitive comparison. Returns an empty string
        /// when the response is null, the list is empty, or no name matches.
        /// </summary>
        private async Task<string> GetCategoryId(string categoryName)
        {
            _logger.Write(LogType.Info, "Get CategoryId (" + categoryName + ")", null, true);

            string result = string.Empty;

            var response = await Functions.MakeRequest(
                HttpMethod.Get,
                GetApiUrl("/person-cards-service/api/v2/PersonCardCategories/"),
                await GetAuthHeader(_token),
                "application/json");

            var categoryList = JsonConvert.DeserializeObject<GetPersonCardCategoriesResult>(response);
            if (categoryList != null && categoryList.Value.Count > 0)
            {
                result = categoryList.Value.FirstOrDefault(i => i.Name == categoryName)?.Id ?? string.Empty;
            }

            _logger.Write(LogType.Info, "CategoryId: " + result, null, true);

            return result;
        }

        /// <summary>
        /// Deletes at most one existing subscription, the first one CheckSubscription returns. It
        /// then posts a WebSocket subscription to MatchListV2 events whose candidates have
        /// CategoryId equal to _categoryId. Null properties are left out of the JSON body.
        /// </summary>
        public async Task CreateSubscription()
        {
            string subscriptionId = await CheckSubscription(_token);
            if (!string.IsNullOrEmpty(subscriptionId))
            {
                await DeleteSubscription(subscriptionId);
            }

            _logger.Write(LogType.Info, "Create new subscription (" + _clientId + ")", null, true);

            var subscription = new AddSubscription
            {
                DeliveryMethod = "WebSocket",
                Entity = "MatchListV2",
                Tag = "recognitionEventsForHtBiometry",
                Filters = new List<AddSubscriptionFilter>(1)
                {
                    new AddSubscriptionFilter
                    { 
                        Operator = "Eq",
                        Property = "Candidates._Item_.CategoryId",
                        Values = new List<string>(1) { _categoryId }
                    }
                }
            };

            await Functions.MakeRequest(
                HttpMethod.Post,
                GetApiUrl("/notifications-service/api/v2/Subscriptions/AddSubscription"),
                await GetAuthHeader(_token),
                "application/json",
                JsonConvert.SerializeObject(subscription, new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore }));
        }

        /// <summary>
        /// Lists the subscriptions that belong to the given token and returns the id of the first
        /// one, or an empty string if there are none.
        /// </summary>
        public async Task<string> CheckSubscription(string token)
        {
            _logger.Write(LogType.Info, "Check subscription", null, true);

            string subscriptionId = string.Empty;

            var response = await Functions.MakeRequest(
                HttpMethod.Get,
                GetApiUrl("/notifications-service/api/v2/Subscriptions/GetSubscriptionsByToken"),
                await GetAuthHeader(token),
                "application/json");

            var subscriptions = JsonConvert.DeserializeObject<List<Subscription>>(response);
            if (subscriptions != null && subscriptions.Count > 0)
            {
                subscriptionId = subscriptions.FirstOrDefault()?.Id ?? string.Empty;
            }

            return subscriptionId;
        }

        private async Task DeleteSubscription(string subscriptionId)
        {
            _logger.Write(LogType.Info, "Delete old subscription (" + subscriptionId + ")", null, true);
            // Failures are only logged, so CreateSubscription goes on to create the new
            // subscription even if the old one could not be removed.
            try
            {
                await Functions.MakeRequest(
                    HttpMethod.Delete,
                    string.Format(GetApiUrl("/notifications-service/api/v2/Subscriptions/DeleteSubscription?subscriptionId={0}"), subscriptionId),
                    await GetAuthHeader(_token));
            }
            catch (Exception e)
            {
                _logger.Write(LogType.Error, e.Message, e, true);
            }
        }

        /// <summary>
        /// Logs in as a fixed administrative account with client id "test" and uses that token, not
        /// _token, for both requests. If a client with exactly _clientId is already listed, it
        /// returns. Otherwise it creates a password-grant client with no client secret, the six
        /// listed scopes and the given lifetimes.
        /// </summary>
        public async Task CreateApiClientIfNotExist()
        {
            _logger.Write(LogType.Info, "Check api client", null, true);

            string token = await Login("sysadmin", "<sysadmin-password>", "test");

            var response = await Functions.MakeRequest(
                HttpMethod.Get,
                GetApiUrl("/users-service/api/v2/ApiClients/"),
                await GetAuthHeader(token),
                "application/json");

            var apiClientList = JsonConvert.DeserializeObject<ApiClientsResponse>(response);
            // Comparison is exact on ClientId. One match is enough to skip creation.
            if (apiClientList != null && apiClientList.Value.FirstOrDefault(i => i.ClientId == _clientId) != null)
            {
                return;
            }

            var client = new ApiClient
            {
                ClientId = _clientId,
                OfflineAccess = true,
                ClientName = _clientId,
                RequireClientSecret = false,
                AllowedGrantTypes = new List<string>(1) { "password" },
                AllowedScopes =  new List<string>(6) { "camera-service", "biometric-api-service", "notifications-service", "events-service", "person-cards-service", "user-service" },
                AccessTokenLifetime = 100000000,
                AbsoluteRefreshTokenLifetime = int.MaxValue,
                UserRoles = new List<object>()
            };

            _logger.Write(LogType.Info, "Create API cient (" + _clientId + ")", null, true);

            await Functions.MakeRequest(
                HttpMethod.Post,
                GetApiUrl("/users-service/api/v2/ApiClients/"),
                await GetAuthHeader(token),
                "application/json",
                JsonConvert.SerializeObject(client, new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore }));
        }

        /// <summary>
        /// Создает нового человека.
        /// </summary>
        /// <param name="person"></param>
        /// <returns>id созданного человека</returns>
        /// <exception cref="Exception"></exception>
        public async Task<string> CreatePerson(PersonInfo person, SKImage personPhoto)
        {
            // GetToken runs first so that _categoryId is resolved before the card request is
            // built. The steps are: create the card, attach the photo, then set the card code. If
            // attaching the photo fails, the card is deleted and an empty id is returned, so the
            // caller never receives an id for a card whose upload failed.
            await GetToken();
            _logger.Write(LogType.Info, "Create person (" + person.LastName + ")", null, true);

            string personId = string.Empty;

            var personCard = new CreatePersonCardRequest
            {
                Name = GetPersonFullName(person),
                PersonCardCategoryId = _categoryId
            };

            var response = await Functions.MakeRequest(
                HttpMethod.Post,
                GetApiUrl("/person-cards-service/api/v2/PersonCards/"),
                await GetAuthHeader(),
                "application/json",
                JsonConvert.SerializeObject(personCard, new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore }));

            // If the response does not parse, or carries no id, personId stays empty, and neither
            // the photo nor the card code is applied.
            var result = JsonConvert.DeserializeObject<PersonCard>(response);

            // Получить id карточки сотрудника и добавить его фотографию
            if (result != null)
            {
                personId = result.Id;
            }

            if (!string.IsNullOrEmpty(personId) && personPhoto != null)
            {
                try
                {
                    await AddImageToPersonCard(personId, personPhoto);
                }
                catch (Exception e)
                {
                    _logger.Write(LogType.Error, "Failed to add face! Person will by deleted. " + e.Message, e, true);

                    // An exception thrown by DeletePerson here escapes the catch block and reaches
                    // the caller of CreatePerson.
                    await DeletePerson(personId);
                    personId = string.Empty;
                }
            }

            // The card code is set only for a created card.
            if (!string.IsNullOrEmpty(personId))
            {
                // SetCardCode returns without a request when the template or field settings are
                // empty, or when either lookup finds nothing.
                await SetCardCode(personId, person.CardNumber);
            }

            return personId;
        }

        private async Task AddImageToPersonCard(string personId, SKImage personPhoto)
        {
            // The query marks the uploaded image as the card's main image and turns off the
            // server's duplicate check. The image travels in the multipart field "File".
            await UploadMultipartFormData(
                resource: GetApiUrl($"/person-cards-service/api/v2/PersonCards/{personId}/AddImage?IsMain=true&IsCheckDuplicateEnabled=false"),
                parameters: null,
                imageFieldName: "File",
                image: personPhoto
            );
        }

        /// <summary>
        /// Builds the multipart body by hand. Each parameter is written as a boundary line, a
        /// Content-Disposition header, a blank line and its value, with a CRLF between parts. The
        /// image part follows with a JPEG content type, using the field name as the file name, then
        /// the image bytes and the closing boundary. With no parameters and an image, the body is
        /// "--B\r\n", the image headers, the bytes, then "\r\n--B--\r\n".
        /// </summary>
        private async Task<string> UploadMultipartFormData(string resource, Dictionary<string, string> parameters, string imageFieldName, SKImage image)
        {
            byte[] postData = null;

            // A fresh GUID-based boundary is generated for each upload. The same string appears in
            // the Content-Type header and in every delimiter line.
            var boundary = "----------" + Guid.NewGuid().ToString();
            string contentType = $"multipart/form-data; boundary={boundary}";
            byte[] headBoundary = Encoding.UTF8.GetBytes("--" + boundary + "\r\n");
            byte[] footBoundary = Encoding.UTF8.GetBytes("\r\n--" + boundary + "--\r\n");
            string headerTemplate = "Content-Disposition: form-data; name=\"{0}\"\r\n\r\n{1}";
            string imageHeaderTemplate = "Content-Type: image/jpeg \r\nContent-Disposition: form-data; name=\"{0}\"; filename=\"{1}\"\r\n\r\n";
            byte[] newLine = Encoding.UTF8.GetBytes("\r\n");
            using (MemoryStream requestContentStream = new MemoryStream())
            {
                // Records whether a parameter part has been written. Each later part, and the
                // image part, is then preceded by a CRLF that ends the previous value.
                bool isNeedNewlinePaddingAtEnd = false;
                if (parameters != null)
                {
                    foreach (KeyValuePair<string, string> item in parameters)
                    {
                        if (isNeedNewlinePaddingAtEnd)
                        {
                            requestContentStream.Write(newLine, 0, newLine.Length);
                        }

                        requestContentStream.Write(headBoundary, 0, headBoundary.Length);
                        byte[] formDataBytes = Encoding.UTF8.GetBytes(string.Format(headerTemplate, item.Key, item.Value));
                        requestContentStream.Write(formDataBytes, 0, formDataBytes.Length);

                        isNeedNewlinePaddingAtEnd = true;
                    }
                }

                if (isNeedNewlinePaddingAtEnd)
                {
                    requestContentStream.Write(newLine, 0, newLine.Length);
                }

                if (image != null)
                {
                    requestContentStream.Write(headBoundary, 0, headBoundary.Length);
                    byte[] imageHeaderBytes = Encoding.UTF8.GetBytes(string.Format(imageHeaderTemplate, imageFieldName, imageFieldName));
                    requestContentStream.Write(imageHeaderBytes, 0, imageHeaderBytes.Length);

                    // If the image still holds its encoded bytes, they are sent unchanged.
                    // Otherwise it is encoded as JPEG at quality 100.
                    if (image.EncodedData == null)
                    {
                        image.Encode(SKEncodedImageFormat.Jpeg, 100).SaveTo(requestContentStream);
                    }
                    else
                    {
                        image.EncodedData.SaveTo(requestContentStream);
                    }

                    requestContentStream.Write(footBoundary, 0, footBoundary.Length);
                }

                // The stream is rewound to the start before its whole length is copied into
                // postData.
                requestContentStream.Position = 0;
                postData = new byte[requestContentStream.Length];
                requestContentStream.Read(postData, 0, postData.Length);
            }

            return await MakeWebRequest(HttpMethod.Post, resource, contentType, postData);
        }

        /// <summary>
        /// Creates a new HttpClient for each call, using the configured timeout. It authenticates
        /// through GetAuthHeader() without a token, so GetToken, with its login and subscription
        /// rebuild, runs before every upload. A body is attached only for POST and PUT. A
        /// non-success status throws from EnsureSuccessStatusCode, and every exception is logged
        /// and rethrown.
        /// </summary>
        private async Task<string> MakeWebRequest(HttpMethod method, string resource, string contentType = null, byte[] requestData = null)
        {
            using var httpClient = new HttpClient();
            httpClient.Timeout = TimeSpan.FromMilliseconds(_webRequestTimeout);

            var request = new HttpRequestMessage(method, resource);
            foreach(var i in await GetAuthHeader())
            {
                // GetAuthHeader returns a single entry, so this sets the Authorization header to
                // the scheme "Bearer" with the token.
                request.Headers.Authorization = new AuthenticationHeaderValue(i.Key, i.Value);
            }

            if (requestData != null)
            {
                if (method == HttpMethod.Post || method == HttpMethod.Put)
                {
                    request.Content = new ByteArrayContent(requestData);
                    if (!string.IsNullOrEmpty(contentType))
                    {
                        request.Content.Headers.ContentType = MediaTypeHeaderValue.Parse(contentType);
                    }
                }
            }

            try
            {
                HttpResponseMessage response = await httpClient.SendAsync(request);
                response.EnsureSuccessStatusCode();

                return await response.Content.ReadAsStringAsync();
            }
            catch (Exception e)
            {
                _logger.Write(LogType.Error, e.Message, e, true);
                throw;
            }
        }

        /// <summary>
        /// Joins the non-empty parts with spaces in the order last, first, middle, then SSNO in
        /// parentheses. For example, last "A", first "B", middle "C" and SSNO "123" give "A B C
        /// (123)". Empty parts are skipped rather than kept as blanks.
        /// </summary>
        private static string GetPersonFullName(PersonInfo person)
        {
            var fullName = new List<string>();
            if (!string.IsNullOrEmpty(person.LastName))
            {
                fullName.Add(person.LastName);
            }

            if (!string.IsNullOrEmpty(person.FirstName))
            {
                fullName.Add(person.FirstName);
            }

            if (!string.IsNullOrEmpty(person.MiddleName))
            {
                fullName.Add(person.MiddleName);
            }

            if (!string.IsNullOrEmpty(person.SSNO))
            {
                fullName.Add(string.Format("({0})", person.SSNO));
            }

            return string.Join(" ", fullName);
        }

        public async Task DeleteAllPersons()
        {
            // The batch delete is filtered on the category id with an OData filter whose spaces
            // are URL-encoded as %20. The permanent delete that follows sends no filter.
            await GetToken();
            _logger.Write(LogType.Info, "Delete all persons in category (" + _categoryId + ")", null, true);

            await Functions.MakeRequest(
                HttpMethod.Post,
                GetApiUrl(string.Format("/person-cards-service/api/v2/PersonCards/BatchDelete?$filter=personCardCategoryId%20eq%20{0}", _categoryId)),
                await GetAuthHeader(),
                "application/json");

            // Удалить карточки сотрудников навсегда
            await Functions.MakeRequest(
                HttpMethod.Post,
                GetApiUrl("/person-cards-service/api/v2/PersonCards/PersonCardsDeletePermanently"),
                await GetAuthHeader(),
                "application/json");
        }

        /// <summary>
        /// Удаляет карточу сотрудника.
        /// </summary>
        /// <param name="personId">id карточки сотрудника</param>
        /// <returns></returns>
        public async Task DeletePerson(string personId)
        {
            // The OData key form PersonCards(id) addresses the card. GetAuthHeader() calls
            // GetToken, so a valid token exists before the delete is sent.
            _logger.Write(LogType.Info, "Delete person (" + personId + ", categoryId:" + _categoryId + ")", null, true);

            await Functions.MakeRequest(
                HttpMethod.Delete,
                GetApiUrl("/person-cards-service/api/v2/PersonCards(" + personId + ")"),
                await GetAuthHeader()
             );
        }

        /// <summary>
        /// Asks only for ids of cards that are in the current category and not marked deleted.
        /// Returns an empty list when the response does not parse.
        /// </summary>
        public async Task<List<string>> GetAllPersonIds()
        {
            var ids = new List<string>();

            await GetToken();

            var response = await Functions.MakeRequest(
                HttpMethod.Get,
                GetApiUrl(String.Format("/person-cards-service/api/v2/PersonCards/?$filter=(PersonCardCategoryId eq {0} and isDeleted eq false)&$select=id", _categoryId)),
                await GetAuthHeader());

            var result = JsonConvert.DeserializeObject<GetAllPersonCardsResponse>(response);
            if (result != null)
            {
                ids.AddRange(result.Value.Select(i => i.Id.ToString()).ToList());
            }

            return ids;
        }

        /// <summary>
        /// Reverses GetPersonFullName by splitting the card name on spaces and assigning parts by
        /// position: 0 to LastName, 1 to FirstName, 2 to MiddleName. Part 3 becomes SSNO only if it
        /// contains "(", and then with the parentheses removed, so "A B C (123)" gives SSNO "123".
        /// CardNumber is not filled. An unparsed response returns an empty PersonInfo.
        /// </summary>
        public async Task<PersonInfo> GetPerson(string personId)
        {
            _logger.Write(LogType.Info, "Get person (" + personId + ")", null, true);

            var person = new PersonInfo();

            var response = await Functions.MakeRequest(
                HttpMethod.Get,
                GetApiUrl(string.Format("/person-cards-service/api/v2/PersonCards/{0}", personId)),
                await GetAuthHeader());

            var result = JsonConvert.DeserializeObject<PersonCard>(response);
            if (result != null)
            {
                var names = result.Name.Split(' ');
                if (names.Length >= 1)
                {
                    person.LastName = names[0];
                }

                if (names.Length >= 2)
                {
                    person.FirstName = names[1];
                }

                if (names.Length >= 3)
                {
                    person.MiddleName = names[2];
                }

                if (names.Length >= 4)
                {
                    if (names[3].Contains('('))
                    {
                        person.SSNO = names[3].Replace("(", string.Empty).Replace(")", string.Empty);
                    }
                }
            }

            return person;
        }

        /// <summary>
        /// Asks the server for a URL to the cropped image with the given id, then downloads it.
        /// Returns null when the URL response does not parse.
        /// </summary>
        public async Task<SKImage> GetDetectedPhoto(string photoId)
        {
            SKImage result = null;

            var response = await Functions.MakeRequest(
                HttpMethod.Get,
                GetApiUrl(string.Format("/person-cards-service/api/v2/PersonCardImages/{0}/GetImageUrl?crop=true", photoId)),
                await GetAuthHeader());

            var getImageUrlResult = JsonConvert.DeserializeObject<GetImageUrlResult>(response);
            if(getImageUrlResult != null)
            {
                result = await DownloadImage(getImageUrlResult.Value);
            }

            return result;
        }

        /// <summary>
        /// Takes three steps: read the card to get MainImageMetadataId, request a cropped-image URL
        /// for that id, then download the image. Returns null if either response fails to parse.
        /// </summary>
        public async Task<SKImage> GetPersonPhoto(string personId)
        {
            SKImage result = null;

            var response = await Functions.MakeRequest(
                HttpMethod.Get,
                GetApiUrl(string.Format("/person-cards-service/api/v2/PersonCards/{0}", personId)),
                await GetAuthHeader());

            var personCardResult = JsonConvert.DeserializeObject<PersonCard>(response);
            if (personCardResult != null)
            {
                response = await Functions.MakeRequest(
                    HttpMethod.Get,
                    GetApiUrl(string.Format("/person-cards-service/api/v2/PersonCardImages/{0}/GetImageUrl?crop=true", personCardResult.MainImageMetadataId)),
                    await GetAuthHeader());

                var imageUrlResult = JsonConvert.DeserializeObject<GetImageUrlResult>(response);
                if(imageUrlResult != null)
                {
                    result = await DownloadImage(imageUrlResult.Value);
                }
            }

            return result;
        }

        private static async Task<SKImage> DownloadImage(string fromUrl)
        {
            // Passes null as the second argument of Functions.DownloadImage and returns its image
            // unchanged.
            return await Functions.DownloadImage(fromUrl, null);
        }

        public async Task<long> GetPersonsCount()
        {
            // This log line reads _categoryId before GetAllPersonIds triggers GetToken, so on the
            // first call in a process it shows an empty id.
            _logger.Write(LogType.Info, "Get person count by categoryId (" + _categoryId + ")", null, true);

            var ids = await GetAllPersonIds();

            _logger.Write(LogType.Info, $"Persons in category: {ids.Count}", null, true);
            return ids.Count;
        }

        public async Task<RecognitionEventData> SearchFace(SKImage bestShot, string cameraName)
        {
            // The best shot is uploaded in LargestFace mode and searched only within the current
            // category. The method takes the first candidate of the first search result of the
            // first face found. If any of these levels is null or empty, the returned
            // RecognitionEventData keeps all its properties at their defaults.
            await GetToken();
            string searchImageResponse = await UploadMultipartFormData(
                resource: GetApiUrl($"/biometric-api-service/api/v2/Search/SearchImage?Mode=LargestFace&CategoryIds={_categoryId}"),
                parameters: null,
                imageFieldName: "Image",
                image: bestShot
            );

            var searchImageResult = JsonConvert.DeserializeObject<SearchImageResult>(searchImageResponse);

            RecognitionEventData result = new RecognitionEventData();

            if (searchImageResult != null && searchImageResult.FaceResults != null && searchImageResult.FaceResults.Count > 0
                && searchImageResult.FaceResults[0].SearchResults != null && searchImageResult.FaceResults[0].SearchResults.Count > 0
                && searchImageResult.FaceResults[0].SearchResults[0].Candidates != null
                && searchImageResult.FaceResults[0].SearchResults[0].Candidates.Count > 0)
            {
                var candidate = searchImageResult.FaceResults[0].SearchResults[0].Candidates[0];
                result.CameraName = cameraName;
                // Both DetectedFaceId and PersonFaceId take the candidate's ImageId. VerifyPerson
                // later sends DetectedFaceId as the detected face to search. EventTime is local
                // time.
                result.DetectedFaceId = candidate.ImageId;
                result.EventTime = DateTime.Now;
                result.PersonId = candidate.PersonCardId;
                result.PersonName = string.Empty;
                result.PersonFaceId = candidate.ImageId;
                result.Score = candidate.Score;
            }

            return result;
        }

        public async Task<bool> UpdatePerson(string personId, PersonInfo person, SKImage personPhoto)
        {
            // Sends the new name and category with a PUT. The method always returns true, so a
            // failed step shows up only as an exception.
            _logger.Write(LogType.Info, "Update person (" + personId + ")", null, true);

            var updatePerson = new UpdatePersonCard
            {
                Name = GetPersonFullName(person),
                Id = personId,
                PersonCardCategoryId = _categoryId
            };

            await Functions.MakeRequest(
                HttpMethod.Put,
                GetApiUrl(string.Format("/person-cards-service/api/v2/PersonCards/{0}", personId)),
                await GetAuthHeader(),
                "application/json",
                JsonConvert.SerializeObject(updatePerson, new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore }));

            // A given photo replaces the previous images; with no photo the images stay.
            if (personPhoto != null)
            {
                // Old image ids are read before the upload, so the new image is not in the
                // deletion list. The upload happens before the deletions, so if it throws, the old
                // images stay on the card.
                var previousImageIds = await GetPersonCardImageIds(personId);

                await AddImageToPersonCard(personId, personPhoto);

                // Удаляем ранее назначенные фотографии
                foreach (var imageId in previousImageIds)
                {
                    await DeletePersonCardImage(imageId);
                }
            }

            // Runs whether or not a photo was given, so the card code is updated on every call.
            await SetCardCode(personId, person.CardNumber);

            return true;
        }

        /// <summary>
        /// Needs both the template name and the extra field name to be configured. It resolves the
        /// template id by name, then the entry id by template id and field name, and posts a
        /// SetTemplate request holding only that one value. If any setting or lookup is empty, it
        /// returns without a request and without an error.
        /// </summary>
        private async Task SetCardCode(string personId, string cardCode)
        {
            if (string.IsNullOrEmpty(_templateName) || string.IsNullOrEmpty(_extraFieldName))
            {
                return;
            }

            string propteryTemplateId = await GetPropertyTemplateId();

            if(string.IsNullOrEmpty(propteryTemplateId))
            {
                return;
            }

            string propertyTemplateEntryId = await GetPropertyTemplateEntryId(propteryTemplateId);

            if (string.IsNullOrEmpty(propertyTemplateEntryId))
            {
                return;
            }

            var template = new PropertyTemplate
            {
                TemplateId = propteryTemplateId,
                PropertyValues = new List<PropertyValue>()
                {
                    new PropertyValue
                    {
                        PropertyTemplateEntryId = propertyTemplateEntryId,
                        Value = cardCode
                    }
                }
            };

            await Functions.MakeRequest(
                HttpMethod.Post,
                GetApiUrl(string.Format("/person-cards-service/api/v2/PersonCards/{0}/SetTemplate", personId)),
                await GetAuthHeader(),
                "application/json",
                JsonConvert.SerializeObject(template, new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore }));
        }

        private async Task<string> GetPropertyTemplateId()
        {
            string result = string.Empty;

            var response = await Functions.MakeRequest(
                                HttpMethod.Get,
                                GetApiUrl("/person-cards-service/api/v2/PropertyTemplates"),
                                await GetAuthHeader());

            var resultPropertyTemplates = JsonConvert.DeserializeObject<PropertyTemplates>(response);
            if(resultPropertyTemplates != null && resultPropertyTemplates.Value != null)
            {
                // Picks the first template whose name equals _templateName exactly, or an empty
                // string when none does.
                result = resultPropertyTemplates.Value
                    .FirstOrDefault(i => i.Name.Equals(_templateName))?.Id ?? string.Empty;
            }

            return result;
        }

        private async Task<string> GetPropertyTemplateEntryId(string PropertyTemplateId)
        {
            string result = string.Empty;

            var response = await Functions.MakeRequest(
                                HttpMethod.Get,
                                GetApiUrl("/person-cards-service/api/v2/PropertyTemplateEntries"),
                                await GetAuthHeader());

            var resultPropertyTemplateEntries = JsonConvert.DeserializeObject<PropertyTemplateEntries>(response);
            if (resultPropertyTemplateEntries != null && resultPropertyTemplateEntries.Value != null)
            {
                // An entry matches only if it belongs to the given template and its name equals
                // _extraFieldName, so a field with the same name under another template is
                // ignored.
                result = resultPropertyTemplateEntries.Value
                    .FirstOrDefault(i => i.PropertyTemplateId.Equals(PropertyTemplateId) && i.Name.Equals(_extraFieldName))?.Id ?? string.Empty;
            }

            return result;
        }

        private async Task DeletePersonCardImage(string imageId)
        {
            await Functions.MakeRequest(
                HttpMethod.Delete,
                string.Format(GetApiUrl("/person-cards-service/api/v2/PersonCardImages/{0}"), imageId),
                await GetAuthHeader());
        }

        /// <summary>
        /// Lists the images of one card, asking only for their ids. Returns an empty list when the
        /// response does not parse.
        /// </summary>
        private async Task<List<string>> GetPersonCardImageIds(string personId)
        {
            var ids = new List<string>();

            // Получить изображения
            var response = await Functions.MakeRequest(
                HttpMethod.Get,
                string.Format(GetApiUrl("/person-cards-service/api/v2/PersonCardImages/?$filter=(PersonCardId eq {0})&$select=id"), personId),
                await GetAuthHeader());

            var result = JsonConvert.DeserializeObject<GetPersonCardImageIdsResult>(response);
            if (result != null)
            {
                ids.AddRange(result.Value.Select(i => i.Id.ToString()).ToList());
            }

            return ids;
        }

        /// <summary>
        /// Searches the server's stored detected face, identified by the event's DetectedFaceId,
        /// against the current category. It reads only the first search result's candidate list.
        /// The result stays 0 when that list is missing or empty.
        /// </summary>
        public async Task<double> VerifyPerson(string personId, RecognitionEventData recognitionEvent)
        {
            await GetToken();
            double result = 0;
            _logger.Write(LogType.Info, string.Format("Verify person (PersonId: {0}, DetectedFaceId: {1})", personId, recognitionEvent.DetectedFaceId), null, true);

            var response = await Functions.MakeRequest(
                                HttpMethod.Post,
                                GetApiUrl(string.Format("/biometric-api-service/api/v2/Search/SearchDetectedFace?DetectedFaceId={0}&CategoryIds={1}", recognitionEvent.DetectedFaceId, _categoryId)),
                                await GetAuthHeader(),
                                "application/json");

            var searchDetectedFaceResult = JsonConvert.DeserializeObject<SearchDetectedFaceResult>(response);
            if(searchDetectedFaceResult != null && searchDetectedFaceResult.SearchResults != null
                && searchDetectedFaceResult.SearchResults.Count > 0 && searchDetectedFaceResult.SearchResults[0].Candidates != null
                && searchDetectedFaceResult.SearchResults[0].Candidates.Count > 0)
            {
                // This is the score of the candidate that is the given person, or 0 when that
                // person is not among the candidates.
                result = searchDetectedFaceResult.SearchResults[0].Candidates.FirstOrDefault(c => c.PersonCardId == personId)?.Score ?? 0;
            }

            return result;
        }

        /// <summary>
        /// Any exception, from the request itself or from parsing, is rethrown wrapped with the
        /// same fixed message. A response that parses to null yields an empty list rather than an
        /// error.
        /// </summary>
        public async Task<List<Camera>> GetCameras()
        {
            _logger.Write(LogType.Info, "Get cameras", null, true);

            try
            {
                var response = await Functions.MakeRequest(
                                HttpMethod.Get,
                                GetApiUrl("/camera-service/api/v2/Devices"),
                                await GetAuthHeader(),
                                "application/json");

                var result = JsonConvert.DeserializeObject<DeviceListResponse>(response);
                if(result != null)
                {
                    return result.Value;
                }
            }
            catch (Exception exc)
            {
                throw new Exception("Failed to get cameras. Can't deserialize response.", exc);
            }

            return new List<Camera>();
        }

        /// <summary>
        /// Sends a password-grant token request as a form-encoded body with no Authorization
        /// header, using the configured timeout. Each key and value is URL-encoded and the pairs
        /// are joined with "&amp;", as in "grant_type=password&amp;username=...". Returns the
        /// access token, or an empty string when the response does not parse.
        /// </summary>
        private async Task<string> Login(string username, string password, string clientId)
        {
            _logger.Write(LogType.Info, string.Format("Login ({0}, {1})", username, clientId), null, true);

            string result = string.Empty;

            var parameters = new Dictionary<string, string>
            {
                { "grant_type", "password" },
                { "username", username },
                { "password", password },
                { "client_id", clientId }
            };

            var paramsData = string.Join("&", parameters.Select(i => HttpUtility.UrlEncode(i.Key) + "=" + HttpUtility.UrlEncode(i.Value)));

            var response = await Functions.MakeRequest(
                                HttpMethod.Post,
                                GetApiUrl("/users-service/connect/token#create_token"),
                                null,
                                "application/x-www-form-urlencoded",
                                paramsData,
                                _webRequestTimeout);

            var createTokenResult = JsonConvert.DeserializeObject<CreateTokenResult>(response);
            if (createTokenResult != null)
            {
                result = createTokenResult.AccessToken;
            }

            return result;
        }

        private string GetApiUrl(string resource)
        {
            return string.Format("{0}://{1}{2}", _schema, _server, resource);
        }
    }
}
