/*
 * Declares the constants, enumerations, sequential structures and Cdecl callback delegates that
 * mirror a native C interface value for value and field for field. Structures keep declaration
 * order, with strings marshalled as UTF-8 pointers and bools as single bytes, and the enums use an
 * Int32 base so each takes the four bytes of a C int. Arrays of strings travel as a raw pointer
 * plus a count that the caller fills. The delegates receive Int32 handles rather than object
 * references, and all but the log callback end with an IntPtr. Renumbering, reordering or resizing
 * anything here changes what the native side reads, and nothing reports it.
 */
using System;
using System.Runtime.InteropServices;

namespace BrariRia.Net.LibDataChannel
{
    #region Constants

    internal static class RtcConstants
    {
        /// <summary>
        /// Every Int32-returning import uses these codes: zero or a positive value such as an id or
        /// length means success, negatives are errors.
        /// </summary>
        public const Int32 Success          =  0;
        /// <summary>
        /// Every error is below Success, so a single result &lt; 0 test covers all four codes,
        /// while results of zero or more can still carry an id or a length.
        /// </summary>
        public const Int32 ErrInvalid       = -1;
        public const Int32 ErrFailure       = -2;
        public const Int32 ErrNotAvail      = -3;
        public const Int32 ErrTooSmall      = -4;

        /// <summary>
        /// 1280 is the smallest IPv6 MTU; the fragment size stays 60 bytes under it to leave room
        /// for packet headers.
        /// </summary>
        public const Int32 DefaultMtu                   = 1280;
        /// <summary>
        /// Worked: 1280 - 60 = 1220. RtcPacketizerInit.maxFragmentSize is a UInt16, so this Int32
        /// constant needs a cast there; 1220 fits well under 65535.
        /// </summary>
        public const Int32 DefaultMaxFragmentSize       = 1220;
        public const Int32 DefaultMaxStoredPacketCount  = 512;
    }

    #endregion

    #region Enumerations

    /// <summary>
    /// These are C int values, not names, that cross the boundary, so a member's number must stay
    /// as it is even if its name changes.
    /// </summary>
    internal enum RtcCertificateType : Int32
    {
        Default = 0,
        Ecdsa   = 1,
        Rsa     = 2
    }

    /// <summary>
    /// Video codecs take 0 through 4.
    /// </summary>
    internal enum RtcCodec : Int32
    {
        H264     = 0,
        Vp8      = 1,
        Vp9      = 2,
        H265     = 3,
        Av1      = 4,
        /// <summary>
        /// Audio codecs start at 128 so the audio and video ranges stay apart.
        /// </summary>
        Opus     = 128,
        Pcmu     = 129,
        Pcma     = 130,
        Aac      = 131,
        G722     = 132
    }

    internal enum RtcDirection : Int32
    {
        Unknown  = 0,
        SendOnly = 1,
        RecvOnly = 2,
        SendRecv = 3,
        Inactive = 4
    }

    /// <summary>
    /// Aggregate WebRTC connection state.
    /// </summary>
    public enum RtcConnectionState : Int32
    {
        /// <summary>
        /// The state argument of RtcStateChangeCallback carries these numbers. C# does not check
        /// enum values, so an undefined number such as 9 still arrives typed as RtcConnectionState.
        /// </summary>
        New         = 0,
        Connecting  = 1,
        Connected   = 2,
        Disconnected = 3,
        Failed      = 4,
        Closed      = 5
    }

    internal enum RtcLogLevel : Int32
    {
        /// <summary>
        /// The levels run from quietest to most detailed, so numeric comparison ranks them: Warning
        /// (3) is more severe than Debug (5).
        /// </summary>
        None    = 0,
        Fatal   = 1,
        Error   = 2,
        Warning = 3,
        Info    = 4,
        Debug   = 5,
        Verbose = 6
    }

    internal enum RtcTransportPolicy : Int32
    {
        /// <summary>
        /// This mirrors the WebRTC iceTransportPolicy: All allows every candidate type, and Relay
        /// limits ICE to relayed candidates.
        /// </summary>
        All   = 0,
        Relay = 1
    }

    internal enum RtcIceState : Int32
    {
        /// <summary>
        /// Do not cast this to RtcConnectionState. Value 4 is Failed in both, but 5 is Disconnected
        /// here and Closed there, and Completed at 3 has no match there.
        /// </summary>
        New          = 0,
        Checking     = 1,
        Connected    = 2,
        Completed    = 3,
        Failed       = 4,
        Disconnected = 5,
        Closed       = 6
    }

    internal enum RtcGatheringState : Int32
    {
        New        = 0,
        InProgress = 1,
        Complete   = 2
    }

    internal enum RtcSignalingState : Int32
    {
        Stable             = 0,
        HaveLocalOffer     = 1,
        HaveRemoteOffer    = 2,
        HaveLocalPranswer  = 3,
        HaveRemotePranswer = 4
    }

    internal enum RtcNalUnitSeparator : Int32
    {
        /// <summary>
        /// Length means each NAL unit is prefixed by its size. The start-sequence members delimit
        /// units with Annex B start codes instead.
        /// </summary>
        Length             = 0,
        LongStartSequence  = 1,
        ShortStartSequence = 2,
        StartSequence      = 3
    }

    internal enum RtcObuPacketization : Int32
    {
        PacketizedObu          = 0,
        PacketizedTemporalUnit = 1
    }

    #endregion

    #region Structures

    /// <summary>
    /// ICE server and peer-connection options.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    internal struct RtcConfiguration
    {
        /// <summary>
        /// Points to native memory holding iceServersCount UTF-8 string pointers; the caller owns
        /// that memory and must keep it valid through rtcCreatePeerConnection.
        /// </summary>
        public IntPtr iceServers;

        /// <summary>
        /// This count and the iceServers pointer together describe one array, and the count is the
        /// only length the native side gets for it. It must match the number of pointers written
        /// there.
        /// </summary>
        public Int32 iceServersCount;

        /// <summary>
        /// For a call, the marshaller turns the string into a UTF-8 copy in native memory. A null
        /// string becomes a null pointer.
        /// </summary>
        [MarshalAs(UnmanagedType.LPUTF8Str)]
        public String proxyServer;

        [MarshalAs(UnmanagedType.LPUTF8Str)]
        public String bindAddress;

        /// <summary>
        /// The enum field is four bytes, the same as the Int32 fields around it.
        /// </summary>
        public RtcCertificateType certificateType;

        public RtcTransportPolicy iceTransportPolicy;

        /// <summary>
        /// Each bool is marshalled as one byte so the layout matches the native struct field by
        /// field; changing any field order or width misreads every field after it.
        /// </summary>
        [MarshalAs(UnmanagedType.I1)]
        public Boolean enableIceTcp;

        [MarshalAs(UnmanagedType.I1)]
        public Boolean enableIceUdpMux;

        [MarshalAs(UnmanagedType.I1)]
        public Boolean disableAutoNegotiation;

        [MarshalAs(UnmanagedType.I1)]
        public Boolean forceMediaTransport;

        /// <summary>
        /// A port range of 0 to 0 leaves the choice of ports to the library.
        /// </summary>
        public UInt16 portRangeBegin;

        public UInt16 portRangeEnd;

        public Int32 mtu;

        public Int32 maxMessageSize;
    }

    /// <summary>
    /// Reliability parameters for a SCTP data channel.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    internal struct RtcDataChannelInit
    {
        /// <summary>
        /// The struct is embedded inline, not by pointer. Its two one-byte bools, two bytes of
        /// padding and two UInt32 fields take 12 bytes, so on 64-bit protocol starts at offset 16
        /// after alignment.
        /// </summary>
        public RtcReliability reliability;

        [MarshalAs(UnmanagedType.LPUTF8Str)]
        public String protocol;

        [MarshalAs(UnmanagedType.I1)]
        public Boolean negotiated;

        [MarshalAs(UnmanagedType.I1)]
        public Boolean manualStream;

        /// <summary>
        /// Read only when manualStream or negotiated is set.
        /// </summary>
        public UInt16 stream;
    }

    [StructLayout(LayoutKind.Sequential)]
    internal struct RtcReliability
    {
        [MarshalAs(UnmanagedType.I1)]
        public Boolean unordered;

        [MarshalAs(UnmanagedType.I1)]
        public Boolean unreliable;

        public UInt32 maxPacketLifeTime;

        public UInt32 maxRetransmits;
    }

    [StructLayout(LayoutKind.Sequential)]
    internal struct RtcTrackInit
    {
        public RtcDirection direction;

        public RtcCodec codec;

        public Int32 payloadType;

        /// <summary>
        /// This is the 32-bit RTP synchronization source identifier.
        /// </summary>
        public UInt32 ssrc;

        [MarshalAs(UnmanagedType.LPUTF8Str)]
        public String mid;

        [MarshalAs(UnmanagedType.LPUTF8Str)]
        public String name;

        [MarshalAs(UnmanagedType.LPUTF8Str)]
        public String msid;

        [MarshalAs(UnmanagedType.LPUTF8Str)]
        public String trackId;

        [MarshalAs(UnmanagedType.LPUTF8Str)]
        public String profile;
    }

    [StructLayout(LayoutKind.Sequential)]
    internal struct RtcPacketizerInit
    {
        public UInt32 ssrc;

        [MarshalAs(UnmanagedType.LPUTF8Str)]
        public String cname;

        /// <summary>
        /// RTP payload types are 7-bit (0 to 127). This struct holds the value as a Byte, while
        /// RtcTrackInit holds it as an Int32, so each struct must keep its own width.
        /// </summary>
        public Byte payloadType;

        /// <summary>
        /// This is the number of RTP timestamp ticks per second. Worked: at a clock rate of 90000,
        /// a 33 ms frame advances timestamp by 2970.
        /// </summary>
        public UInt32 clockRate;

        /// <summary>
        /// This is the 16-bit RTP sequence number, which wraps from 65535 to 0.
        /// </summary>
        public UInt16 sequenceNumber;

        public UInt32 timestamp;

        public UInt16 maxFragmentSize;

        public RtcNalUnitSeparator nalSeparator;

        public RtcObuPacketization obuPacketization;

        /// <summary>
        /// Sequential layout adds padding after a Byte that comes before a wider field, such as one
        /// byte before playoutDelayMin. The native struct pads the same way only while every width
        /// here matches it.
        /// </summary>
        public Byte playoutDelayId;

        public UInt16 playoutDelayMin;

        public UInt16 playoutDelayMax;

        public Byte colorSpaceId;

        public Byte colorChromaSitingHorz;

        public Byte colorChromaSitingVert;

        public Byte colorRange;

        public Byte colorPrimaries;

        public Byte colorTransfer;

        public Byte colorMatrix;
    }

    [StructLayout(LayoutKind.Sequential)]
    internal struct RtcWsConfiguration
    {
        [MarshalAs(UnmanagedType.I1)]
        public Boolean disableTlsVerification;

        [MarshalAs(UnmanagedType.LPUTF8Str)]
        public String proxyServer;

        /// <summary>
        /// Points to native memory holding protocolsCount UTF-8 string pointers, as iceServers in
        /// RtcConfiguration.
        /// </summary>
        public IntPtr protocols;

        /// <summary>
        /// This count must match the number of pointers at protocols, the same rule as
        /// iceServersCount.
        /// </summary>
        public Int32 protocolsCount;

        /// <summary>
        /// This is in milliseconds, like the other Ms fields in these structures.
        /// </summary>
        public Int32 connectionTimeoutMs;

        public Int32 pingIntervalMs;

        public Int32 maxOutstandingPings;

        public Int32 maxMessageSize;
    }

    [StructLayout(LayoutKind.Sequential)]
    internal struct RtcWsServerConfiguration
    {
        /// <summary>
        /// The UInt16 limits the port to 0 through 65535.
        /// </summary>
        public UInt16 port;

        [MarshalAs(UnmanagedType.I1)]
        public Boolean enableTls;

        [MarshalAs(UnmanagedType.LPUTF8Str)]
        public String certificatePemFile;

        [MarshalAs(UnmanagedType.LPUTF8Str)]
        public String keyPemFile;

        [MarshalAs(UnmanagedType.LPUTF8Str)]
        public String keyPemPass;

        [MarshalAs(UnmanagedType.LPUTF8Str)]
        public String bindAddress;

        public Int32 connectionTimeoutMs;

        public Int32 maxMessageSize;
    }

    [StructLayout(LayoutKind.Sequential)]
    internal struct RtcSctpSettings
    {
        /// <summary>
        /// There are twelve Int32 fields and no narrower ones, so the struct is 48 bytes with no
        /// padding.
        /// </summary>
        public Int32 recvBufferSize;

        public Int32 sendBufferSize;

        public Int32 maxChunksOnQueue;

        public Int32 initialCongestionWindow;

        public Int32 maxBurst;

        public Int32 congestionControlModule;

        public Int32 delayedSackTimeMs;

        public Int32 minRetransmitTimeoutMs;

        public Int32 maxRetransmitTimeoutMs;

        public Int32 initialRetransmitTimeoutMs;

        public Int32 maxRetransmitAttempts;

        public Int32 heartbeatIntervalMs;
    }

    #endregion

    #region Delegates

    /// <summary>
    /// Callback strings arrive as IntPtr to UTF-8 text that is valid only during the call, so it
    /// must be copied before returning.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    internal delegate void RtcDescriptionCallback(
        Int32 pc,
        IntPtr sdp,
        IntPtr type,
        IntPtr ptr);

    /// <summary>
    /// The Cdecl attribute matches the native calling convention. A delegate instance passed to
    /// native code must stay referenced for as long as native code may call it, or the garbage
    /// collector can reclaim it and leave native code calling freed memory.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    internal delegate void RtcCandidateCallback(
        Int32 pc,
        IntPtr cand,
        IntPtr mid,
        IntPtr ptr);

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    internal delegate void RtcDataChannelCallback(
        Int32 pc,
        Int32 dc,
        IntPtr ptr);

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    internal delegate void RtcOpenCallback(Int32 id, IntPtr ptr);

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    internal delegate void RtcClosedCallback(Int32 id, IntPtr ptr);

    /// <summary>
    /// The error text is a UTF-8 pointer. Like the strings in RtcDescriptionCallback, it must be
    /// copied during the call.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    internal delegate void RtcErrorCallback(Int32 id, IntPtr error, IntPtr ptr);

    /// <summary>
    /// The message pointer is valid only during the call; size is the message length in bytes.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    internal delegate void RtcMessageCallback(
        Int32 id,
        IntPtr message,
        Int32 size,
        IntPtr ptr);

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    internal delegate void RtcBufferedAmountLowCallback(Int32 id, IntPtr ptr);

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    internal delegate void RtcAvailableCallback(Int32 id, IntPtr ptr);

    /// <summary>
    /// This is the only delegate with no trailing IntPtr, so a handler cannot tell callers apart
    /// from its arguments.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    internal delegate void RtcLogCallback(RtcLogLevel level, IntPtr message);

    /// <summary>
    /// The state arrives as an Int32 reinterpreted as the enum, with no check on its range.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    internal delegate void RtcStateChangeCallback(Int32 pc, RtcConnectionState state, IntPtr ptr);

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    internal delegate void RtcIceStateChangeCallback(Int32 pc, RtcIceState state, IntPtr ptr);

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    internal delegate void RtcGatheringStateCallback(Int32 pc, RtcGatheringState state, IntPtr ptr);

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    internal delegate void RtcSignalingStateCallback(Int32 pc, RtcSignalingState state, IntPtr ptr);

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    internal delegate void RtcTrackCallback(Int32 pc, Int32 tr, IntPtr ptr);

    /// <summary>
    /// This is the only delegate that returns a value, and the IntPtr it returns goes back across
    /// the boundary to native code.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    internal delegate IntPtr RtcInterceptorCallback(
        Int32 pc,
        IntPtr message,
        Int32 size,
        IntPtr ptr);

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    internal delegate void RtcPliHandlerCallback(Int32 tr, IntPtr ptr);

    /// <summary>
    /// The bitrate is a UInt32, so values reach about 4.29 billion.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    internal delegate void RtcRembHandlerCallback(Int32 tr, UInt32 bitrate, IntPtr ptr);

    /// <summary>
    /// Both arguments are Int32 handles: one for the server and one for the client it passes in.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    internal delegate void RtcWebSocketClientCallback(Int32 wsserver, Int32 ws, IntPtr ptr);

    #endregion
}
