// Stand-in for the browser's handler types: Handler<T> wraps an Action<T> and Handler<T, R> a Func<T, R>, as the exam
// windows build them for InjectJsHandler and StartNavigationHandler.
using System;

namespace DotNetBrowser.Handlers
{
	public interface IHandler<in TParameters>
	{
		void Handle(TParameters parameters);
	}

	public interface IHandler<in TParameters, out TResult>
	{
		TResult Handle(TParameters parameters);
	}

	public sealed class Handler<TParameters> : IHandler<TParameters>
	{
		private readonly Action<TParameters> action;

		public Handler(Action<TParameters> action)
		{
			this.action = action;
		}

		public void Handle(TParameters parameters)
		{
			action(parameters);
		}
	}

	public sealed class Handler<TParameters, TResult> : IHandler<TParameters, TResult>
	{
		private readonly Func<TParameters, TResult> func;

		public Handler(Func<TParameters, TResult> func)
		{
			this.func = func;
		}

		public TResult Handle(TParameters parameters)
		{
			return func(parameters);
		}
	}
}
