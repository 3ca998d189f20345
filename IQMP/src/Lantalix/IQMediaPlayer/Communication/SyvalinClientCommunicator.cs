/*
 * Keeps a framed TCP link to a server on loopback at Port, logs in through a PIN challenge, and
 * turns incoming frames into typed command events. Connect opens the socket and starts ReceiveLoop
 * on its own thread, and ConnectAndLogin also starts ReconnectLoop, which reconnects and retries
 * TryLogin every 30 seconds. Outgoing text goes through SendRaw as a length byte plus code page
 * 1252 bytes, and incoming frames are parsed the same way. The flags handleDalvatorError and
 * handleReply are shared between senders and the receive thread, and they decide whether the next
 * frame becomes a handshake reply, an OK/ERROR answer for ReplyReceived, or a command for Enqueue.
 */
using System;
using System.Net.Sockets;
using System.Threading;
using System.Text;
using System.Security.Cryptography;
using Lantalix.Util.Logging;
using System.Collections.Generic;

namespace Lantalix.IQMediaPlayer.Communication
{
	public class SyvalinClientCommunicator
	{
		#region STATIC
		/// <summary>
		/// One lock shared by singleton creation, the socket, the login flag, the delayed command
		/// queue and frame parsing.
		/// </summary>
		private static readonly object globalLock = new object();

		/// <summary>
		/// Read timeout in milliseconds that ReceiveLoop sets on the network stream.
		/// </summary>
		private const int TIMEOUT = 3000;
		private static volatile SyvalinClientCommunicator _instance;
		#endregion
		public delegate void CommandHandler(CommandType type, string cmd);
		public event CommandHandler CommandReceived;
		public delegate void ReplyHandler(string cmd, string reply);
		public event ReplyHandler ReplyReceived;
		public delegate void BoolHandler(bool value);
		public event BoolHandler LoginChanged;
		/// <summary>
		/// Dispatch picks the value from the command prefix, and misc covers any frame without a
		/// known prefix.
		/// </summary>
		public enum CommandType { control, mode, file, config, username, misc };

		private TcpClient clientSocket;
    private bool isLoggedIn;
		private bool connected;
		private string deviceSeed;
    private int port;
    private volatile bool abortThreads;
    /// <summary>
    /// True while Handshake waits. ReceiveLoop then stores the next frame in reply and clears this
    /// flag.
    /// </summary>
    private volatile bool handleDalvatorError;
    /// <summary>
    /// True after a fireError send until an OK or ERROR frame arrives. replyCommand holds the
    /// command that frame answers.
    /// </summary>
    private volatile bool handleReply;
    private string replyCommand;
    private string reply;
		/// <summary>
		/// Holds commands received while no CommandReceived handler is attached, and
		/// FlushCommandQueue drains them in arrival order.
		/// </summary>
		private Queue<string> delayedCommands;
		private Thread mainThread;

		private SyvalinClientCommunicator()
		{
			delayedCommands = new Queue<string>();
			using (RandomNumberGenerator random = RandomNumberGenerator.Create())
			{
				byte[] bytes = new byte[4];
				random.GetBytes(bytes);
				// The remainder is 0 to 9998 and the format pads it to four digits, so 7 becomes
				// 0007, which TryLogin parses back to 7.
				int token = (int)(BitConverter.ToUInt32(bytes, 0) % 9999);
				this.deviceSeed = token.ToString("000#");
			}
			clientSocket = new TcpClient();
		}
		
		public bool IsLoggedIn
		{
			get { lock (globalLock) { return isLoggedIn; } }
			private set
			{
				// LoginChanged is raised outside the lock and only when the value changes, so
				// repeated false assignments after a lost connection fire nothing.
				bool fire = false;
				lock (globalLock)
				{
					if (value != isLoggedIn)
					{
						isLoggedIn = value;
						fire = true;
					}
				}
				if (fire)
				{
					LoginChanged?.Invoke(isLoggedIn);
				}
			}
		}

    public int Port
    {
        get
        {
            return port;
        }
        set { port = value; }
    }

    private bool IsConnected { get { lock (globalLock) { return clientSocket != null ? clientSocket.Connected : false; } } }
		/// <summary>
		/// Double-checked locking on the volatile field creates the single instance once, even when
		/// threads race on the first call.
		/// </summary>
		public static SyvalinClientCommunicator Instance()
		{
			if (_instance == null)
			{
				lock (globalLock)
				{
					if (_instance == null)
					{
						_instance = new SyvalinClientCommunicator();
					}
				}
			}
			return _instance;
		}


		public void Dispose()
		{
			// Setting abortThreads ends ReceiveLoop within about one 100 ms sleep. ReconnectLoop
			// may be inside its 30 second sleep, so it is aborted directly.
			StopTrying();
			if (mainThread != null)
			{
				mainThread.Abort();
				mainThread = null;
			}
		}

		public void TryLogin()
		{
			string d = "";
			if (Handshake($"DEVICE_ID:{deviceSeed}", out d))
			{
				// Accepts the PIN for the current minute or for minute plus one, and the
				// multiplication and modulo apply before the subtraction. With seed 0042 at minute
				// 10, pinFirst is 9999 - (10 * 42) % 10000 = 9579 and pinSecond is 9999 - 462 =
				// 9537.
				int minute = DateTime.Now.Minute;
				int seed = int.Parse(this.deviceSeed);
				int pinFirst = 9999 - minute * seed % 10000;
				int pinSecond = 9999 - (minute + 1) * seed % 10000;
				string pinFirstStr = $"PIN:{pinFirst}";
				string pinSecondStr = $"PIN:{pinSecond}";
				IsLoggedIn = (d == pinFirstStr || d == pinSecondStr);

				if (IsLoggedIn)
				{
					LoggerService.Logger.Log(Category.COMM, "Logged in to Dalvator Server", Severity.error);
				}
				else
				{
					LoggerService.Logger.Log(Category.COMM, $"Login challenge {d} doesn't match {pinFirstStr} or {pinSecondStr}", Severity.error);
				}
			}
		}

		public void FlushCommandQueue()
		{
			// Copies the queue out under the lock so that handlers run without holding globalLock
			// and may send or queue again.
			var toFlush = new Queue<string>();
			lock (globalLock)
			{
				while (delayedCommands.Count > 0)
				{
					toFlush.Enqueue(delayedCommands.Dequeue());
				}
			}
			while (toFlush.Count > 0)
			{
				var cmd = toFlush.Dequeue();
				LoggerService.Logger.Log(Category.COMM, "Un-queueing command to Dalvator Server: " + cmd, Severity.error);
				Dispatch(cmd);
			}
		}

		public void RequestWebcam()
		{
			if (IsConnected)
			{
				// fireError marks this send as awaiting OK or ERROR, and ReceiveLoop then passes
				// that answer to ReplyReceived together with slave=on.
				SendRaw("slave=on", fireError: true);
			}
		}

		public void ReleaseWebcam()
		{
			if (IsConnected)
			{
				// Sends two separate frames in this order, and each result is discarded.
				bool fireError = SendRaw("slave=off");
				fireError = SendRaw("cancel=on");
			}
		}

		public void SendIQMPReady()
		{
			if (IsConnected)
			{
				bool r = SendRaw("state=ready");
			}
		}

		public void SendAck()
		{
			if (IsConnected)
			{
				bool r = SendRaw("text=ack");
			}
		}

		public void SendIQMPBusy()
		{
			if (IsConnected)
			{
				bool r = SendRaw("state=busy");
			}
		}

		public void SendWebcamTaken()
		{
			if (IsConnected)
			{
				bool r = SendRaw("state=connected");
			}
		}

		public void SendGetUserName()
		{
			if (IsConnected)
			{
				bool r = SendRaw("request=username");
			}
		}

		public void SendMediaConfig()
		{
			if (IsConnected)
			{
				SendRaw("req_config=" + IQMP.FormLoader.ReplacePath(30860));
			}
		}

		public bool SendPing()
		{
			if (IsConnected)
			{
				// Returns whether the frame was written, not whether the server answered.
				return SendRaw("XPING");
			}
			return false;
		}

		private void Enqueue(string cmd)
		{
			// When a handler exists, held commands are dispatched first so they stay ahead of cmd.
			if (CommandReceived != null)
			{
				FlushCommandQueue();
				Dispatch(cmd);
			}
			else
			{
				LoggerService.Logger.Log(Category.COMM, "Queueing command to Dalvator Server: " + cmd, Severity.error);
				lock (globalLock)
				{
					delayedCommands.Enqueue(cmd);
				}
			}
		}

		private void Dispatch(string cmd)
		{
			LoggerService.Logger.Log(Category.COMM, "Dispatching command from Dalvator Server: " + cmd, Severity.error);
			// Strips the matched prefix, so MODE:play reaches handlers as mode with play. The
			// prefix checks are case-sensitive.
			if (cmd.StartsWith("CONTROL:"))
			{
				this.CommandReceived(CommandType.control, cmd.Substring(8));
			}
			else if (cmd.StartsWith("MODE:"))
			{
				this.CommandReceived(CommandType.mode, cmd.Substring(5));
			}
			else if (cmd.StartsWith("FILE:"))
			{
				this.CommandReceived(CommandType.file, cmd.Substring(5));
			}
			else if (cmd.StartsWith("CONFIG:"))
			{
				this.CommandReceived(CommandType.config, cmd.Substring(7));
			}
			else if (cmd.StartsWith("USERNAME:"))
			{
				this.CommandReceived(CommandType.username, cmd.Substring(9));
			}
			else
			{
				this.CommandReceived(CommandType.misc, cmd);
			}
		}

		public void ConnectAndLogin()
		{
      if (Connect())
      {
				TryLogin();
			}
			else
			{
				LoggerService.Logger.Log(Category.COMM, "Couldn't connect to Dalvator Server " + port, Severity.error);
			}
			// Starts a new ReconnectLoop thread on every call, whether or not the first connect
			// succeeded.
			mainThread = new Thread(ReconnectLoop);
			mainThread.Start();
		}

		private void ReconnectLoop()
		{
			try
			{
				while (!abortThreads)
				{
					Thread.Sleep(30000); // just need to retry 2-3 times per minute
					// A failed attempt is retried about 30 seconds later. Login is retried on each
					// pass while connected and not logged in.
					if (!IsConnected)
					{
						if (Connect())
						{
							LoggerService.Logger.Log(Category.COMM, "Reconnected to Dalvator Server " + port, Severity.error);
						}
					}
					if (IsConnected)
					{
						if (!IsLoggedIn)
						{
							TryLogin();
						}
					}
				}
			}
			catch (ThreadAbortException) { } // kind of valid reason for going this low
			catch (Exception ex)
			{
      	LoggerService.Logger.Log(Category.COMM, ex, "Exception in SyvalinClientCommunicator.ReconnectLoop");
			}
		}

		public bool Connect()
		{
			bool result = false;
			lock (globalLock)
			{
        try
        {
          // Each call disposes the previous client and dials a fresh one, so calling it while
          // connected drops the current connection.
          clientSocket.Dispose();
          clientSocket = new TcpClient();
          clientSocket.Connect("127.0.0.1", port);
        }
        catch (Exception ex)
        {
          LoggerService.Logger.Log(Category.COMM, ex, "Connecting to localhost", Severity.error);
        }
				// Connect failures are only logged, and the result comes from Connected.
				result = clientSocket.Connected;
			}
			// The listener thread is started only while none is marked as running; ReceiveLoop
			// clears the flag when it exits.
			if (result && !connected)
			{
				ListenToServer();
			}

			return result;
		}

		/// <summary>
		/// Prepend with length byte.
		/// </summary>
		/// <param name="cmd"></param>
		/// <param name="hasReply"></param>
		/// <param name="fireError"></param>
		/// <returns></returns>
		private bool SendRaw(string cmd, bool hasReply=false, bool fireError=false)
		{
			LoggerService.Logger.Log(Category.COMM, "Sending to Dalvator Server: " + cmd, Severity.error);
      try
      {
        lock (globalLock)
        {
          if (clientSocket.Connected)
          {
            NetworkStream serverStream = clientSocket.GetStream();
            Encoding asciiEncoding = Encoding.GetEncoding(1252);
            // Commands longer than 255 characters are cut to 255 so the length fits one byte.
            // XPING goes out as six bytes: 5, then X, P, I, N, G.
            byte cmdLength = (byte)Math.Min(255, cmd.Length);
            byte[] outStream = new byte[cmdLength + 1];
            outStream[0] = cmdLength;
            int s = asciiEncoding.GetBytes(cmd, 0, cmdLength, outStream, 1);
            serverStream.Write(outStream, 0, outStream.Length);
            serverStream.Flush();
            // hasReply takes precedence, so fireError is ignored when both are set. A request sent
            // while another is pending leaves the earlier state and replyCommand in place and only
            // logs a warning.
            if (hasReply)
            {
              if (handleDalvatorError)
              {
                LoggerService.Logger.Log(Category.COMM, $"WARNING: Second message '{cmd}' sent before confirmation of previous. Overwritten.", Severity.error);
              }
              else
              {
                handleDalvatorError = true;
              }
            }
            else if (fireError)
            {
              if (handleReply)
              {
                LoggerService.Logger.Log(Category.COMM, $"WARNING: New request '{cmd}' sent before fulfilling old request {replyCommand}. Overwritten.", Severity.error);
              }
              else
              {
                handleReply = true;
                replyCommand = cmd;
              }
            }
            return true;
          }
          LoggerService.Logger.Log(Category.COMM, "Not connected!", Severity.error);
          return false;
        }
      }
      catch (Exception ex)
      {
        LoggerService.Logger.Log(Category.COMM, ex, "Error while sending data");
      }
      return false;

    }

    private bool Handshake(string cmd, out string reply)
		{
			reply = "";
			// hasReply sets handleDalvatorError, which the receive thread clears after copying the
			// next frame into reply.
			if (SendRaw(cmd, true))
			{
				int timeout = 50; //5 seconds
				// Waits up to 50 x 100 ms = 5 seconds for the listener thread to clear
				// handleDalvatorError after storing the reply.
				while (handleDalvatorError && timeout > 0)
				{
					Thread.Sleep(100);
					timeout--;
				}
				// Cleared here as well, so that after a timeout a later frame is not taken as this
				// handshake's reply. reply is then emptied for the next handshake.
				handleDalvatorError = false;
				reply = this.reply;
				this.reply = "";
				return timeout > 0;
			}
      return false;
		}

		private void ListenToServer()
		{
			lock (globalLock)
			{
				connected = true;
				// Starting a listener clears any earlier stop request from StopTrying.
				abortThreads = false;
				Thread echoThread = new Thread(ReceiveLoop);
				echoThread.Start();
			}
		}

		private void StopTrying()
		{
			lock (globalLock)
			{
				abortThreads = true;
			}
		}

    private void ReceiveLoop()
    {
      DateTime lastPing = DateTime.Now;
      if (clientSocket != null)
      {
        try
        {
          byte[] inStream = new byte[1024];
          int kept = 0;
          NetworkStream nwStream = clientSocket.GetStream();
          nwStream.ReadTimeout = TIMEOUT; // miliseconds 
					while (clientSocket.Connected && !abortThreads)
          {
            try
            {
              // Sends a ping at most every 15 seconds while the loop runs, including while the
              // socket has nothing to read.
              if ((DateTime.Now - lastPing).TotalSeconds > 15)
              {
                lastPing = DateTime.Now;
                var pingOk = this.SendPing(); // this also triggers the communication problem detection
              }
              if (clientSocket.Available > 0)
              {
                // Reads only the bytes already buffered, as many as fit behind the part of a frame
                // kept from the last read, so the read does not block while waiting for more data.
                int readLength = kept + nwStream.Read(inStream, kept, Math.Min(inStream.Length - kept, clientSocket.Available));
                kept = 0;

                int i = 0;
                // A frame at i spans bytes i through i + length, so it is parsed only when i +
                // length < readLength. With readLength 8 holding 5,X,P,I,N,G,3,A, the first frame
                // is read and i becomes 6. Since 6 + 3 is not below 8, the bytes 3,A wait for the
                // next read.
                for (; i < readLength && i + inStream[i] < readLength; )
                {
                  string dataFromClient = "";
                  string cmdFromServer = "";
                  lock (globalLock)
                  {
                    Encoding asciiEncoding = Encoding.GetEncoding(1252);
                    byte cmdLength = inStream[i++];
                    string cmdStr = asciiEncoding.GetString(inStream, i, cmdLength);
                    i += cmdLength;
                    // The first frame that arrives while a handshake is pending becomes its reply.
                    // While handleReply is set, only OK or ERROR count as the answer, and other
                    // frames still go to Enqueue as commands.
                    if (handleDalvatorError)
                    {
                      this.reply = cmdStr;
                    }
                    else if (handleReply)
                    {
                      if (cmdStr == "OK" || cmdStr == "ERROR")
                      {
                        cmdFromServer = cmdStr;
                      }
                      else
                      {
                        dataFromClient = cmdStr;
                      }
                    }
                    else
                    {
                      dataFromClient = cmdStr;
                    }
                  }
                  // Events and queueing happen after the lock is released, so handlers never run
                  // while holding globalLock.
                  if (handleDalvatorError)
                  {
                    LoggerService.Logger.Log(Category.COMM, "Reply for command " + this.reply, Severity.error);
                    handleDalvatorError = false;
                  }
                  else if (!string.IsNullOrEmpty(cmdFromServer))
                  {
                    LoggerService.Logger.Log(Category.COMM, "Reply for command " + cmdFromServer, Severity.error);
                    handleReply = false;
                    if (this.ReplyReceived != null)
                    {
                      this.ReplyReceived(replyCommand, cmdFromServer);
                    }
                    this.replyCommand = "";
                  }
                  else if (!String.IsNullOrEmpty(dataFromClient))
                  {
                    LoggerService.Logger.Log(Category.COMM, "Got a command " + dataFromClient, Severity.error);
                    // Commands are trimmed before they are queued or dispatched.
                    Enqueue(dataFromClient.Trim());
                  }
                }
                // A frame cut off at the end of the read is moved to the front and completed by the next one.
                kept = readLength - i;
                Buffer.BlockCopy(inStream, i, inStream, 0, kept);
              }
              else if (!abortThreads)
              {
                Thread.Sleep(100);
              }
            }
            catch { }
          }
        }
        catch (Exception ex)
        {
          LoggerService.Logger.Log(Category.COMM, ex, "While receiving data");
        }
        // we got cut off
        connected = false;
        IsLoggedIn = false;
        LoggerService.Logger.Log(Category.COMM, "Lost connection to Dalvator Server", Severity.error);
      }
    }
  }
}
