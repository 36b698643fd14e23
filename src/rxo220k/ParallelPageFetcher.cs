/*
 * Runs a string source through context.x and, when that yields a script, through context.w with
 * the listener to get a page provider. EL then drains the provider into a list. Unlike the
 * iterator fetcher, it takes no semaphore or slot and sends no iterator key. EL returns an empty
 * list when no provider was made.
 */
using System.Data.Common;
using EvdeFen.Sql;
namespace rxo220k
{
	internal sealed class ParallelPageFetcher : PageFetcherBase
	{
		private aEl listener;

		private aPS pageProvider;

		public ParallelPageFetcher(WPW context, IDn target, object source, Jlz inputs, aEl listener) : base(context, target, source, inputs)
		{
			this.listener = listener;
		}

		public override void Eh()
		{
			WPa script = this.context.x((string)this.source);
			if (script != null)
			{
				Jlz scriptInputs = this.inputs;
				if (scriptInputs == null)
				{
					scriptInputs = new Jlz();
				}
				this.pageProvider = this.context.w(this.target, script, scriptInputs, this.listener);
			}
			if (this.pageProvider != null)
			{
				this.pageProvider.r(1);
				this.pageProvider.S(-1);
				if (this.listener is aEW)
				{
					this.pageProvider.p((aEW)this.listener);
				}
			}
		}

		public override JIa<IDt> EL()
		{
			JIa<IDt> rows = new JIa<IDt>();
			if (this.pageProvider == null)
			{
				return rows;
			}
			while (!this.pageProvider.f() && this.pageProvider.w(-1))
			{
				rows.Add(this.pageProvider.p());
			}
			return rows;
		}
	}
}
