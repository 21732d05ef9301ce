// Stand-in for the Input System's InputBinding: a control path bound to an action, its override, groups and composite role.
using System;

namespace UnityEngine.InputSystem
{
    public struct InputBinding
    {
        [Flags]
        public enum DisplayStringOptions
        {
            DontUseShortDisplayNames = 1 << 0,
            DontOmitDevice = 1 << 1,
            DontIncludeInteractions = 1 << 2,
            IgnoreBindingOverrides = 1 << 3
        }

        public const char Separator = ';';

        public string name { get; set; }
        public Guid id { get; set; }
        public string path { get; set; }
        public string overridePath { get; set; }
        public string interactions { get; set; }
        public string overrideInteractions { get; set; }
        public string processors { get; set; }
        public string overrideProcessors { get; set; }
        public string groups { get; set; }
        public string action { get; set; }
        public bool isComposite { get; set; }
        public bool isPartOfComposite { get; set; }

        /// <summary>The override path when there is one ("" disables the binding), else the path.</summary>
        public string effectivePath => overridePath ?? path;
        public bool hasOverrides => overridePath != null || overrideInteractions != null || overrideProcessors != null;

        public static InputBinding MaskByGroup(string group) => new InputBinding { groups = group };

        /// <summary>Whether the given binding matches this one used as a mask: each field set on the mask must match (groups: any one in common).</summary>
        public bool Matches(InputBinding binding)
        {
            if (name != null && !string.Equals(name, binding.name, StringComparison.OrdinalIgnoreCase)) return false;
            if (path != null && !string.Equals(path, binding.path, StringComparison.OrdinalIgnoreCase)
                && !string.Equals(path, binding.effectivePath, StringComparison.OrdinalIgnoreCase)) return false;
            if (action != null && !string.Equals(action, binding.action, StringComparison.OrdinalIgnoreCase)) return false;
            if (id != Guid.Empty && id != binding.id) return false;
            if (groups != null)
            {
                if (binding.groups == null) return false;
                bool any = false;
                foreach (string g in groups.Split(Separator))
                {
                    foreach (string bg in binding.groups.Split(Separator))
                    {
                        if (g.Length > 0 && string.Equals(g, bg, StringComparison.OrdinalIgnoreCase)) any = true;
                    }
                }
                if (!any) return false;
            }
            return true;
        }

        public override string ToString() => (action != null ? action + ":" : "") + (isComposite ? name : effectivePath);
    }
}
