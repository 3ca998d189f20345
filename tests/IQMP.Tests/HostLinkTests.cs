using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Lantalix.IQMediaPlayer.Communication;
using Xunit;

namespace Lantalix.IQMediaPlayer.Tests
{
    // A small loopback peer standing in for the host program; the program logs in with a wrong PIN.
    public class HostPeer : IDisposable
    {
        private readonly TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
        private readonly TcpClient peer;
        private readonly NetworkStream stream;
        public readonly string DeviceId;
        public readonly bool LoggedInWithWrongPin;

        public HostPeer()
        {
            listener.Start();
            SyvalinClientCommunicator.Instance().Port = ((IPEndPoint)listener.LocalEndpoint).Port;
            Task start = Task.Run(() => SyvalinClientCommunicator.Instance().ConnectAndLogin());
            peer = listener.AcceptTcpClient();
            stream = peer.GetStream();
            stream.ReadTimeout = 10000;
            DeviceId = ReadFrame();
            SendFrame("PIN:-1");
            start.Wait();
            LoggedInWithWrongPin = SyvalinClientCommunicator.Instance().IsLoggedIn;
        }

        // One length byte and that many cp1252 bytes; the program's pings are skipped.
        public string ReadFrame()
        {
            string frame;
            do
            {
                int length = stream.ReadByte();
                byte[] bytes = new byte[length];
                for (int read = 0; read < length; )
                    read += stream.Read(bytes, read, length - read);
                frame = Encoding.GetEncoding(1252).GetString(bytes);
            } while (frame == "XPING");
            return frame;
        }

        public void SendFrame(string text)
        {
            byte[] bytes = Encoding.GetEncoding(1252).GetBytes(text);
            stream.Write(new[] { (byte)bytes.Length }.Concat(bytes).ToArray(), 0, bytes.Length + 1);
        }

        // The frames of all the texts, written in two writes cut at byte splitAt.
        public void SendFrames(int splitAt, params string[] texts)
        {
            byte[] bytes = texts.SelectMany(t => new[] { (byte)t.Length }.Concat(Encoding.GetEncoding(1252).GetBytes(t))).ToArray();
            stream.Write(bytes, 0, splitAt);
            Thread.Sleep(300);
            stream.Write(bytes, splitAt, bytes.Length - splitAt);
        }

        public void Dispose()
        {
            SyvalinClientCommunicator.Instance().Dispose();
            peer.Close();
            listener.Stop();
        }
    }

    public class HostLinkTests : IClassFixture<HostPeer>
    {
        private readonly HostPeer host;

        public HostLinkTests(HostPeer host)
        {
            this.host = host;
        }

        [Fact]
        public async Task Login_RightPinLogsIn_WrongPinDoesNot()
        {
            Assert.StartsWith("DEVICE_ID:", host.DeviceId);
            Assert.False(host.LoggedInWithWrongPin);

            Task login = Task.Run(() => SyvalinClientCommunicator.Instance().TryLogin());
            Assert.Equal(host.DeviceId, host.ReadFrame());
            int seed = int.Parse(host.DeviceId.Substring("DEVICE_ID:".Length));
            host.SendFrame("PIN:" + (9999 - DateTime.Now.Minute * seed % 10000));
            await login;
            Assert.True(SyvalinClientCommunicator.Instance().IsLoggedIn);
        }

        [Fact]
        public void HostCommands_ReachTheirHandlers()
        {
            var received = new BlockingCollection<string>();
            SyvalinClientCommunicator.CommandHandler handler = (type, cmd) => received.Add(type + ":" + cmd);
            SyvalinClientCommunicator.Instance().CommandReceived += handler;
            try
            {
                host.SendFrame("CONFIG:<block auto update key>|debug");
                host.SendFrame("USERNAME:Ann");
                host.SendFrame("CONTROL:play");
                foreach (string expected in new[] { "config:<block auto update key>|debug", "username:Ann", "control:play" })
                {
                    Assert.True(received.TryTake(out string command, 5000));
                    Assert.Equal(expected, command);
                }
            }
            finally
            {
                SyvalinClientCommunicator.Instance().CommandReceived -= handler;
            }
        }

        private string[] CommandsAfter(Action send, int count)
        {
            var received = new BlockingCollection<string>();
            SyvalinClientCommunicator.CommandHandler handler = (type, cmd) => received.Add(type + ":" + cmd);
            SyvalinClientCommunicator.Instance().CommandReceived += handler;
            try
            {
                send();
                return Enumerable.Range(0, count).Select(_ => received.TryTake(out string command, 5000) ? command : null).ToArray();
            }
            finally
            {
                SyvalinClientCommunicator.Instance().CommandReceived -= handler;
            }
        }

        [Fact]
        public void HostCommand_SplitAcrossTwoWrites_ArrivesWhole()
        {
            Assert.Equal(new[] { "control:stop", "mode:live" }, CommandsAfter(() => host.SendFrames(5, "CONTROL:stop", "MODE:live"), 2));
        }

        [Fact]
        public void HostCommands_PastTheReadBuffer_AllArrive()
        {
            string path = new string('x', 250);
            Assert.Equal(Enumerable.Repeat("file:" + path, 5), CommandsAfter(() => host.SendFrames(1280, Enumerable.Repeat("FILE:" + path, 5).ToArray()), 5));
        }

        [Fact]
        public void ReadyState_ArrivesFramed()
        {
            SyvalinClientCommunicator.Instance().SendIQMPReady();
            Assert.Equal("state=ready", host.ReadFrame());
        }
    }
}
