/*
 * Integer box with x, y, width and height; with no initializers, a missing key leaves 0.
 */
using System;
using Newtonsoft.Json;

namespace GarvaNex.Luna5Recognition.Dtos;

[Serializable]
public class Rect
{
    [JsonProperty("x")]
    public int X { get; set; }

    [JsonProperty("y")]
    public int Y { get; set; }

    [JsonProperty("width")]
    public int Width { get; set; }

    [JsonProperty("height")]
    public int Height { get; set; }

}
