/*
 * Matcher models: MatchParam sends References, each a type and an id, against one Candidates group
 * made of a type and an id list. MatchResult returns per-reference matches in SucceededMatches and
 * keeps FailedMatches untyped.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace GarvaNex.Luna5Recognition.Dtos;
[Serializable]
public class Match
{
    /// <summary>
    /// Candidate, in the singular, is a separate type from the Candidates class below.
    /// </summary>
    [JsonProperty("candidates")]
    public List<Candidate> Candidates { get; set; } = [];
    [JsonProperty("label")]
    public string Label { get; set; } = string.Empty;
}

[Serializable]
public class Reference
{
    [JsonProperty("type")]
    public string Type { get; set; } = string.Empty;
    [JsonProperty("id")]
    public string Id { get; set; } = string.Empty;
}

[Serializable]
public class Candidates
{
    [JsonProperty("type")]
    public string Type { get; set; } = string.Empty;
    [JsonProperty("ids")]
    public List<string> Ids { get; set; } = [];
}

[Serializable]
public class MatchParam
{
    /// <summary>
    /// A list, so several references can be matched against the same candidate group in one
    /// request.
    /// </summary>
    [JsonProperty("references")]
    public List<Reference> References { get; set; } = [];
    [JsonProperty("candidates")]
    public Candidates Candidates { get; set; } = new();
}

[Serializable]
public class SucceededMatch
{
    [JsonProperty("reference_id")]
    public string ReferenceId { get; set; } = string.Empty;
    [JsonProperty("matches")]
    public List<Match> Matches { get; set; } = [];
}

[Serializable]
public class MatchResult
{
    [JsonProperty("succeeded_matches")]
    public List<SucceededMatch> SucceededMatches { get; set; } = [];

    /// <summary>
    /// Entries are object, so each failure stays as a parsed JSON token.
    /// </summary>
    [JsonProperty("failed_matches")]
    public List<object> FailedMatches { get; set; } = [];
}
