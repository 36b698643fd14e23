/*
 * Holds the state shared by the page fetchers: context, target, source and inputs. It also stores
 * the value of context.J() read once at construction, which GetConnection returns. Subclasses
 * supply Eh and EL.
 */
using System.Data.Common;
using EvdeFen.Sql;
namespace rxo220k
{
	internal abstract class PageFetcherBase : Wvf
	{
		protected internal WEK connection;

		protected internal WPW context;

		protected internal IDn target;

		protected internal object source;

		protected internal Jlz inputs;

		public abstract void Eh();

		public abstract JIa<IDt> EL();

		protected internal PageFetcherBase(WPW context, IDn target, object source, Jlz inputs)
		{
			this.target = target;
			this.source = source;
			this.inputs = inputs;
			this.context = context;
			this.connection = this.context.J();
		}

		public WEK GetConnection()
		{
			return this.connection;
		}
	}
}
