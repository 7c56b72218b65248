// Stand-in for Unity's ResourceManager handle (UnityEngine.ResourceManagement.AsyncOperations): a load's
// result, valid until released.
namespace UnityEngine.ResourceManagement.AsyncOperations
{
    public struct AsyncOperationHandle<TObject>
    {
        // Shared by every copy of the handle, so releasing one releases them all.
        sealed class Operation { public TObject Result; }

        readonly Operation _op;

        internal AsyncOperationHandle(TObject result) { _op = new Operation { Result = result }; }

        public TObject Result { get { return _op != null ? _op.Result : default(TObject); } }
        public TObject WaitForCompletion() { return Result; }

        internal void Release() { if (_op != null) _op.Result = default(TObject); }
    }
}
