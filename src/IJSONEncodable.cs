/// <summary>
/// Produces a JSON string that represents the implementing object.
/// </summary>
public interface IJSONEncodable
{
	string ConvertToJSON();
}
