/*
 * Tests the static tracing in VoipSipClient, which is shared across instances. The constructor
 * clears the trace and turns tracing on, and Dispose turns it off, closes the window and clears
 * again, so each test starts empty. The "SIP" collection keeps these tests from running in
 * parallel with the other SIP tests. Saved writes the trace to a temporary XML file and reads the
 * first table back, and Has filters that table by Type and Title.
 */
using System;
using System.Data;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using TORTATOR.NET.SIP;
using Xunit;

namespace TORTATOR.Tests
{
    [Collection("SIP")]
    public class TracingTests : IDisposable
    {
        public TracingTests()
        {
            VoipSipClient.ClearTraceData();
            VoipSipClient.EnableTracing = true;
        }

        public void Dispose()
        {
            VoipSipClient.EnableTracing = false;
            VoipSipClient.HideTracingUI();
            VoipSipClient.ClearTraceData();
        }

        static DataTable Saved()
        {
            // GetTempFileName creates the file, and the finally block deletes it even when reading
            // fails.
            string file = Path.GetTempFileName();
            try
            {
                VoipSipClient.SaveTraceFile(file);
                DataSet trace = new DataSet();
                trace.ReadXml(file);
                return trace.Tables[0];
            }
            finally
            {
                File.Delete(file);
            }
        }

        static bool Has(DataTable trace, string type, string title)
        {
            return trace.Select("Type = '" + type + "' AND Title = '" + title + "'").Length > 0;
        }

        [Fact]
        public void CallTrafficAndInformationalMessageAreSaved()
        {
            SIPGlobals.AddressOfRecord = "127.0.0.1";
            VoipSipClient alice = new VoipSipClient(15260), bob = new VoipSipClient(15262);
            VoipSipClient.AddInformationalTraceMessage("Tracing test", "calling bob");
            alice.InitiateDialog(new SIPURI("sip:alice@127.0.0.1:15260"), new SIPURI("sip:bob@127.0.0.1:15262"),
                "application/sdp", "v=0\r\no=alice 1 1 IN IP4 127.0.0.1\r\ns=-\r\nc=IN IP4 127.0.0.1\r\nt=0 0\r\nm=audio 40000 RTP/AVP 0\r\n", null);

            DataTable trace = Saved();
            // Bob receives the INVITE on another thread, so the trace is saved again every 100 ms
            // for up to 10 s until the incoming INVITE appears.
            for (DateTime end = DateTime.Now.AddSeconds(10); DateTime.Now < end && !Has(trace, "SIPIncoming", "INVITE"); trace = Saved())
            {
                Thread.Sleep(100);
            }
            Assert.True(Has(trace, "SIPOutgoing", "INVITE"));
            Assert.True(Has(trace, "SIPIncoming", "INVITE"));
            Assert.Contains(trace.Rows.Cast<DataRow>(), r => ((string)r["Description"]).StartsWith("INVITE sip:bob@127.0.0.1:15262 SIP/2.0"));
            // Single requires exactly one row with that title.
            Assert.Equal("calling bob", trace.Select("Title = 'Tracing test'").Single()["Description"]);
        }

        [Fact]
        public void ClearTraceDataEmptiesTheTrace()
        {
            VoipSipClient.AddInformationalTraceMessage("Before clear", "kept until cleared");
            Assert.True(Has(Saved(), "Informational", "Before clear"));

            VoipSipClient.EnableTracing = false;
            VoipSipClient.ClearTraceData();
            Assert.Equal(0, Saved().Rows.Count);
        }

        [Fact]
        public void TracingWindowListsMessagesAndCloses()
        {
            VoipSipClient.AddWarningTraceMessage("Before window", "");
            VoipSipClient.ShowTracingUI();
            // The trace window is found by its caption. Single fails if there is none or more than
            // one.
            Form window = Application.OpenForms.Cast<Form>().Single(f => f.Text == "SIP Trace");
            VoipSipClient.AddErrorTraceMessage("While open", "");

            // The third column holds the title. The list is read through Invoke because the
            // controls belong to the window's thread.
            Func<string[]> titles = () => window.Controls.OfType<ListView>().Single().Items.Cast<ListViewItem>().Select(i => i.SubItems[2].Text).ToArray();
            string[] listed = (string[])window.Invoke(titles);
            Assert.Contains("Before window", listed);
            Assert.Contains("While open", listed);

            VoipSipClient.HideTracingUI();
            // Hiding the window disposes it and removes it from the open forms.
            Assert.True(window.IsDisposed);
            Assert.DoesNotContain(Application.OpenForms.Cast<Form>(), f => f.Text == "SIP Trace");
        }
    }
}
