/*
 * Shared run state that one process can read and change from another. As a MarshalByRefObject it
 * is passed by reference over .NET Remoting, so every caller works on one instance through a
 * proxy. ExecutionStatus marks the stage of a run, the Last... values record progress, and the
 * post-processing counters and flags are read and set across that boundary.
 */
using System;

namespace AEPShared
{
    public class IPCData : MarshalByRefObject
    {
        #region Properties

        public ExecutionStates ExecutionStatus { get; set; }
        public long LastReceived { get; set; }
        public long LastProcessedRegularly { get; set; }
        public long LastProcessedSubsequently { get; set; }
        public DateTime LastQuickCheck { get; set; } = DateTime.MinValue;
        public DateTime LastFullCheck { get; set; } = DateTime.MinValue;

        public int PostProcessTotalCount { get; set; }
        public int PostProcessCurrentCount { get; set; }
        public bool CancelPostProcessing { get; set; }
        public bool PostProcessingFinished { get; set; }

        #endregion


        #region enums

        public enum ExecutionStates
        {
            None,
            StartQuickCheck,
            StartFullCheck,
            QuickCheckFinished,
            FullCheckFinished,
            StartProcessor,
            ProcessorFinished,
            StartPostProcessor,
            PostProcessorFinished,
        }
        #endregion

        public override object InitializeLifetimeService()
        {
            var lease = (System.Runtime.Remoting.Lifetime.ILease)base.InitializeLifetimeService();
            // Lease settings may only be changed while the lease is in its Initial state, and the
            // setters throw afterward. Setting all three to 365 days keeps the object from being
            // disconnected when the default remoting lease runs out.
            if (lease.CurrentState == System.Runtime.Remoting.Lifetime.LeaseState.Initial)
            {
                lease.InitialLeaseTime = TimeSpan.FromDays(365);
                lease.SponsorshipTimeout = TimeSpan.FromDays(365);
                lease.RenewOnCallTime = TimeSpan.FromDays(365);
            }
            return lease;
        }
    }

}
