// Stand-in for the X.PagedList package: pages a sequence (ToPagedList) as the exam windows use it.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace X.PagedList
{
	public interface IPagedList<out T> : IEnumerable<T>
	{
		int PageNumber { get; }
		int PageSize { get; }
		bool HasPreviousPage { get; }
		bool HasNextPage { get; }
	}

	public class PagedList<T> : IPagedList<T>
	{
		private readonly List<T> items;

		public PagedList(IEnumerable<T> source, int pageNumber, int pageSize)
		{
			if (pageNumber < 1)
				throw new ArgumentOutOfRangeException(nameof(pageNumber), pageNumber, "PageNumber cannot be below 1.");
			if (pageSize < 1)
				throw new ArgumentOutOfRangeException(nameof(pageSize), pageSize, "PageSize cannot be less than 1.");
			List<T> all = (source ?? Enumerable.Empty<T>()).ToList();
			PageNumber = pageNumber;
			PageSize = pageSize;
			int pageCount = (all.Count + pageSize - 1) / pageSize;
			bool inRange = pageNumber <= pageCount;
			items = inRange ? all.Skip((pageNumber - 1) * pageSize).Take(pageSize).ToList() : new List<T>();
			// Here a page past the last one gives no items and false for both flags. X.PagedList
			// still reports HasPreviousPage whenever the page number is above 1.
			HasPreviousPage = inRange && pageNumber > 1;
			HasNextPage = inRange && pageNumber < pageCount;
		}

		public int PageNumber { get; }
		public int PageSize { get; }
		public bool HasPreviousPage { get; }
		public bool HasNextPage { get; }

		public IEnumerator<T> GetEnumerator() => items.GetEnumerator();
		IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
	}

	public static class PagedListExtensions
	{
		public static IPagedList<T> ToPagedList<T>(this IEnumerable<T> superset, int pageNumber, int pageSize)
		{
			return new PagedList<T>(superset, pageNumber, pageSize);
		}
	}
}
