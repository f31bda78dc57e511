/*
 * Drives one outgoing WebRTC peer connection over SIPSorcery. Connect builds the peer connection,
 * opens an ordered "api:1" data channel, wires event handlers and produces an offer SDP without
 * candidates, which it exposes through Sdp. A caller sends that offer and each candidate string
 * from OnIceCandidate to the remote side, then passes back the answer through SetRemoteDescrpition
 * and remote candidates through SetIceCandidate. Bytes move out through SendMessage and in through
 * OnDataChannelMessage, and state changes are re-raised through the public Action fields. The
 * stopwatch and counters are reset on each Connect and summarised when ICE gathering completes.
 */
using SIPSorcery.Net;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Net;
using System.Net.NetworkInformation;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using BrariRia.Net.WebRTC.Utils;
using Identity.Net.Security;

namespace BrariRia.Net.WebRTC
{
    public class Connector
    {
        RTCPeerConnection _pc;
        RTCDataChannel _signalDataChannel;
        /// <summary>
        /// These are public delegate fields rather than events, and each is invoked with ?. so any
        /// field left unset is skipped.
        /// </summary>
        public System.Action<RTCPeerConnectionState> OnConnectionStateChanged;
        public System.Action<RTCSignalingState> OnSignalStateChanged;
        public System.Action<RTCDataChannelState, string> OnDataChannelStateChanged;
        public System.Action<RTCSctpTransportState> OnSctpStateChanged;
        public System.Action<string> OnIceCandidate;
        public System.Action<byte[]> OnDataChannelMessage;
        public string Sdp { get; private set; }

        /// <summary>
        /// Connect restarts it and LogGatheringSummary reads it, so the logged elapsed time runs
        /// from Connect to gathering complete.
        /// </summary>
        private readonly Stopwatch _connectStopwatch = new Stopwatch();
        /// <summary>
        /// STUN message counts, split by whether SIPSorcery reports the message as relayed; they
        /// are updated from library callbacks with Interlocked so concurrent callbacks do not lose
        /// increments.
        /// </summary>
        private int _stunSentDirect;
        private int _stunSentRelay;
        private int _stunRecvDirect;
        private int _stunRecvRelay;

        /// <summary>
        /// Counts of local candidates per ICE type; a type outside these four is not counted by
        /// TrackLocalCandidate.
        /// </summary>
        private int _localCandHost;
        private int _localCandSrflx;
        private int _localCandRelay;
        private int _localCandPrflx;

        /// <summary>
        /// Each state property falls back to a fixed value when no peer connection exists, that is
        /// before Connect or after Disconnect, so callers can poll it without null checks.
        /// </summary>
        public RTCPeerConnectionState PeerConnectionState { get => _pc?.connectionState ?? RTCPeerConnectionState.closed; }
        public RTCSignalingState SignalState { get => _pc?.signalingState ?? RTCSignalingState.closed; }
        /// <summary>
        /// Reports connecting, not closed, while no signal channel exists.
        /// </summary>
        public RTCDataChannelState SignalDataChannelState { get => _signalDataChannel?.readyState ?? RTCDataChannelState.connecting; }
        /// <summary>
        /// With no peer connection or SCTP transport this yields the enum's default value.
        /// </summary>
        public RTCSctpTransportState SctpTransportState { get => _pc?.sctp?.state ?? default(RTCSctpTransportState); }
        public RTCIceGatheringState IceGatheringState { get => _pc?.iceGatheringState ?? RTCIceGatheringState.@new; }
        public RTCIceConnectionState IceConnectionState { get => _pc?.iceConnectionState ?? RTCIceConnectionState.@new; }
        /// <summary>
        /// Example: two host candidates and one srflx candidate give
        /// "host=2,srflx=1,relay=0,prflx=0".
        /// </summary>
        public string LocalCandidateSummary => $"host={_localCandHost},srflx={_localCandSrflx},relay={_localCandRelay},prflx={_localCandPrflx}";
        public string StunCounterSummary => $"sent-direct={_stunSentDirect},sent-relay={_stunSentRelay},recv-direct={_stunRecvDirect},recv-relay={_stunRecvRelay}";
        public string NominatedPairDescription
        {
            get
            {
                // Stays "none" until ICE has nominated a pair with both candidates set, and again
                // after Disconnect; addresses go through Desensitizer.GetDesenValue before
                // formatting.
                var nominated = _pc?.GetRtpChannel()?.NominatedEntry;
                if (nominated?.LocalCandidate == null || nominated.RemoteCandidate == null)
                {
                    return "none";
                }

                var local = nominated.LocalCandidate;
                var remote = nominated.RemoteCandidate;
                return $"local={local.type}/{local.protocol} {Desensitizer.GetDesenValue(local.address, true)}:{local.port} <-> remote={remote.type}/{remote.protocol} {Desensitizer.GetDesenValue(remote.address, true)}:{remote.port} (checksSent={nominated.ChecksSent})";
            }
        }

        public Connector()
        {

        }
        /// <summary>
        /// Order matters: the data channel is created before the offer so the offer carries its
        /// SCTP section, and handlers are attached before setLocalDescription starts gathering so
        /// no local candidate event is missed.
        /// </summary>
        public async Task Connect(List<RTCIceServer> iceServers)
        {
            Logger.Info("connecting rtc peer connection...");
            // Restarted and reset here so the gathering summary measures elapsed time and counts
            // from this call.
            _connectStopwatch.Restart();
            _stunSentDirect = _stunSentRelay = _stunRecvDirect = _stunRecvRelay = 0;
            _localCandHost = _localCandSrflx = _localCandRelay = _localCandPrflx = 0;
            var pc_config = new RTCConfiguration
            {
                iceServers=iceServers
            };
            _pc = new RTCPeerConnection(pc_config);
            // Channels opened by the remote peer get the same handlers and are reported under the
            // label "remote"; their messages also arrive through OnDataChannelMessage.
            _pc.ondatachannel += (rdc) =>
            {
                SetDataChannelDelegate(ref rdc, "remote", false);
            };

            await CreateSignalDataChannel();
            SetDelegate();

            await CreateLocalSDP();
        }

        /// <summary>
        /// Nulling both references makes the state properties return their fallbacks and turns
        /// SendMessage, SetRemoteDescrpition and SetIceCandidate into no-ops until Connect runs
        /// again.
        /// </summary>
        public void Disconnect()
        {
            Logger.Info("disconnecting rtc peer connection...");
            _signalDataChannel?.close();
            _signalDataChannel = null;
            _pc?.Close("disconnect on purpose");
            _pc = null;
        }


        public void SendMessage(byte[] msg)
        {
            // Covers both a missing channel and one not yet or no longer open; the message is
            // dropped with no error and is not queued.
            if (_signalDataChannel?.readyState != RTCDataChannelState.open)
            {
                return;
            }
            Logger.Info($"send msg to datachannel {_signalDataChannel.label}, length: {msg.Length}");
            Logger.Debug("send msg: " + ToSafePrintable(msg));
            _signalDataChannel.send(msg);
        }

        /// <summary>
        /// Keeps printable ASCII plus CR, LF and tab and turns every other byte into '.'; for
        /// example, bytes 72,105,0,10 become "Hi." followed by a newline.
        /// </summary>
        private static string ToSafePrintable(byte[] data)
        {
            if (data == null || data.Length == 0)
            {
                return string.Empty;
            }

            StringBuilder sb = new StringBuilder(data.Length);
            foreach (byte b in data)
            {
                if (b == 13 || b == 10 || b == 9 || (b >= 32 && b < 127))
                {
                    sb.Append((char)b);
                }
                else
                {
                    sb.Append('.');
                }
            }

            return sb.ToString();
        }

        /// <summary>
        /// Ignored when the answer is empty or Connect has not run; the text is always applied as
        /// an answer to the local offer, and one the peer connection rejects is logged as an error.
        /// </summary>
        public void SetRemoteDescrpition(string answer)
        {
            if (string.IsNullOrEmpty(answer)||_pc==null)
            {
                return;
            }
            Logger.Info($"set remote description...");
            var sdpObj = SIPSorcery.Net.SDP.ParseSDPDescription(answer);
            var result = _pc.SetRemoteDescription(SIPSorcery.SIP.App.SdpType.answer, sdpObj);
            if (result != SetDescriptionResultEnum.OK)
            {
                Logger.Error($"set remote description failed: {result}");
            }
        }

        /// <summary>
        /// Ignored when the candidate is empty or Connect has not run; mid and mline_index are
        /// passed through unchanged.
        /// </summary>
        public void SetIceCandidate(string candidate, string mid, ushort mline_index)
        {
            if (string.IsNullOrEmpty(candidate) || _pc == null)
            {
                return;
            }

            Logger.Info($"set remote ice candidate...");
            _pc.addIceCandidate(new RTCIceCandidateInit
            {
                candidate = candidate,
                sdpMid = mid,
                sdpMLineIndex = mline_index
            });

        }

        private async Task CreateLocalSDP()
        {
            // X_ExcludeIceCandidates keeps candidates out of the SDP, so they reach the caller
            // only one at a time through OnIceCandidate.
            RTCSessionDescriptionInit localSdp = _pc.createOffer(new RTCOfferOptions { X_ExcludeIceCandidates = true });
            SIPSorcery.Net.SDP sdpDesc = SIPSorcery.Net.SDP.ParseSDPDescription(localSdp.sdp);
            // The session name line becomes "-", and the same edited text is stored in Sdp and
            // applied as the local description.
            sdpDesc.SessionName = "-";
            localSdp.sdp = sdpDesc.ToString();
            Sdp = localSdp.sdp;

            Logger.Debug($"sdp type : {localSdp.type}\n{localSdp.sdp}");
            await _pc.setLocalDescription(localSdp);
        }

        private async Task CreateSignalDataChannel()
        {
            if (_pc == null)
            {
                return;
            }
            Logger.Info("create signal datachannel...");


            // negotiated=false means the channel is announced to the peer in-band over SCTP,
            // instead of both sides agreeing on an id in advance.
            _signalDataChannel = await _pc.createDataChannel("api:1", new RTCDataChannelInit
            {
                ordered = true,
                negotiated = false
            });

            SetDataChannelDelegate(ref _signalDataChannel, _signalDataChannel.label, true);
        }

        /// <summary>
        /// The handlers only log and forward; the label parameter names the channel in open and
        /// close events, while message logs use the channel's own label.
        /// </summary>
        private void SetDataChannelDelegate(ref RTCDataChannel dc, string label, bool isSignal)
        {
            dc.onopen += () =>
            {
                Logger.Info(label + " datachannel onopen");
                OnDataChannelStateChanged?.Invoke(RTCDataChannelState.open, label);
            };
            dc.onclose += () =>
            {
                Logger.Info(label + " datachannel onclose");
                OnDataChannelStateChanged?.Invoke(RTCDataChannelState.closed, label);
            };
            dc.onmessage += (rdc, type, data) =>
             {
                 Logger.Info($"{rdc.label} datachannel recv msg, type: {type}, length: {data.Length}");
                 Logger.Debug($"{rdc.label} datachannel recv msg: " + ToSafePrintable(data));
                 OnDataChannelMessage?.Invoke(data);
             };
            dc.onerror += (obj) =>
            {
                Logger.Error("datachannel onerror: " + obj);
            };

        }

        private void SetDelegate()
        {
            _pc.onconnectionstatechange += (state) =>
             {
                 Logger.Info($"onconnectionstatechange state {state}");
                 OnConnectionStateChanged?.Invoke(state);
                 // A failed connection is closed here, but _pc keeps the closed instance, so
                 // recovery goes through a new Connect call.
                 if(state== RTCPeerConnectionState.failed)
                 {
                     Logger.Info("ice disconnection, close peer connection...");
                     _pc.Close("ice disconnection");
                 }


             };

            // Raised when a configured STUN or TURN server cannot be used; it is only logged as a
            // warning.
            _pc.GetRtpChannel().OnIceCandidateError += (ric, description) =>
             {
                 Logger.Warn($"ice candidate error: server={ric?.address}:{ric?.port}, detail={description}");
             };
            // These two handlers only log the remote endpoint, and only when debug output is on;
            // the payload is discarded.
            _pc.GetRtpChannel().OnControlDataReceived += (int _, IPEndPoint remoteEndPoint, byte[] _) =>
            {
                Logger.Debug($"OnControlDataReceived {remoteEndPoint.Address}, {remoteEndPoint.Port}");
            };
            _pc.GetRtpChannel().OnRTPDataReceived += (int _, IPEndPoint remoteEndPoint, byte[] _) =>
            {
                Logger.Debug($"OnRTPDataReceived {remoteEndPoint.Address}, {remoteEndPoint.Port}");
            };

            // Each gathered local candidate is logged with its address passed through
            // Desensitizer.GetDesenValue, counted by type and forwarded as its candidate string
            // for the caller to relay.
            _pc.GetRtpChannel().OnIceCandidate += (ric) =>
            {
                Logger.Info($"local ice candidate: type={ric.type}, proto={ric.protocol}, address={Desensitizer.GetDesenValue(ric.address, true)}:{ric.port}, foundation={ric.foundation}");
                Logger.Debug("OnIceCandidate " + ric.candidate);
                TrackLocalCandidate(ric.type);
                OnIceCandidate?.Invoke(ric.candidate);
            };

            // isRelay decides whether STUN traffic is counted as relayed or direct, in both the
            // sent and received handlers.
            _pc.GetRtpChannel().OnStunMessageSent += (msg, ep, isRelay) =>
            {
                if (isRelay)
                {
                    Interlocked.Increment(ref _stunSentRelay);
                }
                else
                {
                    Interlocked.Increment(ref _stunSentDirect);
                }
            };
            _pc.GetRtpChannel().OnStunMessageReceived += (msg, ep, isRelay) =>
            {
                if (isRelay)
                {
                    Interlocked.Increment(ref _stunRecvRelay);
                }
                else
                {
                    Interlocked.Increment(ref _stunRecvDirect);
                }
            };
            _pc.oniceconnectionstatechange += (state) =>
            {
                Logger.Info($"ice connection state: {state}");
            };

            _pc.onsignalingstatechange += () =>
             {
                 Logger.Info($"onsignalingstatechange state {_pc.signalingState}.");
                 OnSignalStateChanged?.Invoke(_pc.signalingState);
             };
            _pc.onicegatheringstatechange += (state) =>
            {
                Logger.Info($"onicegatheringstatechange state {state}");
                // Only the complete state triggers the summary, which reports time and counts
                // since the last Connect.
                if (state == RTCIceGatheringState.complete)
                {
                    LogGatheringSummary();
                }
            };

            // RTCP reports are only logged, and only when debug output is enabled.
            _pc.OnReceiveReport += (re, media, rr) =>
            {
                Logger.Debug($"OnReceiveReport {media} from {re}\n{rr.GetDebugSummary()}");
            };

            _pc.OnSendReport += (media, sr) =>
            {
                Logger.Debug($"OnSendReport {media}\n{sr.GetDebugSummary()}");
            };
            // State changes of the SCTP transport, which carries the data channels, are logged and
            // re-raised through OnSctpStateChanged.
            _pc.sctp.OnStateChanged += (state) =>
            {
                Logger.Info($"sctp OnStateChanged {state}");
                OnSctpStateChanged?.Invoke(state);
            };
        }

        private void TrackLocalCandidate(RTCIceCandidateType type)
        {
            switch (type)
            {
                case RTCIceCandidateType.host:
                    Interlocked.Increment(ref _localCandHost);
                    break;
                case RTCIceCandidateType.srflx:
                    Interlocked.Increment(ref _localCandSrflx);
                    break;
                case RTCIceCandidateType.relay:
                    Interlocked.Increment(ref _localCandRelay);
                    break;
                case RTCIceCandidateType.prflx:
                    Interlocked.Increment(ref _localCandPrflx);
                    break;
            }
        }

        /// <summary>
        /// Example output: "ice gathering summary: elapsed=850ms,
        /// local-cands(host=2,srflx=1,relay=0,prflx=0),
        /// stun(sent-direct=4,sent-relay=0,recv-direct=3,recv-relay=0)".
        /// </summary>
        private void LogGatheringSummary()
        {
            Logger.Info($"ice gathering summary: elapsed={_connectStopwatch.ElapsedMilliseconds}ms, " +
                        "local-cands(" + LocalCandidateSummary + "), " +
                        "stun(" + StunCounterSummary + ")");
        }
    }
}
