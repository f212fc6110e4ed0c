// Stand-in for Unity.Jobs: jobs run when they are scheduled, so a handle has nothing left to complete.
namespace Unity.Jobs
{
    public struct JobHandle
    {
        public void Complete()
        {
        }
    }
}
