/*
 * Builds a tree of audit-log nodes comparing an old and a new set of values. Dictionaries are
 * serialized with System.Text.Json and reparsed as Newtonsoft JObjects. One recursive method then
 * walks both token trees side by side. Objects become AuditLogObject nodes over the union of their
 * keys, arrays become AuditLogArray nodes with positional "Element n" children, and leaves become
 * AuditLogPrimitive nodes holding both values as text. Node names are token paths with spaces
 * inserted at case and letter boundaries.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Text.RegularExpressions;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Spa.Models;
using JsonSerializer = System.Text.Json.JsonSerializer;

namespace Spa.Helpers;

public class AuditLogHelper
{
    /// <summary>
    /// Determines the changes between two dictionaries.
    /// </summary>
    /// <param name="oldValues">The old values represented as a dictionary.</param>
    /// <param name="newValues">The new values represented as a dictionary.</param>
    /// <returns>The calculated audit log changes.</returns>
    public static AuditLogChange CalculateChanges(Dictionary<string, object> oldValues, Dictionary<string, object> newValues)
    {
        // The JSON round trip turns arbitrary CLR values, including nested objects, into a token
        // tree the recursive diff can walk.
        var oldJsonValues = JsonSerializer.Serialize(oldValues);
        var newJsonValues = JsonSerializer.Serialize(newValues);

        var oldObject = JsonConvert.DeserializeObject<JObject>(oldJsonValues);
        var newObject = JsonConvert.DeserializeObject<JObject>(newJsonValues);

        return CalculateChanges(oldObject, newObject);
    }

    /// <summary>
    /// Determines the changes between two object.
    /// </summary>
    /// <param name="oldObject">The old value represented as a JSON object.</param>
    /// <param name="newObject">The new values represented as a JSON object.</param>
    /// <returns>The calculated audit log changes.</returns>
    public static AuditLogChange CalculateChanges(JObject oldObject, JObject newObject)
    {
        return CalculateChange(oldObject, newObject);
    }

    /// <summary>
    /// Comparing a tree with itself gives every leaf the same previous and new value, so a snapshot
    /// can be logged without changes. Null values serialize to "null", which reaches
    /// CalculateChange as two nulls and yields the blank primitive.
    /// </summary>
    public static AuditLogChange GenerateChangelessAuditLog(Dictionary<string, object>? values)
    {
        var jsonValues = JsonSerializer.Serialize(values);

        var jsonObject = JsonConvert.DeserializeObject<JObject>(jsonValues);

        return CalculateChange(jsonObject, jsonObject);
    }

    /// <summary>
    /// A null side means the key or element exists only on the other side. The new token is
    /// preferred for path and type, so additions take the new shape and removals the old.
    /// </summary>
    private static AuditLogChange CalculateChange(JToken? oldToken, JToken? newToken)
    {
        var relevantToken = newToken ?? oldToken;

        if (relevantToken == null)
        {
            return new AuditLogPrimitive()
            {
                Name = "",
                PreviousValue = "",
                NewValue = "",
            };
        }

        // Edge-case: If Values are different types, treat them as primitives completely changing
        if (oldToken != null && newToken != null && oldToken.Type != newToken.Type)
        {
            // A JSON null that becomes a value is recursed as a pure addition, so a null that
            // becomes {"A":1} still expands into an object with child A going from "" to "1".
            if (oldToken.Type == JTokenType.Null)
            {
                return CalculateChange(null, newToken);
            }

            // Any other type mismatch is flattened to text; for example integer 5 becoming float
            // 5.5 shows "5" to "5.5".
            return new AuditLogPrimitive()
            {
                Name = HumanizePascalCase(relevantToken.Path),
                PreviousValue = oldToken.ToString(),
                NewValue = newToken.ToString(),
            };
        }

        if (relevantToken != null && relevantToken.Type == JTokenType.Object)
        {
            var oldObject = oldToken?.ToObject<JObject>();
            var newObject = newToken?.ToObject<JObject>();

            var childrenChanges = new List<AuditLogChange>();

            // Edge-case: If only Value/Name exist in both and the other values match, treat it as a primitive
            if (oldObject != null
                && oldObject.Values().Count() == 1
                && (oldObject.ContainsKey("Value") || oldObject.ContainsKey("Name")))
            {
                // A single Name or Value property on both sides collapses into one primitive, with
                // Name preferred if either side has it; {"Name":"Gold"} to {"Name":"Silver"} shows
                // "Gold" to "Silver". If one side holds only Value, its Name lookup is null and
                // shows "". This applies only when the old object exists, so a newly added wrapper
                // expands normally.
                if (newObject != null
                    && newObject.Values().Count() == 1
                    && (newObject.ContainsKey("Value") || newObject.ContainsKey("Name")))
                {
                    var valuePropertyName = oldObject?.ContainsKey("Name") == true || newObject?.ContainsKey("Name") == true
                        ? "Name"
                        : "Value";

                    var oldDisplayValue = oldObject?.GetValue(valuePropertyName);
                    var newDisplayValue = newObject?.GetValue(valuePropertyName);

                    return new AuditLogPrimitive()
                    {
                        Name = HumanizePascalCase(relevantToken.Path),
                        PreviousValue = (oldDisplayValue ?? "").ToString(),
                        NewValue = (newDisplayValue ?? "").ToString(),
                    };
                }
            }

            // Enumerate through any properties added or modified
            var oldKeys = oldObject?.Properties().Select(p => p.Name) ?? Enumerable.Empty<string>();
            var newKeys = newObject?.Properties().Select(p => p.Name) ?? Enumerable.Empty<string>();
            // Union keeps old keys first, then new-only keys, without duplicates.
            var allKeys = oldKeys.Union(newKeys);

            foreach (var key in allKeys)
            {
                JToken? oldValue = null;
                JToken? newValue = null;

                // A key missing on one side leaves that token null, so additions and removals go
                // through the same recursion.
                oldObject?.TryGetValue(key, out oldValue);
                newObject?.TryGetValue(key, out newValue);

                childrenChanges.Add(CalculateChange(oldValue, newValue));
            }

            return new AuditLogObject()
            {
                Name = HumanizePascalCase(relevantToken.Path),
                Children = childrenChanges
            };
        }
        else if (relevantToken.Type == JTokenType.Array)
        {
            var oldArray = oldToken?.ToObject<JArray>();
            var newArray = newToken?.ToObject<JArray>();

            var childrenChanges = new List<AuditLogChange>();

            var oldSize = oldArray?.Count ?? 0;
            var newSize = newArray?.Count ?? 0;

            var maxSize = Math.Max(newSize, oldSize);

            // Elements are paired by index, not by content: old [a,b] against new [x,a,b] yields
            // three changed children, the third an addition of b.
            for (var i = 0; i < maxSize; i++)
            {
                var oldChild = oldArray?.ElementAtOrDefault(i);
                var newChild = newArray?.ElementAtOrDefault(i);

                var calculatedChange = CalculateChange(oldChild, newChild);
                // The child's own path (such as "Items[0]") is replaced by a one-based label.
                calculatedChange.Name = $"Element {i + 1}";

                childrenChanges.Add(calculatedChange);
            }

            return new AuditLogArray()
            {
                Name = HumanizePascalCase(relevantToken.Path),
                Children = childrenChanges
            };
        }
        else
        {
            var relevantValue = oldToken ?? newToken;
            relevantValue ??= "";

            var relevantDisplayValue = relevantValue.ToString();

            // Handle specialized primitives that are causing access violation exceptions otherwise
            if (oldToken == null || oldToken.ToString().StartsWith("{"))
            {
                if (newToken == null || newToken.ToString().StartsWith("{"))
                {
                    try
                    {
                        var oldObject = oldToken == null ? null : JsonConvert.DeserializeObject<JObject>(oldToken.ToString());
                        var newObject = newToken == null ? null : JsonConvert.DeserializeObject<JObject>(newToken.ToString());

                        var objectChanges = CalculateChange(oldObject, newObject);
                        // A freshly parsed token has an empty root path, so the name is reset to
                        // the outer token's path.
                        objectChanges.Name = HumanizePascalCase(relevantToken.Path);

                        return objectChanges;
                    }
                    catch
                    {
                    }
                }
            }

            // The same reparsing is done for strings that start with "[" on both present sides,
            // producing an array diff.
            if (oldToken == null || oldToken.ToString().StartsWith("["))
            {
                if (newToken == null || newToken.ToString().StartsWith("["))
                {
                    try
                    {
                        var oldArray = oldToken == null ? null : JsonConvert.DeserializeObject<JArray>(oldToken.ToString());
                        var newArray = newToken == null ? null : JsonConvert.DeserializeObject<JArray>(newToken.ToString());

                        var arrayChanges = CalculateChange(oldArray, newArray);
                        arrayChanges.Name = HumanizePascalCase(relevantToken.Path);

                        return arrayChanges;
                    }
                    catch
                    {
                    }
                }
            }

            // A side that is absent shows as an empty string.
            return new AuditLogPrimitive()
            {
                Name = HumanizePascalCase(relevantToken.Path),
                PreviousValue = (oldToken ?? "").ToString(),
                NewValue = (newToken ?? "").ToString(),
            };
        }
    }

    /// <summary>
    /// Inserts a space before an uppercase letter that follows a non-uppercase character, and
    /// between an acronym and the next word. It also inserts one after a letter that precedes a
    /// non-letter. For example, "VATNumber" becomes "VAT Number" and "Items[0]" becomes "Items
    /// [0]".
    /// </summary>
    private static string HumanizePascalCase(string pascalCase)
    {
        return Regex.Replace(
            pascalCase,
            @"(?<=[A-Z])(?=[A-Z][a-z])|(?<=[^A-Z])(?=[A-Z])|(?<=[A-Za-z])(?=[^A-Za-z])",
            " ");
    }
}
