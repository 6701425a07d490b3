/*
 * Plain data classes that Newtonsoft.Json fills from the recognition server's JSON replies, with
 * each JsonProperty attribute mapping one key to a property. Luna3Recognition reads these replies:
 * descriptor creation, person creation, linked descriptors, list contents and verification.
 * RecognitionEvents reads the Result, Template and Authorization parts of each socket message.
 * String, list and object properties start non-null, so a key missing from the JSON leaves an
 * empty value rather than null.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace GarvaNex.Luna3Recognition.Dtos
{
	[Serializable()]
	public class Rect
	{

		[JsonProperty("y")]
		public int Y { get; set; }

		[JsonProperty("height")]
		public int Height { get; set; }

		[JsonProperty("x")]
		public int X { get; set; }

		[JsonProperty("width")]
		public int Width { get; set; }
	}

	[Serializable()]
	public class RectISO
	{

		[JsonProperty("y")]
		public int Y { get; set; }

		[JsonProperty("height")]
		public int Height { get; set; }

		[JsonProperty("x")]
		public int X { get; set; }

		[JsonProperty("width")]
		public int Width { get; set; }
	}

	[Serializable()]
	public class DescrFace
	{
		/// <summary>
		/// Compared in CreateDescriptor against DescrScoreThreshold divided by 100, and it must be
		/// strictly greater to pass.
		/// </summary>
		[JsonProperty("score")]
		public double Score {  get; set; }

		/// <summary>
		/// Returned by CreateDescriptor as the new descriptor ID once the score passes.
		/// </summary>
		[JsonProperty("id")]
		public string Id { get; set; } = string.Empty;

		[JsonProperty("rect")]
		public Rect Rect { get; set; } = new Rect();

		[JsonProperty("rectISO")]
		public RectISO RectISO { get; set; } = new RectISO();
	}

	[Serializable()]
	public class LunaCreateDescriptorResponse
	{
		/// <summary>
		/// CreateDescriptor uses only the first face in this list; an empty list counts as a failed
		/// threshold.
		/// </summary>
		[JsonProperty("faces")]
		public List<DescrFace> Faces { get; set; } = new List<DescrFace>();
	}

	[Serializable()]
	public class LunaCreatePersonResponse
	{
		[JsonProperty("person_id")]
		public string PersonId { get; set; } = string.Empty;
	}

	[Serializable()]
	public class LunaGetDescriptorsResponse
	{
		[JsonProperty("descriptors")]
		public List<string> Descriptors { get; set; } = new List<string>();
	}

	[Serializable()]
	public class LunaListContent
	{
		//how many persons in list
		[JsonProperty("count")]
		public int Count { get; set; }

		/// <summary>
		/// GetAllPersonIds collects the Id of each person on each page.
		/// </summary>
		[JsonProperty("persons")]
		public List<LunaPerson> Persons { get; set; } = new List<LunaPerson>();

		[JsonProperty("list_data")]
		public string ListData { get; set; } = string.Empty;
	}

	[Serializable()]
	public class LunaVerifyPersonResponse
	{
		/// <summary>
		/// VerifyPerson reads the similarity of the first entry.
		/// </summary>
		[JsonProperty("candidates")]
		public List<Candidate> Candidates { get; set; } = new List<Candidate>();
	}

	[Serializable()]
	public class Candidate
	{
		[JsonProperty("similarity")]
		public double Similarity { get; set; }

		[JsonProperty("person_id")]
		public string PersonId { get; set; } = string.Empty;

		[JsonProperty("descriptor_id")]
		public string DescriptorId { get; set; } = string.Empty;

		/// <summary>
		/// Becomes PersonName in a recognition event.
		/// </summary>
		[JsonProperty("user_data")]
		public string UserData { get; set; } = string.Empty;
	}

	[Serializable()]
	public class Face
	{
		/// <summary>
		/// Logged by RecognitionEvents as a percentage rounded to two places, e.g. 0.9234 becomes
		/// 92.34.
		/// </summary>
		[JsonProperty("score")]
		public double Score { get; set; }

		[JsonProperty("id")]
		public string Id { get; set; } = string.Empty;
	}

	[Serializable()]
	public class Result
	{
		//find face persons in list
		[JsonProperty("candidates")]
		public List<Candidate> Candidates { get; set; } = new List<Candidate>();

		//detected face in camera
		[JsonProperty("face")]
		public Face Face { get; set; } = new Face();
	}

	[Serializable()]
	public class Template
	{
		//detected identification face in camera use GetDetectedPhoto
		[JsonProperty("descriptor_id")]
		public string DescriptorId { get; set; } = string.Empty;
	}

	[Serializable()]
	public class CandidateListID
	{
		[JsonProperty("list_id")]
		public string ListId { get; set; } = string.Empty;
	}

	[Serializable()]
	public class Authorization
	{
		//camera name
		[JsonProperty("token_data")]
		public string TokenData { get; set; } = string.Empty;

		//camera ID
		[JsonProperty("token_id")]
		public string TokenId { get; set; } = string.Empty;
	}
}
