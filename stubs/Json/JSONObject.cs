// Stands in for the JSONObject parser (System.Text.Json underneath) and the Jayrock.Json namespace.
using System.Text.Json;

namespace Jayrock.Json
{
    // A namespace needs a type to reach other assemblies; nothing of Jayrock is used.
    internal static class Placeholder
    {
    }
}

public class JSONObject
{
    private readonly JsonElement value;

    public JSONObject(string str)
    {
        using (JsonDocument doc = JsonDocument.Parse(str))
        {
            this.value = doc.RootElement.Clone();
        }
    }

    private JSONObject(JsonElement value)
    {
        this.value = value;
    }

    public JSONObject this[int index]
    {
        get { return new JSONObject(this.value[index]); }
    }

    public JSONObject GetField(string name)
    {
        JsonElement field;
        return this.value.ValueKind == JsonValueKind.Object && this.value.TryGetProperty(name, out field) ? new JSONObject(field) : null;
    }

    // A string gives its text; anything else its JSON.
    public override string ToString()
    {
        return this.value.ValueKind == JsonValueKind.String ? this.value.GetString() : this.value.GetRawText();
    }
}
