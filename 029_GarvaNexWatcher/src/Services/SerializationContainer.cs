/*
 * JSON shape of a template layout: a list under "containers", each entry with a position, a size
 * and a content string. TallerioTemplate reads Content to decide whether a container is static
 * text, a logo or dynamic.
 */
using System;

namespace GarvaNex.Watcher.Services
{
    [Serializable]
    public class SerializationContainerCollection
    {
        [Newtonsoft.Json.JsonProperty("containers")]
        public System.Collections.Generic.List<SerializationContainer> Containers { get; set; }

        public SerializationContainerCollection()
        {
            // The list is created here, so a new collection holds an empty list rather than null.
            Containers = new System.Collections.Generic.List<SerializationContainer>();
        }
    }

    [Serializable]
    public class SerializationContainer
    {
        [Newtonsoft.Json.JsonProperty("x")]
        public Int32 X { get; set; }

        [Newtonsoft.Json.JsonProperty("y")]
        public Int32 Y { get; set; }

        [Newtonsoft.Json.JsonProperty("content")]
        public string Content { get; set; } = string.Empty;

        [Newtonsoft.Json.JsonProperty("width")]
        public Int32 Width { get; set; }

        [Newtonsoft.Json.JsonProperty("height")]
        public Int32 Height { get; set; }
    }
}
