// Stand-in for UnityEngine.Assertions: the namespace only, as the project calls no assertion.
namespace UnityEngine.Assertions
{
    public static class Assert
    {
    }
}
