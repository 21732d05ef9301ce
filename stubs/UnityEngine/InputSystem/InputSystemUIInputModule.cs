// Stand-in for UnityEngine.InputSystem.UI (imported by the game, no member used): the UI input module, which does nothing headless.
using UnityEngine.EventSystems;

namespace UnityEngine.InputSystem.UI
{
    public class InputSystemUIInputModule : BaseInputModule { }
}
