// Stand-in for UnityEngine.Rendering (DebugManager, Volume, VolumeProfile): they hold their values, nothing is rendered.
namespace UnityEngine.Rendering
{
    public sealed class DebugManager
    {
        static readonly DebugManager manager = new DebugManager();

        DebugManager() { }

        public static DebugManager instance => manager;

        public bool enableRuntimeUI { get; set; } = true;
    }

    public class VolumeProfile : ScriptableObject { }

    public class Volume : MonoBehaviour
    {
        public VolumeProfile profile { get; set; }
    }
}
