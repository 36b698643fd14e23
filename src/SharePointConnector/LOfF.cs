/*
 * Sorts connection-property descriptors and feeds query result pages from parallel jobs.
 * PropertyDescriptorComparer orders JSON property nodes by Category, then by Name.
 * ParallelPageProvider takes its first page from a single page source. When follow-up page
 * requests were queued as jobs through jSk, it runs them on a ConcurrentTransferQueue whose
 * results go into a LoH buffer published in the state store, and jIl then pulls pages from that
 * buffer until the completed-job count reaches the number of queued jobs. Exceptions from jobs and
 * from job setup are kept in jsq and rethrown by the next jIl call, so failures reach the caller
 * that is reading pages.
 */
using System;
using System.Collections.Concurrent;
using System.Threading;
using System.Threading.Tasks;

using EvdeFen.Sql;

namespace SharePointConnector
{
    internal partial class PropertyDescriptorComparer : ComparerBase<JsonNodeBuilder>
    {
        /// <summary>
        /// Compares Category first and moves on to Name only on a tie, so {Category: A, Name: Z}
        /// sorts before {Category: B, Name: A}. A null on either side counts as equal. A
        /// ParseException from jlu ends the loop and returns the result of the last key that
        /// compared, which is 0 if the first key already failed.
        /// </summary>
        public override int Ql(JsonNodeBuilder left, JsonNodeBuilder right)
        {
            if (left != null && right != null)
            {
                string[] s = new string[]
                {
                    "Category",
                    "Name"
                };
                int num = 0;
                try
                {
                    int num2 = 0;
                    while (num2 < s.Length)
                    {
                        string objStr = left.jlu(s[num2]);
                        string objStr2 = right.jlu(s[num2]);
                        num = objStr.CompareTo(objStr2);
                        if (num != 0) break;
                        num2++;
                    }
                }
                catch (ParseException)
                {
                }
                return num;
            }
            return 0;
        }

        /// <summary>
        /// The descriptor's key is its Name value, or an empty string when the lookup throws
        /// ParseException.
        /// </summary>
        protected internal override string jSV(JsonNodeBuilder property)
        {
            try
            {
                return property.jlu("Name");
            }
            catch (ParseException)
            {
            }
            return "";
        }

        protected internal override void jSB(int index)
        {
            // An out-of-range index is reported as a ParseException rather than by a return value.
            throw new ParseException("SqlException", MessageFormatter.J("Invalid porperty index [{0}].", new object[]
            {
                index
            }));
        }

        protected internal override void jSg(string name)
        {
            // An unknown property name takes the same error path as a bad index.
            throw new ParseException("SqlException", MessageFormatter.J("Invalid property name '{0}'.", new object[]
            {
                name
            }));
        }

        static PropertyDescriptorComparer()
        {
            // Sets the 18 recognized descriptor fields once for the type.
            PropertyDescriptorComparer.PropertyNames = new string[]
            {
                "Name",
                "ShortDescription",
                "Type",
                "Values",
                "Default",
                "Category",
                "Required",
                "Value",
                "IsSessionProperty",
                "Sensitivity",
                "PropertyName",
                "Ordinal",
                "CatOrdinal",
                "Hierarchy",
                "alias",
                "display",
                "placeholder",
                "usercredential"
            };
        }
    }

    internal partial class ParallelPageProvider : LoS, IJobListener
    {
        public override bool jIl()
        {
            // Returns false until startPageProvider has built X, so jIP must be called first.
            // Otherwise, any exception stored by a job, by jSk or by jIB is rethrown here before a
            // page is read.
            if (this.X == null)
            {
                return false;
            }
            if (this.jsq != null)
            {
                throw this.jsq;
            }
            bool flag = false;
            long num;
            if (this.jrc != null)
            {
                // The logged position splits C.D() by the buffer size L: with 120 and L = 50, it
                // logs [120, 20/2].
                int num2 = this.C.D();
                int num3 = num2 % this.L;
                int num4 = num2 / this.L;
                this.jrc.jE(2, LogModules.K, "[Read] prepare read page [{0}, {1}/{2}].)", new object[]
                {
                    num2,
                    num3,
                    num4
                });
            }
            num = ArrayUtil.jEF();
            // Polls the buffer until a page arrives or the completed-job counter f equals the
            // number of queued jobs. Between empty polls, it locks M and passes it to tHo.x with
            // 20.
            do
            {
                this.jrl = this.C.D(num);
                if (this.jrl == null)
                {
                    if (this.f == this.l.uI())
                    {
                        this.jrc.jE(2, LogModules.DD, "All the query job completed. Jobs count [{0}]", new object[]
                        {
                            this.l.uI()
                        });
                        flag = true;
                        break;
                    }
                    lock (this.M)
                    {
                        tHo.x(this.M, 20);
                    }
                }
            }
            while (this.jrl == null);
            // A null page at this point means every job has finished. X.G(), the same call jSz
            // makes on close, runs before false is returned.
            if (this.jrl == null)
            {
                if (flag)
                {
                    this.X.G();
                }
                return false;
            }
            // h adds up the item count of every page handed out, and jIj renders the total as
            // text.
            this.h += this.jrl.uI();
            return true;
        }

        public override string jIj()
        {
            return AttributeMatcher.Df(this.h);
        }

        protected internal override ItemList<JsonNodeBuilder> jIP()
        {
            // On the first call, the provider is started, which also loads the first page into
            // jrl. Later calls return whichever page jIl set last.
            if (this.X == null)
            {
                this.startPageProvider();
            }
            return this.jrl;
        }

        public override void jSk(string a)
        {
            // Builds a job map from jre.RE(), merges jre.RI() into it through JF, sets rows@next
            // to the given value and queues the job. A failure is stored in jsq instead of being
            // thrown, so jIl reports it later.
            try
            {
                JsonNodeBuilder map = this.jre.RE();
                AttributeMatcher.JF(this.jre.RI(), map, false);
                map.cB("rows@next", a);
                Lyi job = new Lyi(a, map);
                this.EnqueueJob(job);
            }
            catch (Exception ex)
            {
                this.jsq = ex;
            }
        }

        public void EnqueueJob(Lyi job)
        {
            // The job list is created on first use. Whether it exists decides if startPageProvider
            // sets up parallel execution.
            if (this.l == null)
            {
                this.l = new ItemList<IJob>();
            }
            this.l.Add(job);
        }

        /// <summary>
        /// Closing the data provider component
        /// </summary>
        public override void jSz()
        {
            if (this.X != null)
            {
                this.X.G();
                this.X = null;
            }
            if (this.C != null)
            {
                this.C.jlE();
                this.C = null;
                this.jrc.jE(2, LogModules.Z, "Parallel page provider closed.", new object[0]);
            }
        }

        private void startPageProvider()
        {
            // jrj is set only on the first start and is kept on later starts.
            if (this.jrj == 0L)
            {
                this.jrj = ArrayUtil.jEF();
            }
            LCP lcp = this.A.o(this.jre, this.jrf, this.jrd);
            LoS.y(this.jrc, lcp);
            this.jrl = lcp.jSc();
            // The parallel setup runs only when jobs were queued; otherwise X stays null and jIl
            // reports no further pages. PageBufferSize defaults to 50, and ParallelLevel falls
            // back to the connection's DbOptions.ParallelLevel, or 2. A query with ORDER BY passes
            // 1 instead of 2 to LoH. The buffer is stored under ChunkBufferKey before any job is
            // handed to X.
            if (this.l != null)
            {
                this.L = AttributeMatcher.go(this.jrc.GetConnectionProperty("PageBufferSize"), 50);
                int num = AttributeMatcher.go(this.jrc.GetConnectionProperty("ParallelLevel"), this.jrc.SV(EvdeFen.Sql.DbOptions.ParallelLevel, 2));
                int num2 = 2;
                ConfigStore lsg = (ConfigStore)this.jre.zR("statestore");
                SqlQueryStatement select = this.jrh.GetQuery().GetSelect();
                if (select != null && select.GetOrderBy().Size() > 0)
                {
                    num2 = 1;
                }
                this.X = new ConcurrentTransferQueue(this, num);
                this.C = new LoH(this.L, num2, this.jrc);
                lsg.VW(ParallelPageProvider.ChunkBufferKey, this.C);
                for (int i = 0; i < this.l.uI(); i++)
                {
                    this.X.n(this.l.Ic(i));
                }
            }
        }

        public void jIB(global::JobContext context)
        {
            // Builds a per-run JobContext that carries the provider's query, statement and
            // settings in Parallel mode, creates its writer W, and registers the state store and
            // this provider on W. A ParseException is kept in jsq, and the context is still passed
            // to juE.
            ParallelPageProvider.JobContext jobContext = new ParallelPageProvider.JobContext();
            jobContext.l = this.jrf;
            jobContext.G = this.jrh;
            jobContext.s = this.j;
            jobContext.p = this.jri;
            jobContext.U = this.S;
            jobContext.E = ConnectionMode.Parallel;
            jobContext.M = this.A.f();
            try
            {
                QueryBuilder builder = new QueryBuilder(this.jrg, jobContext.G, jobContext.s, jobContext.p, jobContext.l, jobContext.U, jobContext.E, null);
                jobContext.W = jobContext.M.G(builder, (ResultWriter)null);
                jobContext.W.ct("statestore", this.jre.zR("statestore"));
                jobContext.W.ct("pageprovider", this);
            }
            catch (ParseException ex)
            {
                this.jsq = ex;
            }
            context.juE(jobContext);
        }

        public void jIg(global::JobContext context)
        {
        }

        public void jIR(global::JobContext context)
        {
        }

        public void QY(global::JobContext context, IJob job)
        {
            // Lyi jobs receive the connection context jrc through D; other job types are left
            // alone.
            if (job is Lyi)
            {
                ((Lyi)job).D(this.jrc);
            }
        }

        public void QP(global::JobContext context, IJob job)
        {
            this.jrc.jE(2, LogModules.Z, "Job [{0}] completed.", new object[]
            {
                job.jSt()
            });
            // Interlocked keeps the count exact when jobs complete concurrently; jIl compares f
            // with the job count to detect the end.
            Interlocked.Increment(ref this.f);
        }

        /// <summary>
        /// Keep the status in order to report on it in the main thread.
        /// </summary>
        /// <param name="context"></param>
        /// <param name="job"></param>
        /// <param name="exception"></param>
        public void Ol(global::JobContext context, IJob job, Exception exception)
        {
            this.jsq = exception;
        }

        static ParallelPageProvider()
        {
            ParallelPageProvider.ChunkBufferKey = "chunkbuffer";
        }

        internal sealed partial class JobContext
        {
            public JobContext()
            {
            }
        }
    }
}
