using System.Text.Json;

namespace BL_Service.Api;

/// <summary>
/// The JSON settings of every HTTP response and WebSocket frame: the web defaults (camelCase).
/// </summary>
public static class ApiJson
{
    public static readonly JsonSerializerOptions Options = new(JsonSerializerDefaults.Web);

    /// <summary>Serializes a value to UTF-8 JSON with <see cref="Options"/>.</summary>
    public static ReadOnlyMemory<byte> SerializeUtf8<T>(T value) => JsonSerializer.SerializeToUtf8Bytes(value, Options);
}
