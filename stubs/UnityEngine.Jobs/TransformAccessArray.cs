// Stand-in for UnityEngine.Jobs: a transform job runs at Schedule, on the calling thread, over every index.
using System;
using System.Collections.Generic;
using Unity.Jobs;

namespace UnityEngine.Jobs
{
    public interface IJobParallelForTransform
    {
        void Execute(int index, TransformAccess transform);
    }

    public static class IJobParallelForTransformExtensions
    {
        /// <summary>
        /// Runs every Execute at once on the calling thread and ignores dependsOn, unlike Unity,
        /// which queues the job for worker threads after its dependency and returns a handle to
        /// wait on.
        /// </summary>
        public static JobHandle Schedule<T>(this T jobData, TransformAccessArray transforms, JobHandle dependsOn = default)
            where T : struct, IJobParallelForTransform
        {
            for (int i = 0; i < transforms.length; i++)
                jobData.Execute(i, new TransformAccess(transforms.transforms[i]));
            return default;
        }
    }

    public struct TransformAccess
    {
        private readonly Transform transform;

        internal TransformAccess(Transform transform)
        {
            this.transform = transform;
        }

        public Vector3 position
        {
            get => transform.position;
            set => transform.position = value;
        }

        public Quaternion rotation
        {
            set => transform.rotation = value;
        }
    }

    /// <summary>
    /// Copies share one list; a default one is not created.
    /// </summary>
    public struct TransformAccessArray : IDisposable
    {
        internal List<Transform> transforms;

        public TransformAccessArray(int capacity, int desiredJobCount = -1)
        {
            transforms = new List<Transform>(capacity);
        }

        public TransformAccessArray(Transform[] transforms, int desiredJobCount = -1)
        {
            this.transforms = new List<Transform>(transforms);
        }

        public bool isCreated => transforms != null;

        public int length => transforms.Count;

        public void Add(Transform transform) => transforms.Add(transform);

        public void Dispose() => transforms = null;
    }
}
