/*
 * Gives each thread its own Random, created on first use and seeded from the tick count and the
 * thread id.
 */
using System;

namespace CaldaBex
{
	public static class ThreadSafeRandom
	{
		[System.ThreadStatic]
		private static Random local;

		public static Random ThisThreadsRandom
		{
			get
			{
				return local ?? (local = new Random(Environment.TickCount * 31 + System.Threading.Thread.CurrentThread.ManagedThreadId));
			}
		}
	}
}
