/// <summary>
/// Fills the implementing object's state from a JSONWrapper.
/// </summary>
public interface IJSONEntity
{
	void PopulateFromJSON(JSONWrapper json);
}
