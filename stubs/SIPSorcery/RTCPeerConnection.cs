// Plain stand-in for the SIPSorcery package (not served by the registries here): a peer
// connection between two peers on this machine, with offer/answer SDP, one host candidate,
// connectivity checks and data channels over a UDP socket on 127.0.0.1; no DTLS, SCTP or media.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using SIPSorcery.SIP.App;

namespace SIPSorcery.Net
{
    /// <summary>
    /// SIPSorcery's connection state also has a disconnected value, and so do its ICE states. This
    /// stub has neither, so a peer that stops answering after connecting leaves the state at
    /// connected.
    /// </summary>
    public enum RTCPeerConnectionState
    {
        closed,
        failed,
        @new,
        connecting,
        connected
    }

    public enum RTCSignalingState
    {
        closed,
        stable,
        have_local_offer,
        have_remote_offer
    }

    public enum RTCIceGatheringState
    {
        @new,
        gathering,
        complete
    }

    public enum RTCIceConnectionState
    {
        closed,
        failed,
        @new,
        checking,
        connected
    }

    public enum SetDescriptionResultEnum
    {
        OK,
        Error
    }

    public enum SDPMediaTypesEnum
    {
        audio,
        video,
        application
    }

    public class RTCConfiguration
    {
        public List<RTCIceServer> iceServers { get; set; }
    }

    /// <summary>
    /// Declared for the report events; the stand-in carries no media, so none is ever made.
    /// </summary>
    public class RTCPCompoundPacket
    {
        /// <summary>
        /// This stub always returns an empty string. In SIPSorcery this method describes the
        /// report's contents.
        /// </summary>
        public string GetDebugSummary()
        {
            return string.Empty;
        }
    }

    public class RTCPeerConnection
    {
        private readonly RTCConfiguration _configuration;
        private readonly RtpIceChannel _rtpIceChannel;
        private readonly List<RTCDataChannel> _dataChannels = new List<RTCDataChannel>();
        private readonly object _lock = new object();
        private readonly string _sessionId = ((uint)Random.Shared.Next()).ToString();
        private bool _isOfferer;
        private int _openedStreams;
        private bool _isClosed;

        private RTCPeerConnectionState _connectionState = RTCPeerConnectionState.@new;
        private RTCSignalingState _signalingState = RTCSignalingState.stable;
        private RTCIceGatheringState _iceGatheringState = RTCIceGatheringState.@new;
        private RTCIceConnectionState _iceConnectionState = RTCIceConnectionState.@new;

        public RTCPeerConnectionState connectionState => _connectionState;
        public RTCSignalingState signalingState => _signalingState;
        public RTCIceGatheringState iceGatheringState => _iceGatheringState;
        public RTCIceConnectionState iceConnectionState => _iceConnectionState;
        public RTCSctpTransport sctp { get; } = new RTCSctpTransport();

        public event Action<RTCDataChannel> ondatachannel;
        public event Action<RTCPeerConnectionState> onconnectionstatechange;
        public event Action<RTCIceConnectionState> oniceconnectionstatechange;
        public event Action onsignalingstatechange;
        public event Action<RTCIceGatheringState> onicegatheringstatechange;
#pragma warning disable CS0067 // declared for callers; the stand-in carries no media
        public event Action<IPEndPoint, SDPMediaTypesEnum, RTCPCompoundPacket> OnReceiveReport;
        public event Action<SDPMediaTypesEnum, RTCPCompoundPacket> OnSendReport;
#pragma warning restore CS0067

        public RTCPeerConnection(RTCConfiguration configuration)
        {
            _configuration = configuration;
            _rtpIceChannel = new RtpIceChannel(this);
        }

        public RtpIceChannel GetRtpChannel()
        {
            return _rtpIceChannel;
        }

        /// <summary>
        /// The channel opens once the connection is connected, or right away when it already is.
        /// </summary>
        public Task<RTCDataChannel> createDataChannel(string label, RTCDataChannelInit init = null)
        {
            var channel = new RTCDataChannel(this, label, true);
            bool connected;
            lock (_lock)
            {
                _dataChannels.Add(channel);
                connected = _connectionState == RTCPeerConnectionState.connected;
            }
            if (connected)
            {
                Task.Run(() => channel.Open(NextStreamId()));
            }
            return Task.FromResult(channel);
        }

        public RTCSessionDescriptionInit createOffer(RTCOfferOptions options = null)
        {
            return new RTCSessionDescriptionInit { type = RTCSdpType.offer, sdp = CreateSdp() };
        }

        public RTCSessionDescriptionInit createAnswer()
        {
            if (_signalingState != RTCSignalingState.have_remote_offer)
            {
                throw new InvalidOperationException("createAnswer needs a remote offer.");
            }
            return new RTCSessionDescriptionInit { type = RTCSdpType.answer, sdp = CreateSdp() };
        }

        /// <summary>
        /// This SDP has no a=fingerprint or a=setup lines, which SIPSorcery's offers and answers
        /// carry for DTLS.
        /// </summary>
        private string CreateSdp()
        {
            return $"v=0\r\no=- {_sessionId} 2 IN IP4 127.0.0.1\r\ns=stand-in\r\nt=0 0\r\n" +
                   "m=application 9 UDP/DTLS/SCTP webrtc-datachannel\r\nc=IN IP4 0.0.0.0\r\na=mid:0\r\n" +
                   $"a=ice-ufrag:{_rtpIceChannel.LocalUfrag}\r\na=ice-pwd:{_rtpIceChannel.LocalPwd}\r\n";
        }

        /// <summary>
        /// Gathering runs in the background after the returned task completes.
        /// </summary>
        public Task setLocalDescription(RTCSessionDescriptionInit init)
        {
            _isOfferer = init.type == RTCSdpType.offer;
            SetSignalingState(_isOfferer ? RTCSignalingState.have_local_offer : RTCSignalingState.stable);
            Task.Run(() =>
            {
                if (Change(ref _iceGatheringState, RTCIceGatheringState.gathering))
                {
                    onicegatheringstatechange?.Invoke(RTCIceGatheringState.gathering);
                }
                _rtpIceChannel.Gather(_configuration?.iceServers);
                if (Change(ref _iceGatheringState, RTCIceGatheringState.complete))
                {
                    onicegatheringstatechange?.Invoke(RTCIceGatheringState.complete);
                }
            });
            return Task.CompletedTask;
        }

        /// <summary>
        /// A description without ice-ufrag is refused with Error: nothing changes and nothing is thrown.
        /// </summary>
        public SetDescriptionResultEnum SetRemoteDescription(SdpType type, SDP sdp)
        {
            // Only ice-ufrag is read here. SIPSorcery also takes the DTLS fingerprint and the
            // media sections from the description.
            string ufrag = sdp.GetAttribute("ice-ufrag");
            if (ufrag == null)
            {
                return SetDescriptionResultEnum.Error;
            }
            SetSignalingState(type == SdpType.answer ? RTCSignalingState.stable : RTCSignalingState.have_remote_offer);
            _rtpIceChannel.SetRemoteCredentials(ufrag);
            return SetDescriptionResultEnum.OK;
        }

        public void addIceCandidate(RTCIceCandidateInit candidateInit)
        {
            _rtpIceChannel.AddRemoteCandidate(RTCIceCandidate.Parse(candidateInit.candidate));
        }

        /// <summary>
        /// Closes the open channels, then the connection; a second call does nothing.
        /// </summary>
        public void Close(string reason)
        {
            List<RTCDataChannel> channels;
            lock (_lock)
            {
                if (_isClosed)
                {
                    return;
                }
                _isClosed = true;
                channels = _dataChannels.ToList();
            }
            channels.ForEach(channel => channel.close());
            _rtpIceChannel.Close();
            SetConnectionState(RTCPeerConnectionState.closed);
            SetIceConnectionState(RTCIceConnectionState.closed);
            SetSignalingState(RTCSignalingState.closed);
            sctp.SetState(RTCSctpTransportState.Closed);
        }

        internal void OnChecksStarted()
        {
            if (_isClosed)
            {
                return;
            }
            SetConnectionState(RTCPeerConnectionState.connecting);
            SetIceConnectionState(RTCIceConnectionState.checking);
        }

        internal void OnChecksSucceeded()
        {
            if (_isClosed)
            {
                return;
            }
            SetIceConnectionState(RTCIceConnectionState.connected);
            SetConnectionState(RTCPeerConnectionState.connected);
            // In this stub, SCTP counts as connected as soon as ICE does. In SIPSorcery the
            // association forms only after the DTLS handshake completes.
            sctp.SetState(RTCSctpTransportState.Connected);
            List<RTCDataChannel> channels;
            lock (_lock)
            {
                channels = _dataChannels.Where(channel => channel.IsLocal && channel.readyState == RTCDataChannelState.connecting).ToList();
            }
            channels.ForEach(channel => channel.Open(NextStreamId()));
        }

        internal void OnChecksFailed()
        {
            if (_isClosed)
            {
                return;
            }
            SetIceConnectionState(RTCIceConnectionState.failed);
            SetConnectionState(RTCPeerConnectionState.failed);
        }

        /// <summary>
        /// Even stream ids on the offerer, odd ones on the answerer, so the two never clash.
        /// </summary>
        private ushort NextStreamId()
        {
            lock (_lock)
            {
                return (ushort)(_openedStreams++ * 2 + (_isOfferer ? 0 : 1));
            }
        }

        internal void SendFrame(byte type, ushort streamId, byte[] payload)
        {
            _rtpIceChannel.SendFrame(type, streamId, payload);
        }

        /// <summary>
        /// Data-channel frames from the remote peer, in the order they arrive.
        /// </summary>
        internal void OnFrame(byte type, ushort streamId, byte[] payload)
        {
            RTCDataChannel channel;
            lock (_lock)
            {
                channel = _dataChannels.FirstOrDefault(known => known.StreamId == streamId && known.readyState != RTCDataChannelState.connecting);
                if (type == RTCDataChannel.OpenFrame)
                {
                    if (channel != null)
                    {
                        return;
                    }
                    channel = new RTCDataChannel(this, Encoding.UTF8.GetString(payload), false);
                    _dataChannels.Add(channel);
                }
            }
            if (channel == null)
            {
                return;
            }
            switch (type)
            {
                case RTCDataChannel.OpenFrame:
                    ondatachannel?.Invoke(channel);
                    channel.Open(streamId);
                    break;
                case RTCDataChannel.MessageFrame:
                    channel.Receive(payload);
                    break;
                case RTCDataChannel.CloseFrame:
                    channel.Close(false);
                    break;
            }
        }

        private void SetConnectionState(RTCPeerConnectionState state)
        {
            if (Change(ref _connectionState, state))
            {
                onconnectionstatechange?.Invoke(state);
            }
        }

        private void SetIceConnectionState(RTCIceConnectionState state)
        {
            if (Change(ref _iceConnectionState, state))
            {
                oniceconnectionstatechange?.Invoke(state);
            }
        }

        private void SetSignalingState(RTCSignalingState state)
        {
            if (Change(ref _signalingState, state))
            {
                onsignalingstatechange?.Invoke();
            }
        }

        /// <summary>
        /// Sets a state under the lock and tells whether it changed; the event is raised after the
        /// lock is released, since handlers call back into the peer connection.
        /// </summary>
        private bool Change<T>(ref T field, T value) where T : struct, Enum
        {
            lock (_lock)
            {
                if (field.Equals(value))
                {
                    return false;
                }
                field = value;
                return true;
            }
        }
    }
}
