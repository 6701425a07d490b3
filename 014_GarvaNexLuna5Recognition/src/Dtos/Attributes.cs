/*
 * Newtonsoft.Json models for an attribute record: Attributes carries a score, ids, a url and
 * samples plus BasicAttributes, which nests Ethnicities and its per-group Estimations. Each
 * string, list and object member starts non-null, so a key absent from the JSON leaves an empty
 * default rather than null.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace GarvaNex.Luna5Recognition.Dtos;
#nullable disable
[Serializable]
public class Attributes
{
    [JsonProperty("score")]
    public double Score { get; set; } = 0;

    [JsonProperty("attribute_id")]
    public string AttributeId { get; set; } = string.Empty;

    [JsonProperty("url")]
    public string Url { get; set; } = string.Empty;

    [JsonProperty("samples")]
    public List<string> Samples { get; set; } = [];

    [JsonProperty("basic_attributes")]
    public BasicAttributes BasicAttributes { get; set; } = new();
}

[Serializable]
public class BasicAttributes
{
    [JsonProperty("age")]
    public int Age { get; set; } = 0;

    /// <summary>
    /// Gender is kept as a raw int code; none of these types maps it to a name.
    /// </summary>
    [JsonProperty("gender")]
    public int Gender { get; set; } = 0;

    [JsonProperty("ethnicities")]
    public Ethnicities Ethnicities { get; set; } = new();
}

[Serializable]
public class Ethnicities
{
    [JsonProperty("predominant_ethnicity")]
    public string PredominantEthnicity { get; set; } = string.Empty;

    [JsonProperty("estimations")]
    public Estimations Estimations { get; set; } = new();
}

/// <summary>
/// Lacks [Serializable], which Newtonsoft.Json does not need to read or write the type.
/// </summary>
public class Estimations
{
    [JsonProperty("asian")]
    public double Asian { get; set; } = 0;
    [JsonProperty("indian")]
    public double Indian { get; set; } = 0;
    [JsonProperty("caucasian")]
    public double Caucasian { get; set; } = 0;
    [JsonProperty("african_american")]
    public double AfricanAmerican { get; set; } = 0;
}
