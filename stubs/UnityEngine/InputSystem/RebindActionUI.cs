// Stand-in for the Input System "Rebinding UI" sample's RebindActionUI as the game's copy has it: a public allRebindActions list, and ResetToDefault.
using System;
using System.Collections.Generic;

namespace UnityEngine.InputSystem.Samples.RebindUI
{
    public class RebindActionUI : MonoBehaviour
    {
        public static List<RebindActionUI> allRebindActions = new List<RebindActionUI>();

        static RebindActionUI() => StandInPlayerLoop.OnReset += () => allRebindActions.Clear();

        [SerializeField] InputActionReference m_Action;
        [SerializeField] string m_BindingId;

        public InputActionReference actionReference { get { return m_Action; } set { m_Action = value; } }

        /// <summary>The id (a GUID string) of the binding this UI rebinds.</summary>
        public string bindingId { get { return m_BindingId; } set { m_BindingId = value; } }

        public bool ResolveActionAndBinding(out InputAction action, out int bindingIndex)
        {
            bindingIndex = -1;
            action = m_Action != null ? m_Action.action : null;
            if (action == null || string.IsNullOrEmpty(m_BindingId) || !Guid.TryParse(m_BindingId, out Guid id)) return false;
            bindingIndex = action.GetBindingIndex(new InputBinding { id = id });
            return bindingIndex >= 0;
        }

        /// <summary>Removes the override of the binding (of each part, for a composite).</summary>
        public void ResetToDefault()
        {
            if (!ResolveActionAndBinding(out InputAction action, out int bindingIndex)) return;
            if (action.bindings[bindingIndex].isComposite)
            {
                for (int i = bindingIndex + 1; i < action.bindings.Count && action.bindings[i].isPartOfComposite; i++) action.RemoveBindingOverride(i);
            }
            else action.RemoveBindingOverride(bindingIndex);
        }

        // Every row that exists is listed, shown or not, so a reset of all bindings reaches the hidden ones.
        void Awake() => allRebindActions.Add(this);

        void OnDestroy() => allRebindActions.Remove(this);
    }
}
