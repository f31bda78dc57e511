/*
 * Runs a Connector end to end against the example's RemotePeer in the same process. Each test gets
 * a fresh connector and peer, whose callbacks feed a shared event queue and message collection,
 * and Dispose tears both down. Tests that need a live link use ConnectToRemote, which trades
 * candidates both ways, answers the connector's offer through the remote peer and then waits for
 * channel "api:1" to open. Every wait is bounded by Timeout, so an event that never comes fails
 * the test instead of hanging it. Logging tests give each test its own log4net repository and pass
 * it to Configurator.InitLogger.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using BrariRia.Net.WebRTC.Example;
using log4net;
using log4net.Appender;
using log4net.Config;
using log4net.Core;
using SIPSorcery.Net;
using Xunit;

namespace BrariRia.Net.WebRTC.Tests
{
    /// <summary>
    /// Drives a Connector as a caller does, with the example's RemotePeer as the far end. The
    /// tests stay in one class, so they run one at a time over the static logger.
    /// </summary>
    public class ConnectorTests : IDisposable
    {
        /// <summary>
        /// Milliseconds for every bounded wait in the class, both the SpinUntil polls and the
        /// TryTake calls.
        /// </summary>
        private const int Timeout = 5000;
        private readonly Connector _connector = new Connector();
        private readonly RemotePeer _remote = new RemotePeer();
        /// <summary>
        /// Events are only checked for presence with Contains, never for order, and the queue is
        /// never cleared within a test.
        /// </summary>
        private readonly ConcurrentQueue<string> _events = new ConcurrentQueue<string>();
        /// <summary>
        /// Blocking, so NextMessage can wait for a payload that arrives on another thread.
        /// </summary>
        private readonly BlockingCollection<byte[]> _messages = new BlockingCollection<byte[]>();

        public ConnectorTests()
        {
            // These formats produce the exact texts Saw looks for, such as "connection connected",
            // "sctp Connected" or "open api:1", so changing one means changing the expected
            // strings below.
            _connector.OnConnectionStateChanged = (state) => _events.Enqueue($"connection {state}");
            _connector.OnSctpStateChanged = (state) => _events.Enqueue($"sctp {state}");
            _connector.OnDataChannelStateChanged = (state, label) => _events.Enqueue($"{state} {label}");
            _connector.OnDataChannelMessage = _messages.Add;
        }

        /// <summary>
        /// Runs even after a test has already disconnected; a second Disconnect is expected to
        /// return quietly.
        /// </summary>
        public void Dispose()
        {
            _connector.Disconnect();
            _remote.Pc.Close("test done");
        }

        /// <summary>
        /// Also true for an event that was queued earlier in the same test, because nothing is ever
        /// removed from the queue.
        /// </summary>
        private bool Saw(string e) => SpinWait.SpinUntil(() => _events.Contains(e), Timeout);

        private string NextMessage()
        {
            // Fails the test if nothing arrives within Timeout rather than blocking forever.
            Assert.True(_messages.TryTake(out byte[] message, Timeout));
            return Encoding.UTF8.GetString(message);
        }

        private static ILog NewLog(MemoryAppender appender)
        {
            // A randomly named repository per call keeps each test's appender from seeing events
            // logged by other tests.
            var repository = LogManager.CreateRepository(Guid.NewGuid().ToString());
            BasicConfigurator.Configure(repository, appender);
            return LogManager.GetLogger(repository.Name, "tests");
        }

        /// <summary>
        /// beforeAnswer runs after the offer exists but before the answer is applied, so a test can
        /// probe the have_local_offer window.
        /// </summary>
        private async Task ConnectToRemote(Action beforeAnswer = null)
        {
            // Handlers are wired before Connect, so candidates reported while Connect runs still
            // reach the other side.
            _connector.OnIceCandidate = _remote.AddIceCandidate;
            _remote.OnIceCandidate = (candidate) => _connector.SetIceCandidate(candidate, "0", 0);
            await _connector.Connect(new List<RTCIceServer>());
            beforeAnswer?.Invoke();
            // The remote peer takes the connector's offer text and returns its answer text; the
            // link is usable once "api:1" reports open.
            _connector.SetRemoteDescrpition(await _remote.Answer(_connector.Sdp));
            Assert.True(Saw("open api:1"));
        }

        [Fact]
        public async Task Connect_OffersApplicationSectionAndGathersHostCandidate()
        {
            var candidates = new BlockingCollection<string>();
            _connector.OnIceCandidate = candidates.Add;

            // Only local gathering is exercised here; no remote peer takes part.
            await _connector.Connect(new List<RTCIceServer>());

            Assert.Contains("\r\ns=-\r\n", _connector.Sdp);
            Assert.Contains("m=application 9 UDP/DTLS/SCTP webrtc-datachannel", _connector.Sdp);
            Assert.True(candidates.TryTake(out string candidate, Timeout));
            Assert.Contains("typ host", candidate);
            Assert.True(SpinWait.SpinUntil(() => _connector.IceGatheringState == RTCIceGatheringState.complete, Timeout));
            // With an empty server list, the expected summary is exactly one host candidate and
            // none of the other kinds.
            Assert.Equal("host=1,srflx=0,relay=0,prflx=0", _connector.LocalCandidateSummary);
        }

        [Fact]
        public async Task Connected_MessagesComeBackInOrderAndDiagnosticsMaskAddresses()
        {
            await ConnectToRemote();

            Assert.True(Saw("connection connected"));
            Assert.True(Saw("sctp Connected"));
            Assert.Equal(RTCSignalingState.stable, _connector.SignalState);
            _connector.SendMessage(Encoding.UTF8.GetBytes("one"));
            _connector.SendMessage(Encoding.UTF8.GetBytes("two"));
            Assert.Equal("one", NextMessage());
            Assert.Equal("two", NextMessage());
            // The nominated pair must be described, yet without the loopback address in plain
            // form, and both direct STUN counters must be nonzero.
            Assert.NotEqual("none", _connector.NominatedPairDescription);
            Assert.DoesNotContain("127.0.0.1", _connector.NominatedPairDescription);
            Assert.Matches("^sent-direct=[1-9].*,recv-direct=[1-9]", _connector.StunCounterSummary);
        }

        [Fact]
        public async Task RemoteOpenedChannel_IsReportedAndDeliversMessages()
        {
            await ConnectToRemote();

            // A channel opened from the far side should be reported under its own label and
            // deliver messages like the connector's own channel.
            RTCDataChannel channel = await _remote.Pc.createDataChannel("remote", new RTCDataChannelInit());

            Assert.True(Saw("open remote"));
            channel.send(Encoding.UTF8.GetBytes("from remote"));
            Assert.Equal("from remote", NextMessage());
        }

        [Fact]
        public async Task Disconnect_ClosesChannelAndConnectionAndIsSafeTwice()
        {
            RTCDataChannel remoteEnd = null;
            // Keeps the far end of the connector's channel so the test can check that Disconnect
            // closes it remotely too.
            _remote.Pc.ondatachannel += (channel) => remoteEnd = channel;
            await ConnectToRemote();

            _connector.Disconnect();

            Assert.True(Saw("closed api:1"));
            Assert.True(Saw("connection closed"));
            Assert.True(SpinWait.SpinUntil(() => remoteEnd?.readyState == RTCDataChannelState.closed, Timeout));
            Assert.Equal(RTCPeerConnectionState.closed, _connector.PeerConnectionState);
            Assert.Equal(RTCSignalingState.closed, _connector.SignalState);
            _connector.Disconnect();
        }

        [Fact]
        public async Task Guards_IgnoreCallsBeforeConnectEmptyInputAndSendsBeforeOpen()
        {
            // Before any Connect the getters return fixed defaults, and the three calls below must
            // be ignored without throwing.
            Assert.Equal(RTCPeerConnectionState.closed, _connector.PeerConnectionState);
            Assert.Equal(RTCSignalingState.closed, _connector.SignalState);
            Assert.Equal(RTCDataChannelState.connecting, _connector.SignalDataChannelState);
            Assert.Equal(default(RTCSctpTransportState), _connector.SctpTransportState);
            Assert.Equal(RTCIceGatheringState.@new, _connector.IceGatheringState);
            Assert.Equal(RTCIceConnectionState.@new, _connector.IceConnectionState);
            Assert.Equal("none", _connector.NominatedPairDescription);
            _connector.SendMessage(new byte[] { 1 });
            _connector.SetRemoteDescrpition("v=0");
            _connector.SetIceCandidate("candidate:1 1 udp 1 127.0.0.1 9 typ host", "0", 0);

            await ConnectToRemote(() =>
            {
                // An empty description or candidate must leave signaling at have_local_offer, and
                // "early" is sent before the channel is open.
                _connector.SetRemoteDescrpition("");
                _connector.SetIceCandidate("", "0", 0);
                Assert.Equal(RTCSignalingState.have_local_offer, _connector.SignalState);
                _connector.SendMessage(Encoding.UTF8.GetBytes("early"));
            });

            // "late" must be the first message received, so the earlier "early" send is expected
            // to be dropped.
            _connector.SendMessage(Encoding.UTF8.GetBytes("late"));
            Assert.Equal("late", NextMessage());
        }

        [Fact]
        public async Task UnansweredCandidate_FailsAndConnectorClosesTheConnection()
        {
            // A bound socket that never replies, so connectivity checks sent to its port go
            // unanswered.
            using var silent = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0));
            int port = ((IPEndPoint)silent.Client.LocalEndPoint).Port;
            await _connector.Connect(new List<RTCIceServer>());
            _connector.SetRemoteDescrpition(await _remote.Answer(_connector.Sdp));

            // The only remote candidate points at the silent port, leaving ICE no working pair.
            _connector.SetIceCandidate($"candidate:1 1 udp 2130706431 127.0.0.1 {port} typ host", "0", 0);

            // After the failure the connector is expected to close the connection by itself,
            // giving both events.
            Assert.True(Saw("connection failed"));
            Assert.True(Saw("connection closed"));
            Assert.Equal(RTCPeerConnectionState.closed, _connector.PeerConnectionState);

            // Connecting again on the same connector must start fresh: one new host candidate and
            // all STUN counters back at zero.
            await _connector.Connect(new List<RTCIceServer>());
            Assert.True(SpinWait.SpinUntil(() => _connector.IceGatheringState == RTCIceGatheringState.complete, Timeout));
            Assert.Equal("host=1,srflx=0,relay=0,prflx=0", _connector.LocalCandidateSummary);
            Assert.Equal("sent-direct=0,sent-relay=0,recv-direct=0,recv-relay=0", _connector.StunCounterSummary);
        }

        [Fact]
        public async Task RejectedAnswer_IsLoggedAsErrorAndLeavesTheOfferPending()
        {
            var appender = new MemoryAppender();
            Configurator.InitLogger(NewLog(appender), false, "tag");
            await _connector.Connect(new List<RTCIceServer>());

            // A description holding only version and session lines must be rejected and logged at
            // Error, leaving the offer pending.
            _connector.SetRemoteDescrpition("v=0\r\ns=-\r\n");

            Assert.Equal(RTCSignalingState.have_local_offer, _connector.SignalState);
            Assert.Contains(appender.GetEvents(), (e) => e.Level == Level.Error);
        }

        [Fact]
        public async Task InitLogger_TagsEveryLineAndShowsDebugOnlyWhenEnabled()
        {
            var appender = new MemoryAppender();
            ILog log = NewLog(appender);
            Configurator.InitLogger(log, false, "tag");

            await ConnectToRemote();
            // The zero byte between the two letters is expected to appear as '.' in the debug line
            // checked at the end.
            _connector.SendMessage(new byte[] { 0x41, 0x00, 0x42 });
            NextMessage();

            Assert.NotEmpty(appender.GetEvents());
            Assert.All(appender.GetEvents(), (e) => Assert.StartsWith("[tag] ", e.RenderedMessage));
            // With debug off, no Debug events may appear even across a full connect and message
            // exchange.
            Assert.DoesNotContain(appender.GetEvents(), (e) => e.Level == Level.Debug);

            // Calling InitLogger again on the same log with debug on takes effect for sends made
            // after it.
            Configurator.InitLogger(log, true, "tag");
            _connector.SendMessage(new byte[] { 0x41, 0x00, 0x42 });
            Assert.Contains(appender.GetEvents(), (e) => e.Level == Level.Debug && e.RenderedMessage == "[tag] send msg: A.B");
        }
    }
}
