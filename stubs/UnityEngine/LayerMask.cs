// Stand-in for Unity's layer mask type (LayerMask).
namespace UnityEngine
{
    /// <summary>
    /// Unity's LayerMask also has value and NameToLayer; this one has only the int conversions.
    /// </summary>
    public struct LayerMask
    {
        int m_Mask;

        public static implicit operator int(LayerMask mask) { return mask.m_Mask; }

        public static implicit operator LayerMask(int intVal)
        {
            LayerMask mask;
            mask.m_Mask = intVal;
            return mask;
        }
    }
}
