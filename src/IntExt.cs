/// <summary>
/// Swaps two integers in place through a temporary copy.
/// </summary>
public static class IntExt
{
	public static void Swap(ref int a, ref int b)
	{
		int temp = a;
		a = b;
		b = temp;
	}
}
