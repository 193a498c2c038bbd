using System;
using System.Collections;
using UnityEngine;

/// <summary>
/// A coroutine that keeps a result: it runs an enumerator like StartCoroutine does, records the
/// last value of type T it yields, and catches what it throws. Yield on coroutine to wait for it;
/// Value then gives the result, or rethrows the failure.
/// </summary>
public class Coroutine<T>
{
	public UnityEngine.Coroutine coroutine { get; private set; }

	private T returnValue;
	private Exception exception;
	private bool isDone;

	public T Value
	{
		get
		{
			if (exception != null)
			{
				// Rethrown with the stack of the original failure.
				System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(exception).Throw();
			}
			if (!isDone)
			{
				throw new InvalidOperationException("Coroutine has not finished");
			}
			return returnValue;
		}
	}

	public bool IsDone => isDone;

	public Coroutine(MonoBehaviour owner, IEnumerator target)
	{
		coroutine = owner.StartCoroutine(Run(target));
	}

	/// <summary>
	/// Values of type T are kept, not passed on; anything else (null, waits, nested enumerators)
	/// is yielded to the engine as usual.
	/// </summary>
	private IEnumerator Run(IEnumerator target)
	{
		while (true)
		{
			try
			{
				if (!target.MoveNext())
				{
					isDone = true;
					yield break;
				}
			}
			catch (Exception e)
			{
				exception = e;
				isDone = true;
				yield break;
			}

			object yielded = target.Current;
			if (yielded is T value)
			{
				returnValue = value;
				yield return null;
			}
			else
			{
				yield return yielded;
			}
		}
	}
}
