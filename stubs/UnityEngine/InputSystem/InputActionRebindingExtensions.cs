// Stand-in for the Input System's InputActionRebindingExtensions: binding lookup, readable binding names, and overrides saved to and loaded from Unity's JSON.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.Json;

namespace UnityEngine.InputSystem
{
    /// <summary>
    /// Finds an action's bindings by mask, turns binding paths into readable names, and keeps
    /// overrides on the bindings themselves, saving them to Unity's overrides JSON and loading them
    /// back by binding id.
    /// </summary>
    public static class InputActionRebindingExtensions
    {
        /// <summary>The index in action.bindings of the first binding the mask matches, or -1.</summary>
        public static int GetBindingIndex(this InputAction action, InputBinding bindingMask)
        {
            for (int i = 0; i < action.bindingList.Count; i++) if (bindingMask.Matches(action.bindingList[i])) return i;
            return -1;
        }

        public static string GetBindingDisplayString(this InputAction action, int bindingIndex, InputBinding.DisplayStringOptions options = 0)
            => action.GetBindingDisplayString(bindingIndex, out _, out _, options);

        /// <summary>
        /// A readable name of the binding's effective path ("Space", "A", "Left Stick"); for a composite its parts
        /// joined with "/" (a 2D vector as up/left/down/right). deviceLayoutName is e.g. "Keyboard", controlPath e.g. "space".
        /// </summary>
        public static string GetBindingDisplayString(this InputAction action, int bindingIndex, out string deviceLayoutName, out string controlPath,
            InputBinding.DisplayStringOptions options = 0)
        {
            if (bindingIndex < 0 || bindingIndex >= action.bindingList.Count) throw new ArgumentOutOfRangeException(nameof(bindingIndex));
            deviceLayoutName = null;
            controlPath = null;
            InputBinding binding = action.bindingList[bindingIndex];
            if (binding.isComposite)
            {
                var parts = new List<(string part, string text)>();
                for (int i = bindingIndex + 1; i < action.bindingList.Count && action.bindingList[i].isPartOfComposite; i++)
                {
                    parts.Add((action.bindingList[i].name ?? "", action.GetBindingDisplayString(i, options)));
                }
                // Here only 2D vector and D-pad composites get an order (up/left/down/right); the
                // parts of any other composite are joined with "/" in binding order. Unity instead
                // uses each composite's own display format, so a modifier composite shows as
                // modifier+button there.
                if (InputAction.CompositeName(binding.path) == "2dvector" || InputAction.CompositeName(binding.path) == "dpad")
                {
                    string[] order = { "up", "left", "down", "right" };
                    parts = parts.OrderBy(p => Array.IndexOf(order, p.part.ToLowerInvariant()) is int o && o >= 0 ? o : order.Length).ToList();
                }
                return string.Join("/", parts.Select(p => p.text));
            }
            // Interactions never appear in the text here, so DontIncludeInteractions has no
            // effect, whereas Unity adds them unless that flag is set.
            string path = (options & InputBinding.DisplayStringOptions.IgnoreBindingOverrides) != 0 ? binding.path : binding.effectivePath;
            return ControlDisplayName(path, (options & InputBinding.DisplayStringOptions.DontUseShortDisplayNames) == 0,
                (options & InputBinding.DisplayStringOptions.DontOmitDevice) != 0, out deviceLayoutName, out controlPath);
        }

        /// <summary>
        /// Names come from this fixed table and the Words rule, not from device layouts as in
        /// Unity, so a control missing from the table gets its path split into words instead of its
        /// layout display name.
        /// </summary>
        static readonly Dictionary<string, (string shortName, string longName)> controlNames = new Dictionary<string, (string, string)>(StringComparer.OrdinalIgnoreCase)
        {
            { "Gamepad/buttonSouth", ("A", "Button South") },
            { "Gamepad/buttonEast", ("B", "Button East") },
            { "Gamepad/buttonWest", ("X", "Button West") },
            { "Gamepad/buttonNorth", ("Y", "Button North") },
            { "Gamepad/leftShoulder", ("LB", "Left Shoulder") },
            { "Gamepad/rightShoulder", ("RB", "Right Shoulder") },
            { "Gamepad/leftTrigger", ("LT", "Left Trigger") },
            { "Gamepad/rightTrigger", ("RT", "Right Trigger") },
            { "Gamepad/leftStick", ("Left Stick", "Left Stick") },
            { "Gamepad/rightStick", ("Right Stick", "Right Stick") },
            { "Gamepad/leftStickPress", ("LS", "Left Stick Press") },
            { "Gamepad/rightStickPress", ("RS", "Right Stick Press") },
            { "Gamepad/dpad", ("D-Pad", "D-Pad") },
            { "Mouse/leftButton", ("LMB", "Left Button") },
            { "Mouse/rightButton", ("RMB", "Right Button") },
            { "Mouse/middleButton", ("MMB", "Middle Button") },
            { "Keyboard/escape", ("Esc", "Escape") },
            { "Keyboard/leftCtrl", ("Left Ctrl", "Left Control") },
            { "Keyboard/rightCtrl", ("Right Ctrl", "Right Control") }
        };

        /// <summary>"&lt;Keyboard&gt;/space" gives "Space" with device "Keyboard" and control path "space".</summary>
        static string ControlDisplayName(string path, bool useShort, bool withDevice, out string device, out string control)
        {
            device = null;
            control = null;
            if (string.IsNullOrEmpty(path)) return "";
            int close = path.IndexOf('>');
            if (!path.StartsWith("<") || close < 0)
            {
                control = path;
                return path;
            }
            device = path.Substring(1, close - 1);
            control = path.Substring(close + 1).TrimStart('/');
            string text;
            if (controlNames.TryGetValue(device + "/" + control, out var names)) text = useShort ? names.shortName : names.longName;
            else
            {
                int slash = control.IndexOf('/');
                string first = slash < 0 ? control : control.Substring(0, slash);
                text = controlNames.TryGetValue(device + "/" + first, out var parent) ? parent.longName : Words(first);
                if (slash >= 0) text += " " + Words(control.Substring(slash + 1).Replace('/', ' '));
            }
            return withDevice ? text + " [" + device + "]" : text;
        }

        /// <summary>"leftShift" gives "Left Shift", "w" gives "W", "digit1" gives "1", "f5" gives "F5".</summary>
        static string Words(string name)
        {
            if (name.StartsWith("digit") && name.Length == 6) return name.Substring(5);
            if (name.StartsWith("numpad") && name.Length == 7 && char.IsDigit(name[6])) return "Num " + name.Substring(6);
            var sb = new StringBuilder();
            for (int i = 0; i < name.Length; i++)
            {
                char c = name[i];
                if (i == 0 || (name[i - 1] == ' ' && c != ' ')) sb.Append(char.ToUpperInvariant(c));
                else if (char.IsUpper(c)) sb.Append(' ').Append(c);
                else sb.Append(c);
            }
            return sb.ToString();
        }

        /// <summary>Makes the binding read another control; "" disables it.</summary>
        public static void ApplyBindingOverride(this InputAction action, int bindingIndex, string path)
        {
            InputBinding b = action.bindingList[bindingIndex];
            b.overridePath = path;
            action.bindingList[bindingIndex] = b;
        }

        public static void RemoveBindingOverride(this InputAction action, int bindingIndex)
        {
            InputBinding b = action.bindingList[bindingIndex];
            b.overridePath = null;
            b.overrideInteractions = null;
            b.overrideProcessors = null;
            action.bindingList[bindingIndex] = b;
        }

        public static void RemoveAllBindingOverrides(this InputAction action)
        {
            for (int i = 0; i < action.bindingList.Count; i++) action.RemoveBindingOverride(i);
        }

        public static void RemoveAllBindingOverrides(this InputActionAsset asset)
        {
            foreach (InputAction action in asset) action.RemoveAllBindingOverrides();
        }

        /// <summary>Unity's overrides JSON: {"bindings":[{"action":"Map/Action","id":"&lt;binding id&gt;","path":"&lt;Keyboard&gt;/k","interactions":"","processors":""}]}.</summary>
        public static string SaveBindingOverridesAsJson(this InputActionAsset asset)
        {
            var entries = new List<string>();
            foreach (InputAction action in asset)
            {
                foreach (InputBinding b in action.bindingList)
                {
                    if (!b.hasOverrides) continue;
                    entries.Add("{\"action\":" + Quote(action.ToString()) + ",\"id\":\"" + b.id.ToString("D") + "\",\"path\":" + Quote(b.overridePath)
                        + ",\"interactions\":" + Quote(b.overrideInteractions) + ",\"processors\":" + Quote(b.overrideProcessors) + "}");
                }
            }
            return "{\"bindings\":[" + string.Join(",", entries) + "]}";
        }

        static string Quote(string s)
        {
            var sb = new StringBuilder("\"");
            foreach (char c in s ?? "")
            {
                if (c == '"' || c == '\\') sb.Append('\\').Append(c);
                else if (c < ' ') sb.Append("\\u").Append(((int)c).ToString("x4"));
                else sb.Append(c);
            }
            return sb.Append('"').ToString();
        }

        /// <summary>Applies saved overrides, each to the binding of its id; by default the existing overrides are removed first.</summary>
        public static void LoadBindingOverridesFromJson(this InputActionAsset asset, string json, bool removeExisting = true)
        {
            if (removeExisting) asset.RemoveAllBindingOverrides();
            if (string.IsNullOrEmpty(json)) return;
            using JsonDocument doc = JsonDocument.Parse(json);
            if (!doc.RootElement.TryGetProperty("bindings", out JsonElement list) || list.ValueKind != JsonValueKind.Array) return;
            foreach (JsonElement e in list.EnumerateArray())
            {
                if (!Guid.TryParse(InputActionAsset.Str(e, "id") ?? "", out Guid id)) continue;
                string interactions = InputActionAsset.Str(e, "interactions"), processors = InputActionAsset.Str(e, "processors");
                foreach (InputAction action in asset)
                {
                    for (int i = 0; i < action.bindingList.Count; i++)
                    {
                        InputBinding b = action.bindingList[i];
                        if (b.id != id) continue;
                        b.overridePath = InputActionAsset.Str(e, "path") ?? "";
                        b.overrideInteractions = string.IsNullOrEmpty(interactions) ? null : interactions;
                        b.overrideProcessors = string.IsNullOrEmpty(processors) ? null : processors;
                        action.bindingList[i] = b;
                    }
                }
            }
        }
    }
}
