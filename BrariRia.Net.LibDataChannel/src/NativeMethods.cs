/*
 * Declares the managed entry points into the native datachannel library, one static extern per C
 * function, all using the cdecl convention so that argument passing matches the C API. Native
 * objects such as peer connections, data channels, tracks, WebSockets and WebSocket servers appear
 * here only as Int32 handles: create functions return them, and later calls take them as their
 * first argument until a delete call. Strings going in are marshalled as null-terminated UTF-8,
 * while text coming back is written into caller-supplied byte arrays with an explicit size,
 * leaving decoding to the managed side. Events flow the other way through delegate parameters that
 * native code calls later, so each registered delegate must stay referenced from managed code.
 */
using System;
using System.Runtime.InteropServices;

namespace BrariRia.Net.LibDataChannel
{
    /// <summary>
    /// P/Invoke surface for <c>libdatachannel</c>.
    /// </summary>
    internal static class NativeMethods
    {
        /// <summary>
        /// The bare name lets the .NET runtime probe platform-specific file names, such as
        /// datachannel.dll, libdatachannel.so or libdatachannel.dylib, so one declaration serves
        /// every platform.
        /// </summary>
        private const string Lib = "datachannel";

        #region Global

        /// <summary>
        /// Native code keeps the logger delegate after this call returns, so it must be held in a
        /// managed field; if the garbage collector reclaimed it, a later log line would call
        /// through a dead function pointer. The void return gives no status to check.
        /// </summary>
        [DllImport(Lib, CallingConvention = CallingConvention.Cdecl)]
        internal static extern void rtcInitLogger(RtcLogLevel level, RtcLogCallback cb);

        /// <summary>
        /// Native code keeps only the raw address, so nothing in this call keeps any managed object
        /// alive through the stored pointer.
        /// </summary>
        [DllImport(Lib, CallingConvention = CallingConvention.Cdecl)]
        internal static extern void rtcSetUserPointer(Int32 id, IntPtr ptr);

        /// <summary>
        /// Reads back the IntPtr set for the same id with rtcSetUserPointer.
        /// </summary>
        [DllImport(Lib, CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr rtcGetUserPointer(Int32 id);

        #endregion

        #region Peer connection

        /// <summary>
        /// The configuration struct is passed by reference as a pointer, and the returned Int32 is
        /// what every later peer-connection call takes as pc.
        /// </summary>
        [DllImport(Lib, CallingConvention = CallingConvention.Cdecl)]
        internal static extern Int32 rtcCreatePeerConnection(in RtcConfiguration config);

        /// <summary>
        /// Closing and deleting are separate steps; rtcDeletePeerConnection below releases the
        /// handle, after which the id is no longer meant to be passed.
        /// </summary>
        [DllImport(Lib, CallingConvention = CallingConvention.Cdecl)]
        internal static extern Int32 rtcClosePeerConnection(Int32 pc);

        [DllImport(Lib, CallingConvention = CallingConvention.Cdecl)]
        internal static extern Int32 rtcDeletePeerConnection(Int32 pc);

        /// <summary>
        /// Like every Set...Callback here, the delegate becomes a function pointer that native code
        /// stores and may call later from its own threads, whose count rtcSetThreadPoolSize
        /// controls, so the delegate needs a live managed reference while registered.
        /// </summary>
        [DllImport(Lib, CallingConvention = CallingConvention.Cdecl)]
        internal static extern Int32 rtcSetLocalDescriptionCallback(Int32 pc, RtcDescriptionCallback cb);

        [DllImport(Lib, CallingConvention = CallingConvention.Cdecl)]
        internal static extern Int32 rtcSetLocalCandidateCallback(Int32 pc, RtcCandidateCallback cb);

        [DllImport(Lib, CallingConvention = CallingConvention.Cdecl)]
        internal static extern Int32 rtcSetStateChangeCallback(Int32 pc, RtcStateChangeCallback cb);

        [DllImport(Lib, CallingConvention = CallingConvention.Cdecl)]
        internal static extern Int32 rtcSetIceStateChangeCallback(Int32 pc, RtcIceStateChangeCallback cb);

        [DllImport(Lib, CallingConvention = CallingConvention.Cdecl)]
        internal static extern Int32 rtcSetGatheringStateChangeCallback(Int32 pc, RtcGatheringStateCallback cb);

        [DllImport(Lib, CallingConvention = CallingConvention.Cdecl)]
        internal static extern Int32 rtcSetSignalingStateChangeCallback(Int32 pc, RtcSignalingStateCallback cb);

        /// <summary>
        /// The type string is copied into a temporary null-terminated UTF-8 buffer that exists only
        /// for the duration of the call.
        /// </summary>
        [DllImport(Lib, CallingConvention = CallingConvention.Cdecl)]
        internal static extern Int32 rtcSetLocalDescription(Int32 pc, [MarshalAs(UnmanagedType.LPUTF8Str)] String type);

        /// <summary>
        /// Both parameters are String, so swapping sdp and type still compiles; the order sdp then
        /// type has to be kept by hand.
        /// </summary>
        [DllImport(Lib, CallingConvention = CallingConvention.Cdecl)]
        internal static extern Int32 rtcSetRemoteDescription(
            Int32 pc,
            [MarshalAs(UnmanagedType.LPUTF8Str)] String sdp,
            [MarshalAs(UnmanagedType.LPUTF8Str)] String type);

        /// <summary>
        /// Same caution as above: candidate comes before mid, and the compiler cannot catch a swap.
        /// </summary>
        [DllImport(Lib, CallingConvention = CallingConvention.Cdecl)]
        internal static extern Int32 rtcAddRemoteCandidate(
            Int32 pc,
            [MarshalAs(UnmanagedType.LPUTF8Str)] String cand,
            [MarshalAs(UnmanagedType.LPUTF8Str)] String mid);

        /// <summary>
        /// Buffer getter pattern used throughout: byte is blittable, so the array is pinned rather
        /// than copied and native writes are visible after the call. size tells native code how
        /// many bytes it may write and must not exceed buffer.Length, since the marshaller does not
        /// compare them; for a 4096-byte array pass 4096 and decode the UTF-8 result on the managed
        /// side.
        /// </summary>
        [DllImport(Lib, CallingConvention = CallingConvention.Cdecl)]
        internal static extern Int32 rtcGetLocalDescription(Int32 pc, byte[] buffer, Int32 size);

        [DllImport(Lib, CallingConvention = CallingConvention.Cdecl)]
        internal static extern Int32 rtcGetRemoteDescription(Int32 pc, byte[] buffer, Int32 size);

        /// <summary>
        /// Description types come back through the same pinned-buffer pattern as the descriptions
        /// themselves.
        /// </summary>
        [DllImport(Lib, CallingConvention = CallingConvention.Cdecl)]
        internal static extern Int32 rtcGetLocalDescriptionType(Int32 pc, byte[] buffer, Int32 size);

        [DllImport(Lib, CallingConvention = CallingConvention.Cdecl)]
        internal static extern Int32 rtcGetRemoteDescriptionType(Int32 pc, byte[] buffer, Int32 size);

        /// <summary>
        /// Offer and answer text are written into the supplied buffer, bounded by size.
        /// </summary>
        [DllImport(Lib, CallingConvention = CallingConvention.Cdecl)]
        internal static extern Int32 rtcCreateOffer(Int32 pc, byte[] buffer, Int32 size);

        [DllImport(Lib, CallingConvention = CallingConvention.Cdecl)]
        internal static extern Int32 rtcCreateAnswer(Int32 pc, byte[] buffer, Int32 size);

        /// <summary>
        /// Address text uses the same buffer and size pattern.
        /// </summary>
        [DllImport(Lib, CallingConvention = CallingConvention.Cdecl)]
        internal static extern Int32 rtcGetLocalAddress(Int32 pc, byte[] buffer, Int32 size);

        [DllImport(Lib, CallingConvention = CallingConvention.Cdecl)]
        internal static extern Int32 rtcGetRemoteAddress(Int32 pc, byte[] buffer, Int32 size);

        /// <summary>
        /// Two independent buffers are filled in one call, and each size must match its own array,
        /// e.g. 256 for a 256-byte local array even if remote is larger.
        /// </summary>
        [DllImport(Lib, CallingConvention = CallingConvention.Cdecl)]
        internal static extern Int32 rtcGetSelectedCandidatePair(
            Int32 pc,
            byte[] local, Int32 localSize,
            byte[] remote, Int32 remoteSize);

        /// <summary>
        /// I1 makes the marshaller read a one-byte C bool; without it .NET would read a four-byte
        /// Win32 BOOL and could pick up stray upper bytes.
        /// </summary>
        [DllImport(Lib, CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.I1)]
        internal static extern Boolean rtcIsNegotiationNeeded(Int32 pc);

        /// <summary>
        /// Returns a plain Int32 straight from native code with no output buffer.
        /// </summary>
        [DllImport(Lib, CallingConvention = CallingConvention.Cdecl)]
        internal static extern Int32 rtcGetMaxDataChannelStream(Int32 pc);

        [DllImport(Lib, CallingConvention = CallingConvention.Cdecl)]
        internal static extern Int32 rtcGetRemoteMaxMessageSize(Int32 pc);

        #endregion

        #region Data channel

        /// <summary>
        /// In this region id is a data channel handle rather than a peer connection handle; the
        /// callback lifetime rule above applies to each of these delegates.
        /// </summary>
        [DllImport(Lib, CallingConvention = CallingConvention.Cdecl)]
        internal static extern Int32 rtcSetOpenCallback(Int32 id, RtcOpenCallback cb);

        [DllImport(Lib, CallingConvention = CallingConvention.Cdecl)]
        internal static extern Int32 rtcSetClosedCallback(Int32 id, RtcClosedCallback cb);

        [DllImport(Lib, CallingConvention = CallingConvention.Cdecl)]
        internal static extern Int32 rtcSetErrorCallback(Int32 id, RtcErrorCallback cb);

        [DllImport(Lib, CallingConvention = CallingConvention.Cdecl)]
        internal static extern Int32 rtcSetMessageCallback(Int32 id, RtcMessageCallback cb);

        /// <summary>
        /// Native code reads exactly size bytes from the pinned array, so a 1024-byte pooled array
        /// sent with size 100 transmits only its first 100 bytes.
        /// </summary>
        [DllImport(Lib, CallingConvention = CallingConvention.Cdecl)]
        internal static extern Int32 rtcSendMessage(Int32 id, byte[] data, Int32 size);

        /// <summary>
        /// rtcClose and rtcDelete are distinct calls, mirroring the close and delete pair for peer
        /// connections.
        /// </summary>
        [DllImport(Lib, CallingConvention = CallingConvention.Cdecl)]
        internal static extern Int32 rtcClose(Int32 id);

        [DllImport(Lib, CallingConvention = CallingConvention.Cdecl)]
        internal static extern Int32 rtcDelete(Int32 id);

        /// <summary>
        /// Same one-byte bool marshalling as rtcIsNegotiationNeeded.
        /// </summary>
        [DllImport(Lib, CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.I1)]
        internal static extern Boolean rtcIsOpen(Int32 id);

        [DllImport(Lib, CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.I1)]
        internal static extern Boolean rtcIsClosed(Int32 id);

        [DllImport(Lib, CallingConvention = CallingConvention.Cdecl)]
        internal static extern Int32 rtcMaxMessageSize(Int32 id);

        [DllImport(Lib, CallingConvention = CallingConvention.Cdecl)]
        internal static extern Int32 rtcGetBufferedAmount(Int32 id);

        /// <summary>
        /// The threshold is a signed Int32, matching rtcGetBufferedAmount's return type.
        /// </summary>
        [DllImport(Lib, CallingConvention = CallingConvention.Cdecl)]
        internal static extern Int32 rtcSetBufferedAmountLowThreshold(Int32 id, Int32 amount);

        [DllImport(Lib, CallingConvention = CallingConvention.Cdecl)]
        internal static extern Int32 rtcSetBufferedAmountLowCallback(Int32 id, RtcBufferedAmountLowCallback cb);

        [DllImport(Lib, CallingConvention = CallingConvention.Cdecl)]
        internal static extern Int32 rtcGetAvailableAmount(Int32 id);

        [DllImport(Lib, CallingConvention = CallingConvention.Cdecl)]
        internal static extern Int32 rtcSetAvailableCallback(Int32 id, RtcAvailableCallback cb);

        /// <summary>
        /// size is passed by reference: the caller puts the array capacity in and native code may
        /// overwrite it. When one variable is reused in a loop, reset it to the capacity before
        /// each call, otherwise a 2048-byte array could be reported as only as large as the
        /// previous message.
        /// </summary>
        [DllImport(Lib, CallingConvention = CallingConvention.Cdecl)]
        internal static extern Int32 rtcReceiveMessage(Int32 id, byte[] buffer, ref Int32 size);

        #endregion

        #region Peer connection

        [DllImport(Lib, CallingConvention = CallingConvention.Cdecl)]
        internal static extern Int32 rtcSetDataChannelCallback(Int32 pc, RtcDataChannelCallback cb);

        /// <summary>
        /// Creates a channel from a label alone; rtcCreateDataChannelEx below adds an init struct
        /// passed by pointer.
        /// </summary>
        [DllImport(Lib, CallingConvention = CallingConvention.Cdecl)]
        internal static extern Int32 rtcCreateDataChannel(Int32 pc, [MarshalAs(UnmanagedType.LPUTF8Str)] String label);

        [DllImport(Lib, CallingConvention = CallingConvention.Cdecl)]
        internal static extern Int32 rtcCreateDataChannelEx(
            Int32 pc,
            [MarshalAs(UnmanagedType.LPUTF8Str)] String label,
            in RtcDataChannelInit init);

        [DllImport(Lib, CallingConvention = CallingConvention.Cdecl)]
        internal static extern Int32 rtcDeleteDataChannel(Int32 dc);

        [DllImport(Lib, CallingConvention = CallingConvention.Cdecl)]
        internal static extern Int32 rtcGetDataChannelStream(Int32 dc);

        /// <summary>
        /// Label and protocol come back as UTF-8 bytes in the caller's buffer, like the description
        /// getters.
        /// </summary>
        [DllImport(Lib, CallingConvention = CallingConvention.Cdecl)]
        internal static extern Int32 rtcGetDataChannelLabel(Int32 dc, byte[] buffer, Int32 size);

        [DllImport(Lib, CallingConvention = CallingConvention.Cdecl)]
        internal static extern Int32 rtcGetDataChannelProtocol(Int32 dc, byte[] buffer, Int32 size);

        /// <summary>
        /// With out, C# treats reliability as assigned after the call whatever the Int32 result, so
        /// check the result before relying on the struct's fields.
        /// </summary>
        [DllImport(Lib, CallingConvention = CallingConvention.Cdecl)]
        internal static extern Int32 rtcGetDataChannelReliability(Int32 dc, out RtcReliability reliability);

        #endregion

        #region Track

        [DllImport(Lib, CallingConvention = CallingConvention.Cdecl)]
        internal static extern Int32 rtcSetTrackCallback(Int32 pc, RtcTrackCallback cb);

        /// <summary>
        /// The media description is sent as one UTF-8 SDP string; rtcAddTrackEx takes a structured
        /// init instead.
        /// </summary>
        [DllImport(Lib, CallingConvention = CallingConvention.Cdecl)]
        internal static extern Int32 rtcAddTrack(
            Int32 pc,
            [MarshalAs(UnmanagedType.LPUTF8Str)] String mediaDescriptionSdp);

        [DllImport(Lib, CallingConvention = CallingConvention.Cdecl)]
        internal static extern Int32 rtcAddTrackEx(Int32 pc, in RtcTrackInit init);

        [DllImport(Lib, CallingConvention = CallingConvention.Cdecl)]
        internal static extern Int32 rtcDeleteTrack(Int32 tr);

        [DllImport(Lib, CallingConvention = CallingConvention.Cdecl)]
        internal static extern Int32 rtcGetTrackDescription(Int32 tr, byte[] buffer, Int32 size);

        [DllImport(Lib, CallingConvention = CallingConvention.Cdecl)]
        internal static extern Int32 rtcGetTrackMid(Int32 tr, byte[] buffer, Int32 size);

        /// <summary>
        /// Direction is written through an out pointer; the same result check applies as for
        /// reliability.
        /// </summary>
        [DllImport(Lib, CallingConvention = CallingConvention.Cdecl)]
        internal static extern Int32 rtcGetTrackDirection(Int32 tr, out RtcDirection direction);

        [DllImport(Lib, CallingConvention = CallingConvention.Cdecl)]
        internal static extern Int32 rtcRequestKeyframe(Int32 tr);

        /// <summary>
        /// bitrate is UInt32, so negative values cannot be passed without an explicit cast.
        /// </summary>
        [DllImport(Lib, CallingConvention = CallingConvention.Cdecl)]
        internal static extern Int32 rtcRequestBitrate(Int32 tr, UInt32 bitrate);

        /// <summary>
        /// Takes a raw pointer and length instead of byte[], so the caller must keep that memory
        /// valid and fixed for the call; the returned IntPtr is native memory paired with
        /// rtcDeleteOpaqueMessage.
        /// </summary>
        [DllImport(Lib, CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr rtcCreateOpaqueMessage(IntPtr data, Int32 size);

        [DllImport(Lib, CallingConvention = CallingConvention.Cdecl)]
        internal static extern void rtcDeleteOpaqueMessage(IntPtr msg);

        #endregion

        #region Media

        /// <summary>
        /// The interceptor delegate follows the same lifetime rule as every other registered
        /// callback.
        /// </summary>
        [DllImport(Lib, CallingConvention = CallingConvention.Cdecl)]
        internal static extern Int32 rtcSetMediaInterceptorCallback(Int32 id, RtcInterceptorCallback cb);

        /// <summary>
        /// Each codec setter here takes the same RtcPacketizerInit by reference, so one struct
        /// layout serves all of these packetizers.
        /// </summary>
        [DllImport(Lib, CallingConvention = CallingConvention.Cdecl)]
        internal static extern Int32 rtcSetH264Packetizer(Int32 tr, in RtcPacketizerInit init);

        [DllImport(Lib, CallingConvention = CallingConvention.Cdecl)]
        internal static extern Int32 rtcSetH265Packetizer(Int32 tr, in RtcPacketizerInit init);

        [DllImport(Lib, CallingConvention = CallingConvention.Cdecl)]
        internal static extern Int32 rtcSetAV1Packetizer(Int32 tr, in RtcPacketizerInit init);

        [DllImport(Lib, CallingConvention = CallingConvention.Cdecl)]
        internal static extern Int32 rtcSetOpusPacketizer(Int32 tr, in RtcPacketizerInit init);

        [DllImport(Lib, CallingConvention = CallingConvention.Cdecl)]
        internal static extern Int32 rtcSetAACPacketizer(Int32 tr, in RtcPacketizerInit init);

        [DllImport(Lib, CallingConvention = CallingConvention.Cdecl)]
        internal static extern Int32 rtcSetPCMUPacketizer(Int32 tr, in RtcPacketizerInit init);

        [DllImport(Lib, CallingConvention = CallingConvention.Cdecl)]
        internal static extern Int32 rtcSetPCMAPacketizer(Int32 tr, in RtcPacketizerInit init);

        [DllImport(Lib, CallingConvention = CallingConvention.Cdecl)]
        internal static extern Int32 rtcSetG722Packetizer(Int32 tr, in RtcPacketizerInit init);

        /// <summary>
        /// The Chain calls take only a track handle, except where a count or delegate is added.
        /// </summary>
        [DllImport(Lib, CallingConvention = CallingConvention.Cdecl)]
        internal static extern Int32 rtcChainRtcpReceivingSession(Int32 tr);

        [DllImport(Lib, CallingConvention = CallingConvention.Cdecl)]
        internal static extern Int32 rtcChainRtcpSrReporter(Int32 tr);

        /// <summary>
        /// maxStoredPacketsCount is unsigned, matching the C parameter.
        /// </summary>
        [DllImport(Lib, CallingConvention = CallingConvention.Cdecl)]
        internal static extern Int32 rtcChainRtcpNackResponder(Int32 tr, UInt32 maxStoredPacketsCount);

        /// <summary>
        /// PLI and REMB handlers are stored delegates too and must stay referenced.
        /// </summary>
        [DllImport(Lib, CallingConvention = CallingConvention.Cdecl)]
        internal static extern Int32 rtcChainPliHandler(Int32 tr, RtcPliHandlerCallback cb);

        [DllImport(Lib, CallingConvention = CallingConvention.Cdecl)]
        internal static extern Int32 rtcChainRembHandler(Int32 tr, RtcRembHandlerCallback cb);

        /// <summary>
        /// Conversions return their result through out parameters and report status in the Int32;
        /// timestamps are UInt32, so large values wrap rather than go negative.
        /// </summary>
        [DllImport(Lib, CallingConvention = CallingConvention.Cdecl)]
        internal static extern Int32 rtcTransformSecondsToTimestamp(Int32 id, Double seconds, out UInt32 timestamp);

        [DllImport(Lib, CallingConvention = CallingConvention.Cdecl)]
        internal static extern Int32 rtcTransformTimestampToSeconds(Int32 id, UInt32 timestamp, out Double seconds);

        [DllImport(Lib, CallingConvention = CallingConvention.Cdecl)]
        internal static extern Int32 rtcGetCurrentTrackTimestamp(Int32 id, out UInt32 timestamp);

        /// <summary>
        /// Sets the timestamp from a UInt32 value rather than returning one.
        /// </summary>
        [DllImport(Lib, CallingConvention = CallingConvention.Cdecl)]
        internal static extern Int32 rtcSetTrackRtpTimestamp(Int32 id, UInt32 timestamp);

        [DllImport(Lib, CallingConvention = CallingConvention.Cdecl)]
        internal static extern Int32 rtcGetLastTrackSenderReportTimestamp(Int32 id, out UInt32 timestamp);

        [DllImport(Lib, CallingConvention = CallingConvention.Cdecl)]
        internal static extern Int32 rtcSetNeedsToSendRtcpSr(Int32 id);

        #endregion

        #region WebSockets

        /// <summary>
        /// The URL is marshalled as UTF-8; rtcCreateWebSocketEx adds a configuration struct passed
        /// by pointer.
        /// </summary>
        [DllImport(Lib, CallingConvention = CallingConvention.Cdecl)]
        internal static extern Int32 rtcCreateWebSocket([MarshalAs(UnmanagedType.LPUTF8Str)] String url);

        [DllImport(Lib, CallingConvention = CallingConvention.Cdecl)]
        internal static extern Int32 rtcCreateWebSocketEx(
            [MarshalAs(UnmanagedType.LPUTF8Str)] String url,
            in RtcWsConfiguration config);

        [DllImport(Lib, CallingConvention = CallingConvention.Cdecl)]
        internal static extern Int32 rtcDeleteWebSocket(Int32 ws);

        [DllImport(Lib, CallingConvention = CallingConvention.Cdecl)]
        internal static extern Int32 rtcGetWebSocketRemoteAddress(Int32 ws, byte[] buffer, Int32 size);

        [DllImport(Lib, CallingConvention = CallingConvention.Cdecl)]
        internal static extern Int32 rtcGetWebSocketPath(Int32 ws, byte[] buffer, Int32 size);

        /// <summary>
        /// The server configuration goes by pointer, and the client delegate is kept by native code
        /// for later connections.
        /// </summary>
        [DllImport(Lib, CallingConvention = CallingConvention.Cdecl)]
        internal static extern Int32 rtcCreateWebSocketServer(
            in RtcWsServerConfiguration config,
            RtcWebSocketClientCallback cb);

        [DllImport(Lib, CallingConvention = CallingConvention.Cdecl)]
        internal static extern Int32 rtcDeleteWebSocketServer(Int32 wsserver);

        /// <summary>
        /// The port is returned directly as an Int32 rather than through a buffer.
        /// </summary>
        [DllImport(Lib, CallingConvention = CallingConvention.Cdecl)]
        internal static extern Int32 rtcGetWebSocketServerPort(Int32 wsserver);

        #endregion

        #region Configuration

        /// <summary>
        /// count is UInt32, so the value crosses as an unsigned int.
        /// </summary>
        [DllImport(Lib, CallingConvention = CallingConvention.Cdecl)]
        internal static extern Int32 rtcSetThreadPoolSize(UInt32 count);

        /// <summary>
        /// SCTP settings are passed by pointer like the other configuration structs.
        /// </summary>
        [DllImport(Lib, CallingConvention = CallingConvention.Cdecl)]
        internal static extern Int32 rtcSetSctpSettings(in RtcSctpSettings settings);

        #endregion

        #region Misc

        /// <summary>
        /// Returns nothing, so there is no status to inspect.
        /// </summary>
        [DllImport(Lib, CallingConvention = CallingConvention.Cdecl)]
        internal static extern void rtcPreload();

        /// <summary>
        /// Also void; no status comes back from cleanup.
        /// </summary>
        [DllImport(Lib, CallingConvention = CallingConvention.Cdecl)]
        internal static extern void rtcCleanup();

        #endregion
    }
}
