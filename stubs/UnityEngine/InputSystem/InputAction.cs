// Stand-in for the Input System's InputAction (instance side; the stand-in device is in StandInDevice.cs): an action reads its bound controls while its map is enabled.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace UnityEngine.InputSystem
{
    public enum InputActionType { Value, Button, PassThrough }

    public partial class InputAction
    {
        internal readonly List<InputBinding> bindingList = new List<InputBinding>();
        bool isEnabled;
        int enabledFrame;

        public InputAction(string name = null, InputActionType type = InputActionType.Value, string binding = null,
            string interactions = null, string processors = null, string expectedControlType = null)
        {
            this.name = name;
            this.type = type;
            this.expectedControlType = expectedControlType;
            if (binding != null) bindingList.Add(new InputBinding { path = binding, interactions = interactions, processors = processors, action = name, id = Guid.NewGuid() });
        }

        public string name { get; }
        public InputActionType type { get; }
        public string expectedControlType { get; }
        public Guid id { get; internal set; }
        public InputActionMap actionMap { get; internal set; }
        public bool enabled => isEnabled;

        public IReadOnlyList<InputBinding> bindings => new ReadOnlyCollection<InputBinding>(bindingList);

        public void Enable()
        {
            if (!isEnabled) enabledFrame = Time.frameCount;
            isEnabled = true;
        }

        public void Disable() => isEnabled = false;

        /// <summary>
        /// The value of the most actuated bound control (a composite combines its parts); default while the
        /// action is disabled. A float reads a button as 0 or 1 and a stick as its magnitude.
        /// </summary>
        public TValue ReadValue<TValue>() where TValue : struct
        {
            object value = enabled ? CurrentValue() : null;
            if (typeof(TValue) == typeof(float)) return (TValue)(object)StandInControls.ToFloat(value);
            if (typeof(TValue) == typeof(Vector2)) return (TValue)(object)StandInControls.ToVector2(value);
            return value is TValue t ? t : default;
        }

        /// <summary>
        /// Whether one of its controls was pressed in this frame, while the action is enabled; as in Unity, where actions
        /// see input in the input update, an action enabled during this frame sees no press until the next one.
        /// </summary>
        public bool WasPressedThisFrame()
        {
            if (!enabled || enabledFrame == Time.frameCount) return false;
            foreach (InputBinding b in bindingList)
            {
                if (!b.isComposite && !string.IsNullOrEmpty(b.effectivePath) && StandInPressedThisFrame(b.effectivePath)) return true;
            }
            return false;
        }

        /// <summary>Performed in this frame: for the stand-in, pressed in this frame.</summary>
        public bool triggered => WasPressedThisFrame();

        object CurrentValue()
        {
            object best = null;
            float bestMagnitude = -1;
            for (int i = 0; i < bindingList.Count; i++)
            {
                InputBinding b = bindingList[i];
                if (b.isPartOfComposite) continue;
                object v = b.isComposite ? CompositeValue(i) : StandInControls.Read(b.effectivePath);
                if (v == null) continue;
                float m = StandInControls.Magnitude(v);
                if (m > bestMagnitude)
                {
                    best = v;
                    bestMagnitude = m;
                }
            }
            return best;
        }

        /// <summary>A 2D vector (up/down/left/right, normalized) or 1D axis (negative/positive) composite from its parts.</summary>
        object CompositeValue(int index)
        {
            var parts = new Dictionary<string, float>(StringComparer.OrdinalIgnoreCase);
            for (int i = index + 1; i < bindingList.Count && bindingList[i].isPartOfComposite; i++)
            {
                string part = bindingList[i].name ?? "";
                float v = StandInControls.ToFloat(StandInControls.Read(bindingList[i].effectivePath));
                parts[part] = parts.TryGetValue(part, out float old) ? Mathf.Max(old, v) : v;
            }
            float Part(string n) => parts.TryGetValue(n, out float v) ? v : 0;
            string kind = CompositeName(bindingList[index].path);
            if (kind == "1daxis" || kind == "axis") return Part("positive") - Part("negative");
            var vec = new Vector2(Part("right") - Part("left"), Part("up") - Part("down"));
            return vec.sqrMagnitude > 0 ? vec.normalized : vec;
        }

        internal static string CompositeName(string path)
        {
            string p = path ?? "";
            int paren = p.IndexOf('(');
            return (paren >= 0 ? p.Substring(0, paren) : p).Trim().ToLowerInvariant();
        }

        public override string ToString() => actionMap != null ? actionMap.name + "/" + name : name;
    }
}
