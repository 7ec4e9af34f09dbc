// Stands in for UnityEngine.Rendering.IndexFormat, which meshes take.
namespace UnityEngine.Rendering
{
    public enum IndexFormat { UInt16 = 0, UInt32 = 1 }
}
