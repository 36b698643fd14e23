/*
 * Runs a source against the target once and buffers the rows it produces. Eh passes a string
 * source to context.x. If that gives a script, or the source is an IXl, Eh attaches a new WoH
 * collector to the target, wrapped in aoX, before running the source. EL then returns the
 * collector's rows.
 */
using System.Data.Common;
using EvdeFen.Sql;
namespace rxo220k
{
	internal sealed class BufferedPageFetcher : PageFetcherBase
	{
		private WoH collector;

		public BufferedPageFetcher(WPW context, IDn target, object source, Jlz inputs) : base(context, target, source, inputs)
		{
		}

		public override void Eh()
		{
			WPa script = null;
			if (this.source is string)
			{
				script = this.context.x((string)this.source);
			}
			// When the string source gives no script and the source is not an IXl, no collector is
			// attached and nothing runs, so EL returns an empty list.
			if (script != null || this.source is IXl)
			{
				this.collector = new WoH();
				((aHU)this.target).B().Jo(new aoX(this.collector));
			}
			if (this.source is IXl)
			{
				this.context.J(this.target, (IXl)this.source, this.inputs);
				return;
			}
			if (script != null)
			{
				this.context.w(this.target, script, this.inputs);
			}
		}

		public override JIa<IDt> EL()
		{
			JIa<IDt> rows = null;
			if (this.collector != null)
			{
				rows = this.collector.l();
			}
			// An empty list is returned rather than null, both when no collector exists and when
			// it yields nothing.
			if (rows == null)
			{
				return new JIa<IDt>();
			}
			return rows;
		}
	}
}
