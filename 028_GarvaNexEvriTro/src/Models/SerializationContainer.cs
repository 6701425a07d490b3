/*
 * Defines the JSON form of stored containers: integer x, y, width and height plus a content string
 * for each entry, gathered in a "containers" list. Building one from a Container reverses the 0.4
 * scaling and turns the two float corners back into a position and a size.
 */
using Newtonsoft.Json;
using SkiaSharp;
using System.Collections.Generic;

namespace GarvaNex.EvriTro.Models
{
    public class SerializationContainer
    {
        [JsonProperty("x")] 
        public int X { get; set; }
            
            [JsonProperty("y")] 
        public int Y { get; set; }

            [JsonProperty("width")] 
        public int Width { get; set; }

            [JsonProperty("height")]
        public int Height { get; set; }

        [JsonProperty("content")]
        public string Content { get; set; } = string.Empty;

        public SerializationContainer()
        {

        }


        public SerializationContainer(Container c)
        {
            // Example: TemplateX 40 and BackgroundX 120 give X 100 and Width 200. The int casts
            // truncate toward zero rather than round.
            X = (int)(c.TemplateX / 0.4);
            Y = (int)(c.TemplateY / 0.4);
            Width = (int)((c.BackgroundX - c.TemplateX) / 0.4);
            Height = (int)((c.BackgroundY - c.TemplateY) / 0.4);
            Content = c.Parameters;
        }
    }

    public class SerializationContainerCollection
    {
        [JsonProperty("containers")]
        public List<SerializationContainer> Containers { get; set; } = new List<SerializationContainer>();

        public SerializationContainerCollection(){}
    }
}
