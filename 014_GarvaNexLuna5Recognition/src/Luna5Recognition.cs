/*
 * Manages faces in a remote recognition REST API: enrolling, updating, listing, deleting and
 * verifying people, and submitting a best shot to raise a recognition event. Every call builds its
 * URL with GetApiUrl from the configured protocol, address and version plus a resource from
 * Constants, and sends the account header in _authHeader through Functions.MakeRequest. Enrolment
 * and photo updates share CreateDescriptorAndPrepareFace, which runs the detector and then the
 * extractor, and checks a score threshold before a face is created or patched. Bulk deletion
 * chains GetPersonsCount, the paged GetAllPersonIds and DeletePerson for each id. JSON replies are
 * mapped onto the Dtos classes with Newtonsoft.Json.
 */
using GarvaNex.Common.Interfaces;
using SkiaSharp;

namespace GarvaNex.Luna5Recognition
{
    using Common;
    using Common.Models;
    using Common.Services;

    using Newtonsoft.Json;
    using System.Collections.Generic;
    using System;
    using System.Net;
    using System.Net.Http;
    using System.Threading.Tasks;
    using Dtos;

    using Attribute = Dtos.Attribute;

    /// <summary>
    /// All settings are read from Configuration once, when an instance is created, so a later
    /// configuration change affects only new instances.
    /// </summary>
    public class Luna5Recognition : IFaceRecognition
    {
        /// <summary>
        ///     Адрес апи
        /// </summary>
        private readonly string _apiAddr = $"{Configuration.GetValue("LunaIp")}:{Configuration.GetValue("ApiPort")}";

        /// <summary>
        ///     Версия апи
        /// </summary>
        private readonly int _apiVersion = Convert.ToInt32(Configuration.GetValue("ApiVersion"));

        /// <summary>
        ///     Протокол подключения к апи
        /// </summary>
        private readonly string _apiProtocol = Configuration.GetValue("ApiProtocol");

        /// <summary>
        /// Порог прохождения дескриптора
        /// </summary>
        private readonly int _descrScoreThreshold = Convert.ToInt32(Configuration.GetValue("DescrScoreThreshold"));

        /// <summary>
        ///     Идентификатор списка
        /// </summary>
        private readonly string _listId = Configuration.GetValue("ListId");

        /// <summary>
        /// Реплицировать СНИЛС во внешний идентификатор
        /// </summary>
        private readonly bool _replicateSSNO = Convert.ToBoolean(Configuration.GetValue("ReplicateSSNO"));

        /// <summary>
        /// Реплицировать внешний ключ из Контура
        /// </summary>
        private readonly bool _replicateExternalId = Convert.ToBoolean(Configuration.GetValue("ReplicateExternalId"));

        /// <summary>
        /// Макс. размер изображения, когда создается семпл
        /// </summary>
        private readonly int _maxPhotoSize = Convert.ToInt32(Configuration.GetValue("MaxPhotoSize"));

        /// <summary>
        ///     Заголовок авторизации
        /// </summary>
        private readonly Dictionary<string, string> _authHeader = new Dictionary<string, string>
                                                                       {
                                                                           {
                                                                               "Luna-Account-Id",
                                                                               Configuration.GetValue(
                                                                                   "LunaAccountId")
                                                                           }
                                                                       };

        /// <summary>
        ///     Идентификатор обработчика
        /// </summary>
        private readonly string _handlerId = Configuration.GetValue("HandlerId");

        /// <summary>
        ///     Сервис логирования
        /// </summary>
        private readonly Logger _logger = new Logger("FaceRecognition");

        /// <summary>
        ///     Извлекает дескриптор, подготавливает изображение и возвращает face-параметры
        /// </summary>
        private async Task<FaceParam?> CreateDescriptorAndPrepareFace(PersonInfo person, SKImage? personPhoto)
        {
            // A null photo ends the method before any request is sent, which is what lets
            // UpdatePerson fall back to a data-only update.
            if (personPhoto == null)
            {
                _logger.Write(LogType.Error, "Failed to create descriptor: personPhoto is null");
                return null;
            }

            // Подготавливаем фото (конвертация + уменьшение)
            var photoBase64 = Functions.BitmapToBase64(personPhoto.ResizeImageIfTooBig(_maxPhotoSize));

            // Детектор
            var detectorResult = JsonConvert.DeserializeObject<DetectorResult>(await Functions.MakeRequest(
                                                                                    HttpMethod.Post,
                                                                                    GetApiUrl(Constants.Detector),
                                                                                    _authHeader,
                                                                                    "image/x-jpeg-base64",
                                                                                    photoBase64));

            // Only the first succeeded image is examined below; a null result or an empty list
            // means the detector returned nothing usable.
            if (detectorResult == null || detectorResult.SucceededImages == null || detectorResult.SucceededImages.Count == 0)
            {
                _logger.Write(LogType.Error, "Failed to create descriptor: no succeeded images");
                return null;
            }

            // Exactly one sample is required: zero faces and two or more faces both reject the
            // photo, so an enrolled descriptor always belongs to a single face.
            if (detectorResult.SucceededImages[0].Samples.Count == 0)
            {
                _logger.Write(LogType.Error, "Failed to create descriptor:  no face on the picture");
                return null;
            }

            if (detectorResult.SucceededImages[0].Samples.Count > 1)
            {
                _logger.Write(LogType.Error, "Failed to create descriptor:  more than one face on the picture");
                return null;
            }
            
            // The sample id is the only input to the extractor and is sent as a one-element JSON
            // array; the sample's URL later becomes the face avatar.
            var sample = detectorResult.SucceededImages[0].Samples[0];
            var extractorRequest = new List<string> { sample.SampleId };

            // Экстрактор
            var extractorResult = JsonConvert.DeserializeObject<List<ExtractorResult>>(await Functions.MakeRequest(
                                                                                      HttpMethod.Post,
                                                                                      GetApiUrl(Constants.Extractor),
                                                                                      _authHeader,
                                                                                      "application/json",
                                                                                      JsonConvert.SerializeObject(extractorRequest))) ?? throw new Exception("Error deserializing object");

            // Unlike the detector step, a null extractor reply throws instead of returning null,
            // so the exception reaches the caller; an empty list returns null.
            if (extractorResult.Count == 0)
            {
                _logger.Write(LogType.Error, "Failed to create descriptor:  no attribures extracted");
                return null;
            }

            // Score is compared as a percentage against the integer threshold: with Score 0.87 and
            // DescrScoreThreshold 90, 87 < 90 and the photo is rejected; with Score 0.92, 92
            // passes.
            if (extractorResult[0].Score * 100 < _descrScoreThreshold)
            {
                _logger.Write(LogType.Error, $"Failed to create descriptor:  threshold not passed ({extractorResult[0].Score})");
                return null;
            }
            // The face joins only the configured list; ExternalId is the person's AcsPersonId when
            // _replicateExternalId is set and an empty string otherwise, and UserData comes from
            // Functions.GetFullName with the _replicateSSNO flag.
            return new FaceParam
                      {
                          Attribute = new Attribute { AttributeId = extractorResult[0].AttributeId },
                          Avatar = sample.Url,
                          ExternalId = _replicateExternalId ? person.AcsPersonId : "",
                          Lists =
                              new List<string>
                              {
                                  _listId
                              },
                          UserData = Functions.GetFullName(person, _replicateSSNO)
                      };
        }
        /// <summary>
        ///     Добавить персону
        /// </summary>
        /// <param name="person">Данные о добавляемом лице</param>
        /// <param name="personPhoto">Фотография добавляемого лица</param>
        public async Task<string> CreatePerson(PersonInfo person, SKImage personPhoto)
        {
            _logger.Write(LogType.Info, "Create person (" + person.LastName + ")");

            // Stays empty when no descriptor was made or the create reply did not deserialize,
            // which is how a failed enrolment shows to the caller; request exceptions are not
            // caught here and propagate.
            string faceId = string.Empty;

            // Создаем дескриптор и подготавливаем изображение
            var faceParam = await CreateDescriptorAndPrepareFace(person, personPhoto);
            
            if (faceParam != null)
            {
                // Ignoring nulls keeps any null FaceParam members out of the JSON body.
                var createFaceResult =
                    JsonConvert.DeserializeObject<CreateFaceResult>(
                        await Functions.MakeRequest(
                            HttpMethod.Post,
                            GetApiUrl(Constants.Faces),
                            _authHeader,
                            "application/json",
                            JsonConvert.SerializeObject(faceParam,
                                                        new JsonSerializerSettings
                                                        {
                                                            NullValueHandling =
                                                                NullValueHandling
                                                                    .Ignore
                                                        })));
                if (createFaceResult != null)
                {
                    // This id is the personId that GetPerson, UpdatePerson and DeletePerson later
                    // format into Constants.Face.
                    faceId = createFaceResult.FaceId;
                }
            }

            return faceId;
        }

        /// <summary>
        ///     Получить список идентификаторов персон
        /// </summary>
        public async Task<List<string>> GetAllPersonIds()
        {
            _logger.Write(LogType.Info, "GET ALL PERSONS IDS BY LIST (" + _listId + ")...");
            var result = new List<string>();

            // Количество записей на странице
            var pageSize = 100;
            // Получаем общее количество лиц в списке
            var personCount = await GetPersonsCount();

            // Определяем количество страниц
            double totalPages = Math.Ceiling((double)personCount / pageSize);

            _logger.Write(LogType.Info, $"Persons in list: {personCount}");

            // The page count is rounded up so that a partial last page is still fetched: 250 faces
            // at 100 per page gives Math.Ceiling(2.5) = 3, so pages 1, 2 and 3 are requested. A
            // count of 0, including one that failed to parse, sends no requests and returns an
            // empty list.
            for (var page = 1; page <= totalPages; page++)
            {
                // Each page is requested with the list id, page size and page number formatted
                // into Constants.FacesWithFilters; a null or empty page is skipped and the loop
                // goes on.
                var faces = JsonConvert.DeserializeObject<List<Face>>(
                    await Functions.MakeRequest(
                        HttpMethod.Get,
                        GetApiUrl(string.Format(Constants.FacesWithFilters, _listId, pageSize, page)),
                        _authHeader));

                if (faces != null && faces.Count > 0)
                {
                    foreach (var face in faces)
                    {
                        result.Add(face.FaceId);

                    }
                }
            }

            return result;
        }

        /// <summary>
        ///     Удалить всех добавленных персон в обработчике
        /// </summary>
        public async Task DeleteAllPersons()
        {
            _logger.Write(LogType.Info, "DELETE PERSONS BY LIST (" + _listId + ")...");

            // Получаем список идентификаторов персон для удаления
            var personIds = await GetAllPersonIds();
            _logger.Write(LogType.Info, $"Delete persons: {personIds.Count}");

            // Failures are caught per id, so one failed delete does not stop the rest; a missing
            // face is already absorbed inside DeletePerson, so only other errors reach this
            // handler.
            foreach (var personId in personIds)
            {
                try
                {
                    await DeletePerson(personId);
                }
                catch (Exception exception)
                {
                    _logger.Write(LogType.Error, "Delete Persons:" + exception.Message, exception);
                }
            }

            _logger.Write(LogType.Info, "Deletion complete");
        }
        
        /// <summary>
        ///     Возвращает количество персон в списке
        /// </summary>
        /// <returns></returns>
        public async Task<long> GetPersonsCount()
        {
            _logger.Write(LogType.Info, "GET PERSONS COUNT BY LIST (" + _listId + ")...");
            long result = 0;
            // The request sits outside the try, so network errors propagate to the caller; only a
            // body that is not a plain integer is logged and turned into 0.
            var response = await Functions.MakeRequest(HttpMethod.Get,
                                                       GetApiUrl(string.Format(Constants.FacesCount, _listId)),
                                                       _authHeader);

            try
            {
                result = long.Parse(response);
            }
            catch (Exception e)
            {
                _logger.Write(LogType.Error, "Failed to parse faces count response: " + e.Message + " ", e);
            }

            return result;
        }

        /// <summary>
        ///     Удалить персону (по идентификатору)
        /// </summary>
        /// <param name="personId">Идентификатор персоны</param>
        public async Task DeletePerson(string personId)
        {
            _logger.Write(LogType.Info, "Delete person (" + personId + ")");
            try
            {
                await Functions.MakeRequest(HttpMethod.Delete,
                                            GetApiUrl(string.Format(Constants.Face, personId)),
                                            _authHeader);
            }
            catch (Exception e)
            {
                // A failure counts as done only when its inner exception is a WebException with a
                // 404 response: the face is already gone, so the error is logged and the method
                // returns normally. Any other failure is rethrown with its stack intact by the
                // bare throw.
                if (e.InnerException != null)
                {
                    if (e.InnerException is WebException webException)
                    {
                        if (webException.Response != null &&
                            ((HttpWebResponse)webException.Response).StatusCode ==
                            HttpStatusCode.NotFound)
                        {
                            _logger.Write(LogType.Error, e.Message, e);
                            return;
                        }
                    }
                }
                throw;
            }
        }

        /// <summary>
        ///     Получить зафиксированное фото (по ID фото)
        /// </summary>
        /// <param name="photoId">Идентификатор фотографии</param>
        /// <returns></returns>
        public async Task<SKImage?> GetDetectedPhoto(string photoId)
        {
            // The photo id is formatted into Constants.Sample, the same resource GetPersonPhoto
            // uses once it has resolved a sample id.
            return await Functions.DownloadImage(GetApiUrl(string.Format(Constants.Sample, photoId)), _authHeader);
        }

        /// <summary>
        ///     Получить персону (по идентификатору)
        /// </summary>
        /// <param name="personId">Идентификатор лица</param>
        public async Task<PersonInfo?> GetPerson(string personId)
        {
            // Starts as an empty PersonInfo, so a face that does not deserialize yields an empty
            // object rather than null.
            var result = new PersonInfo();

            // With NullValueHandling.Ignore on reading, null JSON values are skipped and the
            // matching Face members keep their initial values.
            var face = JsonConvert.DeserializeObject<Face>(await Functions.MakeRequest(HttpMethod.Get,
                                                                                       GetApiUrl(
                                                                                           string.Format(Constants.Face, personId)),
                                                                                       _authHeader),new JsonSerializerSettings{NullValueHandling = NullValueHandling.Ignore});
            if (face != null)
            {
                // The person fields are recovered from the face's UserData text, which
                // CreatePerson and UpdatePerson build with Functions.GetFullName.
                result = Functions.ParsePersonInfo(face.UserData);
            }

            return result;
        }

        /// <summary>
        ///     Получить фотографию персоны
        /// </summary>
        /// <param name="personId">Идентификатор лица</param>
        public async Task<SKImage?> GetPersonPhoto(string personId)
        {
            // Two requests are made: the face is read to resolve its sample id from the avatar
            // URL, and then that sample is downloaded.
            var photoId = await GetSampleId(personId);
            return await Functions.DownloadImage(GetApiUrl(string.Format(Constants.Sample, photoId)), _authHeader);
        }

        /// <summary>
        ///     Обновить информацию о персоне
        /// </summary>
        /// <param name="personId">Идентификатор лица</param>
        /// <param name="person">Данные о лице</param>
        /// <param name="personPhoto">Фотография лица</param>
        public async Task<bool> UpdatePerson(string personId, PersonInfo person, SKImage? personPhoto)
        {
            _logger.Write(LogType.Info, "Update person (" + person.LastName + ")");

            try
            {
                // Создаем дескриптор и подготавливаем изображение
                // Without a photo or a descriptor from it only the person data is updated, and
                // the face keeps its descriptor and avatar.
                var faceParam = await CreateDescriptorAndPrepareFace(person, personPhoto)
                                ?? new FaceParam { ExternalId = _replicateExternalId ? person.AcsPersonId : "", UserData = Functions.GetFullName(person, _replicateSSNO), Avatar = null, EventId = null, AttributeId = null };
                // Для обновлениия лица списки не указываются, в противном случае - ошибка 400
                // Attribute_id указывается напрямую
                if (faceParam.Attribute != null)
                {
                    // Clearing Attribute and Lists works only because the serializer below ignores
                    // nulls; empty lists would still be written into the body.
                    faceParam.AttributeId = faceParam.Attribute.AttributeId;
                    faceParam.Attribute = null;
                    faceParam.Lists = null;
                }

                // Null members, including the Avatar, EventId and AttributeId that the fallback
                // sets to null, are left out of the PATCH body.
                await Functions.MakeRequest(HttpMethod.Patch,
                                            GetApiUrl(string.Format(Constants.Face, personId)),
                                            _authHeader,
                                            "application/json",
                                            JsonConvert.SerializeObject(faceParam,
                                                                        new JsonSerializerSettings
                                                                        {
                                                                            NullValueHandling =
                                                                                NullValueHandling
                                                                                    .Ignore
                                                                        }));
            }
            catch (Exception e)
            {
                // Uses the same 404 test as DeletePerson, but a missing face returns false here;
                // any other error, including a null extractor reply inside
                // CreateDescriptorAndPrepareFace, is rethrown.
                if (e.InnerException != null)
                {
                    if (e.InnerException is WebException webException)
                    {
                        if (webException.Response != null &&
                            ((HttpWebResponse)webException.Response).StatusCode ==
                            HttpStatusCode.NotFound)
                        {
                            _logger.Write(LogType.Error, e.Message, e);
                            return false;
                        }
                    }
                }
                throw;
            }

            // True means only that the PATCH request returned without throwing.
            return true;
        }

        /// <summary>
        ///     Верификация события
        /// </summary>
        /// <param name="personId">Идентификатор контрольной персоны</param>
        /// <param name="recognitionEvent">Событие распознавания</param>
        public async Task<double> VerifyPerson(string personId, RecognitionEventData recognitionEvent)
        {
            // Stays 0.0 when the matcher returns no match or no candidate, so the caller cannot
            // tell that case from a similarity of zero.
            var result = 0.0;
            _logger.Write(LogType.Info, $"Verify person (PersonId: {personId}, EventId: {recognitionEvent.EventId})");

            // The candidate set is limited to the single personId, typed as faces, and the event
            // id is the one reference it is compared with.
            var matchParams = new MatchParam
                              {
                                  Candidates = new Candidates { Type = "faces", Ids = new List<string> { personId } },
                                  References = new List<Reference>
                                               {
                                                   new Reference
                                                   {
                                                       Type = "event",
                                                       Id = recognitionEvent.EventId
                                                   }
                                               },
                              };

            var matchResponse = await Functions.MakeRequest(HttpMethod.Post,
                                                            GetApiUrl(Constants.Matcher),
                                                            _authHeader,
                                                            "application/json",
                                                            JsonConvert.SerializeObject(matchParams,
                                                                new JsonSerializerSettings
                                                                {
                                                                    NullValueHandling =
                                                                        NullValueHandling
                                                                            .Ignore
                                                                }));

            var response = JsonConvert.DeserializeObject<MatchResult>(matchResponse);
            // Each level is checked before it is indexed: a null reply, null or empty succeeded
            // matches, or an empty first match list all lead to the raw-reply log below.
            if (response is { SucceededMatches: not null } &&
                response.SucceededMatches.Count > 0 &&
                response.SucceededMatches[0].Matches.Count > 0)
            {
                var candidatesCount = response.SucceededMatches[0].Matches[0].Candidates.Count;
                if (candidatesCount > 0)
                {
                    // Only the first candidate of the first match is read.
                    result = response.SucceededMatches[0].Matches[0].Candidates[0].Similarity;
                }
                else
                {
                    _logger.Write(LogType.Info, matchResponse);
                }
            }
            else
            {
                // The raw matcher reply is logged so that the cause of a 0.0 result can be
                // inspected.
                _logger.Write(LogType.Info, matchResponse);
            }

            return result;
        }

        /// <summary>
        ///     Получить полный URL запроса из ресурса
        /// </summary>
        /// <param name="resource">Ресурс</param>
        /// <returns>Полный URL-запрос</returns>
        private string GetApiUrl(string resource)
        {
            return $"{_apiProtocol}://{_apiAddr}/{_apiVersion}{resource}";
        }

        /// <summary>
        ///     Получить ID семпла
        /// </summary>
        /// <param name="personId">ID лица</param>
        /// <returns>Идентификатор семпла</returns>
        private async Task<string> GetSampleId(string personId)
        {
            // Stays empty when the face reply does not deserialize.
            string result = string.Empty;
            var face = JsonConvert.DeserializeObject<Face>(await Functions.MakeRequest(HttpMethod.Get,
                                                                                       GetApiUrl(
                                                                                           string.Format(Constants.Face, personId)),
                                                                                       _authHeader), new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore });
            if (face != null)
            {
                var avatar = face.Avatar;
                // Takes the text after the last '/' of the avatar URL: for ".../samples/faces/abc"
                // the id is "abc"; with no '/', LastIndexOf gives -1, so the whole string is kept.
                result = avatar[(avatar.LastIndexOf('/') + 1)..];
            }

            return result;
        }

        /// <summary>
        ///     Поиск лица на видеопотоке
        /// </summary>
        /// <param name="bestShot">Фото лица</param>
        /// <param name="cameraId">Идентификатор источника</param>
        public async Task<RecognitionEventData?> SearchFace(SKImage bestShot, string cameraId)
        {
            _logger.Write(LogType.Info, "Create Event...");
            RecognitionEventData? result = null;

            // The best shot is sent as it is, without the size limit that
            // CreateDescriptorAndPrepareFace applies.
            var photoBase64 = Functions.BitmapToBase64(bestShot);

            // Every failure inside, including transport errors and the explicit no-events
            // exception, is logged and produces a null result.
            try
            {
                // The handler id and camera id are formatted into Constants.Events, so the
                // configured handler processes the image for that source.
                var handlerResult = await Functions.MakeRequest(
                                        HttpMethod.Post,
                                        GetApiUrl(string.Format(Constants.Events, _handlerId, cameraId)),
                                        _authHeader,
                                        "image/x-jpeg-base64",
                                        photoBase64);
                _logger.Write(LogType.Info, $"HANDLER RESPONSE: {handlerResult}");
                var response = JsonConvert.DeserializeObject<EventCreationResponse>(handlerResult);
                if (response != null)
                {
                    if (response.Events.Count == 0)
                    {
                        // Thrown only to reach the catch below, which logs it and returns null.
                        throw new Exception("No events in response!");
                    }
                    var firstEvent = response.Events[0];

                    // Only the first event is used. An empty Samples list throws here and ends in
                    // the catch with a null result, and EventTime is the local time when the reply
                    // arrives.
                    result = new RecognitionEventData
                             {
                                 EventId = firstEvent.EventId,
                                 CameraName = cameraId,
                                 DetectedFaceId = firstEvent.Samples[0],
                                 DetectionScore = firstEvent.Attributes.Score,
                                 EventTime = DateTime.Now
                             };

                    // Person fields stay unset when there is no match or no candidate, so a
                    // detection with no known person still returns an event.
                    if (firstEvent.Matches.Count != 0 && firstEvent.Matches[0].Candidates.Count > 0)
                    {
                        var topCandidate = firstEvent.Matches[0].Candidates[0];
                        // PersonId and PersonFaceId both take the face id, and PersonName takes
                        // the raw UserData text rather than a parsed name.
                        result.PersonId = topCandidate.Face.FaceId;
                        result.PersonName = topCandidate.Face.UserData;
                        result.PersonFaceId = topCandidate.Face.FaceId;
                        result.Score = topCandidate.Similarity;
                        result.ExternalId = topCandidate.Face.ExternalId;
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.Write(LogType.Error, $"Failed to create event! {ex.Message}", ex);
            }

            return result;
        }
    }
}
