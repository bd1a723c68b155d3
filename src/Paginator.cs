/*
 * Splits a list of items into fixed-size pages, tracks the current page and reports each page's
 * inclusive index range to a callback.
 */
using UnityEngine;
using UnityEngine.UI;
using System;

public class Paginator : MonoBehaviour 
{
	[SerializeField] private int m_page;
	[SerializeField] private Text m_text;
	
	private int m_numItems;
	private int m_numPerPage;
	private int m_numPages;
	private Action<int, int> m_onRepaginate;

	public int Page
	{
		get
		{
			return m_page;
		}

		set
		{
			m_page = value % m_numPages;
			if (m_text != null)
			{
				m_text.text = string.Format("Page {0}/{1}", m_page + 1, m_numPages);
			}
			Refresh();
		}
	}

	public void Initialise(int numItems, int numPerPage, Action<int, int> onRepaginate)
	{
		m_numItems = numItems;
		m_numPerPage = numPerPage;
		// 25 items at 10 per page gives 3 pages; zero items is raised to one page.
		m_numPages = Mathf.CeilToInt((float)numItems / (float)numPerPage);
		if (m_numPages == 0)
		{
			m_numPages = 1;
		}
		m_onRepaginate = onRepaginate;
	}

	public void First()
	{
		Page = 0;
	}

	public void Next()
	{
		Page = (Page + 1) % m_numPages;
	}

	public void Previous()
	{
		// Adding m_numPages wraps page 0 back to the last page instead of going negative.
		Page = (Page - 1 + m_numPages) % m_numPages;
	}

	public void Last()
	{
		Page = m_numPages - 1;
	}

	public void Refresh()
	{
		if (m_onRepaginate != null)
		{
			int start = m_page * m_numPerPage;
			// End is inclusive and clamped to the last item: page 2 of 25 items gives (20, 24).
			int end = Mathf.Clamp((m_page + 1) * m_numPerPage - 1, 0, m_numItems - 1);
			m_onRepaginate(start, end);
		}
	}
}
