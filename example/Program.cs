/*
 * Runs a loopback WebRTC echo check: a Connector makes the offer, a RemotePeer in the same process
 * answers it, and the callbacks set before Connect pass each side's ICE candidates straight to the
 * other. Once the "api:1" channel reports open, each argument is sent as UTF-8 and its echo is
 * awaited before the next send, so sends and echoes pair one to one. Either wait gives up after
 * TimeoutMs and returns exit code 1. The finally block shuts down both peers on every path.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Text;
using System.Threading.Tasks;
using log4net;
using log4net.Config;
using SIPSorcery.Net;

namespace BrariRia.Net.WebRTC.Example
{
    /// <summary>
    /// Connects a Connector to a RemotePeer in this process, sends each argument over "api:1" and
    /// prints the echoes; exits non-zero when the channel does not open or an echo is missing.
    /// </summary>
    public static class Program
    {
        private const int TimeoutMs = 5000;

        public static async Task<int> Main(string[] args)
        {
            BasicConfigurator.Configure(LogManager.GetRepository(typeof(Program).Assembly));
            Configurator.InitLogger(LogManager.GetLogger(typeof(Program)), false, "RTC");

            var remote = new RemotePeer();
            var connector = new Connector();
            // RunContinuationsAsynchronously keeps Main's continuation off the thread that raises
            // the data channel state callback.
            var opened = new TaskCompletionSource(TaskCreationOptions.RunContinuationsAsynchronously);
            var echoes = new BlockingCollection<byte[]>();
            // Candidates cross over with no signalling step. The Connector's candidates go to the
            // remote peer, and the remote's come back tagged with mid "0" and index 0.
            connector.OnIceCandidate = remote.AddIceCandidate;
            connector.OnConnectionStateChanged = (state) => Console.WriteLine($"connection: {state}");
            connector.OnSignalStateChanged = (state) => Console.WriteLine($"signalling: {state}");
            connector.OnSctpStateChanged = (state) => Console.WriteLine($"sctp: {state}");
            connector.OnDataChannelStateChanged = (state, label) =>
            {
                Console.WriteLine($"data channel {label}: {state}");
                if (state == RTCDataChannelState.open && label == "api:1")
                {
                    opened.TrySetResult();
                }
            };
            // Echoes arrive on the receive thread and queue here. TryTake below takes them in
            // order, one per send.
            connector.OnDataChannelMessage = echoes.Add;
            remote.OnIceCandidate = (candidate) => connector.SetIceCandidate(candidate, "0", 0);

            try
            {
                await connector.Connect(new List<RTCIceServer>());
                connector.SetRemoteDescrpition(await remote.Answer(connector.Sdp));
                if (await Task.WhenAny(opened.Task, Task.Delay(TimeoutMs)) != opened.Task)
                {
                    Console.Error.WriteLine("api:1 did not open");
                    return 1;
                }
                foreach (string arg in args)
                {
                    connector.SendMessage(Encoding.UTF8.GetBytes(arg));
                    if (!echoes.TryTake(out byte[] echo, TimeoutMs))
                    {
                        Console.Error.WriteLine($"no echo of \"{arg}\"");
                        return 1;
                    }
                    Console.WriteLine($"echo: {Encoding.UTF8.GetString(echo)}");
                }
                Console.WriteLine($"local candidates: {connector.LocalCandidateSummary}");
                Console.WriteLine($"stun: {connector.StunCounterSummary}");
                Console.WriteLine($"nominated pair: {connector.NominatedPairDescription}");
                return 0;
            }
            finally
            {
                connector.Disconnect();
                remote.Pc.Close("example done");
            }
        }
    }
}
