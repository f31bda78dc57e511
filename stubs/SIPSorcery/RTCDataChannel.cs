// Plain stand-in for the SIPSorcery package (not served by the registries here): data channels
// carried in the stand-in's own frames over the peer connection's UDP socket, no SCTP or DTLS.
using System;
using System.Text;

namespace SIPSorcery.Net
{
    public enum RTCDataChannelState
    {
        connecting,
        open,
        closing,
        closed
    }

    public enum DataChannelPayloadProtocols
    {
        WebRTC_Binary
    }

    public enum RTCSctpTransportState
    {
        Connecting,
        Connected,
        Closed
    }

    public class RTCDataChannelInit
    {
        public bool ordered { get; set; }
        public bool negotiated { get; set; }
    }

    /// <summary>
    /// Follows the connection: Connected once ICE connects, Closed when the peer connection closes.
    /// </summary>
    public class RTCSctpTransport
    {
        public RTCSctpTransportState state { get; private set; } = RTCSctpTransportState.Connecting;
        public event Action<RTCSctpTransportState> OnStateChanged;

        internal void SetState(RTCSctpTransportState newState)
        {
            lock (this)
            {
                if (state == newState)
                {
                    return;
                }
                state = newState;
            }
            OnStateChanged?.Invoke(newState);
        }
    }

    public class RTCDataChannel
    {
        internal const byte OpenFrame = (byte)'O';
        internal const byte MessageFrame = (byte)'M';
        internal const byte CloseFrame = (byte)'C';

        private readonly RTCPeerConnection _pc;

        /// <summary>
        /// True for a channel this peer created; a channel the remote side opened is false.
        /// </summary>
        internal readonly bool IsLocal;

        /// <summary>
        /// The stream id that names the channel in every frame, set when it opens.
        /// </summary>
        internal ushort StreamId;

        public string label { get; }
        public RTCDataChannelState readyState { get; private set; } = RTCDataChannelState.connecting;

        public event Action onopen;
        public event Action onclose;
        public event Action<RTCDataChannel, DataChannelPayloadProtocols, byte[]> onmessage;
#pragma warning disable CS0067 // declared for callers; the stand-in reports no channel errors
        public event Action<string> onerror;
#pragma warning restore CS0067

        internal RTCDataChannel(RTCPeerConnection pc, string label, bool isLocal)
        {
            _pc = pc;
            this.label = label;
            IsLocal = isLocal;
        }

        public void send(byte[] data)
        {
            if (readyState != RTCDataChannelState.open)
            {
                throw new InvalidOperationException($"data channel {label} is {readyState}, not open.");
            }
            _pc.SendFrame(MessageFrame, StreamId, data);
        }

        public void close()
        {
            Close(true);
        }

        /// <summary>
        /// Opens a channel still connecting; a local one announces itself to the remote side with
        /// an open frame that holds its label.
        /// </summary>
        internal void Open(ushort streamId)
        {
            lock (this)
            {
                if (readyState != RTCDataChannelState.connecting)
                {
                    return;
                }
                StreamId = streamId;
                readyState = RTCDataChannelState.open;
            }
            if (IsLocal)
            {
                _pc.SendFrame(OpenFrame, streamId, Encoding.UTF8.GetBytes(label));
            }
            onopen?.Invoke();
        }

        internal void Close(bool notifyRemote)
        {
            bool wasOpen;
            lock (this)
            {
                if (readyState == RTCDataChannelState.closed)
                {
                    return;
                }
                wasOpen = readyState == RTCDataChannelState.open;
                readyState = RTCDataChannelState.closed;
            }
            if (wasOpen && notifyRemote)
            {
                _pc.SendFrame(CloseFrame, StreamId, Array.Empty<byte>());
            }
            onclose?.Invoke();
        }

        internal void Receive(byte[] data)
        {
            if (readyState == RTCDataChannelState.open)
            {
                onmessage?.Invoke(this, DataChannelPayloadProtocols.WebRTC_Binary, data);
            }
        }
    }
}
