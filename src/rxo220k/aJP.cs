/*
 * Buffers pages of string rows between a producer and a consumer using two queues: a free list of
 * recycled pages and a bounded ready queue. jk must run first, because it creates both queues and
 * sets the rows per page. After that, the producer takes a page with TC, fills it and hands it
 * over with EG. The consumer drains pages with EC and returns each one with EI so TC can reuse it.
 * d marks the producer as done, so EC stops waiting once the ready queue is empty; each queue's
 * lock object is also its wait monitor.
 */
using System.Collections;

namespace rxo220k;

internal class aJP : WzH
{
    private Queue freePages;
    private Queue readyPages;
    private readonly int maxPages;
    private readonly WEK logger;
    private int rowsPerPage;
    private string[] columnNames;
    private bool finished;
    private readonly object freeLock = new object();
    private readonly object readyLock = new object();
    public aJP(int pageLimit, WEK connection)
    {
        // A limit of zero or below falls back to 500 pages.
        this.maxPages = pageLimit > 0 ? pageLimit : 500;
        this.logger = connection;
    }
    public void jk(int bufferSize, string[] columns)
    {
        freePages = new Queue();
        columnNames = columns;
        if (columns.Length != 0)
        {
            // Integer division: a 1000-cell buffer over 3 columns gives 333 rows per page, and no
            // columns gives 0.
            rowsPerPage = bufferSize / columns.Length;
        }
        else
        {
            rowsPerPage = 0;
        }
        readyPages = new Queue(maxPages);
    }
    public void d()
    {
        finished = true;
    }
    public WzD TC()
    {
        lock (freeLock)
        {
            if (freePages.Count == 0)
            {
                // The new page keeps this pool as its owner, so its EU call comes back here
                // through EI.
                return new aJo(this, columnNames, rowsPerPage);
            }
            WzD page = (WzD)freePages.Dequeue();
            // A recycled page is reset before it is handed out, so callers always start from an
            // empty page.
            page.EE();
            return page;
        }
    }
    public void EG(WzD page)
    {
        // Blocks the producer while the ready queue holds maxPages pages, which bounds how many
        // filled pages can pile up.
        WaitForRoom();
        lock (readyLock)
        {
            EnqueueReady(page);
        }
    }
    public WzB EC(int timeout)
    {
        // A negative timeout waits until a page arrives or d is called, and zero checks the queue
        // once.
        long deadline = Jly.M() + timeout;
        WzB page;
        while (true)
        {
            // The flag is read before the dequeue, so a page enqueued just before d is still
            // returned; once done has been seen and the queue is empty, null comes back.
            bool done = finished;
            page = TakeReadyPage();
            if (page != null || done)
            {
                break;
            }
            if (timeout == 0)
            {
                return null;
            }
            if (timeout > 0 && Jly.M() > deadline)
            {
                return null;
            }
            lock (readyLock)
            {
                // Monitor.Wait releases the lock and sleeps up to 20 ms before the next try.
                WaitOn(readyLock, 20);
            }
        }
        return page;
    }
    public void EI(WzD page)
    {
        page.EE();
        lock (freeLock)
        {
            freePages.Enqueue(page);
        }
    }
    public void TI()
    {
        lock (freeLock)
        {
            // The null checks let TI run before jk has created the queues.
            if (freePages != null)
            {
                freePages.Clear();
            }
        }
        lock (readyLock)
        {
            if (readyPages != null)
            {
                readyPages.Clear();
            }
        }
    }
    private WzB TakeReadyPage()
    {
        lock (readyLock)
        {
            if (readyPages.Count == 0)
            {
                return null;
            }
            return (WzB)readyPages.Dequeue();
        }
    }
    private void EnqueueReady(WzD page)
    {
        readyPages.Enqueue(page);
    }
    private void WaitForRoom()
    {
        // Logs one suspend message when the queue first fills and one resume message when room
        // returns, rather than one per 20 ms poll.
        bool suspended = false;
        JWR message = new JWR();
        while (true)
        {
            if (readyPages.Count < maxPages)
            {
                if (suspended)
                {
                    message.H(0);
                    message.zj("[Download resume] ").zj(readyPages.Count).zj("/").zj(maxPages).zj("(pages)");
                    logger.Os(message.ToString(), 5);
                }
                break;
            }
            lock (readyLock)
            {
                WaitOn(readyLock, 20);
            }
            if (!suspended)
            {
                message.H(0);
                message.zj("[Download suspend] ").zj(readyPages.Count).zj("/").zj(maxPages).zj("(pages)");
                logger.Os(message.ToString(), 5);
            }
            suspended = true;
        }
    }
    private void WaitOn(object monitor, int milliseconds)
    {
        System.Threading.Monitor.Wait(monitor, milliseconds);
    }
}
