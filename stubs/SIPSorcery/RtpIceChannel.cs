// Plain stand-in for the SIPSorcery package (not served by the registries here): ICE reduced to
// one host candidate on 127.0.0.1 and connectivity checks in the stand-in's own frames over a real
// UDP socket; no STUN or TURN server is contacted and no media is carried.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;

namespace SIPSorcery.Net
{
    public enum RTCIceCandidateType
    {
        host,
        srflx,
        prflx,
        relay
    }

    public enum RTCIceProtocol
    {
        udp,
        tcp
    }

    public class RTCIceServer
    {
        /// <summary>
        /// A STUN or TURN address such as "stun:host:3478".
        /// </summary>
        public string urls { get; set; }
    }

    public class RTCIceCandidateInit
    {
        public string candidate { get; set; }
        public string sdpMid { get; set; }
        public ushort sdpMLineIndex { get; set; }
    }

    public class RTCIceCandidate
    {
        public string candidate { get; internal set; }
        public string foundation { get; internal set; }
        public RTCIceProtocol protocol { get; internal set; }
        public string address { get; internal set; }
        public ushort port { get; internal set; }
        public RTCIceCandidateType type { get; internal set; }

        /// <summary>
        /// Reads "[candidate:]foundation component protocol priority address port typ type".
        /// </summary>
        internal static RTCIceCandidate Parse(string text)
        {
            string[] fields = (text.StartsWith("candidate:") ? text.Substring(10) : text).Split(' ', StringSplitOptions.RemoveEmptyEntries);
            if (fields.Length < 8)
            {
                throw new FormatException("not an ICE candidate: " + text);
            }
            return new RTCIceCandidate
            {
                candidate = text,
                foundation = fields[0],
                protocol = Enum.Parse<RTCIceProtocol>(fields[2], true),
                address = fields[4],
                port = ushort.Parse(fields[5]),
                type = Enum.Parse<RTCIceCandidateType>(fields[7])
            };
        }
    }

    public class ChecklistEntry
    {
        public RTCIceCandidate LocalCandidate { get; internal set; }
        public RTCIceCandidate RemoteCandidate { get; internal set; }
        public int ChecksSent { get; internal set; }
    }

    /// <summary>
    /// A connectivity check request or its answer, naming the ICE user "remote ufrag:local ufrag"
    /// of the peer that sent the request.
    /// </summary>
    public class STUNMessage
    {
        internal STUNMessage(bool isResponse, string userName)
        {
            IsResponse = isResponse;
            UserName = userName;
        }

        internal bool IsResponse { get; }
        internal string UserName { get; }
    }

    public class RtpIceChannel
    {
        private const byte RequestFrame = (byte)'Q';
        private const byte ResponseFrame = (byte)'P';
        private const int CheckIntervalMs = 100;
        private const int FailAfterMs = 2000;

        private readonly RTCPeerConnection _pc;
        private readonly object _lock = new object();
        private UdpClient _socket;
        private bool _closed;
        private ChecklistEntry _checkEntry;
        private IPEndPoint _remoteEndPoint;

        internal readonly string LocalUfrag = Guid.NewGuid().ToString("N").Substring(0, 8);
        internal readonly string LocalPwd = Guid.NewGuid().ToString("N").Substring(0, 24);
        internal string RemoteUfrag { get; private set; }
        internal RTCIceCandidate LocalCandidate { get; private set; }
        internal RTCIceCandidate RemoteCandidate { get; private set; }

        public ChecklistEntry NominatedEntry { get; private set; }

        public event Action<RTCIceCandidate> OnIceCandidate;
        public event Action<RTCIceCandidate, string> OnIceCandidateError;
        public event Action<STUNMessage, IPEndPoint, bool> OnStunMessageSent;
        public event Action<STUNMessage, IPEndPoint, bool> OnStunMessageReceived;
#pragma warning disable CS0067 // declared for callers; the stand-in carries no media
        public event Action<int, IPEndPoint, byte[]> OnRTPDataReceived;
        public event Action<int, IPEndPoint, byte[]> OnControlDataReceived;
#pragma warning restore CS0067

        internal RtpIceChannel(RTCPeerConnection pc)
        {
            _pc = pc;
        }

        /// <summary>
        /// Binds the socket, raises the one host candidate, and reports each ICE server as not
        /// contacted.
        /// </summary>
        internal void Gather(List<RTCIceServer> iceServers)
        {
            // This stub binds one loopback socket only. SIPSorcery gathers host candidates on the
            // machine's interfaces and asks STUN and TURN servers for server-reflexive and relay
            // candidates.
            var socket = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0));
            int port = ((IPEndPoint)socket.Client.LocalEndPoint).Port;
            string foundation = ((uint)Random.Shared.Next()).ToString();
            uint priority = (126u << 24) | (65535u << 8) | 255u;
            var candidate = new RTCIceCandidate
            {
                candidate = $"candidate:{foundation} 1 udp {priority} 127.0.0.1 {port} typ host",
                foundation = foundation,
                protocol = RTCIceProtocol.udp,
                address = "127.0.0.1",
                port = (ushort)port,
                type = RTCIceCandidateType.host
            };
            lock (_lock)
            {
                if (_closed)
                {
                    socket.Dispose();
                    return;
                }
                _socket = socket;
                LocalCandidate = candidate;
            }
            _ = ReceiveLoop(socket);
            OnIceCandidate?.Invoke(candidate);

            foreach (var server in iceServers ?? new List<RTCIceServer>())
            {
                string hostPort = server.urls.Substring(server.urls.IndexOf(':') + 1).Split('?')[0];
                int colon = hostPort.LastIndexOf(':');
                var unreached = new RTCIceCandidate
                {
                    address = colon < 0 ? hostPort : hostPort.Substring(0, colon),
                    port = colon < 0 ? (ushort)3478 : ushort.Parse(hostPort.Substring(colon + 1))
                };
                // Here every configured ICE server produces an error. SIPSorcery contacts these
                // servers instead.
                OnIceCandidateError?.Invoke(unreached, $"{server.urls} was not contacted: the stand-in gathers a host candidate on 127.0.0.1 only");
            }
            TryStartChecks();
        }

        internal void SetRemoteCredentials(string ufrag)
        {
            lock (_lock)
            {
                RemoteUfrag = ufrag;
            }
            TryStartChecks();
        }

        /// <summary>
        /// Only the first remote candidate is checked.
        /// </summary>
        internal void AddRemoteCandidate(RTCIceCandidate candidate)
        {
            lock (_lock)
            {
                if (RemoteCandidate == null)
                {
                    // Later remote candidates are ignored. SIPSorcery pairs each remote candidate
                    // in its checklist.
                    RemoteCandidate = candidate;
                    _remoteEndPoint = new IPEndPoint(IPAddress.Parse(candidate.address), candidate.port);
                }
            }
            TryStartChecks();
        }

        /// <summary>
        /// Checks start once the local candidate, the remote credentials and a remote candidate
        /// are all known.
        /// </summary>
        private void TryStartChecks()
        {
            lock (_lock)
            {
                if (_checkEntry != null || _closed || LocalCandidate == null || RemoteUfrag == null || RemoteCandidate == null)
                {
                    return;
                }
                _checkEntry = new ChecklistEntry { LocalCandidate = LocalCandidate, RemoteCandidate = RemoteCandidate };
            }
            _pc.OnChecksStarted();
            _ = Task.Run(RunChecks);
        }

        private async Task RunChecks()
        {
            // These checks carry only the user name. SIPSorcery sends STUN binding requests with
            // message integrity keyed by the ice-pwd, whereas this stub's LocalPwd only goes into
            // the SDP.
            var request = new STUNMessage(false, RemoteUfrag + ":" + LocalUfrag);
            var elapsed = Stopwatch.StartNew();
            while (NominatedEntry == null && !_closed)
            {
                if (elapsed.ElapsedMilliseconds >= FailAfterMs)
                {
                    _pc.OnChecksFailed();
                    return;
                }
                _checkEntry.ChecksSent++;
                Send(request, _remoteEndPoint);
                await Task.Delay(CheckIntervalMs);
            }
        }

        private void Send(STUNMessage message, IPEndPoint remote)
        {
            SendFrame(message.IsResponse ? ResponseFrame : RequestFrame, 0, Encoding.UTF8.GetBytes(message.UserName), remote);
            OnStunMessageSent?.Invoke(message, remote, false);
        }

        /// <summary>
        /// A frame is one type byte, the stream id in two bytes (big-endian) and the payload; it
        /// goes to the remote candidate unless another endpoint is given.
        /// </summary>
        internal void SendFrame(byte type, ushort streamId, byte[] payload, IPEndPoint remote = null)
        {
            UdpClient socket;
            lock (_lock)
            {
                socket = _socket;
                remote ??= _remoteEndPoint;
            }
            if (socket == null || remote == null)
            {
                return;
            }
            var frame = new byte[3 + payload.Length];
            frame[0] = type;
            frame[1] = (byte)(streamId >> 8);
            frame[2] = (byte)streamId;
            payload.CopyTo(frame, 3);
            try
            {
                socket.Send(frame, frame.Length, remote);
            }
            catch (ObjectDisposedException)
            {
                // Closed meanwhile.
            }
        }

        private async Task ReceiveLoop(UdpClient socket)
        {
            while (true)
            {
                UdpReceiveResult received;
                try
                {
                    received = await socket.ReceiveAsync();
                }
                catch (ObjectDisposedException)
                {
                    return;
                }
                catch (SocketException)
                {
                    if (_closed)
                    {
                        return;
                    }
                    continue;
                }

                byte[] buffer = received.Buffer;
                if (buffer.Length < 3)
                {
                    continue;
                }
                ushort streamId = (ushort)((buffer[1] << 8) | buffer[2]);
                byte[] payload = buffer.AsSpan(3).ToArray();
                if (buffer[0] == RequestFrame || buffer[0] == ResponseFrame)
                {
                    OnCheck(new STUNMessage(buffer[0] == ResponseFrame, Encoding.UTF8.GetString(payload)), received.RemoteEndPoint);
                }
                else
                {
                    _pc.OnFrame(buffer[0], streamId, payload);
                }
            }
        }

        /// <summary>
        /// A request is answered only when it names this peer's ufrag; the first answer to this
        /// peer's own checks nominates the pair.
        /// </summary>
        private void OnCheck(STUNMessage message, IPEndPoint remote)
        {
            if (!message.IsResponse)
            {
                if (message.UserName.Split(':')[0] == LocalUfrag)
                {
                    OnStunMessageReceived?.Invoke(message, remote, false);
                    Send(new STUNMessage(true, message.UserName), remote);
                }
                return;
            }
            if (message.UserName != RemoteUfrag + ":" + LocalUfrag)
            {
                return;
            }
            OnStunMessageReceived?.Invoke(message, remote, false);
            lock (_lock)
            {
                if (NominatedEntry != null || _closed)
                {
                    return;
                }
                NominatedEntry = _checkEntry;
            }
            _pc.OnChecksSucceeded();
        }

        /// <summary>
        /// Stops the checks and disposes of the socket.
        /// </summary>
        internal void Close()
        {
            UdpClient socket;
            lock (_lock)
            {
                _closed = true;
                socket = _socket;
                _socket = null;
            }
            socket?.Dispose();
        }
    }
}
