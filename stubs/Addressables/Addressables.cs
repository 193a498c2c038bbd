// Stand-in for Unity's Addressables package (no content catalog is built here): there are no locators, and a load
// ends at once without an asset.
using System.Collections.Generic;
using UnityEngine.AddressableAssets.ResourceLocators;
using UnityEngine.ResourceManagement.AsyncOperations;

namespace UnityEngine.AddressableAssets
{
	public static class Addressables
	{
		public static IEnumerable<IResourceLocator> ResourceLocators
		{
			get { return new List<IResourceLocator>(); }
		}

		public static AsyncOperationHandle<TObject> LoadAssetAsync<TObject>(object key)
		{
			return new AsyncOperationHandle<TObject>(AsyncOperationStatus.Failed, default(TObject));
		}
	}
}
