using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using GartisDNS_DDNS;
using GDS.Web;
using Xunit;

namespace GartisDNS.Tests
{
    public class UpdateTests : IDisposable
    {
        /// <summary>
        /// Field initializers run before the constructor, so the prefix is ready when the gateway
        /// is built from it.
        /// </summary>
        private readonly string _prefix = FreePrefix();
        private readonly DdnsGateway.Gateway _gateway;

        public UpdateTests()
        {
            File.Delete(cGratisDNSFunctions.SettingsFile);
            _gateway = new DdnsGateway.Gateway(_prefix, new[] { "user0:pw0:example.dk" });
            _gateway.Start();
        }

        public void Dispose()
        {
            _gateway.Stop();
            File.Delete(cGratisDNSFunctions.SettingsFile);
        }

        private static string FreePrefix()
        {
            // Port 0 lets the system pick a free port; the listener is stopped at once so that the
            // port is free for the gateway to bind.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint) listener.LocalEndpoint).Port;
            listener.Stop();
            return "http://127.0.0.1:" + port + "/";
        }

        private List<GDSDDNSValues> SetsAtGateway()
        {
            List<GDSDDNSValues> sets = SettingsTests.TenSets();
            sets.ForEach(set => set.URL = _prefix + "ddns.phtml");
            return sets;
        }

        [Fact]
        public void UpdateSendsTheSetAndKeepsTheAnswer()
        {
            List<GDSDDNSValues> sets = SetsAtGateway();
            sets[0].IP = "192.0.2.7";
            // Set 0 has user0, pw0, domain example.dk and host h0.example.dk, which ends in
            // .example.dk, so the gateway accepts it.
            cGratisDNSFunctions.UpdateToGratisDNS(0, ref sets);
            Assert.StartsWith("OK", sets[0].LastResponse);
            Assert.Contains("h0.example.dk", sets[0].LastResponse);
            Assert.Contains("192.0.2.7", sets[0].LastResponse);

            // Without IP the gateway takes the caller's address.
            sets[0].IP = "";
            cGratisDNSFunctions.UpdateToGratisDNS(0, ref sets);
            Assert.Contains("Address: 127.0.0.1", sets[0].LastResponse);
        }

        [Fact]
        public void RefusalBecomesLastResponse()
        {
            List<GDSDDNSValues> sets = SetsAtGateway();
            sets[0].Password = "wrong";
            // The refusal comes back as a normal page, so nothing throws and its text lands in
            // LastResponse.
            cGratisDNSFunctions.UpdateToGratisDNS(0, ref sets);
            Assert.Contains("wrong username or password", sets[0].LastResponse);
        }

        [Fact]
        public void UnreachableGatewayThrows()
        {
            List<GDSDDNSValues> sets = SettingsTests.TenSets();
            // A second free port that nothing listens on, so the connection is refused.
            sets[0].URL = FreePrefix() + "ddns.phtml";
            Assert.Throws<WebException>(() => cGratisDNSFunctions.UpdateToGratisDNS(0, ref sets));
        }

        /// <summary>
        /// OnStop is overridden to count the stops the service makes by itself, while End calls
        /// base.OnStop directly so that the test's own stop isn't counted.
        /// </summary>
        private class StartedService : Service1
        {
            public int StopsOnItsOwn;

            public void Start()
            {
                OnStart(new string[0]);
            }

            // What the timer does at a tick: the handler with the timer as sender.
            public void Tick()
            {
                BindingFlags flags = BindingFlags.Instance | BindingFlags.NonPublic;
                // The names _Timer and _Timer_Elapsed must match private members of Service1; if
                // either is renamed, GetField or GetMethod returns null and the call throws.
                object timer = typeof(Service1).GetField("_Timer", flags).GetValue(this);
                typeof(Service1).GetMethod("_Timer_Elapsed", flags).Invoke(this, new[] { timer, null });
            }

            public void End()
            {
                base.OnStop();
            }

            protected override void OnStop()
            {
                StopsOnItsOwn++;
                base.OnStop();
            }
        }

        [Fact]
        public void ServiceSendsDueSetsAtStart()
        {
            List<GDSDDNSValues> sets = SetsAtGateway();
            // Set 0 is enabled and due, set 1 disabled, set 2 enabled but updated just now, set 3
            // likewise but to be updated when the service starts.
            sets[0].Enabled = true;
            sets[1].Enabled = false;
            sets[2].Enabled = true;
            sets[2].Interval = 576;
            sets[2].LastUpdated = DateTime.Now;
            sets[3].Enabled = true;
            sets[3].Interval = 576;
            sets[3].LastUpdated = DateTime.Now;
            string error = "";
            cGratisDNSFunctions.SaveSettings(sets, ref error);

            DateTime started = DateTime.Now;
            StartedService service = new StartedService();
            service.Start();
            List<GDSDDNSValues> atStart = null;
            // Read between start and tick, to catch set 3's time as the start left it.
            cGratisDNSFunctions.LoadSettings(ref atStart, false, ref error);
            service.Tick();
            service.End();

            List<GDSDDNSValues> loaded = null;
            Assert.True(cGratisDNSFunctions.LoadSettings(ref loaded, false, ref error));
            Assert.StartsWith("OK<br>Host: h0.example.dk", loaded[0].LastResponse);
            Assert.True(loaded[0].LastUpdated >= started);
            // Disabled set 1 keeps its stored answer and time.
            Assert.Equal("answer 1", loaded[1].LastResponse);
            Assert.Equal(sets[1].LastUpdated, loaded[1].LastUpdated);
            // Set 2 was updated just now with an Interval of 576, so it isn't due.
            Assert.Equal("answer 2", loaded[2].LastResponse);
            // Sent at the start, not again at the tick.
            Assert.True(atStart[3].LastUpdated >= started);
            // An unchanged time shows that the tick did not send set 3 again.
            Assert.Equal(atStart[3].LastUpdated, loaded[3].LastUpdated);
        }

        [Fact]
        public void ServiceStopsAfterFiveErrorsWithoutACleanPass()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(cGratisDNSFunctions.SettingsFile));
            // A broken file makes the start and every tick fail until the file is removed.
            File.WriteAllText(cGratisDNSFunctions.SettingsFile, "<not settings");
            StartedService service = new StartedService();
            service.Start();
            service.Tick();
            service.Tick();
            service.Tick();
            // With no file the pass loads the defaults, none enabled: a clean pass after four errors.
            File.Delete(cGratisDNSFunctions.SettingsFile);
            service.Tick();
            File.WriteAllText(cGratisDNSFunctions.SettingsFile, "<not settings");
            service.Tick();
            // The start and three ticks failed, the fourth tick was clean and the fifth failed, so
            // no run of five errors has been reached yet.
            Assert.Equal(0, service.StopsOnItsOwn);

            service.Tick();
            service.Tick();
            service.Tick();
            service.Tick();
            service.End();
            // Ticks six to nine add four errors to the one after the clean pass, making five in a
            // row, and the service has stopped itself exactly once.
            Assert.Equal(1, service.StopsOnItsOwn);
        }
    }
}
