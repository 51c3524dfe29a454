/*
 * Runs a Windows service that polls the LTFS management service through CMgmtRequester and mounts
 * tape media when they are inserted. OnStart arms a one-shot timer. Each tick refreshes the device
 * map, compares each loaded drive's media state with the state kept from the previous tick, and
 * queues MountMedium on the thread pool when a cartridge newly appears. Ticks, OnStop and
 * OnShutdown share m_isStopped, both device maps and the timer, and take turns through a Monitor
 * lock on this instance. Intervals and timeouts are reread through CMisc.GetRegistryValues, which
 * is given m_roDefValMap with the Parameters key.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Security.Principal;
using System.ServiceProcess;
using System.Threading;
using System.Timers;
using System.Xml.XPath;

using LtfsMgmtLib.Base;
using LtfsMgmtLib.Properties;
using LtfsMgmtLib.Requests;
using LtfsMgmtLib.Requester;

namespace LtfsAtMntSvc
{
    public class CLtfsAutoMountService : ServiceBase, IBase, ILogging
    {
        /// <summary>
        /// Replaceable through the Logger property; HandleException and every trace call go through
        /// whatever logger is set here.
        /// </summary>
        private ILogger m_roLogger = new CLtfsAutoMountServiceLogger();
        /// <summary>
        /// Callers cast these entries to TimeSpan, or to int for the check count. Defaults: a 2 s
        /// start delay, a 2 s check interval, a 30 s refresh timeout, a 10 min mount timeout, and a
        /// full device rescan every 5th tick.
        /// </summary>
        private Dictionary<String, Object> m_roDefValMap = new Dictionary<String, Object> {
            { InternalResources.REGVAL_DelayOnServiceStart, new TimeSpan(0, 0, 2) },
            { InternalResources.REGVAL_MediaInsertionCheckInterval, new TimeSpan(0, 0, 2) },
            { InternalResources.REGVAL_RefreshRequestTimeout, new TimeSpan(0, 0, 30) },
            { InternalResources.REGVAL_MountRequestTimeout, new TimeSpan(0, 10, 0) },
            { InternalResources.REGVAL_CheckDeviceAtMediaInsertionCheckCountOf, 5 },
        };

        /// <summary>
        /// Counts timer ticks that got past the stop check; its value modulo the check count
        /// decides whether a tick does a full device rescan.
        /// </summary>
        private int m_nElapsedCount;
        /// <summary>
        /// Set by OnStop and OnShutdown before they take the lock, so a running tick leaves its
        /// drive loop early and does not rearm the timer.
        /// </summary>
        private bool m_isStopped;
        /// <summary>
        /// One-shot timer with AutoReset false, restarted only by the tick handler itself, so ticks
        /// never overlap.
        /// </summary>
        private System.Timers.Timer m_roTimer; 
        /// <summary>
        /// The current map from the previous tick, used by GetPreviousMediaState as the baseline;
        /// it is null until two ticks have run.
        /// </summary>
        private IDictionary<String, CLtfsDeviceInfo> m_roPrevDeviceMap;
        /// <summary>
        /// Replaced only when RefreshCurrentDeviceMap completes; after a failed refresh it keeps
        /// the last good map.
        /// </summary>
        private IDictionary<String, CLtfsDeviceInfo> m_roCurrDeviceMap;
        private System.ComponentModel.IContainer components;
 
        public CLtfsAutoMountService()
        {
            InitializeComponent();
        }

        //-- ILogging Member

        public ILogger Logger
        {
            get { return m_roLogger; }
            set { m_roLogger = value; }
        }

        //-- = = =
        //-- == ==
        //-- = = =

        public void StartDebug(string[] args)
        {
            Console.WriteLine("Debug mode startup logic...");
            // OnStart also sleeps for the configured start delay here before it arms the timer.
            OnStart(args);
            return;
        }

        public void StopDebug()
        {
            Console.WriteLine("Debug mode cleanup...");
            OnStop();
            return;
        }

        //-- IBase Method

        public virtual void HandleException(Exception roExc, int nSkipStackFrame = 0)
        {
            // Adds one to nSkipStackFrame so the shared handler also skips this wrapper's own
            // frame.
            LtfsMgmtLib.Base.CBase.HandleException(this.Logger, roExc, nSkipStackFrame + 1);
            return;
        }

        //-- = = =
        //-- == ==
        //-- = = =

        protected bool RefreshCurrentDeviceMap(Boolean flgRefreshMediaStateOnly)
        {
            Logger.Trace_EnterFunction("flg={0}", flgRefreshMediaStateOnly);
            Boolean flgResult = false;

            // A new requester is opened for each refresh and is closed in the finally block, even
            // when Open or a wait throws.
            CMgmtRequester roReq = new CMgmtRequester();
            try
            {
                roReq.Open();

                var roGetDevicesReq = new LtfsMgmtLib.Requests.CGetDeviceListRequest();
                // A full device rescan happens only when the caller asks for it; media state is
                // refreshed on every call.
                roGetDevicesReq.RefreshDeviceMap = (flgRefreshMediaStateOnly == false);
                roGetDevicesReq.RefreshMediaState = true;
                roGetDevicesReq.LogLevel = EMessageLevel.DEBUG;
                var roAR = (CMgmtAsyncResult)roReq.PostRequest(roGetDevicesReq, null, null, false);
                CMgmtRequest.EProgress eProgress;
                // The request reports progress in steps, so each step is awaited until DONE.
                // The timeout is reread and applies to each wait, not to the whole request. The
                // default is 30 s.
                do
                {
                    var roTimeout = (TimeSpan)CMisc.GetRegistryValues(m_roDefValMap, InternalResources.REGKEY_LtfsAtMntSvc_Parameters)[InternalResources.REGVAL_RefreshRequestTimeout];
                    // A timeout throws, the catch below logs it, and the method returns false with
                    // m_roCurrDeviceMap left unchanged.
                    if (roAR.AsyncWaitHandle.WaitOne(roTimeout) == false) {  throw new LtfsMgmtLib.Exceptions.CMgmtException(LtfsMgmtRes.Properties.MessageResources.LTFS60227E);  }

                    // Checked on every step, so an error reported midway ends the wait without
                    // waiting for DONE.
                    roAR.RequestState.RequestResult.ThrowIfError();
                    eProgress = roAR.RequestState.RequestResult.Progress;
                }
                while (eProgress != CMgmtRequest.EProgress.DONE);

                // Once the request is DONE, its result is cast back to the request type so that
                // DeviceList can be read.
                roGetDevicesReq = (CGetDeviceListRequest)roAR.RequestState.RequestResult;
                // The map is swapped only at this point, so readers never see a half-built map.
                m_roCurrDeviceMap = CLtfsDeviceInfo.CreateScsiMapFromDeviceList(roGetDevicesReq.DeviceList);
                flgResult = true;
            }
            catch (Exception roExc)
            {
                // Any failure is logged and yields false; the tick handler then skips this tick's
                // mount scan.
                HandleException(roExc);
            }
            finally
            {
                roReq.Close();
            }

            Logger.Trace_ExitFunction("success={0}", flgResult);
            return flgResult;
	}//end method RefreshCurrentDeviceMap

        /// <summary>
        /// Runs on a thread-pool thread; the argument is the drive letter string passed by
        /// On_Timer_Elapsed.
        /// </summary>
        protected void MountMedium(Object roDriveLetter)
        {
            Logger.Trace_EnterFunction("drv={0}", roDriveLetter.ToString());
            String strDriveLetter = (String)roDriveLetter;

            CMgmtRequester roReq = new CMgmtRequester();
            try
            {
                Logger.LogMessage(LtfsMgmtRes.Properties.MessageResources.LTFS60005I, string.Format("Loading medium {0}", strDriveLetter));
                roReq.Open();

                var roLoadReq = new LtfsMgmtLib.Requests.CLoadRequest();
                roLoadReq.DriveLetter = strDriveLetter;
                var roAR = (CMgmtAsyncResult)roReq.PostRequest(roLoadReq, null, null, false);
                CMgmtRequest.EProgress eProgress;
                do
                {
                    // The mount timeout (10 min by default) applies to each progress step, so a
                    // load that reports several steps can take longer in total.
                    var roTimeout = (TimeSpan)CMisc.GetRegistryValues(m_roDefValMap, InternalResources.REGKEY_LtfsAtMntSvc_Parameters)[InternalResources.REGVAL_MountRequestTimeout];
                    if (roAR.AsyncWaitHandle.WaitOne(roTimeout) == false) {  throw new LtfsMgmtLib.Exceptions.CMgmtException(LtfsMgmtRes.Properties.MessageResources.LTFS60227E);  }

                    roAR.RequestState.RequestResult.ThrowIfError();
                    eProgress = roAR.RequestState.RequestResult.Progress;
                }
                while (eProgress != CMgmtRequest.EProgress.DONE);
                Logger.LogMessage(LtfsMgmtRes.Properties.MessageResources.LTFS60005I, string.Format("Loaded medium {0}", strDriveLetter));
            }
            catch (Exception roExc)
            {
                // Errors are logged and not rethrown, because an unhandled exception on a
                // thread-pool thread would end the process.
                HandleException(roExc);
            }
            finally
            {
                roReq.Close();
            }

            Logger.Trace_ExitFunction();
	}//end method MountMedium

        protected override void OnStart(string[] args)
        {
            Logger.Trace_EnterFunction();
            Logger.LogMessage(LtfsMgmtRes.Properties.MessageResources.LTFS60204I, Process.GetCurrentProcess().ProcessName);

            // Read once per start; later changes to the interval are picked up by each tick
            // instead.
            var valMap = CMisc.GetRegistryValues(m_roDefValMap, InternalResources.REGKEY_LtfsAtMntSvc_Parameters);
            TimeSpan delayOnServiceStart = (TimeSpan)valMap[InternalResources.REGVAL_DelayOnServiceStart];
            TimeSpan roMediaInsertionCheckInterval = (TimeSpan)valMap[InternalResources.REGVAL_MediaInsertionCheckInterval];

            // A zero or negative delay skips the sleep.
            if (0 < delayOnServiceStart.TotalSeconds)
            {
                Logger.LogMessage(LtfsMgmtRes.Properties.MessageResources.LTFS60222I, Process.GetCurrentProcess().ProcessName, delayOnServiceStart.ToString());
                // Blocks the start call itself, so the service reports as started only after the
                // delay has passed.
                Thread.Sleep(delayOnServiceStart);
            }

            // Cleared so a start that follows a stop on the same instance lets ticks run and rearm
            // again.
            m_isStopped = false;

            try
            {
                // Drops a timer left over from an earlier start on this instance before it makes a
                // new one.
                if (m_roTimer != null)
                {
                    m_roTimer.Dispose();
                    m_roTimer = null;
                }
                m_roTimer = new System.Timers.Timer();
                m_roTimer.Enabled = false;
                m_roTimer.Elapsed += new System.Timers.ElapsedEventHandler(On_Timer_Elapsed);
                // The TimeSpan is converted to milliseconds, e.g. 2 s becomes 2000. A zero or
                // negative value makes this setter throw; the catch logs it and no tick is ever
                // scheduled.
                m_roTimer.Interval = roMediaInsertionCheckInterval.TotalMilliseconds;
                m_roTimer.AutoReset = false;
                // The first tick fires one interval after this call.
                m_roTimer.Start();

                Logger.LogMessage(LtfsMgmtRes.Properties.MessageResources.LTFS60220I, Process.GetCurrentProcess().ProcessName);
            }
            catch (Exception roExc)
            {
                HandleException(roExc);
            }

            Logger.Trace_ExitFunction();
            return;
        }//end method OnStart

        protected override void OnStop()
        {
            Logger.Trace_EnterFunction();
            Logger.LogMessage(LtfsMgmtRes.Properties.MessageResources.LTFS60205I, Process.GetCurrentProcess().ProcessName);

            // Set before the lock is requested, so a tick that is running exits its loop and skips
            // rearming the timer.
            m_isStopped = true;

            Boolean flgLocked = false;
            try
            {
                // Waits up to 30 s for a running tick to release the lock; on a timeout the
                // exception is logged and teardown still goes ahead.
                flgLocked = Monitor.TryEnter(this, 30000);
                if (flgLocked == false) { throw new System.TimeoutException(); }
            }
            catch (Exception roExc)
            {
                HandleException(roExc);
            }
            finally
            {
                if (flgLocked) { Monitor.Exit(this); }

                // Each tick checks m_isStopped before it touches m_roTimer, so a tick still
                // waiting on the lock never uses the timer after it is nulled here.
                if (m_roTimer != null)
                {
                    m_roTimer.Dispose();
                    m_roTimer = null;
                }
            }

            Logger.LogMessage(LtfsMgmtRes.Properties.MessageResources.LTFS60221I, Process.GetCurrentProcess().ProcessName);
            Logger.Trace_ExitFunction();
            return;
        }//end method: OnStop

        protected override void OnShutdown ()
        {
            Logger.Trace_EnterFunction();
            Logger.LogMessage(LtfsMgmtRes.Properties.MessageResources.LTFS60235I, Process.GetCurrentProcess().ProcessName);

            // Same sequence as OnStop, run at system shutdown with its own log messages.
            m_isStopped = true;

            Boolean flgLocked = false;
            try
            {
                flgLocked = Monitor.TryEnter(this, 30000);
                if (flgLocked == false) { throw new System.TimeoutException(); }
            }
            catch (Exception roExc)
            {
                HandleException(roExc);
            }
            finally
            {
                if (flgLocked) { Monitor.Exit(this); }

                if (m_roTimer != null)
                {
                    m_roTimer.Dispose();
                    m_roTimer = null;
                }
            }

            Logger.LogMessage(LtfsMgmtRes.Properties.MessageResources.LTFS60236I, Process.GetCurrentProcess().ProcessName);
            Logger.Trace_ExitFunction();
            return;
        }//end method OnShutdown

        /// <summary>
        /// Works out which state the current state is compared against. It returns NoCartridge when
        /// the drive was absent or had no letter on the previous tick, when its letter has changed,
        /// or when its AssignCount has grown; otherwise it returns the previous MediaState.
        /// </summary>
        private EMediaState GetPreviousMediaState(String strKey)
        {
            Logger.Trace_EnterFunction("key={0}", strKey);

            CLtfsDeviceInfo roPrvDevInf;
            // A null map, as on the first ticks, counts the same as a missing entry.
            if (m_roPrevDeviceMap == null || m_roPrevDeviceMap.TryGetValue(strKey, out roPrvDevInf) == false)
            {
                roPrvDevInf = null;
            }

            CLtfsDeviceInfo roCurDevInf;
            if (m_roCurrDeviceMap == null || m_roCurrDeviceMap.TryGetValue(strKey, out roCurDevInf) == false)
            {
                roCurDevInf = null;
            }

            int nCurAssignCount = 0;
            // With no current entry, the letter stays empty and the count stays 0, so neither the
            // letter check nor the count check can force NoCartridge.
            String strCurDriveLetter = "";
            if (roCurDevInf != null)
            {
                nCurAssignCount = roCurDevInf.AssignCount;
                strCurDriveLetter = roCurDevInf.DriveLetter;
            }
            Logger.Trace_Debug("CurAssignCount={0},CurDriveLetter={1}", nCurAssignCount, strCurDriveLetter);

            EMediaState eState;
            if (roPrvDevInf == null)
            {
                // A drive first seen on this tick counts as newly inserted, so a Loaded drive gets
                // mounted.
                eState = EMediaState.NoCartridge;
            }
            else
            {
                Logger.Trace_Debug("PrvAssignCount={0},PrvDriveLetter={1}", roPrvDevInf.AssignCount, roPrvDevInf.DriveLetter);
                if (false == roPrvDevInf.IsDriveLetterAssigned)
                {
                    eState = EMediaState.NoCartridge;
                }
                else if (0 < strCurDriveLetter.Length && false == roPrvDevInf.DriveLetter.Equals(strCurDriveLetter))
                {
                    // Example: previous letter "E", current letter "F": the letter was reassigned,
                    // so it is treated as a fresh insertion.
                    eState = EMediaState.NoCartridge;
                }
                else if (roPrvDevInf.AssignCount < nCurAssignCount)
                {
                    // Example: previous AssignCount 3 and current 4 with the same letter: it was
                    // assigned again since the last tick, so the state is NoCartridge and a Loaded
                    // drive is mounted again.
                    eState = EMediaState.NoCartridge;
                }
                else
                {
                    // Unchanged assignment: the real previous state is used, so a drive that stays
                    // Loaded is not mounted again.
                    eState = roPrvDevInf.MediaState;
                }
            }

            Logger.Trace_ExitFunction("state={0}", eState.ToString());
            return eState;
        }//end method GetPreviousMediaState

        private void On_Timer_Elapsed(Object roSender, ElapsedEventArgs roArgs)
        {
            Logger.Trace_EnterFunction();

            Boolean flgLocked = false;
            // Read before the lock is taken; the interval read here is the one the finally block
            // rearms with.
            var valMap = CMisc.GetRegistryValues(m_roDefValMap, InternalResources.REGKEY_LtfsAtMntSvc_Parameters);
            var roRefreshInterval = (TimeSpan)valMap[InternalResources.REGVAL_MediaInsertionCheckInterval];
            // A value of 0 makes the modulo below throw; the tick is logged as failed, but the
            // timer is still rearmed.
            var nMultiple = (int)valMap[InternalResources.REGVAL_CheckDeviceAtMediaInsertionCheckCountOf];
            try
            {
                // Waits up to 15 s for the lock; a timeout is logged, and the finally still rearms
                // the timer unless the service is stopped.
                flgLocked = Monitor.TryEnter(this, 15000);
                if (flgLocked == false) { throw new System.TimeoutException(); }

                if (!m_isStopped)
                {
                    //-- Refresh Device Map...
                    this.m_roPrevDeviceMap = m_roCurrDeviceMap;
                    // Uses the count before it is incremented: with a check count of 5, ticks 0, 5
                    // and 10 do a full rescan and ticks 1 to 4 refresh media state only. The old
                    // current map has already become the previous one, so after a failed refresh
                    // both fields refer to the same map.
                    var flgRefreshMediaStateOnly = ((m_nElapsedCount++ % nMultiple) != 0);
                    if(this.RefreshCurrentDeviceMap(flgRefreshMediaStateOnly) && m_roCurrDeviceMap != null)
                    {
                        foreach (String strKey in m_roCurrDeviceMap.Keys)
                        {
                            // Checked for each drive so a stop request ends the scan quickly.
                            if (m_isStopped) { break; }

                            var roCurDevInf = m_roCurrDeviceMap[strKey];
                            Logger.Trace_Debug("roCurDevInf={0}", roCurDevInf.ToString());
                            // Only drives with an assigned letter and DriveState TAPE_LOADED are
                            // considered.
                            if (roCurDevInf.IsDriveLetterAssigned && roCurDevInf.DriveState == EDriveState.TAPE_LOADED)
                            {
                                EMediaState curMediaState = roCurDevInf.MediaState;
                                // Compares against the adjusted previous state, so a reassigned
                                // letter counts as a new cartridge.
                                EMediaState prvMediaState = GetPreviousMediaState(strKey);
                                // Only state changes are logged, not every tick.
                                if (curMediaState != prvMediaState) { Logger.LogMessage(LtfsMgmtRes.Properties.MessageResources.LTFS60017I, prvMediaState.ToString(), curMediaState.ToString()); }

                                Boolean flgMount = false;
                                // A cleaning cartridge is queued for mounting only on the tick
                                // that first reports it. Loaded is mounted only after
                                // NoCartridge, Ejected or Unknown. Every other state is never
                                // mounted.
                                switch (curMediaState)
                                {
                                    case EMediaState.CleaningCartridge:
                                        flgMount = (prvMediaState != EMediaState.CleaningCartridge);        //-- When LTFS3.0 cleaning tape is inserted, state changes from NoCartridge to CleaningCartridge.
                                        break;

                                    case EMediaState.Loaded:    //-- When LTFS3.0 dataCartridge is inserted, state changes NoCartridge->CleaningCartridge->Loaded or NoCartridge->Unknown->Loaded.
                                        switch (prvMediaState)
                                        {
                                            case EMediaState.NoCartridge:
                                            case EMediaState.Ejected:       //-- RFE 20097:  CR16 - Auto Mount when Drive marked not ready
                                                flgMount = true;
                                                break;

                                            default:
                                                flgMount = (prvMediaState == EMediaState.Unknown);
                                                break;
                                        }//end switch
                                        break;
                                }//end switch

                                if (flgMount)
                                {
                                    // Queued so that a long load does not hold the lock or delay
                                    // later ticks; the mount runs outside the lock.
                                    ThreadPool.QueueUserWorkItem(new WaitCallback(this.MountMedium), roCurDevInf.DriveLetter);
                                }
                            }
                        }//end foreach
                    }//end if
                }//end if
            }
            catch (Exception roExc)
            {
                // Swallowed so the finally block can still rearm the timer and polling continues.
                HandleException(roExc);
            }
            finally
            {
                // The timer is rearmed before the lock is released, so a stop cannot dispose it in
                // between. The interval is reread each tick, so registry changes take effect
                // without a restart.
                if (!m_isStopped)
                {
                    m_roTimer.Interval = roRefreshInterval.TotalMilliseconds;
                    m_roTimer.Start();
                }

                // Released only after the timer is rearmed.
                if (flgLocked) { Monitor.Exit(this); }
            }
            Logger.Trace_ExitFunction();
            return;
        }//end method On_Timer_Elapsed

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                // Releases the designer container created in InitializeComponent.
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
            this.ServiceName = "Service1";
        }
    }//end class: CLtfsAutoMountService
}//end namespace: LtfsAtMntSvc
