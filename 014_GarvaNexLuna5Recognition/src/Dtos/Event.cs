/*
 * Models the event payload: a list of sample ids, face attributes, matches, detections and a Face.
 * Each Detections entry pairs a filename with a Samples object that holds that detection's face.
 * Members typed object take whatever JSON shape arrives.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace GarvaNex.Luna5Recognition.Dtos;


[Serializable]
public class Samples
{
    [JsonProperty("face")]
    public Face Face { get; set; } = new();
    /// <summary>
    /// Typed object, so Newtonsoft.Json fills it with the parsed JSON token instead of a fixed
    /// class.
    /// </summary>
    [JsonProperty("body")]
    public object Body { get; set; } = new();
}

[Serializable]
public class Detections
{
    [JsonProperty("filename")]
    public string Filename { get; set; } = string.Empty;

    [JsonProperty("samples")]
    public Samples Samples { get; set; } = new();

}

[Serializable]
public class Event
{
    /// <summary>
    /// Plain id strings here, unlike the Samples class above, which shares the name.
    /// </summary>
    [JsonProperty("samples")]
    public List<string> Samples { get; set; } = [];

    [JsonProperty("face_attributes")]
    public FaceAttributes FaceAttributes { get; set; } = new();

    [JsonProperty("body_attributes")]
    public object BodyAttributes { get; set; } = string.Empty;

    [JsonProperty("source")]
    public string Source { get; set; } = string.Empty;

    [JsonProperty("tags")]
    public List<object> Tags { get; set; } = [];

    [JsonProperty("event_id")]
    public string EventId { get; set; } = string.Empty;

    [JsonProperty("url")]
    public string Url { get; set; } = string.Empty;

    [JsonProperty("matches")]
    public List<Match> Matches { get; set; } = [];

    /// <summary>
    /// Typed object here but string on Face and HandlerEvent, so a JSON number or a string is
    /// accepted alike.
    /// </summary>
    [JsonProperty("external_id")]
    public object ExternalId { get; set; } = new();

    [JsonProperty("user_data")]
    public string UserData { get; set; } = string.Empty;

    [JsonProperty("location")]
    public Location Location { get; set; } = new();

    [JsonProperty("detections")]
    public List<Detections> Detections { get; set; } = [];

    [JsonProperty("face")]
    public Face Face { get; set; } = new();
}
