// Stand-in: the stand-in back end's in-memory store, seeded from seed.json and changed by requests.
using System.Globalization;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace Api;

/// <summary>
/// Loosely typed in-memory data: one JSON object whose properties are collections (arrays of objects
/// with an "id") or single objects. Everything handed out is a copy, so callers may change it freely.
/// </summary>
public class Store
{
    private readonly object sync = new();
    private readonly JsonObject root;

    public Store(string seedPath)
    {
        var options = new JsonDocumentOptions { CommentHandling = JsonCommentHandling.Skip, AllowTrailingCommas = true };
        root = JsonNode.Parse(File.ReadAllText(seedPath), null, options)!.AsObject();
    }

    /// <summary>A copy of a top-level value (an object such as "portalBranding", or a scalar such as "tenantId").</summary>
    public JsonNode Get(string key)
    {
        lock (sync) { return root[key]?.DeepClone(); }
    }

    /// <summary>Replaces a top-level value with a copy of <paramref name="value"/>.</summary>
    public void Set(string key, JsonNode value)
    {
        lock (sync) { root[key] = value?.DeepClone(); }
    }

    /// <summary>Copies of every item of a collection (empty when the collection does not exist).</summary>
    public List<JsonObject> List(string collection)
    {
        lock (sync) { return Items(collection).Select(i => i.DeepClone().AsObject()).ToList(); }
    }

    /// <summary>A copy of the item whose "id" equals <paramref name="id"/> (case-insensitive), or null.</summary>
    public JsonObject Find(string collection, string id)
    {
        lock (sync) { return FindLive(collection, id)?.DeepClone().AsObject(); }
    }

    /// <summary>Adds a copy of <paramref name="item"/>, giving it a new GUID "id" when it has none; returns the stored copy.</summary>
    public JsonObject Add(string collection, JsonObject item)
    {
        var stored = item.DeepClone().AsObject();
        if (string.IsNullOrEmpty(Str(stored, "id")) || Str(stored, "id") == Guid.Empty.ToString())
        {
            stored.Remove("id");
            stored.Insert(0, "id", Guid.NewGuid().ToString());
        }
        lock (sync)
        {
            Array(collection).Add(stored);
            return stored.DeepClone().AsObject();
        }
    }

    /// <summary>Adds an item and drops the oldest ones beyond <paramref name="max"/>.</summary>
    public JsonObject AddCapped(string collection, JsonObject item, int max)
    {
        var added = Add(collection, item);
        lock (sync)
        {
            var array = Array(collection);
            while (array.Count > max) array.RemoveAt(0);
        }
        return added;
    }

    /// <summary>Merges the properties of <paramref name="changes"/> into the item (its "id" is kept); returns the result or null.</summary>
    public JsonObject Update(string collection, string id, JsonObject changes)
    {
        lock (sync)
        {
            var item = FindLive(collection, id);
            if (item == null) return null;
            foreach (var (key, value) in changes)
            {
                if (string.Equals(key, "id", StringComparison.OrdinalIgnoreCase)) continue;
                var existing = item.Select(p => p.Key).FirstOrDefault(k => string.Equals(k, key, StringComparison.OrdinalIgnoreCase));
                item[existing ?? key] = value?.DeepClone();
            }
            return item.DeepClone().AsObject();
        }
    }

    /// <summary>Removes the item; false when there was none.</summary>
    public bool Remove(string collection, string id)
    {
        lock (sync)
        {
            var item = FindLive(collection, id);
            return item != null && Array(collection).Remove(item);
        }
    }

    /// <summary>
    /// Searches, sorts and pages items by the query parameters pageNumber, pageSize (missing or 0: all),
    /// searchValue, searchField (missing: any field), sortPropertyName and AscendingOrder (default true).
    /// Property names are matched case-insensitively.
    /// </summary>
    public static JsonObject Page(IEnumerable<JsonObject> items, HttpRequest request)
    {
        var query = request.Query;
        var result = items;

        string searchValue = query["searchValue"];
        string searchField = query["searchField"];
        if (!string.IsNullOrWhiteSpace(searchValue))
        {
            result = result.Where(item => string.IsNullOrWhiteSpace(searchField)
                ? item.Any(p => Text(p.Value)?.Contains(searchValue, StringComparison.OrdinalIgnoreCase) == true)
                : Text(Prop(item, searchField))?.Contains(searchValue, StringComparison.OrdinalIgnoreCase) == true);
        }

        string sortProperty = query["sortPropertyName"];
        if (!string.IsNullOrWhiteSpace(sortProperty))
        {
            var ascending = !bool.TryParse(query["AscendingOrder"], out var asc) || asc;
            var comparer = Comparer<JsonNode>.Create(CompareValues);
            result = ascending
                ? result.OrderBy(i => Prop(i, sortProperty), comparer)
                : result.OrderByDescending(i => Prop(i, sortProperty), comparer);
        }

        var all = result.ToList();
        var pageNumber = int.TryParse(query["pageNumber"], out var n) && n > 0 ? n : 1;
        var pageSize = int.TryParse(query["pageSize"], out var s) && s > 0 ? s : all.Count;
        var page = pageSize == 0 ? all : all.Skip((pageNumber - 1) * pageSize).Take(pageSize).ToList();

        return new JsonObject
        {
            ["items"] = new JsonArray(page.Select(i => (JsonNode)i.DeepClone()).ToArray()),
            ["totalCount"] = all.Count,
            ["totalPages"] = pageSize == 0 ? 1 : (all.Count + pageSize - 1) / pageSize,
            ["paginationParameters"] = new JsonObject { ["pageNumber"] = pageNumber, ["pageSize"] = pageSize },
        };
    }

    /// <summary>A property's value, looked up by name case-insensitively.</summary>
    public static JsonNode Prop(JsonObject item, string name)
    {
        if (item.TryGetPropertyValue(name, out var exact)) return exact;
        return item.FirstOrDefault(p => string.Equals(p.Key, name, StringComparison.OrdinalIgnoreCase)).Value;
    }

    /// <summary>A property's value as text (null when missing or not a scalar).</summary>
    public static string Str(JsonObject item, string name) => Text(Prop(item, name));

    private static string Text(JsonNode node) => node is JsonValue value
        ? value.GetValueKind() switch
        {
            JsonValueKind.String => value.GetValue<string>(),
            JsonValueKind.Number or JsonValueKind.True or JsonValueKind.False => value.ToJsonString(),
            _ => null,
        }
        : null;

    private static int CompareValues(JsonNode a, JsonNode b)
    {
        var ka = a?.GetValueKind() ?? JsonValueKind.Null;
        var kb = b?.GetValueKind() ?? JsonValueKind.Null;
        if (ka == JsonValueKind.Null || kb == JsonValueKind.Null) return (ka == JsonValueKind.Null ? 0 : 1) - (kb == JsonValueKind.Null ? 0 : 1);
        if (ka == JsonValueKind.Number && kb == JsonValueKind.Number)
            return a.GetValue<double>().CompareTo(b.GetValue<double>());
        var ta = Text(a) ?? a.ToJsonString();
        var tb = Text(b) ?? b.ToJsonString();
        return string.Compare(ta, tb, CultureInfo.InvariantCulture, CompareOptions.IgnoreCase);
    }

    private IEnumerable<JsonObject> Items(string collection) =>
        root[collection] is JsonArray array ? array.OfType<JsonObject>() : Enumerable.Empty<JsonObject>();

    private JsonArray Array(string collection)
    {
        if (root[collection] is not JsonArray array)
        {
            array = new JsonArray();
            root[collection] = array;
        }
        return array;
    }

    private JsonObject FindLive(string collection, string id) =>
        id == null ? null : Items(collection).FirstOrDefault(i => string.Equals(Str(i, "id"), id, StringComparison.OrdinalIgnoreCase));
}
