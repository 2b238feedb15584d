/*
 * Chunk kinds; StringEnumConverter writes them to JSON by name rather than by number.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace FocusBox.Data
{
    [JsonConverter(typeof(StringEnumConverter))]
    public enum ChunkType
    {
        Focused,
        Distracted,
        Idle
    }
}
