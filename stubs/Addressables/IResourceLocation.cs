// Stand-in for Unity's ResourceManager resource location interface: where an asset is found.
namespace UnityEngine.ResourceManagement.ResourceLocations
{
	public interface IResourceLocation
	{
	}
}
