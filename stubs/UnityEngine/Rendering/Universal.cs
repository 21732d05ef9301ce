// Stand-in for UnityEngine.Rendering.Universal (DecalProjector, UniversalAdditionalCameraData): they hold their values, nothing is rendered.
namespace UnityEngine.Rendering.Universal
{
    public class DecalProjector : MonoBehaviour
    {
        public Vector2 uvBias { get; set; }
    }

    public class UniversalAdditionalCameraData : MonoBehaviour
    {
        public bool renderPostProcessing { get; set; }
    }
}
