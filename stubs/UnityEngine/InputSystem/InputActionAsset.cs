// Stand-in for the Input System's InputActionAsset (read from Unity's .inputactions JSON by FromJson), InputActionMap and InputActionReference.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;

namespace UnityEngine.InputSystem
{
    public sealed class InputActionMap : IEnumerable<InputAction>
    {
        internal readonly List<InputAction> actionList = new List<InputAction>();

        public InputActionMap(string name = null) { this.name = name; }

        public string name { get; }
        public Guid id { get; internal set; }
        public InputActionAsset asset { get; internal set; }
        public IReadOnlyList<InputAction> actions => actionList.AsReadOnly();
        public bool enabled => actionList.Any(a => a.enabled);

        public void Enable() => actionList.ForEach(a => a.Enable());

        public void Disable() => actionList.ForEach(a => a.Disable());

        public InputAction FindAction(string actionNameOrId, bool throwIfNotFound = false)
        {
            bool isId = Guid.TryParse(actionNameOrId?.Trim('{', '}'), out Guid guid);
            InputAction found = actionList.FirstOrDefault(a => string.Equals(a.name, actionNameOrId, StringComparison.OrdinalIgnoreCase) || (isId && a.id == guid));
            if (found == null && throwIfNotFound) throw new ArgumentException("No action '" + actionNameOrId + "' in map '" + name + "'", nameof(actionNameOrId));
            return found;
        }

        public IEnumerator<InputAction> GetEnumerator() => actionList.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        public override string ToString() => (asset != null ? asset.name + ":" : "") + name;
    }

    /// <summary>Action maps with their actions and bindings. Every map starts disabled; PlayerInput enables its current one.</summary>
    public class InputActionAsset : ScriptableObject, IEnumerable<InputAction>
    {
        internal readonly List<InputActionMap> maps = new List<InputActionMap>();

        public InputActionMap FindActionMap(string nameOrId, bool throwIfNotFound = false)
        {
            bool isId = Guid.TryParse(nameOrId?.Trim('{', '}'), out Guid guid);
            InputActionMap found = maps.FirstOrDefault(m => string.Equals(m.name, nameOrId, StringComparison.OrdinalIgnoreCase) || (isId && m.id == guid));
            if (found == null && throwIfNotFound) throw new ArgumentException("Cannot find action map '" + nameOrId + "' in '" + name + "'", nameof(nameOrId));
            return found;
        }

        /// <summary>
        /// An action by "Map/Action", by id, or by plain name; a plain name prefers the action of an enabled map,
        /// else the first one of that name.
        /// </summary>
        public InputAction FindAction(string actionNameOrId, bool throwIfNotFound = false)
        {
            InputAction found = null;
            int slash = actionNameOrId?.IndexOf('/') ?? -1;
            if (slash >= 0) found = FindActionMap(actionNameOrId.Substring(0, slash))?.FindAction(actionNameOrId.Substring(slash + 1));
            else if (actionNameOrId != null)
            {
                var all = maps.Select(m => m.FindAction(actionNameOrId)).Where(a => a != null).ToList();
                found = all.FirstOrDefault(a => a.enabled) ?? all.FirstOrDefault();
            }
            if (found == null && throwIfNotFound) throw new ArgumentException("No action '" + actionNameOrId + "' in '" + name + "'", nameof(actionNameOrId));
            return found;
        }

        public InputAction this[string actionNameOrId] => FindAction(actionNameOrId)
            ?? throw new KeyNotFoundException("Cannot find action '" + actionNameOrId + "' in '" + name + "'");

        public IEnumerator<InputAction> GetEnumerator() => maps.SelectMany(m => m.actionList).GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        /// <summary>
        /// Reads Unity's .inputactions JSON: {"name", "maps":[{"name", "actions":[{"name","type","expectedControlType"}],
        /// "bindings":[{"name","id","path","groups","action","isComposite","isPartOfComposite"}]}], "controlSchemes":[{"name"}]}.
        /// A binding follows its action's earlier bindings; the parts of a composite follow the composite.
        /// </summary>
        public static InputActionAsset FromJson(string json)
        {
            if (json == null) throw new ArgumentNullException(nameof(json));
            using JsonDocument doc = JsonDocument.Parse(json, new JsonDocumentOptions { AllowTrailingCommas = true, CommentHandling = JsonCommentHandling.Skip });
            JsonElement root = doc.RootElement;
            var asset = new InputActionAsset { name = Str(root, "name") ?? "" };
            // Only the asset's name and its maps are read. The "controlSchemes" array is skipped
            // here, while Unity's FromJson loads the control schemes into the asset.
            foreach (JsonElement m in Array(root, "maps"))
            {
                string mapName = Str(m, "name") ?? "";
                var map = new InputActionMap(mapName) { asset = asset, id = IdOf(m, mapName) };
                foreach (JsonElement a in Array(m, "actions"))
                {
                    string actionName = Str(a, "name") ?? "";
                    Enum.TryParse(Str(a, "type") ?? "Value", true, out InputActionType type);
                    // An action's own "interactions" and "processors" are not read here, only
                    // those of its bindings, while Unity's FromJson loads them for actions as
                    // well.
                    map.actionList.Add(new InputAction(actionName, type, null, null, null, Str(a, "expectedControlType"))
                    {
                        actionMap = map,
                        id = IdOf(a, mapName + "/" + actionName)
                    });
                }
                int index = 0;
                foreach (JsonElement b in Array(m, "bindings"))
                {
                    string actionName = Str(b, "action") ?? "";
                    InputAction action = map.FindAction(actionName);
                    if (action == null) { index++; continue; }
                    action.bindingList.Add(new InputBinding
                    {
                        name = Str(b, "name") ?? "",
                        id = IdOf(b, mapName + "#" + index++),
                        path = Str(b, "path") ?? "",
                        interactions = Str(b, "interactions") ?? "",
                        processors = Str(b, "processors") ?? "",
                        groups = Str(b, "groups") ?? "",
                        action = action.name,
                        isComposite = Bool(b, "isComposite"),
                        isPartOfComposite = Bool(b, "isPartOfComposite")
                    });
                }
                asset.maps.Add(map);
            }
            return asset;
        }

        static IEnumerable<JsonElement> Array(JsonElement e, string property)
            => e.ValueKind == JsonValueKind.Object && e.TryGetProperty(property, out JsonElement a) && a.ValueKind == JsonValueKind.Array
                ? a.EnumerateArray().ToList() : new List<JsonElement>();

        internal static string Str(JsonElement e, string property)
            => e.ValueKind == JsonValueKind.Object && e.TryGetProperty(property, out JsonElement v) && v.ValueKind == JsonValueKind.String ? v.GetString() : null;

        static bool Bool(JsonElement e, string property)
            => e.TryGetProperty(property, out JsonElement v) && (v.ValueKind == JsonValueKind.True || (v.ValueKind == JsonValueKind.String && v.GetString() == "true"));

        /// <summary>The element's "id", or a fixed id made from its place in the asset when it has none.</summary>
        static Guid IdOf(JsonElement e, string place)
        {
            if (Guid.TryParse(Str(e, "id") ?? "", out Guid id)) return id;
            return new Guid(MD5.HashData(Encoding.UTF8.GetBytes(place)));
        }
    }

    /// <summary>A reference to an action, as a serialized field holds it.</summary>
    public class InputActionReference : ScriptableObject
    {
        InputAction referenced;

        public InputAction action => referenced;

        /// <summary>
        /// Any action is stored here, even one outside an action map or asset. Unity's Set throws
        /// an InvalidOperationException for a non-null action that has no map, or whose map has no
        /// asset.
        /// </summary>
        public void Set(InputAction action) => referenced = action;

        public static InputActionReference Create(InputAction action)
        {
            var reference = new InputActionReference();
            reference.Set(action);
            return reference;
        }
    }
}
