/*
 * Implements IFaceRecognition over a face recognition server's HTTP storage and matching API.
 * Every call goes through GetApiUrl and Functions.MakeRequest with the X-Auth-Token header. A
 * person is built in steps: a descriptor is created from a photo, then a person record is created,
 * then the descriptor and the configured list are linked to that person. List-wide operations page
 * through the configured list. All settings are read once from Configuration when an instance is
 * constructed.
 */
using Newtonsoft.Json;
using GarvaNex.Common;
using GarvaNex.Common.Interfaces;
using GarvaNex.Common.Models;
using GarvaNex.Common.Services;
using GarvaNex.Luna3Recognition.Dtos;
using SkiaSharp;
using System.Net;

namespace GarvaNex.Luna3Recognition
{
	public class Luna3Recognition : IFaceRecognition
	{
		private readonly string _authToken = Configuration.GetValue("AuthToken");
		/// <summary>
		/// Host and port joined as "{LunaIp}:{ApiPort}"; GetApiUrl puts the protocol before it and
		/// the version after it.
		/// </summary>
		private readonly string _apiAddr = $"{Configuration.GetValue("LunaIp")}:{Configuration.GetValue("ApiPort")}";
		private readonly int _apiVersion = Convert.ToInt32(Configuration.GetValue("ApiVersion"));
		private readonly string _apiProtocol = Configuration.GetValue("ApiProtocol");
		/// <summary>
		/// An integer percentage; CreateDescriptor divides it by 100 to compare against face
		/// scores.
		/// </summary>
		private readonly int _descrScoreThreshold = Convert.ToInt32(Configuration.GetValue("DescrScoreThreshold"));
		private readonly string _listId = Configuration.GetValue("ListId");
		private readonly bool _replicateSSNO = Convert.ToBoolean(Configuration.GetValue("ReplicateSSNO"));
		/// <summary>
		/// GetUserData sends ExternalId only when this is true.
		/// </summary>
		private readonly bool _replicateExternalId = Convert.ToBoolean(Configuration.GetValue("ReplicateExternalId"));
		/// <summary>
		/// Size limit passed to Functions.ResizeImageIfTooBig before a photo is uploaded.
		/// </summary>
		private readonly int _maxPhotoSize = Convert.ToInt32(Configuration.GetValue("MaxPhotoSize"));

		/// <summary>
		/// Sent with every request this class makes.
		/// </summary>
		private readonly Dictionary<string, string> _authHeader = new()
		{
			{ "X-Auth-Token", Configuration.GetValue("AuthToken") },
		};

		private readonly Logger _logger = new("FaceRecognition");

		public async Task<string> CreatePerson(PersonInfo person, SKImage personPhoto)
		{
			_logger.Write(LogType.Information, "Create person (" + person.LastName + ")");

			// If no descriptor passes, no person record is created and the empty ID tells the
			// caller that creation failed.
			string personId = string.Empty;
			string descriptorId = await this.CreateDescriptor(personPhoto);
			if (!string.IsNullOrEmpty(descriptorId))
			{
				string reqBody = this.GetUserData(Functions.GetFullName(person, _replicateSSNO), person.AcsPersonId);
				// Errors from this POST are not caught here and reach the caller; only the linking
				// steps below are rolled back.
				string createPersonResponse = await Functions.MakeRequest(HttpMethod.Post, GetApiUrl("/storage/persons"), _authHeader, "application/json", reqBody);
				LunaCreatePersonResponse? personResult = JsonConvert.DeserializeObject<LunaCreatePersonResponse>(createPersonResponse);
				if (personResult != null)
				{
					personId = personResult.PersonId;
				}

				if (!string.IsNullOrEmpty(personId))
				{
					// If either link fails, the new person is deleted so that no person is left
					// without a descriptor or a list, and the empty ID reports the failure.
					try
					{
						await AttachDescriptor(personId, descriptorId);
						await AttachList(personId, _listId);
					}
					catch (Exception exc)
					{
						_logger.Write(LogType.Warning, exc.Message, exc);
						await DeletePerson(personId);
						personId = string.Empty;
					}
				}
			}
			return personId;
		}

		/// <summary>
		/// Removes a person from the Luna service by ID.
		/// </summary>
		/// <param name="personId">Person ID.</param>
		public async Task DeletePerson(string personId)
		{
			_logger.Write(LogType.Information, "Delete person (" + personId + ")");

			try
			{
				await Functions.MakeRequest(HttpMethod.Delete, GetApiUrl($"/storage/persons/{personId}"), _authHeader);
			}
			catch (Exception exc)
			{
				// A 404 in the inner WebException means the person is already gone; it is logged
				// as a warning and treated as success, while any other error is rethrown.
				if (exc.InnerException != null)
				{
					var webExc = (WebException)exc.InnerException;
					if (webExc.Response != null && ((HttpWebResponse)webExc.Response).StatusCode == HttpStatusCode.NotFound)
					{
						_logger.Write(LogType.Warning, exc.Message, exc);
						return;
					}
				}

				throw;
			}
		}

		public async Task<List<string>> GetAllPersonIds()
		{
			//Luna не поддерживает метод для получения только id по листу
			_logger.Write(LogType.Information, $"GET ALL PERSONS IDS BY LIST ({_listId})...");
			List<string> list = new List<string>();
			int pageSize = 100;
			// A page size of 1 fetches only the Count field cheaply; the IDs come from the paged
			// requests below.
			string response = await Functions.MakeRequest(HttpMethod.Get, GetApiUrl($"/storage/lists/{_listId}?page_size=1&page=1"), _authHeader);
			LunaListContent? listContent = JsonConvert.DeserializeObject<LunaListContent>(response);
			int personCount = listContent?.Count ?? 0;
			// For example, 250 persons with a page size of 100 gives ceil(2.5) = 3 pages. A count
			// of 0 or an unreadable reply runs no pages and returns an empty list.
			double totalPages = Math.Ceiling((double)personCount / pageSize);
			_logger.Write(LogType.Information, $"Persons in list: {personCount}");
			for (int page = 1; page <= totalPages; page++)
			{
				response = await Functions.MakeRequest(HttpMethod.Get, GetApiUrl($"/storage/lists/{_listId}?page_size={pageSize}&page={page}"), _authHeader);
				LunaListContent? content = JsonConvert.DeserializeObject<LunaListContent>(response);
				if (content != null && content.Persons.Count > 0)
				{
					foreach (LunaPerson person in content.Persons)
					{
						list.Add(person.Id);
					}
				}
			}
			return list;
		}

		public async Task DeleteAllPersons()
		{
			_logger.Write(LogType.Information, $"DELETE PERSONS BY LIST ({_listId})...");
			List<string> ids = await this.GetAllPersonIds();
			_logger.Write(LogType.Information, $"Delete persons: {ids.Count}");
			// Each failed delete is logged and skipped, so one bad person does not stop the rest;
			// DeletePerson already ignores 404s.
			foreach (string id in ids)
			{
				try
				{
					await this.DeletePerson(id);
				}
				catch (Exception exc)
				{
					_logger.Write(LogType.Warning, "Delete Persons:" + exc.Message, exc);
				}
			}
			_logger.Write(LogType.Information, "Deletion complete");
		}

		/// <summary>
		/// Updates the person and photo.
		/// </summary>
		/// <param name="personId">Person ID.</param>
		/// <param name="person">Person information.</param>
		/// <param name="personPhoto">Photo of the person.</param>
		public async Task<bool> UpdatePerson(string personId, PersonInfo person, SKImage personPhoto)
		{
			_logger.Write(LogType.Information, "Update person (" + person.LastName + ")");

			// Declared outside the try so that the catch block can log the body that failed.
			string reqBody = "";
			try
			{
				reqBody = this.GetUserData(Functions.GetFullName(person, _replicateSSNO), person.AcsPersonId);
				await Functions.MakeRequest(HttpMethod.Patch, GetApiUrl($"/storage/persons/{personId}"), _authHeader, "application/json", reqBody);
			}
			catch (Exception exc)
			{
				// A 404 returns false without touching descriptors; any other error is logged with
				// the body and rethrown.
				if (exc.InnerException != null)
				{
					var webExc = (WebException)exc.InnerException;
					if (webExc.Response != null && ((HttpWebResponse)webExc.Response).StatusCode == HttpStatusCode.NotFound)
					{
						_logger.Write(LogType.Warning, exc.Message, exc);
						return false;
					}
				}
				_logger.Write(LogType.Warning, "Failed to update person: " + reqBody);
				throw;
			}

			// All old descriptors are detached before a new one is created. If the new photo gives
			// no passing descriptor, the person keeps none and true is still returned.
			_logger.Write(LogType.Information, "Delete attached descriptors (" + person.LastName + ")");
			List<string> descIds = await this.GetAttachedDescriptors(personId);
			foreach (var id in descIds)
				await this.DetachDescriptor(personId, id);

			string descriptorId = await this.CreateDescriptor(personPhoto);
			if (!string.IsNullOrEmpty(descriptorId))
			{
				_logger.Write(LogType.Information, "Attach descriptor (" + descriptorId + ")");
				await this.AttachDescriptor(personId, descriptorId);
			}

			return true;
		}

		/// <summary>
		/// Retrieves the photo of a person by ID.
		/// </summary>
		/// <param name="personId">Person ID.</param>
		/// <returns>The photo object if found, otherwise null.</returns>
		public async Task<SKImage?> GetPersonPhoto(string personId)
		{
			// The first attached descriptor ID is used as the portrait ID to download; with none
			// there is no photo.
			string? photoId = (await this.GetAttachedDescriptors(personId)).FirstOrDefault();
			if (photoId == null)
				return null;
			return await Functions.DownloadImage(GetApiUrl($"/storage/portraits/{photoId}"), _authHeader);
		}

		//detect face photo
		public async Task<SKImage?> GetDetectedPhoto(string photoId)
		{
			// Uses the same portraits endpoint as GetPersonPhoto, but takes a descriptor ID
			// directly, such as DetectedFaceId from an event.
			return await Functions.DownloadImage(GetApiUrl($"/storage/portraits/{photoId}"), _authHeader);
		}

		private string GetApiUrl(string resource)
		{
			return $"{_apiProtocol}://{_apiAddr}/{_apiVersion}{resource}";
		}

		/// <summary>
		/// Retrieves person information by ID.
		/// </summary>
		/// <param name="personId">Person ID.</param>
		/// <returns>Person information object if found, otherwise an empty one.</returns>
		public async Task<PersonInfo?> GetPerson(string personId)
		{
			// An empty PersonInfo is returned rather than null when the reply deserializes to
			// nothing; request errors propagate.
			PersonInfo person = new PersonInfo();
			string resp = await Functions.MakeRequest(HttpMethod.Get, GetApiUrl($"/storage/persons/{personId}"), _authHeader);
			LunaPerson? getUserResult = JsonConvert.DeserializeObject<LunaPerson>(resp);
			if (getUserResult != null)
			{
				// UserData holds the full name that GetUserData wrote, and ParsePersonInfo turns
				// it back into fields.
				person = Functions.ParsePersonInfo(getUserResult.UserData);
			}
			return person;
		}

		/// <summary>
		/// Creates a descriptor on a Luna server.
		/// </summary>
		/// <param name="image">Source image.</param>
		/// <returns>Descriptor ID.</returns>
		public async Task<string> CreateDescriptor(SKImage? image)
		{
			_logger.Write(LogType.Information, "Create Descriptor...");

			string descrId = string.Empty;
			// A null image returns an empty ID without any request.
			if (image == null)
			{
				return descrId;
			}

			// Resizing and encoding happen outside the try, so errors here reach the caller.
			string imageBase64 = Functions.BitmapToBase64(Functions.ResizeImageIfTooBig(image, _maxPhotoSize));

			try
			{
				// For example, a threshold of 80 gives 0.8; a face scoring exactly 0.8 is
				// rejected, while 0.81 passes.
				double minScore = (double)_descrScoreThreshold / 100;
				string resp = await Functions.MakeRequest(HttpMethod.Post, GetApiUrl("/storage/descriptors"), _authHeader, "image/x-jpeg-base64", imageBase64);
				LunaCreateDescriptorResponse? createDescrResult = JsonConvert.DeserializeObject<LunaCreateDescriptorResponse>(resp);
				if (createDescrResult != null)
				{
					DescrFace? descr = createDescrResult.Faces.FirstOrDefault();
					if (descr == null || descr.Score <= minScore)
					{
						_logger.Write(LogType.Warning, $"Threshold not passed ({descr?.Score})!");
					}
					else
					{
						return descr.Id;
					}
				}
			}
			catch (Exception exc)
			{
				// Request and parse failures are logged and give an empty ID, which CreatePerson
				// and UpdatePerson treat as no descriptor.
				_logger.Write(LogType.Warning, "Failed to create descriptor!", exc);
			}			
			return descrId;
		}

		/// <summary>
		/// Retrieves IDs of all descriptors attached to a person in the Luna service.
		/// </summary>
		/// <param name="personId">ID of the person.</param>
		/// <returns>A collection of descriptor IDs.</returns>
		private async Task<List<string>> GetAttachedDescriptors(string personId)
		{
			List<string> result = new List<string>();

			string resp = await Functions.MakeRequest(HttpMethod.Get, GetApiUrl($"/storage/persons/{personId}/linked_descriptors"), _authHeader);
			LunaGetDescriptorsResponse? descriptors = JsonConvert.DeserializeObject<LunaGetDescriptorsResponse>(resp);
			if (descriptors != null)
			{
				// Returns the deserialized list itself; an unreadable reply gives an empty list.
				result = descriptors.Descriptors;
			}

			return result;
		}

		/// <summary>
		/// Verifies whether a person is in a photo by its ID.
		/// </summary>
		/// <param name="personId">Person ID.</param>
		/// <param name="recognitionEvent">Recognition Event.</param>
		/// <returns>Confidence.</returns>
		public async Task<double> VerifyPerson(string personId, RecognitionEventData recognitionEvent)
		{
			double verifyMatchingResult = 0;
			// Sends the event's detected descriptor and the person as query parameters with no
			// body; the result is the first candidate's similarity, or 0 when the reply
			// deserializes to null.
			string resp = await Functions.MakeRequest(HttpMethod.Post, GetApiUrl($"/matching/verify?descriptor_id={recognitionEvent.DetectedFaceId}&person_id={personId}"), _authHeader);
			LunaVerifyPersonResponse? verifyResponse = JsonConvert.DeserializeObject<LunaVerifyPersonResponse>(resp);
			if (verifyResponse != null)
			{
				verifyMatchingResult = verifyResponse.Candidates[0].Similarity;
			}
			return verifyMatchingResult;
		}

		/// <summary>
		/// Detach descriptor from person.
		/// </summary>
		/// <param name="personId">The person ID.</param>
		/// <param name="descriptorId">The descriptor ID.</param>
		private async Task DetachDescriptor(string personId, string descriptorId)
		{
			await Functions.MakeRequest(HttpMethod.Patch, GetApiUrl($"/storage/persons/{personId}/linked_descriptors?descriptor_id={descriptorId}&do=detach"), _authHeader);
		}

		/// <summary>
		/// Detach list from person.
		/// </summary>
		/// <param name="personId">The person ID.</param>
		/// <param name="listId">The list ID.</param>
		private async Task DetachList(string personId, string listId)
		{
			await Functions.MakeRequest(HttpMethod.Patch, GetApiUrl($"/storage/persons/{personId}/linked_lists?list_id={listId}&do=detach"), _authHeader);
		}

		/// <summary>
		/// Attach descriptor to person.
		/// </summary>
		/// <param name="personId">The person ID.</param>
		/// <param name="descriptorId">The descriptor ID.</param>
		private async Task AttachDescriptor(string personId, string descriptorId)
		{
			await Functions.MakeRequest(HttpMethod.Patch, GetApiUrl($"/storage/persons/{personId}/linked_descriptors?descriptor_id={descriptorId}&do=attach"), _authHeader);
		}

		/// <summary>
		/// Attach list to person.
		/// </summary>
		/// <param name="personId">The person ID.</param>
		/// <param name="listId">The list ID.</param>
		private async Task AttachList(string personId, string listId)
		{
			await Functions.MakeRequest(HttpMethod.Patch, GetApiUrl($"/storage/persons/{personId}/linked_lists?list_id={listId}&do=attach"), _authHeader);
		}

		private string GetUserData(string fullName, string? externalId = null)
		{
			LunaPerson person = new LunaPerson()
			{
				UserData = fullName,
			};
			// The external ID is added only when it is non-empty and ReplicateExternalId is
			// enabled.
			if (!string.IsNullOrEmpty(externalId) && _replicateExternalId)
			{
				person.ExternalId = externalId;
			}
			// Ignoring nulls leaves unset properties out of the body, so ExternalId is omitted
			// unless it was assigned above.
			return JsonConvert.SerializeObject(person, new JsonSerializerSettings() { NullValueHandling = NullValueHandling.Ignore });
		}

		public async Task<long> GetPersonsCount()
		{
			_logger.Write(LogType.Information, $"GET PERSONS COUNT IN LIST ({_listId})...");
			// Uses the same one-item page query as GetAllPersonIds, reading only Count; an
			// unreadable reply gives 0.
			string response = await Functions.MakeRequest(HttpMethod.Get, GetApiUrl($"/storage/lists/{_listId}?page_size=1&page=1"), _authHeader);
			LunaListContent? listContent = JsonConvert.DeserializeObject<LunaListContent>(response);
			int? personCount = listContent?.Count;
			_logger.Write(LogType.Information, $"Persons in list: {personCount}");
			return personCount ?? 0;
		}

		public async Task<RecognitionEventData?> SearchFace(SKImage bestShot, string cameraId)
		{
			//Luna не поддерживает IdentifyExternal
			await Task.CompletedTask;
			return null;
		}
	}
}
