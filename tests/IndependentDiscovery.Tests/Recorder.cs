using System;
using System.Collections.Generic;
using System.Threading;
using DiscoveryWCF;
using IXVEVO.IndependentDiscovery;
using Xunit;

// The facade drives one IndyDiscovery singleton and one request queue, and the stand-ins hold fixed ports.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace IndependentDiscovery.Tests
{
    /// <summary>
    /// The caller's callback: keeps each batch of tickets and the completion.
    /// </summary>
    public class Recorder : IDiscoveryObject
    {
        public readonly List<PrinterIdentificationTicketCollection> Batches = new List<PrinterIdentificationTicketCollection>();
        public readonly List<PrinterIdentificationTicket> Tickets = new List<PrinterIdentificationTicket>();
        public DiscoveryResult Result;
        public int TotalCount = -1;
        public int Completions;

        public void NodesResolved(PrinterIdentificationTicketCollection tickets)
        {
            lock (this)
            {
                Batches.Add(tickets);
                Tickets.AddRange(tickets);
                Monitor.PulseAll(this);
            }
        }

        public void DiscoveryCompleted(Guid discoveryId, DiscoveryResult result, int totalCount)
        {
            lock (this)
            {
                Result = result;
                TotalCount = totalCount;
                Completions++;
                Monitor.PulseAll(this);
            }
        }

        /// <summary>
        /// Waits for the completion and for as many tickets as it counts.
        /// </summary>
        public Recorder Wait(int seconds = 120)
        {
            DateTime end = DateTime.Now.AddSeconds(seconds);
            lock (this)
            {
                while (Completions == 0 || Tickets.Count < TotalCount)
                {
                    TimeSpan left = end - DateTime.Now;
                    Assert.True(left > TimeSpan.Zero, "no completion in time");
                    Monitor.Wait(this, left);
                }
            }
            return this;
        }
    }
}
