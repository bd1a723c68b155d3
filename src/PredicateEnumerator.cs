using System;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Walks a list without allocating, stopping only at the items the predicate accepts together with
/// the argument given (the raiders of one room, for instance). The default value walks nothing.
/// </summary>
public struct PredicateEnumerator<T, TArgument> : IEnumerator<T>
{
	private readonly List<T> m_list;
	private readonly Func<T, TArgument, bool> m_predicate;
	private readonly TArgument m_argument;
	private int m_index;

	public PredicateEnumerator(List<T> list, Func<T, TArgument, bool> predicate, TArgument argument)
	{
		m_list = list;
		m_predicate = predicate;
		m_argument = argument;
		m_index = -1;
	}

	public T Current
	{
		get
		{
			return m_list[m_index];
		}
	}

	object IEnumerator.Current
	{
		get
		{
			DKCLog.Warning("Accessed PredicateEnumerator using the IEnumerator interface!");
			return Current;
		}
	}

	public bool MoveNext()
	{
		if (m_list == null)
		{
			return false;
		}

		while (++m_index < m_list.Count)
		{
			if (m_predicate(m_list[m_index], m_argument))
			{
				return true;
			}
		}
		return false;
	}

	public void Reset()
	{
		m_index = -1;
	}

	public void Dispose()
	{
	}
}
