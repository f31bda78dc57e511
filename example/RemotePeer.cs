using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using SIPSorcery.Net;
using SIPSorcery.SIP.App;

namespace BrariRia.Net.WebRTC.Example
{
    /// <summary>
    /// Plays the remote peer that a browser, device or server is in real use: answers the offer,
    /// hands out its candidates, takes the Connector's, and echoes every message it receives back
    /// on the channel it came on.
    /// </summary>
    public class RemotePeer
    {
        public RTCPeerConnection Pc { get; } = new RTCPeerConnection(new RTCConfiguration { iceServers = new List<RTCIceServer>() });
        public Action<string> OnIceCandidate;

        public RemotePeer()
        {
            Pc.GetRtpChannel().OnIceCandidate += (candidate) => OnIceCandidate?.Invoke(candidate.candidate);
            Pc.ondatachannel += (channel) =>
            {
                channel.onmessage += (rdc, type, data) => rdc.send(data);
            };
        }

        public async Task<string> Answer(string offer)
        {
            Pc.SetRemoteDescription(SdpType.offer, SDP.ParseSDPDescription(offer));
            RTCSessionDescriptionInit answer = Pc.createAnswer();
            await Pc.setLocalDescription(answer);
            return answer.sdp;
        }

        public void AddIceCandidate(string candidate)
        {
            Pc.addIceCandidate(new RTCIceCandidateInit { candidate = candidate, sdpMid = "0" });
        }
    }
}
