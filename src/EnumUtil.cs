using System;
using System.Collections.Generic;

public static class EnumUtil
{
	public static T[] GetValues<T>()
	{
		return (T[])Enum.GetValues(typeof(T));
	}

	public static List<T> GetValueList<T>()
	{
		return new List<T>(GetValues<T>());
	}

	public static T ParseEnum<T>(string value)
	{
		return (T)Enum.Parse(typeof(T), value, true);
	}

	/// <summary>
	/// Steps through the declared values by change, wrapping past either end. For example the
	/// last value changed by 1 gives the first.
	/// </summary>
	public static T Change<T>(T value, int change = 1)
	{
		T[] values = GetValues<T>();
		int index = Array.IndexOf(values, value);
		int count = values.Length;
		index = ((index + change) % count + count) % count;
		return values[index];
	}
}
