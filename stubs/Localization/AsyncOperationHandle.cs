// Stand-in for UnityEngine.ResourceManagement.AsyncOperations.AsyncOperationHandle (Addressables'
// resource manager): the operations handed out here complete at once, so a handle holds its result;
// a coroutine that yields it goes on at its next step.
using System.Collections;

namespace UnityEngine.ResourceManagement.AsyncOperations
{
    public struct AsyncOperationHandle<TObject> : IEnumerator
    {
        private readonly bool done;

        internal AsyncOperationHandle(TObject result)
        {
            Result = result;
            done = true;
        }

        public TObject Result { get; }

        public TObject WaitForCompletion() => Result;

        object IEnumerator.Current => null;

        bool IEnumerator.MoveNext() => !done;

        void IEnumerator.Reset()
        {
        }
    }

    public struct AsyncOperationHandle : IEnumerator
    {
        private readonly bool done;

        internal AsyncOperationHandle(object result)
        {
            Result = result;
            done = true;
        }

        public object Result { get; }

        public object WaitForCompletion() => Result;

        object IEnumerator.Current => null;

        bool IEnumerator.MoveNext() => !done;

        void IEnumerator.Reset()
        {
        }
    }
}
