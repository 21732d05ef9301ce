// Stand-in for Unity's ScriptableObject: a data asset, created blank by Resources when its art is missing.
namespace UnityEngine
{
    public class ScriptableObject : Object
    {
    }
}
