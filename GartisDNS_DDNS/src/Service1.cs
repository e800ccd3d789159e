using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.ServiceProcess;
using GDS.Web;
using System.Timers;

namespace GartisDNS_DDNS
{
    public class Service1 : ServiceBase
    {
        Timer _Timer;
        int _Errors = 0;
        object _Lock = new object();


        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.ServiceName = "GDS GratisDNS DDNS Service";
        }


        private int _Interval = 60000; // 60 seconds
        private int _InitDelay = 2000; // 2 seconds
        private int _MaxErrors = 5;
        private IContainer components;


        public Service1()
        {
            InitializeComponent();
        }

        protected override void OnStart(string[] args)
        {
            _Timer = new Timer(_InitDelay);
            _Timer.Elapsed += new ElapsedEventHandler(_Timer_Elapsed);
            _Timer.Enabled = true;
            _Timer.AutoReset = true;
            _Timer.Start();
            // The handler is called directly so the first check runs at start instead of waiting
            // for the first tick; it then runs on the service start thread.
            _Timer_Elapsed(null, null);
        }
        private void _Timer_Elapsed(Object sender, ElapsedEventArgs e)
        {
            // Passes run one at a time: a pass that outlasts the interval would otherwise run beside
            // the next tick's pass on another thread, sending the same sets twice.
            lock (_Lock)
            {
                int errorsBefore = _Errors;
                try
                {
                    // The timer starts with a 2 second delay; after the first tick the interval is
                    // raised to 60000 ms and stays there.
                    if (_Timer.Interval < _Interval)
                    {
                        _Timer.Interval = _Interval;
                    }

                    List<GDSDDNSValues> ddnsValues = new List<GDSDDNSValues>();
                    string sErrMsg = "";
                    if (cGratisDNSFunctions.LoadSettings(ref ddnsValues, false, ref sErrMsg))
                    {
                        // The index runs 0 to 9, so the loaded list must hold at least ten entries or
                        // the indexer throws, which counts as one error.
                        for (int i = 0; i <= 9; i++)
                        {
                            if (ddnsValues[i].Enabled && ddnsValues[i].IsValid)
                            {
                                TimeSpan tsBeenToolong = DateTime.Now - ddnsValues[i].LastUpdated;
                                // The entry is due when its Interval in minutes has passed since
                                // LastUpdated, e.g. Interval 30 and last update 31 minutes ago.
                                // ServiceImmediateUpdate makes it due only in the pass that OnStart
                                // runs, the one call without a sender; timer ticks follow the Interval.
                                if ((ddnsValues[i].ServiceImmediateUpdate && sender == null) || (tsBeenToolong.TotalMinutes >= ddnsValues[i].Interval))
                                {
                                    cGratisDNSFunctions.UpdateToGratisDNS(i, ref ddnsValues);
                                    if (!cGratisDNSFunctions.SaveLastResponse(i, ddnsValues[i].LastResponse, ref sErrMsg))
                                    {
                                        _Errors++;
                                        EventLog.WriteEntry("Error:" + sErrMsg, EventLogEntryType.Error);
                                    }

                                    if (!cGratisDNSFunctions.SaveUpdateTime(i, DateTime.Now, ref sErrMsg))
                                    {
                                        _Errors++;
                                        EventLog.WriteEntry("Error:" + sErrMsg, EventLogEntryType.Error);
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        _Errors++;
                        EventLog.WriteEntry("Error:" + sErrMsg, EventLogEntryType.Error);
                    }
                }
                catch (Exception ex)
                {
                    _Errors++;
                    EventLog.WriteEntry("Error:" + ex.ToString(), EventLogEntryType.Error);
                }

                // A pass without errors resets the count, so only five errors with no clean pass
                // between them stop the service.
                if (_Errors == errorsBefore)
                {
                    _Errors = 0;
                }

                if (_Errors >= _MaxErrors)
                {
                    _Timer.Stop();
                    _Timer.Enabled = false;
                    EventLog.WriteEntry("Too many errors (" + _Errors.ToString() + " stopping.)", EventLogEntryType.Error);
                    this.Stop();
                }
            }
        }

        protected override void OnStop()
        {
            if (_Timer != null)
            {
                _Timer.Stop();
            }
        }
    }
}
