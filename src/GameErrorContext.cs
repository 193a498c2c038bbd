/// <summary>
/// Carries one error message string.
/// </summary>
public class GameErrorContext
{
	public string errorMessage;
}
