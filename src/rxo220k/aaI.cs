/*
 * Hands out pages produced by several query jobs running in parallel. vR turns each key into an
 * aCt job queued in d. The first TF runs M, which reads the first page and, when jobs exist,
 * creates the page buffer fct and the executor fcv, stores fct in the state store under
 * "chunkbuffer", and submits the jobs. Eb takes the next page from fct until no page comes back
 * and the completed-job count T, which jh raises, equals the job count. Errors stored in fcu by
 * vR, EP and YW are thrown by the next Eb.
 */
using System;
using System.Threading;
using EvdeFen.Sql;

namespace rxo220k
{
    /// <summary>
    /// Represents the page provider over the parallel query execution.
    /// </summary>
	internal partial class aaI : aWm, Wvz
	{
        /// <summary>
        /// Advances the enumerator to the next element of the collection.
        /// </summary>
        /// <returns>
        /// true if the enumerator was successfully advanced to the next element; false if the enumerator has passed the end of the collection.
        /// </returns>
        public override bool Eb()
		{
			// fcv is only created by M when jobs exist, so with no jobs, or after ET, there is no
			// next page.
			if (this.fcv == null)
			{
				return false;
			}
			// A failure from a job or from setup surfaces here, on the reading thread.
			if (this.fcu != null)
			{
				throw this.fcu;
			}
			bool completed = false;
			long ticks;
			if (this.N != null)
            {
				int pageIndex = this.fct.N();
				JWR sb = new JWR();
				// Example for logging only: page 123 with D = 50 gives position 23 and round 2.
				int position = pageIndex % this.D;
				int round = pageIndex / this.D;
				sb.zj("[Read] prepare read page [").zj(pageIndex).zj(", ").zj(position).zj("/").zj(round).zj("].");
				this.N.PX(sb.ToString(), 2, "EXEC", "Page  ");
			}
			ticks = Jly.M();
			do
			{
				this.a = this.fct.M(ticks);
				if (this.a == null)
				{
					// No page is ready; when every job has completed, reading ends. Otherwise
					// atE.d is called on y under its lock before asking fct again.
					if (this.T == this.d.XD())
					{
						this.N.PX("All the query job completed. Jobs count [" + this.d.XD() + "]", 2, "SQL ", "Transc");
						completed = true;
						break;
					}
					lock (this.y)
					{
						atE.d(this.y, 20);
					}
				}
			}
			while (this.a == null);
			if (this.a == null)
			{
				if (completed)
				{
					// fcv.M() runs only when the jobs finished, not on any other false result.
					this.fcv.M();
				}
				return false;
			}
			// v keeps a running count of rows handed out, which Ez returns as text.
			this.v += this.a.XD();
			return true;
		}

        public override string Ez()
		{
			return WnC.mB(this.v);
		}

        /// <summary>
        /// The first call runs M, which loads the first page into a; later calls return the page Eb
        /// last stored.
        /// </summary>
        protected internal override JIa<IDt> TF()
		{
			if (this.fcv == null)
			{
				this.M();
			}
			return this.a;
		}

        /// <summary>
        /// Builds the job's row from fcc.nL(), filled by WnC.LX from fcc.nj(), and sets "rows@next"
        /// to s. Failures are kept in fcu and thrown by the next Eb.
        /// </summary>
        public override void vR(string s)
		{
			try
			{
				IDt idt = this.fcc.nL();
				WnC.LX(this.fcc.nj(), idt, false);
				idt.CR("rows@next", s);
				aCt job = new aCt(s, idt);
				this.e(job);
			}
			catch (Exception exception)
			{
				this.fcu = exception;
			}
		}

        /// <summary>
        /// Jobs must be added before the first TF, because M sets up parallel execution only when d
        /// is non-null.
        /// </summary>
        public void e(aCt job)
		{
			if (this.d == null)
			{
				this.d = new JIa<Wvv>();
			}
			this.d.Add(job);
		}
		/// <summary>
		/// Closes the enumerator.
		/// </summary>
		public override void ET()
		{
			if (this.fcv != null)
			{
				this.fcv.M();
				this.fcv = null;
			}
			if (this.fct != null)
			{
				this.fct.UL();
                this.fct = null;
				this.N.PX("Parallel page provider closed.", 2, "SQL ", "Messag");
			}
		}
        /// <summary>
        /// The start time C is set only on the first call. The buffer size D comes from the
        /// "PageBufferSize" property, with 50 as the fallback. The parallel level comes from
        /// "ParallelLevel", falling back to N.OL for DbOptions.ParallelLevel with 2. The mode is 1
        /// when the statement has an ORDER BY, else 2. The buffer is placed in the state store
        /// before any job is submitted.
        /// </summary>
        private void M()
		{
			if (this.C == 0L)
			{
				this.C = Jly.M();
			}
			Wvf pageSource = base.d.S(this.fcc, this.fcd, base.T);
			aWm.y(this.N, pageSource);
			this.a = pageSource.EL();
			if (this.d != null)
			{
				this.D = WnC.EC(this.N.GetConnectionProperty("PageBufferSize"), 50);
                int parallelLevel = WnC.EC(this.N.GetConnectionProperty("ParallelLevel"), this.N.OL(EvdeFen.Sql.DbOptions.ParallelLevel, 2));
                int mode = 2;
				Wzz stateStore = (Wzz)this.fcc.nj("statestore");
				EvdeFen.Sql.SqlQueryStatement select = this.u.GetQuery().GetSelect();
				if (select != null && select.GetOrderBy().Size() > 0)
				{
					mode = 1;
				}
				this.fcv = new aQU(this, parallelLevel);
				this.fct = new aWf(this.D, mode, this.N);
				stateStore.jF(aaI.o, this.fct);
				for (int i = 0; i < this.d.XD(); i++)
				{
					this.fcv.q(this.d.XG(i));
				}
			}
		}
		/// <summary>
		/// Builds the job context from this provider's settings and creates its request object
		/// through h.c. "statestore" and "pageprovider" are set on it so that job code can reach
		/// the shared buffer and this provider. An IDH is stored in fcu, but executor.EL still runs
		/// with the context.
		/// </summary>
		public void EP(aRQ executor) 
        {
			aaI.Gz context = new aaI.Gz();
			context.M = this.fcd;
			context.o = this.u;
            context.v = this.p;
            context.W = base.o;
			context.R = this.H;
			context.fcw = Wof.DA;
			context.h = base.d.a();
			try
			{
                WPJ request = new WPJ(this.Q, context.o, context.v, context.W, context.M, context.R, context.fcw, null);
				context.f = context.h.c(request, null);
				context.f.CI("statestore", this.fcc.nj("statestore"));
				context.f.CI("pageprovider", this);
			}
			catch (IDH value)
			{
				this.fcu = value;
			}
            executor.EL(context);
        }
		public void EQ(aRQ executor) 
        {
        }
		public void EO(aRQ executor) 
        {
        }
		/// <summary>
		/// Only aCt jobs are handed N, through TQ.
		/// </summary>
		public void jW(aRQ executor, Wvv job)
		{
			if (job is aCt)
			{
				((aCt)job).TQ(this.N);
			}
		}
		public void jh(aRQ executor, Wvv job) 
        {
			this.N.PX("Job [" + job.Es() + "] completed.", 2, "SQL ", "Messag");
			// Jobs finish on executor threads, so the count is raised with Interlocked; Eb
			// compares T with the job count.
			Interlocked.Increment(ref this.T);
		}
		public void YW(aRQ executor, Wvv job, Exception ex) 
        {
			// Only the last failure is kept, and Eb throws it.
			this.fcu = ex;
		}
		static aaI()
		{
			// The state store key under which M registers the page buffer.
			aaI.o = "chunkbuffer";
		}
		internal sealed partial class Gz
		{
			public Gz()
			{
			}
		}
	}
}
