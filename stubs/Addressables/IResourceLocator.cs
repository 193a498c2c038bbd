// Stand-in for Unity's Addressables resource locator interface: finds the locations of an asset key.
using System;
using System.Collections.Generic;
using UnityEngine.ResourceManagement.ResourceLocations;

namespace UnityEngine.AddressableAssets.ResourceLocators
{
	public interface IResourceLocator
	{
		string LocatorId { get; }

		IEnumerable<object> Keys { get; }

		bool Locate(object key, Type type, out IList<IResourceLocation> locations);
	}
}
