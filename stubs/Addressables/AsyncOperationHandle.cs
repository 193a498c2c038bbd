// Stand-in for Unity's ResourceManager operation handle: the operations here end as soon as they start, so a
// Completed handler is called when it is added.
using System;

namespace UnityEngine.ResourceManagement.AsyncOperations
{
	public enum AsyncOperationStatus
	{
		None,
		Succeeded,
		Failed
	}

	public struct AsyncOperationHandle<TObject>
	{
		public AsyncOperationHandle(AsyncOperationStatus status, TObject result)
		{
			Status = status;
			Result = result;
		}

		public AsyncOperationStatus Status { get; }

		public TObject Result { get; }

		public event Action<AsyncOperationHandle<TObject>> Completed
		{
			add { value?.Invoke(this); }
			remove { }
		}
	}
}
