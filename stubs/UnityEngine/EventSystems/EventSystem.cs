// Stand-in for UnityEngine.EventSystems: UIBehaviour, EventSystem (current, selection) and BaseInputModule.
using System.Collections.Generic;

namespace UnityEngine.EventSystems
{
    public abstract class UIBehaviour : MonoBehaviour { }

    /// <summary>The enabled EventSystem (the first one enabled) is current; it holds the selected object. Nothing is drawn or clicked.</summary>
    public class EventSystem : UIBehaviour
    {
        static readonly List<EventSystem> systems = new List<EventSystem>();
        GameObject selected;

        static EventSystem() => StandInPlayerLoop.OnReset += systems.Clear;

        public static EventSystem current
        {
            get
            {
                foreach (EventSystem e in systems) if (e != null) return e;
                return null;
            }
            set
            {
                if (value == null || !systems.Remove(value)) return;
                systems.Insert(0, value);
            }
        }

        public GameObject currentSelectedGameObject => selected;
        public bool alreadySelecting { get; private set; }

        public void SetSelectedGameObject(GameObject selected) => SetSelectedGameObject(selected, null);

        public void SetSelectedGameObject(GameObject selected, BaseEventData pointer)
        {
            if (alreadySelecting)
            {
                Debug.Log("Attempting to select " + (selected == null ? "null" : selected.name) + " while already selecting an object.");
                return;
            }
            alreadySelecting = true;
            // Only the field changes. Unity also sends a deselect event to the old selection and a
            // select event to the new one.
            this.selected = selected;
            alreadySelecting = false;
        }

        void OnEnable() => systems.Add(this);

        void OnDisable() => systems.Remove(this);
    }

    public abstract class BaseInputModule : UIBehaviour { }
}
