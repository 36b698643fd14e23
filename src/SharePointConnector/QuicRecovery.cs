/*
 * Tracks QUIC packet numbers on both sides of a connection and encodes the frames that carry
 * acknowledgments. On the send side, LossDetector keeps one SentPacketSpace per packet number
 * space, at index 0, 1 or 2, which the code calls initial, handshake and application. Each space
 * records sent packets in a list sorted by packet number, removes them when an AckFrame covers
 * them, declares losses by a packet-count or time threshold, and feeds a single loss detection
 * timer. On the receive side, AckManager keeps one PacketSpaceAckState per space, which stores
 * received numbers in a PacketNumberRangeSet, decides when an ACK is due and turns the ranges into
 * an AckFrame. QuicBuffer supplies the variable-length integer coding that QuicFrame and its
 * subclasses use to decode and encode frames.
 */
using System;
using System.Text;

namespace SharePointConnector
{
    /// <summary>
    /// Keeps packet numbers as disjoint inclusive ranges in a doubly linked list, in ascending
    /// order from first (lowest) to last (highest); an empty set has both ends null.
    /// </summary>
    sealed class PacketNumberRangeSet
    {
        /// <summary>
        /// Lowest range; it is null exactly when the set is empty, which is what IsEmpty checks.
        /// </summary>
        private PacketNumberRange first;
        private PacketNumberRange last;

        public Boolean IsEmpty()
        {
            return (first == null);
        }
        /// <summary>
        /// Highest range, or null when empty; HasNewGap reads it to see whether the newest packet
        /// opened a gap.
        /// </summary>
        public PacketNumberRange LastRange()
        {
            if (IsEmpty())
            {
                return null;
            }
            return last;
        }

        /// <summary>
        /// Returns a new list holding the range nodes themselves, not copies, in ascending order;
        /// BuildAckRanges reads it backwards to put the largest range first.
        /// </summary>
        public CertificateList GetRanges()
        {
            CertificateList ranges = new CertificateList();
            PacketNumberRange current = first;
            while (current != null)
            {
                ranges.Add(current);
                current = current.Next;
            }
            return ranges;
        }

        /// <summary>
        /// Adds one packet number and returns false only if it was already present. The walk starts
        /// at last, so a number at or just above the highest range is settled on the first step and
        /// only lower numbers walk further down.
        /// </summary>
        public Boolean AddPacketNumber(long packetNumber)
        {
            // The first number into an empty set becomes a one-element range that is both first
            // and last.
            if (last == null)
            {
                last = new PacketNumberRange(packetNumber);
                first = last;
                return true;
            }

            PacketNumberRange newRange = null;
            PacketNumberRange nextRange = null;

            PacketNumberRange current = last;
            while (current != null)
            {
                // The number lies below this range with at least one number in between, so keep
                // walking down toward lower ranges.
                if (packetNumber < (current.Start - 1))
                {
                    current = current.Previous;
                }
                else if (packetNumber == (current.Start - 1))
                {
                    // Directly below Start: grow the range downward, then fold it into the
                    // previous range if the two now touch. Example: {[1,3],[5,7]} plus 4 makes
                    // [4,7], and since 3+1 equals 4 the previous range becomes [1,7] and this node
                    // is unlinked.
                    current.Start--;
                    MergeWithPrevious(current);
                    return true;
                }
                else if ((packetNumber >= current.Start) && (packetNumber <= current.End))
                {
                    // Duplicate: the set is unchanged, and the caller treats the packet as not
                    // new.
                    return false;
                }
                else if (packetNumber == (current.End + 1))
                {
                    // Directly above End: grow upward; MergeWithNext joins the next range only if
                    // the two now touch.
                    current.End++;
                    MergeWithNext(current);
                    return true;
                }
                else
                {
                    // The number lies at least two above End and, when the walk came down from a
                    // higher range, at least two below that range's Start, so it becomes a new
                    // one-element range between them. Example: {[5,7]} plus 10 gives
                    // {[5,7],[10,10]}, with last moved to the new node.
                    newRange = new PacketNumberRange(packetNumber);
                    nextRange = current.Next;

                    newRange.Previous = current;
                    newRange.Next = nextRange;

                    current.Next = newRange;
                    if (nextRange != null)
                    {
                        nextRange.Previous = newRange;
                    }
                    else
                    {
                        last = newRange;
                    }
                    return true;
                }
            }

            // The walk fell off the bottom: the number is at least two below the lowest range, so
            // a new range is linked in front. first is non-null here because the empty case
            // returned earlier.
            newRange = new PacketNumberRange(packetNumber);
            nextRange = first;

            newRange.Next = nextRange;
            nextRange.Previous = newRange;

            first = newRange;

            return true;
        }

        /// <summary>
        /// Deletes every packet number covered by the given pairs and returns the affected bounds
        /// as flat start,end pairs. Pairs are read from the end of the array backward, which visits
        /// them in ascending order when the array lists the largest range first, as AckFrame does.
        /// Ranges are walked from first upward, so both cursors only move forward, as in a merge. A
        /// pair that reaches past the current range's end is kept for the next range.
        /// </summary>
        public CertificateList RemoveAckedRanges(long[] ackedRanges)
        {
            CertificateList removed = new CertificateList();
            PacketNumberRange current = first;
            // index points at the low of the last pair; each pair takes two slots, low then high.
            int index = ackedRanges.Length - 2;

            while ((current != null) & (index >= 0))
            {
                long low = ackedRanges[index];
                long high = ackedRanges[index + 1];

                if (low < current.Start)
                {
                    // The pair lies wholly below this range, and later ranges are higher still, so
                    // move on to the next pair.
                    if (high < current.Start)
                    {
                        index -= 2;
                    }
                    else if (high < current.End)
                    {
                        // The pair covers only the front of the range: report [Start, high] and
                        // trim the range so it starts just above high.
                        removed.Add(current.Start);
                        removed.Add(high);
                        current.Start = high + 1;

                        index -= 2;
                    }
                    else
                    {
                        // The pair covers the whole range: drop it and move to the next range
                        // while keeping the same pair, which may cover that range too.
                        removed.Add(current.Start);
                        removed.Add(current.End);

                        PacketNumberRange toRemove = current;
                        current = current.Next;

                        Remove(toRemove);
                    }
                }
                else if (low <= current.End)
                {
                    if (high < current.End)
                    {
                        if (low == current.Start)
                        {
                            removed.Add(current.Start);
                            removed.Add(high);
                            current.Start = high + 1;
                            index -= 2;
                        }
                        else
                        {
                            // The pair lies strictly inside the range, which is split. Example:
                            // [5,9] with pair [6,7] leaves [5,5] linked before this node, and the
                            // node itself is trimmed to [8,9]. The pair ends inside this range, so
                            // it is used up.
                            removed.Add(low);
                            removed.Add(high);

                            PacketNumberRange lowerPart = new PacketNumberRange(current.Start, low - 1);
                            current.Start = high + 1;

                            this.InsertBefore(current, lowerPart);

                            index -= 2;
                        }
                    }
                    else
                    {
                        if (low == current.Start)
                        {
                            // The pair starts at Start and reaches End or beyond: remove the whole
                            // range and keep the pair for the next one.
                            removed.Add(current.Start);
                            removed.Add(current.End);

                            PacketNumberRange toRemove = current;
                            current = current.Next;
                            Remove(toRemove);
                        }
                        else
                        {
                            removed.Add(current.Start);
                            removed.Add(low);

                            // The pair starts inside the range and runs past End: cut the range
                            // back to end at low minus one, then move on with the same pair.
                            current.End = low - 1;

                            current = current.Next;
                        }
                    }
                }
                else
                {
                    // The range lies wholly below the pair, so move to the next range.
                    current = current.Next;
                }
            }

            return removed;
        }

        /// <summary>
        /// Unlinks a node, moving first or last when the node was an end, and clears its links so
        /// it no longer points into the list.
        /// </summary>
        private void Remove(PacketNumberRange range)
        {
            if (first == range)
            {
                first = range.Next;
            }
            if (last == range)
            {
                last = range.Previous;
            }
            if (range.Previous != null)
            {
                range.Previous.Next = range.Next;
            }
            if (range.Next != null)
            {
                range.Next.Previous = range.Previous;
            }
            range.Previous = null;
            range.Next = null;
        }

        /// <summary>
        /// Links newRange directly below range. last never changes here because range stays above
        /// newRange, and range must already be in the list.
        /// </summary>
        private void InsertBefore(PacketNumberRange range, PacketNumberRange newRange)
        {
            if (first == range)
            {
                first = newRange;
            }
            newRange.Previous = range.Previous;
            newRange.Next = range;

            if (range.Previous != null)
            {
                range.Previous.Next = newRange;
            }

            range.Previous = newRange;
        }

        /// <summary>
        /// When the previous range ends directly before this one starts, the previous range takes
        /// over this one's End and this node is removed; otherwise nothing changes.
        /// </summary>
        private void MergeWithPrevious(PacketNumberRange range)
        {
            if ((range.Previous != null) && ((range.Previous.End + 1) == range.Start))
            {
                range.Previous.End = range.End;
                Remove(range);
            }
        }

        /// <summary>
        /// When the next range starts directly after this one ends, the next range takes over this
        /// one's Start and this node is removed; otherwise nothing changes.
        /// </summary>
        private void MergeWithNext(PacketNumberRange range)
        {
            if ((range.Next != null) && ((range.End + 1) == range.Next.Start))
            {
                range.Next.Start = range.Start;
                Remove(range);
            }
        }
    }
    /// <summary>
    /// One inclusive range of packet numbers plus its links in a PacketNumberRangeSet; Start and
    /// End default to -1, but both constructors set them.
    /// </summary>
    sealed class PacketNumberRange
    {
        public long Start = -1;
        public long End = -1;

        public PacketNumberRange Previous;
        public PacketNumberRange Next;

        public PacketNumberRange(long packetNumber)
        {
            Start = packetNumber;
            End = packetNumber;
        }

        public PacketNumberRange(long start, long end)
        {
            Start = start;
            End = end;
        }

        /// <summary>
        /// Counts both ends, so [4,7] has length 4 and a one-number range has length 1.
        /// </summary>
        public long Length()
        {
            return End - Start + 1;
        }
    }
    /// <summary>
    /// Record of one sent packet, kept until it is acknowledged, declared lost or discarded. The
    /// constructor calls packet.i(), C(), q() and x() once, so these fields hold the values those
    /// calls returned at that moment.
    /// </summary>
    sealed class SentPacket
    {
        private BRM packet;

        internal long PacketNumber;
        internal long SentTime;
        internal int Size;
        internal Boolean IsAckEliciting;
        internal Boolean IsInFlight;

        public SentPacket(BRM packet, long sentTime)
        {
            this.packet = packet;
            PacketNumber = packet.i();
            SentTime = sentTime;
            Size = packet.C();
            IsInFlight = packet.q();
            IsAckEliciting = packet.x();
        }

        /// <summary>
        /// OnAckReceived takes the peer's reported ack delay into the RTT sample only when this is
        /// true; otherwise the delay used is zero.
        /// </summary>
        public Boolean IsDataPacket()
        {
            return (packet is BRN);
        }

        public BRM GetPacket()
        {
            return packet;
        }
    }
    /// <summary>
    /// Send-side state for one packet number space: the packets still waiting for acknowledgment,
    /// the largest numbers sent and acknowledged, and when a waiting packet would next pass the
    /// time threshold. The walks below rely on SentPackets yielding nodes in ascending
    /// packet-number order.
    /// </summary>
    sealed class SentPacketSpace
    {
        /// <summary>
        /// Multiplier for the loss delay: a packet counts as lost by time once it has waited 1.125
        /// times the larger of the two RTT values that DetectLostPackets reads.
        /// </summary>
        public static double TimeThreshold = 1.125;

        /// <summary>
        /// Earliest time at which a waiting packet would pass the time threshold, in the same units
        /// as SentTime; 0 means no such packet, and GetEarliestLossTime skips zeros.
        /// </summary>
        internal long LossTime2;
        /// <summary>
        /// SentTime of the latest in-flight ack-eliciting packet; it is the base for this space's
        /// PTO deadline in GetPtoTimeAndSpace.
        /// </summary>
        internal long LastAckElicitingSentTime;
        private LossDetector detector;

        internal SortedNodeList SentPackets = new SortedNodeList();
        /// <summary>
        /// Stays -1 until the first ACK; packets numbered above it are never checked for loss.
        /// </summary>
        internal long LargestAckedPacketNumber = -1;

        internal long LargestSentPacketNumber = -1;

        /// <summary>
        /// These result lists are reused: each call to GetAckedPackets or DetectLostPackets clears
        /// and refills its list, so a returned list stays valid only until the next call of the
        /// same method.
        /// </summary>
        private CertificateList ackedPackets = new CertificateList();
        private CertificateList lostPackets = new CertificateList();

        public SentPacketSpace(LossDetector detector)
        {
            this.detector = detector;
        }

        /// <summary>
        /// Stamps the packet with ArrayCopier.D() as its SentTime and files it by packet number.
        /// Only packets whose IsInFlight is true can move LastAckElicitingSentTime and are passed
        /// to detector.w.bq.
        /// </summary>
        public void OnPacketSent(BRM packet)
        {
            long packetNumber = packet.i();
            SentPacket sentPacket = new SentPacket(packet, ArrayCopier.D());

            SentPackets.InsertSorted(packetNumber, sentPacket);

            // The largest sent number only grows; a number below it leaves it unchanged.
            if (packetNumber > LargestSentPacketNumber)
            {
                LargestSentPacketNumber = packetNumber;
            }

            if (sentPacket.IsInFlight)
            {
                if (sentPacket.IsAckEliciting)
                {
                    LastAckElicitingSentTime = sentPacket.SentTime;
                }

                detector.w.bq(sentPacket);
            }
        }

        /// <summary>
        /// Handles one ACK for this space: removes the packets it covers, takes an RTT sample when
        /// allowed, runs loss detection, and passes losses and acknowledged packets to the
        /// connection through detector.w. Returns false when the ACK covers no packet still waiting
        /// here, as with a repeated ACK; then only LargestAckedPacketNumber may have moved, and no
        /// sample, loss check or report happens.
        /// </summary>
        public Boolean OnAckReceived(AckFrame ackFrame, long receiveTime)
        {
            long largestAcknowledged = ackFrame.LargestAcknowledged();

            // Keeps the largest acknowledged number from going down when an older ACK arrives
            // late.
            if (largestAcknowledged > LargestAckedPacketNumber)
            {
                LargestAckedPacketNumber = largestAcknowledged;
            }

            CertificateList acked = GetAckedPackets(ackFrame);

            if (acked.Count == 0)
            {
                return false;
            }

            // The last element is the highest-numbered acknowledged packet, because
            // GetAckedPackets collects in ascending order.
            SentPacket largestAcked = (SentPacket)acked[acked.Count - 1];

            // A sample is taken only when the frame's largest acknowledged packet was newly
            // acknowledged here and at least one newly acknowledged packet is ack-eliciting. An
            // ACK that acknowledges only non-eliciting packets gives no sample.
            if ((largestAcked.PacketNumber == ackFrame.LargestAcknowledged()) && ContainsAckEliciting(acked))
            {
                int ackDelay = 0;
                if (largestAcked.IsDataPacket())
                {
                    // The peer's encoded delay is decoded with the exponent from detector.w.o()
                    // and capped at detector.w.qB().N. Example: 3125 with exponent 3 decodes to
                    // 3125 * 8 / 1000 = 25, and a cap of 20 would give 20.
                    ackDelay = (int)Math.Min(AckFrame.DecodeAckDelay(ackFrame.AckDelay, detector.w.o()), detector.w.qB().N);
                }
                // The sample is receiveTime minus the packet's SentTime, cast to int, and is
                // passed to RttEstimator.T together with the ack delay.
                detector.RttEstimator.T((int)(receiveTime - largestAcked.SentTime), ackDelay);

                if (detector.w.y())
                {
                    detector.w.L(detector.RttEstimator.ToString());
                }
            }

            // Loss detection runs after the RTT update, so the updated RTT values feed into its
            // loss delay.
            CertificateList lost = DetectLostPackets();
            if (lost.Count > 0)
            {
                detector.w.bE(lost);
            }

            detector.w.bb(acked);

            LogPackets("On receive ACK", acked, lost);

            return acked.Count > 0;
        }

        /// <summary>
        /// Removes and returns the lowest-numbered packet whose IsAckEliciting is true and leaves
        /// the packets it skips in place; returns null when there is none.
        /// LossDetector.DequeueProbePacket exposes it.
        /// </summary>
        public SentPacket DequeueAckElicitingPacket()
        {
            DoublyLinkedList.Node node = SentPackets.GetFirst();
            while (node != null)
            {
                SentPacket sentPacket = (SentPacket)node.X;
                if (sentPacket.IsAckEliciting == false)
                {
                    node = node.next;
                    continue;
                }
                SentPackets.RemoveNodeValue(node);
                return sentPacket;
            }
            return null;
        }

        /// <summary>
        /// Finds and unlinks every waiting packet whose number falls in the ACK's ranges. Pairs are
        /// taken from the end of AckRanges, lowest first, while packets are walked from the lowest
        /// number up, so each side is scanned once. Example: with 1 to 6 waiting and AckRanges
        /// [5,6,1,2], pair [1,2] collects 1 and 2, packets 3 and 4 are skipped as below 5, and pair
        /// [5,6] collects 5 and 6, so 3 and 4 remain.
        /// </summary>
        public CertificateList GetAckedPackets(AckFrame ackFrame)
        {
            ackedPackets.Clear();

            DoublyLinkedList.Node node = SentPackets.GetFirst();
            if (node == null)
            {
                return ackedPackets;
            }

            SentPacket sentPacket = (SentPacket)node.X;

            // The loop ends when packets or pairs run out; a packet above every remaining pair
            // ends it through the index check.
            for (int index = ackFrame.AckRanges.Length - 2; (node != null) && (index >= 0); )
            {
                long low = ackFrame.AckRanges[index];
                long high = ackFrame.AckRanges[index + 1];

                // The packet is inside the pair: take it and every following packet up to high,
                // then unlink that whole run with one RemoveRange call.
                if ((sentPacket.PacketNumber <= high) && (sentPacket.PacketNumber >= low))
                {
                    DoublyLinkedList.Node firstAcked = node;
                    DoublyLinkedList.Node lastAcked = node;
                    while ((node != null) && (sentPacket.PacketNumber <= high))
                    {
                        ackedPackets.Add(sentPacket);

                        lastAcked = node;
                        node = node.next;
                        if (node != null)
                        {
                            sentPacket = (SentPacket)node.X;
                        }
                    }
                    SentPackets.RemoveRange(firstAcked, lastAcked);
                    index -= 2;
                }
                else if (sentPacket.PacketNumber > high)
                {
                    // The packet is above this pair, so no later packet can fall in it either;
                    // move to the next, higher pair.
                    index -= 2;
                    continue;
                }
                else if ((node != null) && (sentPacket.PacketNumber < low))
                {
                    // The packet is below the pair and was not acknowledged; leave it and look at
                    // the next one.
                    node = node.next;
                    if (node != null)
                    {
                        sentPacket = (SentPacket)node.X;
                    }
                    continue;
                }
            }

            return ackedPackets;
        }

        /// <summary>
        /// Declares lost every waiting packet at or below LargestAckedPacketNumber that was sent at
        /// least lossDelay ago or is at least three numbers below it, unlinking it and adding it to
        /// the returned list. For the packets kept, LossTime2 is rebuilt as the earliest SentTime
        /// plus lossDelay, so the timer can fire when the next one would pass the threshold.
        /// </summary>
        public CertificateList DetectLostPackets()
        {
            lostPackets.Clear();
            LossTime2 = 0;
            // Example: with RttEstimator.f() at 100 and RttEstimator.D() at 80, 1.125 * 100 =
            // 112.5, which truncates to 112.
            long lossDelay = (long)(TimeThreshold * Math.Max(detector.RttEstimator.f(), detector.RttEstimator.D()));

            // The floor of 1 keeps the delay positive even when both RTT values are zero.
            lossDelay = Math.Max(lossDelay, 1L);

            // A packet whose SentTime is at or before this cutoff has passed the time threshold.
            long lostSendTime = (ArrayCopier.D() - lossDelay);

            DoublyLinkedList.Node node = SentPackets.GetFirst();
            while (node != null)
            {
                DoublyLinkedList.Node current = node;
                SentPacket sentPacket = (SentPacket)current.X;
                // Advance before any removal so that unlinking current does not break the walk.
                node = node.next;

                // Packets above the largest acknowledged number are not judged, and since the list
                // is ascending, every later packet is above it too.
                if (sentPacket.PacketNumber > LargestAckedPacketNumber)
                {
                    break;
                }

                // Example: with LargestAckedPacketNumber 10, packet 7 is lost by count because 10
                // >= 7+3, while packet 8 is lost only if its SentTime is at or before the cutoff.
                if (sentPacket.SentTime <= lostSendTime || (LargestAckedPacketNumber >= (sentPacket.PacketNumber + 3)))
                {
                    SentPackets.RemoveNodeValue(current);
                    lostPackets.Add(sentPacket);

                    if (sentPacket.SentTime <= lostSendTime)
                    {
                        if (detector.w.C())
                        {
                            detector.Log("Packet lost detected: " +
                                          "PktNum(" + sentPacket.PacketNumber + "), Reason: Time threshold exceed. " +
                                          "SendTime(" + sentPacket.SentTime + "), LossTime(" + lostSendTime + ")");
                        }
                    }
                    else
                    {
                        if (detector.w.C())
                        {
                            detector.Log("Packet lost detected: " +
                                          "PktNum(" + sentPacket.PacketNumber + "), Reason: Packet threshold exceed. " +
                                          "CurrentAckedPacketNum(" + LargestAckedPacketNumber + ")");
                        }
                    }
                }
                else if (LossTime2 == 0)
                {
                    // The first packet kept sets the deadline; later ones can only lower it.
                    LossTime2 = (sentPacket.SentTime + lossDelay);
                }
                else
                {
                    LossTime2 = Math.Min(LossTime2, sentPacket.SentTime + lossDelay);
                }
            }

            return lostPackets;
        }

        /// <summary>
        /// True while any packet of any kind is still waiting here; LossDetector uses it both for
        /// the in-flight check and for choosing the PTO space.
        /// </summary>
        public Boolean HasUnackedPackets()
        {
            return (SentPackets.GetFirst() != null);
        }

        /// <summary>
        /// Unlinks every waiting packet that carries a StreamFrame for the given stream and returns
        /// those packets. A packet is taken once even when it holds several such frames, and the
        /// items of its n() list are cast to QuicFrame.
        /// </summary>
        public CertificateList RemoveStreamPackets(long streamId)
        {
            CertificateList removed = new CertificateList();

            DoublyLinkedList.Node node = SentPackets.GetFirst();
            while (node != null)
            {
                DoublyLinkedList.Node current = node;
                // Advance before current may be removed.
                node = node.next;

                SentPacket sentPacket = (SentPacket)current.X;
                CertificateList frames = sentPacket.GetPacket().n();
                for (int index = 0; index < frames.Count; index++)
                {
                    QuicFrame frame = (QuicFrame)frames[index];
                    if (frame is StreamFrame && ((((StreamFrame)frame).StreamId == streamId)))
                    {
                        removed.Add(sentPacket);
                        SentPackets.RemoveNodeValue(current);
                        break;
                    }
                }
            }

            return removed;
        }

        /// <summary>
        /// True as soon as one packet is ack-eliciting; false for an empty list.
        /// </summary>
        private Boolean ContainsAckEliciting(CertificateList packets)
        {
            for (int index = 0; index < packets.Count; index++)
            {
                if (((SentPacket)packets[index]).IsAckEliciting)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Builds the message only when detector.w.C() is true, so the string work is skipped
        /// otherwise.
        /// </summary>
        private void LogPackets(String title, CertificateList acked, CertificateList lost)
        {
            if (!detector.w.C())
            {
                return;
            }
            String message = title;
            message += ", Acked Packets: [" + FormatPacketNumbers(acked) + "]";
            message += ", Loss Packets: [" + FormatPacketNumbers(lost) + "]";
            message += ", UnAcked Packets: [" + FormatPacketNumbers(SentPackets.ToList()) + "]";
            detector.Log(message);
        }

        /// <summary>
        /// Joins the packet numbers with commas, so packets 3, 5 and 9 give 3,5,9; a null or empty
        /// list gives EMPTY.
        /// </summary>
        private String FormatPacketNumbers(CertificateList packets)
        {
            if (packets == null || packets.Count == 0)
            {
                return "EMPTY";
            }
            String text = "";
            for (int index = 0; index < packets.Count; index++)
            {
                SentPacket sentPacket = (SentPacket)packets[index];
                if (index > 0)
                {
                    text += ",";
                }
                text += sentPacket.PacketNumber;
            }
            return text;
        }
    }
    sealed partial class LossDetector
    {
        /// <summary>
        /// One SentPacketSpace per packet number space, indexed 0 to 2; the code calls index 1
        /// handshake and index 2 application, and index 2 is the one that DiscardSpace refuses and
        /// that DiscardStreamPackets searches.
        /// </summary>
        private SentPacketSpace[] spaces;
        public long PendingDeadline;
        public long UnusedLongField;
        public long UnusedCounter;

        /// <summary>
        /// Taken from w.ur() at construction; the spaces read it for loss delay and PTO and feed it
        /// samples.
        /// </summary>
        internal BRy RttEstimator;

        /// <summary>
        /// Count of consecutive probe timeouts; each one doubles the PTO duration. DiscardSpace
        /// resets it, and so does an ACK when w.uL() is true.
        /// </summary>
        internal int PtoCount;
        /// <summary>
        /// Deadline chosen by SetLossDetectionTimer; 0 means the timer is disarmed.
        /// </summary>
        internal long LossDetectionTimer;

        /// <summary>
        /// w must be set before w.ur() is called, and each space gets this detector so it can reach
        /// w and RttEstimator.
        /// </summary>
        public LossDetector(QuicConnection connection)
        {
            spaces = new SentPacketSpace[3];
            w = connection;
            RttEstimator = w.ur();
            spaces[0] = new SentPacketSpace(this);
            spaces[1] = new SentPacketSpace(this);
            spaces[2] = new SentPacketSpace(this);
        }

        /// <summary>
        /// Records a sent packet in the space that tP() selects; packets with x() false or a
        /// negative tP() are not tracked at all. The timer is rearmed only when q() is true.
        /// </summary>
        public void OnPacketSent(BRM packet)
        {
            if (!(packet.x() && packet.tP() >= 0))
            {
                return;
            }

            spaces[packet.tP()].OnPacketSent(packet);
            if (packet.q())
            {
                SetLossDetectionTimer();
            }
        }

        /// <summary>
        /// Passes the ACK to its space and returns early, leaving PtoCount and the timer alone,
        /// when nothing new was acknowledged. Otherwise reports the space and its largest
        /// acknowledged number to w.uC().q with true, clears PtoCount when w.uL() is true, and
        /// rearms the timer.
        /// </summary>
        public void OnAckReceived(int space, AckFrame ackFrame, long receiveTime)
        {
            if (!spaces[space].OnAckReceived(ackFrame, receiveTime))
            {
                return;
            }

            w.uC().q(space, true, spaces[space].LargestAckedPacketNumber);
            if (w.uL())
            {
                PtoCount = 0;
            }
            SetLossDetectionTimer();
        }

        /// <summary>
        /// The returned packet is no longer tracked, so it no longer counts toward loss or PTO in
        /// that space.
        /// </summary>
        public SentPacket DequeueProbePacket(int space)
        {
            return spaces[space].DequeueAckElicitingPacket();
        }

        /// <summary>
        /// Picks the next deadline in priority order: a pending time-threshold loss in any space,
        /// then disarming when nothing is waiting and w.uL() is true, then the PTO deadline. A
        /// pending loss time wins over the PTO even when the PTO would come earlier.
        /// </summary>
        public void SetLossDetectionTimer()
        {
            long[] earliest = GetEarliestLossTime();
            long lossTime = earliest[0];
            if (lossTime != 0)
            {
                LossDetectionTimer = lossTime;
                if (w.C())
                {
                    Log("Update the LossDetectionTimer to " + LossDetectionTimer + "(Time Threshold Loss Detection)");
                }
                return;
            }

            if (!HasAckElicitingInFlight() && w.uL())
            {
                LossDetectionTimer = 0;
                return;
            }

            long[] pto = GetPtoTimeAndSpace();
            LossDetectionTimer = pto[0];
            if (w.C())
            {
                Log("Update the LossDetectionTimer to " + LossDetectionTimer + "(PTO count(" + PtoCount + "))");
            }
        }

        /// <summary>
        /// Handles the timer firing. When some space has a pending loss time, losses there are
        /// declared and reported without counting a PTO. Otherwise this is a PTO: w.J is asked to
        /// send in the chosen space, PtoCount rises so the next PTO duration doubles, and the timer
        /// is rearmed.
        /// </summary>
        public void OnLossDetectionTimerExpired()
        {
            long[] earliest = GetEarliestLossTime();
            long lossTime = earliest[0];
            // The space is meaningful only when lossTime is non-zero.
            int space = (int)earliest[1];

            if (lossTime != 0)
            {
                CertificateList lost = spaces[space].DetectLostPackets();

                // The deadline came from LossTime2, so at least one packet should pass the
                // threshold now; finding none is treated as an internal error.
                if (lost.Count == 0)
                {
                    throw new CodecException("BUG: lossPackets.size() == 0");
                }

                w.bE(lost);

                if (w.C())
                {
                    Log("Packets lost detected, Reason: Time threshold exceed.");
                }
                SetLossDetectionTimer();
                return;
            }

            // Nothing is waiting in any space, so the probe goes to space 1 when handshake keys
            // exist and to space 0 otherwise, with false as J's second argument. With w.uL() true
            // this state throws, because SetLossDetectionTimer disarms the timer in that case.
            if (!HasAckElicitingInFlight())
            {
                if (w.uL())
                {
                    throw new CodecException("BUG: peerCompletedAddressValidation");
                }
                if (HasHandshakeKeys())
                {
                    w.J(1, false);
                }
                else
                {
                    w.J(0, false);
                }
            }
            else
            {
                if (w.C())
                {
                    Log("PTO timeout, Try to send one/two more packets");
                }
                // With packets waiting, the probe goes to the space with the earliest PTO
                // deadline, with true as J's second argument.
                long[] pto = GetPtoTimeAndSpace();
                w.J((int)pto[1], true);
            }

            PtoCount++;
            SetLossDetectionTimer();
        }

        /// <summary>
        /// Drops all send tracking for space 0 or 1 and returns the packets that were waiting
        /// there; space 2 throws. LargestAckedPacketNumber and LargestSentPacketNumber keep their
        /// values. PtoCount restarts, and the timer is rearmed without the discarded packets.
        /// </summary>
        public CertificateList DiscardSpace(int space)
        {
            if (space == 2)
            {
                throw new CodecException("BUG: discard APP Packet Number Space");
            }
            SentPacketSpace packetSpace = spaces[space];
            CertificateList discarded = packetSpace.SentPackets.ToList();
            packetSpace.SentPackets = new SortedNodeList();
            packetSpace.LastAckElicitingSentTime = 0;
            packetSpace.LossTime2 = 0;

            PtoCount = 0;
            SetLossDetectionTimer();

            return discarded;
        }

        /// <summary>
        /// Returns {time, space} for the smallest non-zero LossTime2, preferring the lower space on
        /// a tie; a time of 0 means no space has one. Example: LossTime2 values of 0, 500 and 400
        /// give {400, 2}, because the zero of space 0 is replaced by 500 from space 1 and 400 is
        /// smaller still.
        /// </summary>
        private long[] GetEarliestLossTime()
        {
            int space = 0;
            long lossTime = spaces[0].LossTime2;

            SentPacketSpace handshake = spaces[1];
            // A zero time is always replaced, so a zero in space 0 never blocks the later spaces.
            if (lossTime == 0 || (handshake.LossTime2 != 0 && handshake.LossTime2 < lossTime))
            {
                space = 1; lossTime = handshake.LossTime2;
            }

            SentPacketSpace application = spaces[2];
            if (lossTime == 0 || (application.LossTime2 != 0 && application.LossTime2 < lossTime))
            {
                space = 2; lossTime = application.LossTime2;
            }

            return new long[] { lossTime, space };
        }

        /// <summary>
        /// Returns {deadline, space} for the next probe timeout. With nothing waiting, the deadline
        /// counts from ArrayCopier.D(). Otherwise each space with waiting packets offers its
        /// LastAckElicitingSentTime plus the PTO duration, and the earliest wins; space 2 takes
        /// part only when w.uJ() is true and adds w.qB().N scaled by the same backoff.
        /// </summary>
        private long[] GetPtoTimeAndSpace()
        {
            SentPacketSpace initial = spaces[0];
            SentPacketSpace handshake = spaces[1];
            SentPacketSpace application = spaces[2];

            // The backoff doubles per PTO: with RttEstimator.s(0) at 300 and PtoCount 2, the
            // duration is 300 * 4 = 1200.
            long ptoDuration = (RttEstimator.s(0) * (1 << PtoCount));

            if (!HasAckElicitingInFlight())
            {
                if (w.uL())
                {
                    throw new CodecException("BUG: peerCompletedAddressValidation");
                }
                if (HasHandshakeKeys())
                {
                    return new long[] { ArrayCopier.D() + ptoDuration, 1 };
                }
                else
                {
                    return new long[] { ArrayCopier.D() + ptoDuration, 0 };
                }
            }

            long earliest = 0;
            int space = 0;

            if (initial.HasUnackedPackets())
            {
                long timeout = initial.LastAckElicitingSentTime + ptoDuration;
                // earliest is 0 only before the first candidate, so that one is always taken;
                // later candidates must be positive and strictly earlier, so a tie keeps the lower
                // space.
                if (earliest == 0 || (timeout > 0 && timeout < earliest))
                {
                    earliest = timeout; space = 0;
                }
            }

            if (handshake.HasUnackedPackets())
            {
                long timeout = handshake.LastAckElicitingSentTime + ptoDuration;
                if (earliest == 0 || (timeout > 0 && timeout < earliest))
                {
                    earliest = timeout; space = 1;
                }
            }

            if (w.uJ() && application.HasUnackedPackets())
            {
                // Example: LastAckElicitingSentTime 1000, duration 1200 and w.qB().N of 25 with
                // PtoCount 2 give 1000 + 1200 + 25 * 4 = 2300.
                long timeout = application.LastAckElicitingSentTime + ptoDuration + w.qB().N * (1 << PtoCount);

                if (earliest == 0 || (timeout > 0 && timeout < earliest))
                {
                    earliest = timeout;
                    space = 2;
                }
            }

            return new long[] { earliest, space };
        }

        /// <summary>
        /// True when w.uC().a() or w.uC().v() is non-null; used only to pick space 1 over space 0
        /// when nothing is waiting.
        /// </summary>
        private Boolean HasHandshakeKeys()
        {
            return w.uC().a() != null || w.uC().v() != null;
        }

        /// <summary>
        /// True when any space still has a waiting packet; LossDetector.OnPacketSent tracks only
        /// packets with x() true, so every tracked packet passed that check.
        /// </summary>
        public Boolean HasAckElicitingInFlight()
        {
            return spaces[0].HasUnackedPackets() || spaces[1].HasUnackedPackets() || spaces[2].HasUnackedPackets();
        }

        /// <summary>
        /// Only space 2 is searched, and the returned packets are no longer tracked there.
        /// </summary>
        public CertificateList DiscardStreamPackets(long streamId)
        {
            return spaces[2].RemoveStreamPackets(streamId);
        }

        public void Log(String message)
        {
            w.L("[Send Manager] " + message);
        }
    }
    /// <summary>
    /// Receive-side state for one packet number space: which numbers arrived, whether an ACK is
    /// owed, and when it must go out. OnPacketReceived feeds ScheduleAck, which either queues an
    /// ACK at once through AckQueued or arms AckAlarmTime. GenerateAckFrame builds the frame and
    /// clears that state, and OnAckRangesAcknowledged later prunes the ranges once the peer
    /// confirms it received them.
    /// </summary>
    sealed class PacketSpaceAckState
    {
        /// <summary>
        /// Added to the arrival time to arm the ACK alarm; a value of 0 arms the alarm at the
        /// arrival time itself.
        /// </summary>
        internal long AckDelay;
        /// <summary>
        /// Highest number received; LargestReceivedTime holds ArrayCopier.D() from when it arrived
        /// and sets the delay reported in the next ACK.
        /// </summary>
        internal long LargestReceived;
        internal long LargestReceivedTime;
        /// <summary>
        /// Packets numbered below this are ignored entirely, both here and in IsMissingPacket.
        /// </summary>
        internal long MinimumAcceptedPacketNumber;

        /// <summary>
        /// Set when a new ack-eliciting packet arrives; while it is false, GenerateAckFrame returns
        /// null.
        /// </summary>
        internal Boolean AckPending;
        /// <summary>
        /// The ACK must go out at the next chance, without waiting for the alarm.
        /// </summary>
        internal Boolean AckQueued;
        /// <summary>
        /// Ack-eliciting packets counted since the last ACK frame was built; reaching two queues an
        /// ACK.
        /// </summary>
        internal int UnackedPacketCount;
        /// <summary>
        /// Deadline for a delayed ACK, or 0 when unarmed; AckManager.GetEarliestAckTime reads it.
        /// </summary>
        internal long AckAlarmTime;

        /// <summary>
        /// Most recent ACK frame built; it stays null until the first, and ScheduleAck,
        /// IsMissingPacket and HasNewGap all behave differently while it is null.
        /// </summary>
        internal AckFrame LastAckFrame;

        private AckManager manager;

        /// <summary>
        /// Grows as packets arrive and shrinks when our ACKs are acknowledged or when
        /// BuildAckRanges drops ranges that do not fit.
        /// </summary>
        internal PacketNumberRangeSet receivedRanges = new PacketNumberRangeSet();

        /// <summary>
        /// Exponent for encoding the delay in outgoing ACK frames; 3 divides the scaled delay by 8.
        /// </summary>
        internal int AckDelayExponent = 3;

        public PacketSpaceAckState(AckManager manager)
        {
            this.manager = manager;
        }

        /// <summary>
        /// Records one received packet. wasMissing is computed before the range set changes, so it
        /// tells whether the last ACK showed this number as a gap. A duplicate does not set
        /// AckPending, but if it is ack-eliciting it still goes through ScheduleAck.
        /// </summary>
        public void OnPacketReceived(BRM packet)
        {
            long packetNumber = packet.i();
            if (packetNumber < MinimumAcceptedPacketNumber)
            {
                return;
            }

            Boolean wasMissing = IsMissingPacket(packetNumber);
            // Using >= means a repeat of the largest number refreshes its arrival time.
            if (packetNumber >= LargestReceived)
            {
                LargestReceived = packetNumber;
                LargestReceivedTime = ArrayCopier.D();
            }

            Boolean isNew = receivedRanges.AddPacketNumber(packetNumber);
            Boolean ackEliciting = packet.x();

            if (isNew && ackEliciting)
            {
                AckPending = true;
            }

            if (ackEliciting)
            {
                // The alarm is based on the arrival of the largest packet, which for an
                // out-of-order packet is earlier than this packet's own arrival.
                ScheduleAck(LargestReceivedTime, wasMissing);
            }
        }

        /// <summary>
        /// Called when the peer acknowledged a packet that carried one of our ACK frames. Those
        /// ranges no longer need repeating, so they leave receivedRanges and later ACKs get
        /// shorter. The removed list holds start,end pairs, read two at a time for the log.
        /// </summary>
        public void OnAckRangesAcknowledged(long[] ackRanges)
        {
            CertificateList removed = receivedRanges.RemoveAckedRanges(ackRanges);
            if (manager.r.r())
            {
                StringBuilder text = new StringBuilder();
                text.Append("Acked Packets: ");
                for (int index = 0; index < removed.Count; index += 2)
                {
                    text.Append("[" + removed[index] + ", " + removed[index + 1] + "]");
                }
                LogState(text.ToString());
            }
        }

        /// <summary>
        /// Decides whether an ack-eliciting packet makes an ACK urgent. Before any ACK has been
        /// built, the first one is queued at once. After that, an ACK is queued when the packet
        /// fills a gap from the last ACK, when two packets have arrived since it, or when the
        /// newest packet opens a new gap; otherwise the alarm is armed if it is not already.
        /// Example: after an ACK, one packet in order arms the alarm at arrival plus AckDelay, and
        /// the next one raises the count to 2, queues the ACK and clears the alarm.
        /// </summary>
        private void ScheduleAck(long receiveTime, Boolean wasMissing)
        {
            if (LastAckFrame == null)
            {
                if (!AckQueued)
                {
                    manager.Log("Queueing ACK because the first packet should be acknowledged.");
                }
                AckQueued = true;
                return;
            }

            // Already queued: nothing can make it more urgent, and the count is not raised.
            if (AckQueued)
            {
                return;
            }

            UnackedPacketCount++;

            if (wasMissing)
            {
                AckQueued = true;
            }

            if (UnackedPacketCount >= 2)
            {
                manager.Log("Queueing ACK because we have " + UnackedPacketCount + " received after the last ACK");
                AckQueued = true;
            }
            else if (AckAlarmTime == 0)
            {
                // schedule timer
                AckAlarmTime = receiveTime + AckDelay;
                manager.Log("Set ACK Alarm to " + AckAlarmTime);
            }

            if (HasNewGap())
            {
                AckQueued = true;
            }

            // A queued ACK goes out without the alarm, so the alarm is cleared to keep
            // GetEarliestAckTime from reporting it.
            if (AckQueued)
            {
                AckAlarmTime = 0;
            }
        }

        /// <summary>
        /// Builds the ACK for this space, or returns null when no new ack-eliciting packet arrived.
        /// With onlyIfDue true it also returns null unless an ACK is queued or the alarm time has
        /// passed, so callers can poll it; with false it builds the frame whenever AckPending is
        /// set. Building resets all scheduling state and keeps the frame as LastAckFrame.
        /// </summary>
        public AckFrame GenerateAckFrame(Boolean onlyIfDue)
        {
            if (!AckPending)
            {
                return null;
            }

            long now = ArrayCopier.D();

            if (onlyIfDue)
            {
                if (!AckQueued)
                {
                    if (AckAlarmTime == 0 || AckAlarmTime > now)
                    {
                        return null;
                    }
                }

                if (!AckQueued && AckAlarmTime != 0)
                {
                    manager.Log("Sending ACK because the ACK timer expired");
                }
            }

            AckFrame ackFrame = new AckFrame();
            // The delay is ArrayCopier.D() minus the arrival of the largest packet, encoded with
            // AckDelayExponent: 25 with exponent 3 becomes 25 * 1000 / 8 = 3125.
            ackFrame.AckDelay = (int)AckFrame.EncodeAckDelay(now - LargestReceivedTime, AckDelayExponent);
            // Ranges are sized against the encoded delay, the value actually written into the
            // frame.
            ackFrame.AckRanges = BuildAckRanges(ackFrame.AckDelay);
            LastAckFrame = ackFrame;

            AckAlarmTime = 0;
            AckQueued = false;
            AckPending = false;
            UnackedPacketCount = 0;

            return ackFrame;
        }

        /// <summary>
        /// True when the number is below the last ACK's largest and outside all its ranges, meaning
        /// the packet fills a gap that ACK reported. Example: with a last ACK of [8,10] and [3,5],
        /// packet 6 gives true and packet 11 gives false.
        /// </summary>
        private Boolean IsMissingPacket(long packetNumber)
        {
            if (LastAckFrame == null || packetNumber < MinimumAcceptedPacketNumber)
            {
                return false;
            }

            return (packetNumber < LastAckFrame.LargestAcknowledged() && !LastAckFrame.ContainsPacketNumber(packetNumber));
        }

        /// <summary>
        /// True when the highest range is a single packet starting at least two above the last
        /// ACK's largest, so the numbers in between went missing. Example: with a last largest of
        /// 10, a lone 13 gives true, and a lone 11 does not.
        /// </summary>
        private Boolean HasNewGap()
        {
            if (LastAckFrame == null)
            {
                return false;
            }

            PacketNumberRange lastRange = receivedRanges.LastRange();
            return (lastRange != null && (lastRange.Start > LastAckFrame.LargestAcknowledged() + 1) && lastRange.Length() == 1);
        }

        /// <summary>
        /// Flattens receivedRanges into AckFrame order, pairs from the highest range down, so
        /// [1,2],[4,5],[8,9] give [8,9,4,5,1,2]. When AckFrame.CountFittingRanges says not all
        /// pairs fit, the lowest ranges are cut off, removed from receivedRanges so they are never
        /// reported again, and only the kept pairs are returned.
        /// </summary>
        private long[] BuildAckRanges(long ackDelay)
        {
            if (receivedRanges.IsEmpty())
            {
                // With no ranges the result is an empty array, from which LargestAcknowledged
                // cannot be read.
                return new long[] { };
            }

            CertificateList ranges = receivedRanges.GetRanges();

            long[] ackRanges = new long[ranges.Count * 2];
            int position = 0;
            for (int index = ranges.Count - 1; index >= 0; index--)
            {
                PacketNumberRange range = (PacketNumberRange)ranges[index];
                ackRanges[position++] = range.Start;
                ackRanges[position++] = range.End;
            }

            int fittingCount = AckFrame.CountFittingRanges(ackRanges, ackDelay);
            if (fittingCount * 2 == ackRanges.Length)
            {
                return ackRanges;
            }

            long[] kept = new long[fittingCount * 2];
            long[] dropped = new long[ackRanges.Length - 2 * fittingCount];

            ArrayCopier.D(ackRanges, 0, kept, 0, fittingCount * 2);
            ArrayCopier.D(ackRanges, fittingCount * 2, dropped, 0, ackRanges.Length - fittingCount * 2);
            // Dropped pairs are removed just like acknowledged ones; dropped also ends with its
            // lowest pair, which matches the backward reading in RemoveAckedRanges.
            receivedRanges.RemoveAckedRanges(dropped);

            // dropped[1] is the high end of the largest dropped range.
            manager.Log("The number of Ack ranges are too large, " +
                    "drop the Ack ranges below " + dropped[1]);

            return kept;
        }

        /// <summary>
        /// Logs the largest number, its arrival time and all ranges in ascending order, only when
        /// manager.r.r() is true.
        /// </summary>
        private void LogState(String prefix)
        {
            if (!manager.r.r())
            {
                return;
            }

            StringBuilder text = new StringBuilder();
            if (prefix.Length > 0)
            {
                text.Append(prefix + ", ");
            }

            text.Append("LargestPacketNum: " + LargestReceived + ", ");
            text.Append("LargestPacketRecvTime: " + LargestReceivedTime + ", ");
            text.Append("Packet Num Ranges: ");
            CertificateList ranges = receivedRanges.GetRanges();
            for (int index = 0; index < ranges.Count; index++)
            {
                PacketNumberRange range = (PacketNumberRange)ranges[index];
                text.Append("[" + range.Start + ", " + range.End + "]");
            }
            text.Append(",");
            manager.Log(text.ToString());
        }
    }
    sealed partial class AckManager
    {
        /// <summary>
        /// One PacketSpaceAckState per space, indexed like LossDetector's spaces; the tP() of a
        /// received packet selects one.
        /// </summary>
        private PacketSpaceAckState[] ackStates;
        /// <summary>
        /// r holds the connection, which the states reach through their manager for logging.
        /// </summary>
        public AckManager(QuicConnection connection)
        {
            ackStates = new PacketSpaceAckState[3];
            r = connection;
            ackStates[0] = new PacketSpaceAckState(this);
            ackStates[1] = new PacketSpaceAckState(this);
            ackStates[2] = new PacketSpaceAckState(this);
        }

        /// <summary>
        /// A negative tP() means the packet is not tracked. After recording, the space and its
        /// largest received number go to r.uC().q with false, where the send side passes true.
        /// </summary>
        public void OnPacketReceived(BRM packet)
        {
            if (packet.tP() < 0)
            {
                return;
            }

            ackStates[packet.tP()].OnPacketReceived(packet);

            r.uC().q(packet.tP(), false, ackStates[packet.tP()].LargestReceived);
        }

        public AckFrame GenerateAckFrame(int space, Boolean onlyIfDue)
        {
            return ackStates[space].GenerateAckFrame(onlyIfDue);
        }

        /// <summary>
        /// Earliest armed ACK alarm across the three spaces, or 0 when none is armed; unarmed
        /// alarms are 0 and are skipped. Example: alarms of 0, 700 and 650 give 650.
        /// </summary>
        public long GetEarliestAckTime()
        {
            long initialAlarm = ackStates[0].AckAlarmTime;
            long handshakeAlarm = ackStates[1].AckAlarmTime;
            long applicationAlarm = ackStates[2].AckAlarmTime;

            long earliest = long.MaxValue;
            if (initialAlarm > 0 && initialAlarm < earliest)
            {
                earliest = initialAlarm;
            }
            if (handshakeAlarm > 0 && handshakeAlarm < earliest)
            {
                earliest = handshakeAlarm;
            }
            if (applicationAlarm > 0 && applicationAlarm < earliest)
            {
                earliest = applicationAlarm;
            }
            if (earliest != long.MaxValue)
            {
                return earliest;
            }

            return 0;
        }

        /// <summary>
        /// Passes the acknowledged frame's ranges on so that they are pruned from that space.
        /// </summary>
        public void OnAckFrameAcknowledged(int space, AckFrame ackFrame)
        {
            ackStates[space].OnAckRangesAcknowledged(ackFrame.AckRanges);
        }

        public void Log(String message)
        {
            r.L("[Receive Manager] " + message);
        }
    }
    /// <summary>
    /// Adds QUIC variable-length integers to LabelBuilder: the top two bits of the first byte give
    /// the total size of 1, 2, 4 or 8 bytes, and the remaining 6, 14, 30 or 62 bits hold the value,
    /// most significant byte first.
    /// </summary>
    sealed class QuicBuffer : LabelBuilder
    {
        /// <summary>
        /// Size that WriteVarInt would use; a negative value throws, and a value above
        /// 4611686018427387903 (2^62 - 1) returns -1.
        /// </summary>
        public static int GetVarIntLength(long c)
        {
            if (c < 0)
            {
                throw new CodecException(-1,
                        "Failed to write variable length integer: " + c);
            }
            if (c <= 63)
            {
                return 1;
            }
            if (c <= 16383)
            {
                return 2;
            }
            if (c <= 1073741823)
            {
                return 4;
            }
            if (c <= 4611686018427387903L)
            {
                return 8;
            }
            return -1;
        }

        public QuicBuffer() : base()
        {
        }

        public QuicBuffer(byte[] bytes)
            : base(bytes)
        {
        }

        /// <summary>
        /// Writes the value in the shortest of the four forms, marking the size with 0x40, 0x80 or
        /// 0xC0 in the first byte. Example: 300 needs two bytes; 300 &gt;&gt; 8 is 1, so the bytes
        /// are 0x41 then 0x2C.
        /// </summary>
        public void WriteVarInt(long value)
        {
            if (value >= 0 && value <= 63)
            {
                gg((byte)value);
            }
            else if (value >= 0 && value <= 16383)
            {
                gA((int)((value >> 8) | 0x40));
                gA((int)(value & 0xFF));
            }
            else if (value >= 0 && value <= 1073741823)
            {
                gA((int)(((value >> 24) & 0xFF) | 0x80));
                gA((int)((value >> 16) & 0xFF));
                gA((int)((value >> 8) & 0xFF));
                gA((int)((value >> 0) & 0xFF));
            }
            else if (value >= 0 && value <= 4611686018427387903L)
            {
                gA((int)(((value >> 56) & 0xFF) | 0xC0));
                gA((int)((value >> 48) & 0xFF));
                gA((int)((value >> 40) & 0xFF));
                gA((int)((value >> 32) & 0xFF));
                gA((int)((value >> 24) & 0xFF));
                gA((int)((value >> 16) & 0xFF));
                gA((int)((value >> 8) & 0xFF));
                gA((int)((value >> 0) & 0xFF));
            }
            else
            {
                throw new CodecException(-1,
                        "Failed to write variable length integer.");
            }
        }

        /// <summary>
        /// Writes the size of the value's encoding as a varint of its own, then the value, so 300
        /// becomes 0x02, 0x41, 0x2C; ReadLengthPrefixedVarInt checks that size against what it
        /// decodes.
        /// </summary>
        public void WriteLengthPrefixedVarInt(long value)
        {
            int length = 8;

            if (value >= 0 && value <= 63)
            {
                length = 1;
            }
            else if (value >= 0 && value <= 16383)
            {
                length = 2;
            }
            else if (value >= 0 && value <= 1073741823)
            {
                length = 4;
            }
            else if (value >= 0 && value <= 4611686018427387903L)
            {
                length = 8;
            }
            else
            {
                throw new CodecException(-1,
                        "Invalid variable length integer.");
            }

            WriteVarInt(length);
            WriteVarInt(value);
        }

        /// <summary>
        /// Reads one varint and reports its size in lengthOut[0] when an array is given. Example:
        /// for 0x41 0x2C, the top bits 01 give 1 &lt;&lt; 1 = 2 bytes, and the low six bits 0x01
        /// are shifted up by 8 and joined with 0x2C, giving 300.
        /// </summary>
        public long ReadVarIntReportingLength(int[] lengthOut)
        {
            /*
             * Read the first byte and determine the length.
             */
            long firstByte = o() & 0xFF;
            // Top bits 00, 01, 10 and 11 map to 1, 2, 4 and 8 bytes.
            int byteLength = 1 << (((int)firstByte & 0xC0) >> 6);

            /*
             * Computer the real value.
             */
            firstByte &= 0x3F;

            if (lengthOut != null && lengthOut.Length > 0)
            {
                lengthOut[0] = byteLength;
            }

            if (byteLength == 1)
            {
                return firstByte;
            }
            if (byteLength == 2)
            {
                return (firstByte << 8) | (o() & 0xFF);
            }
            if (byteLength == 4)
            {
                return (firstByte << 24) | n();
            }
            if (byteLength == 8)
            {
                return (firstByte << 56) | gB(7);
            }
            throw new CodecException(-1,
                    "Failed to decode variable length integer.");
        }

        public long ReadVarInt()
        {
            return ReadVarIntReportingLength(null);
        }

        /// <summary>
        /// Reads the size and then the value, and throws when the value's actual encoded size
        /// differs, mirroring WriteLengthPrefixedVarInt.
        /// </summary>
        public long ReadLengthPrefixedVarInt()
        {
            int expectedLength = (int)ReadVarInt();
            int[] actualLength = new int[1];
            long value = ReadVarIntReportingLength(actualLength);
            if (expectedLength != actualLength[0])
            {
                throw new CodecException(-1,
                        "Failed to decode length and variable length integer.");
            }
            return value;
        }

        /// <summary>
        /// realLength is written as a plain varint and length as a length-prefixed one.
        /// </summary>
        public void WriteVarIntPair(long realLength, long length)
        {
            WriteVarInt(realLength);
            WriteLengthPrefixedVarInt(length);
        }

        /// <summary>
        /// The length goes first as a varint, then the bytes; an empty array writes only the length
        /// 0.
        /// </summary>
        public void WriteByteArrayWithLength(byte[] bytes)
        {
            WriteVarInt(bytes.Length);
            if (bytes.Length > 0)
            {
                base.p(bytes);
            }
        }

        public override void Reset()
        {
            /* clean current writeOffset and readOffset */
            F = 0;
            caj = 0;
        }
    }
    /// <summary>
    /// Base class for frames; a plain QuicFrame stands for an unknown type and encodes and decodes
    /// nothing. Subclasses set FrameType in their constructors, and ParseFrames calls Decode after
    /// it has read the type value.
    /// </summary>
    class QuicFrame
    {
        /// <summary>
        /// Stays -1 until a constructor or CreateFromType sets it.
        /// </summary>
        protected internal int FrameType = -1;

        public int GetFrameType()
        {
            return FrameType;
        }

        /// <summary>
        /// Frames are ack-eliciting unless overridden, as PaddingFrame and AckFrame do.
        /// </summary>
        public virtual Boolean IsAckEliciting()
        {
            return true;
        }

        public virtual void Decode(QuicBuffer buffer)
        {

        }

        public virtual void Encode(QuicBuffer buffer)
        {

        }

        /// <summary>
        /// Encodes the whole frame into a scratch buffer and returns buffer.J(), so each call
        /// repeats the full encoding.
        /// </summary>
        public virtual int GetEncodedLength()
        {
            QuicBuffer buffer = new QuicBuffer();
            Encode(buffer);
            return buffer.J();
        }

        /// <summary>
        /// Maps a frame type value to a new frame object. Some ranges of values share a class
        /// (0x02-0x03, 0x08-0x0F, 0x12-0x13, 0x16-0x17), and any unknown value gets a plain
        /// QuicFrame.
        /// </summary>
        public static QuicFrame CreateFromType(int type)
        {
            QuicFrame frame = null;
            switch (type)
            {
                case 0:
                    frame = new PaddingFrame();
                    break;
                case 1:
                    frame = new PingFrame();
                    break;
                case 0x02:
                case 0x03:
                    frame = new AckFrame();
                    break;
                case 0x04:
                    frame = new ResetStreamFrame();
                    break;
                case 0x05:
                    frame = new StopSendingFrame();
                    break;
                case 0x06:
                    frame = new CryptoFrame();
                    break;
                case 0x07:
                    frame = new NewTokenFrame();
                    break;
                case 0x08:
                case 0x09:
                case 0x0A:
                case 0x0B:
                case 0x0C:
                case 0x0D:
                case 0x0E:
                case 0x0F:
                    frame = new StreamFrame();
                    break;
                case 0x10:
                    frame = new MaxDataFrame();
                    break;
                case 0x11:
                    frame = new BRj();
                    break;
                case 0x12:
                case 0x13:
                    frame = new BRD();
                    break;
                case 0x14:
                    frame = new BRB();
                    break;
                case 0x15:
                    frame = new BRA();
                    break;
                case 0x16:
                case 0x17:
                    frame = new BRR();
                    break;
                case 0x18:
                    frame = new BRL();
                    break;
                case 0x19:
                    frame = new BRt();
                    break;
                case 0x1A:
                    frame = new BRV();
                    break;
                case 0x1B:
                    frame = new BRu();
                    break;
                case 0x1D:
                    frame = new BRK(0x1D);
                    break;
                case 0x1C:
                    frame = new BRK(0x1C);
                    break;
                case 0x1E:
                    frame = new BRP();
                    break;
                default:
                    frame = new QuicFrame();
                    break;
            }
            // Overwrites the constructor's type with the received one, keeping the low bits that
            // StreamFrame reads as its offset, length and fin flags.
            frame.FrameType = type;

            return frame;
        }

        /// <summary>
        /// Splits a payload into frames while buffer.L() is positive: each frame's type comes from
        /// buffer.o(), and that frame then decodes its own body. An unknown type yields a plain
        /// QuicFrame whose Decode reads nothing, so the next byte is taken as another type.
        /// </summary>
        public static CertificateList ParseFrames(byte[] bytes)
        {
            CertificateList frames = new CertificateList();

            QuicBuffer buffer = new QuicBuffer(bytes);
            while (buffer.L() > 0)
            {
                QuicFrame frame = CreateFromType(buffer.o());
                frame.Decode(buffer);
                frames.Add(frame);
            }

            return frames;
        }
    }
    /// <summary>
    /// A run of zero bytes; not ack-eliciting.
    /// </summary>
    sealed class PaddingFrame : QuicFrame
    {
        public int PaddingLength;

        public PaddingFrame()
        {
            PaddingLength = 1; FrameType = 0;
        }

        public PaddingFrame(int length)
        {
            PaddingLength = length; FrameType = 0;
        }

        public override Boolean IsAckEliciting()
        {
            return false;
        }

        /// <summary>
        /// Counts consecutive zero bytes from buffer.T() up to the first non-zero byte or
        /// buffer.J(), then passes the stop position to buffer.K.
        /// </summary>
        public override void Decode(QuicBuffer buffer)
        {
            int start = buffer.T();
            int position = start;
            for (; position < buffer.J(); position++)
            {
                if (buffer.y(position) != 0)
                {
                    break;
                }
            }

            buffer.K(position);
            PaddingLength = position - start;
        }

        /// <summary>
        /// Writes PaddingLength zero bytes and no separate type byte, since the type value 0 is
        /// itself a zero byte.
        /// </summary>
        public override void Encode(QuicBuffer buffer)
        {
            byte[] bytes = new byte[PaddingLength];
            for (int index = 0; index < bytes.Length; index++)
            {
                bytes[index] = 0;
            }
            buffer.p(bytes);
        }

        public override String ToString()
        {
            return "PADDING: (" + PaddingLength + ")";
        }
    }
    /// <summary>
    /// Frame with no body; ack-eliciting by default.
    /// </summary>
    sealed class PingFrame : QuicFrame
    {
        public PingFrame()
        {
            FrameType = 1;
        }

        public override void Encode(QuicBuffer buffer)
        {
            buffer.gA(1);
        }

        public override String ToString()
        {
            return "PING:";
        }
    }
    /// <summary>
    /// ACK whose ranges are stored flat as [smallest, largest] pairs, highest range first and each
    /// later pair lower; AckDelay holds the encoded delay. Not ack-eliciting.
    /// </summary>
    sealed class AckFrame : QuicFrame
    {
        public int AckDelay;
        public long[] AckRanges;

        public AckFrame()
        {
            FrameType = 2;
        }

        public override Boolean IsAckEliciting()
        {
            return false;
        }

        /// <summary>
        /// Reads the largest acknowledged number, the delay, the range count and the first range
        /// length, then turns each gap and length into absolute pairs. Example: largest 20 with
        /// first range 2 gives [18,20]; gap 1 and length 3 then give largest 18 - 1 - 2 = 15 and
        /// smallest 12, so [12,15], leaving 16 and 17 unacknowledged.
        /// </summary>
        public override void Decode(QuicBuffer buffer)
        {
            long largest = buffer.ReadVarInt();
            AckDelay = (int)buffer.ReadVarInt();

            long rangeCountValue = buffer.ReadVarInt();
            // Each further range needs two varints of at least one byte each, so a count above
            // buffer.L() / 2 is rejected before the array is sized from it.
            if (rangeCountValue < 0 || rangeCountValue > buffer.L() / 2)
            {
                throw new CodecException(-1,
                        "Failed to decode ACK range count: " + rangeCountValue);
            }
            int rangeCount = (int)rangeCountValue;
            int firstRange = (int)buffer.ReadVarInt();

            AckRanges = new long[2 + rangeCount * 2];
            long smallest = largest - firstRange;
            AckRanges[0] = smallest;
            AckRanges[1] = largest;

            for (int index = 1; index <= rangeCount; index++)
            {
                int gap = (int)buffer.ReadVarInt();
                int rangeLength = (int)buffer.ReadVarInt();

                // The gap is the number of missing packets minus one, hence the extra 2 below the
                // previous smallest.
                largest = smallest - gap - 2;
                smallest = largest - rangeLength;
                AckRanges[index * 2] = smallest;
                AckRanges[index * 2 + 1] = largest;
            }
        }

        /// <summary>
        /// Inverse of Decode, always written with type 2: largest, delay, count of further ranges
        /// and first range length, then a gap and length for each lower pair. Example:
        /// [18,20,12,15] writes 20, the delay, 1 and 2, then gap 18 - 15 - 2 = 1 and length 3.
        /// </summary>
        public override void Encode(QuicBuffer buffer)
        {
            buffer.gA(2);
            buffer.WriteVarInt(AckRanges[1]);
            buffer.WriteVarInt(AckDelay);
            buffer.WriteVarInt(AckRanges.Length / 2 - 1);
            buffer.WriteVarInt((int)(AckRanges[1] - AckRanges[0]));

            for (int index = 2; index < AckRanges.Length; index += 2)
            {
                long gap = AckRanges[index - 2] - AckRanges[index + 1] - 2;
                long rangeLength = AckRanges[index + 1] - AckRanges[index];

                buffer.WriteVarInt(gap);
                buffer.WriteVarInt(rangeLength);
            }
        }

        public override String ToString()
        {
            String ranges = "";
            if (AckRanges.Length != 0)
            {
                for (int index = 0; index < AckRanges.Length; index += 2)
                {
                    ranges += "[" + AckRanges[index] + "," + AckRanges[index + 1] + "] ";
                }
            }
            return "ACK: (AckDelay: " + AckDelay + ", " +
                    "AckRangeCount:" + AckRanges.Length / 2 + ", " +
                    "AckRanges:" + ranges + ")";
        }

        /// <summary>
        /// Returns how many leading pairs can be encoded before the estimated frame size reaches
        /// 1200 bytes; the first pair always counts. The estimate is one type byte, the varints for
        /// largest, delay and first range length, and 8 bytes for the range count, whose value is
        /// not yet known, plus a gap and length varint per further pair. Example: [8,9,4,5,1,2]
        /// with delay 3125 gives 1+1+2+8+1 = 13, then 15 and 17, so all 3 fit.
        /// </summary>
        public static int CountFittingRanges(long[] ackRanges, long ackDelay)
        {
            int length = 1 +
                    QuicBuffer.GetVarIntLength(ackRanges[1]) +
                    QuicBuffer.GetVarIntLength(ackDelay) +
                    8 +
                    QuicBuffer.GetVarIntLength((int)(ackRanges[1] - ackRanges[0]));
            int count = 1;

            for (int index = 2; index < ackRanges.Length; index += 2)
            {
                long gap = ackRanges[index - 2] - ackRanges[index + 1] - 2;
                long rangeLength = ackRanges[index + 1] - ackRanges[index];

                length += QuicBuffer.GetVarIntLength(gap);
                length += QuicBuffer.GetVarIntLength(rangeLength);

                if (length >= 1200)
                {
                    break;
                }
                count++;
            }
            return count;
        }

        /// <summary>
        /// Requires at least one pair and reads the high end of the first, highest pair.
        /// </summary>
        public long LargestAcknowledged()
        {
            return AckRanges[1];
        }

        /// <summary>
        /// Scales by 1000 and divides by 2^exponent with integer truncation, and DecodeAckDelay
        /// reverses this, so 1 with exponent 3 encodes to 125 and decodes back to 1.
        /// </summary>
        public static long EncodeAckDelay(long delay, int exponent)
        {
            return delay * 1000L / (1 << exponent);
        }

        public static long DecodeAckDelay(long delay, int exponent)
        {
            return delay * (1 << exponent) / 1000L;
        }

        /// <summary>
        /// Scans the pairs from the highest down and stops with false once the number is above a
        /// pair's high end, because every later pair is lower.
        /// </summary>
        public Boolean ContainsPacketNumber(long packetNumber)
        {
            for (int index = 0; index < AckRanges.Length; index += 2)
            {
                long low = AckRanges[index];
                long high = AckRanges[index + 1];
                if (packetNumber >= low && packetNumber <= high)
                {
                    return true;
                }
                else if (packetNumber > high)
                {
                    return false;
                }
            }
            return false;
        }
    }
    /// <summary>
    /// Body is three varints: the stream ID, the application error code and the final size.
    /// </summary>
    sealed class ResetStreamFrame : QuicFrame
    {
        public long StreamId;
        public long ApplicationErrorCode;
        public long FinalSize;

        public ResetStreamFrame()
        {
            FrameType = 4;
        }

        public ResetStreamFrame(long streamId, long applicationErrorCode, long finalSize)
        {
            FrameType = 4;
            StreamId = streamId;
            ApplicationErrorCode = applicationErrorCode;
            FinalSize = finalSize;
        }

        public override void Decode(QuicBuffer buffer)
        {
            StreamId = buffer.ReadVarInt();
            ApplicationErrorCode = buffer.ReadVarInt();
            FinalSize = buffer.ReadVarInt();
        }

        public override void Encode(QuicBuffer buffer)
        {
            buffer.gA(4);
            buffer.WriteVarInt(StreamId);
            buffer.WriteVarInt(ApplicationErrorCode);
            buffer.WriteVarInt(FinalSize);
        }

        public override String ToString()
        {
            return "RESET_STREAM: (StreamId: " + StreamId + ", " +
                    "AppErrorCode: " + ApplicationErrorCode + ", " +
                    "FinalSize: " + FinalSize + ")";
        }
    }
    /// <summary>
    /// Body is two varints: the stream ID and the application error code.
    /// </summary>
    sealed class StopSendingFrame : QuicFrame
    {
        public long StreamId;
        public long ApplicationErrorCode;

        public StopSendingFrame()
        {
            FrameType = 5;
        }

        public StopSendingFrame(long streamId, long applicationErrorCode)
        {
            FrameType = 5;
            StreamId = streamId;
            ApplicationErrorCode = applicationErrorCode;
        }

        public override void Decode(QuicBuffer buffer)
        {
            StreamId = buffer.ReadVarInt();
            ApplicationErrorCode = buffer.ReadVarInt();
        }

        public override void Encode(QuicBuffer buffer)
        {
            buffer.gA(5);
            buffer.WriteVarInt(StreamId);
            buffer.WriteVarInt(ApplicationErrorCode);
        }

        public override String ToString()
        {
            return "STOP_SENDING: (StreamId: " + StreamId + ", " +
                    "AppErrorCode: " + ApplicationErrorCode + ")";
        }
    }
    /// <summary>
    /// Body is the offset varint, then a length varint followed by that many bytes of data.
    /// </summary>
    sealed class CryptoFrame : QuicFrame
    {
        public long Offset;
        public byte[] Data;

        public CryptoFrame()
        {
            FrameType = 6;
        }

        public CryptoFrame(long offset, byte[] data)
        {
            FrameType = 6;
            Offset = offset;
            Data = data;
        }

        public override void Decode(QuicBuffer buffer)
        {
            Offset = buffer.ReadVarInt();
            long length = buffer.ReadVarInt();
            Data = buffer.gl((int)length);
        }

        public override void Encode(QuicBuffer buffer)
        {
            buffer.gA(6);
            buffer.WriteVarInt(Offset);
            buffer.WriteByteArrayWithLength(Data);
        }

        public override String ToString()
        {
            return "CRYPTO: (Offset: " + Offset + ", " +
                    "Length: " + Data.Length + ")";
        }
    }
    /// <summary>
    /// Body is the token as a length-prefixed byte string; ToString prints all of it as hex.
    /// </summary>
    sealed class NewTokenFrame : QuicFrame
    {
        public byte[] token;

        public NewTokenFrame()
        {
            FrameType = 7;
        }

        public override void Decode(QuicBuffer buffer)
        {
            int length = (int)buffer.ReadVarInt();
            token = buffer.gl(length);
        }

        public override void Encode(QuicBuffer buffer)
        {
            buffer.gA(7);
            buffer.WriteByteArrayWithLength(token);
        }

        public override String ToString()
        {
            return "NEW_TOKEN: (TokenLen: " + token.Length + ", " +
                    "Token: " + RandomHex.ToHexString(token) + ")";
        }
    }
    /// <summary>
    /// The type value carries flags in its low bits on top of the base 0x08: 0x04 means an offset
    /// is present, 0x02 a length, and 0x01 fin.
    /// </summary>
    sealed class StreamFrame : QuicFrame
    {
        public long StreamId;
        public long Offset;
        public int DataLength;
        public byte[] data;

        public StreamFrame()
        {
            FrameType = 8;
        }

        /// <summary>
        /// A negative offset or dataLength leaves its flag clear and its field out of the encoding.
        /// Example: offset 0, length 100 and fin give 0x08 | 0x04 | 0x02 | 0x01 = 0x0F.
        /// </summary>
        public StreamFrame(long streamId, long offset, int dataLength, byte[] data, Boolean fin)
        {
            StreamId = streamId;
            FrameType = 8;
            if (offset >= 0)
            {
                FrameType |= 4;
            }
            if (dataLength >= 0)
            {
                FrameType |= 2;
            }
            if (fin)
            {
                FrameType |= 1;
            }

            Offset = offset;
            DataLength = dataLength;
            this.data = data;
        }

        public Boolean HasOffset()
        {
            return 0 < (FrameType & 4);
        }

        public Boolean HasLength()
        {
            return 0 < (FrameType & 2);
        }

        public Boolean IsFin()
        {
            return 0 < (FrameType & 1);
        }

        /// <summary>
        /// Changes only bit 0x01 and leaves the offset and length flags as they were.
        /// </summary>
        public void SetFin(Boolean fin)
        {
            if (fin)
            {
                FrameType |= 1;
            }
            else
            {
                FrameType &= ~1;
            }
        }


        /// <summary>
        /// Reads fields according to the flags set by CreateFromType: a missing offset reads as 0
        /// and a missing length as -1, and in that case the data comes from buffer.K() instead of a
        /// counted read.
        /// </summary>
        public override void Decode(QuicBuffer buffer)
        {
            StreamId = buffer.ReadVarInt();
            Offset = HasOffset() ? buffer.ReadVarInt() : 0;
            DataLength = HasLength() ? (int)buffer.ReadVarInt() : -1;
            if (DataLength >= 0)
            {
                data = buffer.gl(DataLength);
            }
            else
            {
                data = buffer.K();
            }
        }

        /// <summary>
        /// Writes the offset and length only when they are non-negative, matching the flags the
        /// constructor derived from the same values.
        /// </summary>
        public override void Encode(QuicBuffer buffer)
        {
            buffer.gA(FrameType);
            buffer.WriteVarInt(StreamId);
            if (Offset >= 0)
            {
                buffer.WriteVarInt(Offset);
            }
            if (DataLength >= 0)
            {
                buffer.WriteVarInt(DataLength);
            }
            buffer.p(data);
        }

        public override String ToString()
        {
            return "STREAM: (StreamID: " + StreamId + (StreamId + Offset >= 0 ? (", Offset: " + (Offset)) : "") + ", " +
                    "Length: " + data.Length + (IsFin() ? ", Finished" : "") + ")";
        }
    }
    /// <summary>
    /// Body is a single varint, MaximumData, under type value 16 (0x10).
    /// </summary>
    sealed class MaxDataFrame : QuicFrame
    {
        public long MaximumData;

        public MaxDataFrame()
        {
            FrameType = 16;
        }

        public MaxDataFrame(long maximumData)
        {
            FrameType = 16;
            MaximumData = maximumData;
        }

        public override void Decode(QuicBuffer buffer)
        {
            MaximumData = buffer.ReadVarInt();
        }

        public override void Encode(QuicBuffer buffer)
        {
            buffer.gA(16);
            buffer.WriteVarInt(MaximumData);
        }

        public override String ToString()
        {
            return "MAX_DATA: (MaxData: " + MaximumData + ")";
        }
    }
}
