// Plain stand-in for the SIPSorcery package (not served by the registries here): session
// descriptions as the text lines they hold, with only the members BrariRia.Net.WebRTC uses.
using System.Collections.Generic;
using System.Linq;

namespace SIPSorcery.SIP.App
{
    public enum SdpType
    {
        offer,
        answer
    }
}

namespace SIPSorcery.Net
{
    public enum RTCSdpType
    {
        offer,
        answer
    }

    public class RTCSessionDescriptionInit
    {
        public RTCSdpType type { get; set; }
        public string sdp { get; set; }
    }

    public class RTCOfferOptions
    {
        /// <summary>
        /// Offers never carry candidates here: they are gathered only after setLocalDescription.
        /// </summary>
        public bool X_ExcludeIceCandidates { get; set; }
    }

    public class SDP
    {
        private readonly List<string> _lines;

        private SDP(List<string> lines)
        {
            _lines = lines;
        }

        public static SDP ParseSDPDescription(string sdpDescription)
        {
            return new SDP(sdpDescription.Split('\n').Select(line => line.TrimEnd('\r')).Where(line => line.Length > 0).ToList());
        }

        public string SessionName
        {
            get => GetValue("s=");
            set => _lines[_lines.FindIndex(line => line.StartsWith("s="))] = "s=" + value;
        }

        /// <summary>
        /// The value of the first "a=name:value" line, or null when there is none.
        /// </summary>
        internal string GetAttribute(string name)
        {
            return GetValue("a=" + name + ":");
        }

        private string GetValue(string prefix)
        {
            return _lines.FirstOrDefault(line => line.StartsWith(prefix))?.Substring(prefix.Length);
        }

        public override string ToString()
        {
            return string.Concat(_lines.Select(line => line + "\r\n"));
        }
    }
}
