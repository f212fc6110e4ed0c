// Stand-in for UnityEngine.Rendering.SortingGroup: it holds its order; the host draws by it.
namespace UnityEngine.Rendering
{
    public sealed class SortingGroup : Behaviour
    {
        public int sortingOrder;
    }
}
