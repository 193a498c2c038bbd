/// <summary>
/// Pool manager that takes back an ObjectCacheItem through Release.
/// </summary>
public interface IObjectPoolManager
{
	void Release(ObjectCacheItem item);
}
