/*
 * Outgoing face fields: FaceParam carries the attribute reference, list ids, external id, user
 * data, avatar and event id, and Attribute wraps one id as a nested object. FaceAttributes is the
 * read side, with the same four keys that ExtractorResult has.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace GarvaNex.Luna5Recognition.Dtos;
/// <summary>
/// Attribute and Lists have no initializer, so unless the serializer settings ignore nulls,
/// Newtonsoft.Json writes them as JSON null.
/// </summary>
public class FaceParam
{
    /// <summary>
    /// Attribute
    /// </summary>
    [JsonProperty("attribute")]
    public Attribute Attribute { get; set; }

    /// <summary>
    /// Lists
    /// </summary>
    [JsonProperty("lists")]
    public List<string> Lists { get; set; }

    /// <summary>
    /// ExternalId
    /// </summary>
    [JsonProperty("external_id")]
    public string ExternalId { get; set; } = string.Empty;

    /// <summary>
    /// UserData
    /// </summary>
    [JsonProperty("user_data")]
    public string UserData { get; set; } = string.Empty;

    /// <summary>
    /// Avatar
    /// </summary>
    [JsonProperty("avatar")]
    public string Avatar { get; set; } = string.Empty;

    /// <summary>
    /// EventId
    /// </summary>
    [JsonProperty("event_id")]
    public string EventId { get; set; } = string.Empty;

    /// <summary>
    /// AttributeId
    /// </summary>
    [JsonProperty("attribute_id")]
    public string AttributeId { get; set; } = string.Empty;
}

/// <summary>
/// Inside this namespace the type hides System.Attribute, so a bare Attribute here means this
/// class.
/// </summary>
[Serializable]
public class Attribute
{
    /// <summary>
    /// Written as "attribute_id" inside the "attribute" object.
    /// </summary>
    [JsonProperty("attribute_id")]
    public string AttributeId { get; set; } = string.Empty;
}

[Serializable]
public class FaceAttributes
{
    [JsonProperty("score")]
    public double Score { get; set; } = 0;

    [JsonProperty("samples")]
    public List<string> Samples { get; set; } = [];

    [JsonProperty("attribute_id")]
    public string AttributeId { get; set; } = string.Empty;

    [JsonProperty("url")]
    public string Url { get; set; } = string.Empty;
}
