/*
 * Keeps a TCP connection to the game server and routes packets between it and the game. Connect
 * starts an asynchronous connect whose callback starts a background read thread. That thread reads
 * length-prefixed frames, parses them into MsgPacket and queues those that have a registered
 * listener; Update drains that queue on the main thread and calls listeners by type code. Outgoing
 * packets are queued by SendToServer and written during Update, beside a one-second ping that
 * keeps a running RTT. Disconnect notifies the "d" listener, resets state and closes the stream,
 * and AutoReconnect retries after five seconds.
 */
using UnityEngine;
using System;
using System.Net.Sockets;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Text;
using System.Threading;
using System.IO;
using System.Linq;

public class GameClient : MonoBehaviour
{
    private static readonly string HOST_LOCAL = "127.0.0.1";
    private static readonly string HOST_LOCAL_HOME = "192.168.1.8";
    private static readonly string HOST_LOCAL_SBS = "192.168.2.64";

    private static readonly string HOST_DEVELOP = "dev.game-server.example"; 
    private static readonly string HOST_LIVE = "live.game-server.example";
    /// <summary>
    /// The same port is used for every host.
    /// </summary>
    private static readonly int PORT = 15150;
    public static readonly int CLIENT_VERSION = 11;
    public static readonly string CLIENT_VERSION_NAME = "1.2.1";
    /// <summary>
    /// Selects one of the host constants through GetServerHost; the static Server is shared by
    /// every GameClient.
    /// </summary>
    public enum Servers { Local, LocalSBS, LocalCasa, Development, Live };
    public static Servers Server = Servers.Development;
   
    /// <summary>
    /// These are applied to each new TcpClient in Connect: 8192 bytes to receive and 512 to send.
    /// </summary>
    private static readonly int BUFFER_RECEIVE_SIZE = 1024 * 8;
    private static readonly int BUFFER_SEND_SIZE = 512;

    [NonSerialized]
    public int              ID = -1;
    [NonSerialized]
    public long             RTT;
    [NonSerialized]
    public bool             IsConnected;

    /// <summary>
    /// While true, Disconnect returns at once. OnApplicationPause clears it when the app resumes
    /// from the achievements screen.
    /// </summary>
    [NonSerialized]
    public static bool      AvoidDisconnection; // Used to bypass a disconnect

    /// <summary>
    /// When true, Update counts time while disconnected and starts a new connection once more than
    /// five seconds have passed.
    /// </summary>
    public static bool      AutoReconnect;

    private TcpClient                           m_pClientConnection;
    private StreamWriter                        m_pStreamWriter;
    private NetworkStream                       m_pNetworkStream;
    /// <summary>
    /// The read thread fills this queue and UpdateDataReceive drains it on the main thread, so it
    /// is a concurrent queue. Only packets whose type has a registered listener are enqueued.
    /// </summary>
    private ConcurrentQueue<MsgPacket>          m_kReceivedData = new ConcurrentQueue<MsgPacket>();
    private Thread                              m_pReadThread;
    /// <summary>
    /// Maps a one-character type code from MsgPacket.GetType to its handler, with one handler per
    /// code.
    /// </summary>
    private Dictionary<string, Action<MsgPacket>>         m_kListeners = new Dictionary<string, Action<MsgPacket>>();
    /// <summary>
    /// Seconds spent disconnected; OnApplicationPause sets it to 5 so that the next Update
    /// reconnects at once.
    /// </summary>
    private float                               m_fReconnectTimer;
    private float                               m_fPingTimer;
    private float                               m_fBytesTimer;
    /// <summary>
    /// DateTime ticks at the moment the last PING was queued; a PANG's arrival time minus this
    /// gives the RTT.
    /// </summary>
    private long                                m_kLastPingTimeTicks;
    /// <summary>
    /// Set by Disconnect, or by the read thread on an IO failure; the read loop checks it between
    /// frames, and Update treats it as a lost connection.
    /// </summary>
    private bool                                m_bStopReadingThread;
    private bool                                m_bStopWriting;
    /// <summary>
    /// Drained in Update by ProcessWrites.
    /// </summary>
    private Queue<MsgPacket>                    m_kDataToSend = new Queue<MsgPacket>();
    /// <summary>
    /// Characters sent during the last finished window of about one second; see
    /// SendToServerInternal.
    /// </summary>
    private int                                 m_iBps;
    private string                              m_strUsersMatchmakingClasses;
    private int                                 m_iTotalBytesSent;

    //------------------------------------------------------------------------------------------------------------------------
    public void AddListener(string strAction, Action<MsgPacket> pAction)
    {
        // The first handler registered for a code wins; later ones for the same code are ignored,
        // not swapped in.
        if (m_kListeners.ContainsKey(strAction))
            return;

        m_kListeners.Add(strAction, pAction);
    }

    //------------------------------------------------------------------------------------------------------------------------
    void Update()
    {
        if (AutoReconnect)
        {
            if (!IsConnected)
                m_fReconnectTimer += Time.deltaTime;

            // Disconnect does nothing here because the client is not connected. Connect then
            // resets the timer to zero, so attempts repeat about every five seconds.
            if (!IsConnected && m_fReconnectTimer > 5.0f)
            {
                Disconnect("reconnecting");
                Connect();
                // Sent right after the connect starts, before OnConnect knows whether the attempt
                // worked.
                gameObject.SendMessage("OnClientReconnect");
            }
        }

        // The read thread stops by itself when the server closes the connection or it fails.
        if (IsConnected && m_bStopReadingThread)
            Disconnect("connection lost");

        if (IsConnected)
        {
         m_fBytesTimer += Time.deltaTime;
            // Each frame delivers received packets, may queue a ping, then writes everything
            // queued, so a ping queued this frame also goes out this frame.
            UpdateDataReceive();
            UpdatePing();
            ProcessWrites();
        }
    }

    //------------------------------------------------------------------------------------------------------------------------
    private void UpdateDataReceive()
    {
        MsgPacket kData;
        while (m_kReceivedData.TryDequeue(out kData))
        {
            // Listeners are keyed by the one-character code, not by the enum value.
            string strAction = MsgPacket.GetType(kData.Type);
            Action<MsgPacket> pAction = null;

            m_kListeners.TryGetValue(strAction, out pAction);

            if(pAction != null)
                pAction(kData);
        }
    }

    //------------------------------------------------------------------------------------------------------------------------
    private void OnDestroy()
    {
        Disconnect("client destroyed");
    }

    //------------------------------------------------------------------------------------------------------------------------
    void OnApplicationPause(bool bPause)
    {
        // While the achievements screen is up, pause and resume leave the connection alone; the
        // resume only clears the flags, so later pauses disconnect again.
        if (WowGooglePlay.IsShowingAchies)
        {
            if (!bPause)
            {
                UIDebug.Log("no more showing achies");
                WowGooglePlay.IsShowingAchies = false;
                GameClient.AvoidDisconnection = false;
            }
            return;
        }
        else
        {
            if (!AvoidDisconnection)
            {
                Disconnect("paused app");
                // Disconnect zeroed the timer; setting it to 5 makes the next Update, after adding
                // deltaTime, pass the five-second check and reconnect at once when AutoReconnect
                // is on. The timer is set even when Disconnect returned early.
                m_fReconnectTimer = 5.0f;
            }
        }
    }

    //------------------------------------------------------------------------------------------------------------------------
    void OnApplicationQuit()
    {
        Disconnect("app quit");
    }

    //------------------------------------------------------------------------------------------------------------------------
    private void OnConnect(IAsyncResult ar)
    {
        // Runs on a thread-pool thread as the BeginConnect callback, not on the Unity main thread.
        UIDebug.LogAsync("<<<<<<< OnConnect");
        // A failed attempt (no server, or a host that does not resolve) drops this client, so the
        // next retry of Update builds a fresh one. An attempt that a newer one replaced leaves
        // the newer client in place.
        TcpClient pClient = (TcpClient)ar.AsyncState;
        try
        {
            pClient.EndConnect(ar);
        }
        catch (Exception kException)
        {
            Debug.LogWarning("connection failed: " + kException.Message);
            pClient.Close();
            Interlocked.CompareExchange(ref m_pClientConnection, null, pClient);
            return;
        }

        m_pNetworkStream = pClient.GetStream();

        // The !IsConnected check keeps a second callback from starting another read thread over a
        // live connection.
        if (m_pNetworkStream.CanRead && !IsConnected)
        {
            UIDebug.LogAsync("Connected successfully!");
            Debug.Log("Connected successfully!");
            BeginNetworkThreads();
        }
    }


    //------------------------------------------------------------------------------------------------------------------------
    private void BeginNetworkThreads()
    {
        // Both flags are cleared before IsConnected goes true, so Update never sees a connected
        // client with a stopped reader and disconnects it again.
        m_bStopReadingThread = false;
        m_bStopWriting = false;

        IsConnected = true;
        m_pReadThread = null;

        // Every write goes through this writer, which wraps the stream that Disconnect later
        // closes.
        m_pStreamWriter = new StreamWriter(m_pNetworkStream);

        if (m_pReadThread == null)
        {
            UIDebug.LogAsync("Starting READ thread");
            Debug.Log("Starting READ thread");

            m_pReadThread = new Thread(delegate()
            {
                while (!m_bStopReadingThread)
                {
                    ReadDataFromStream();

					// Outside a match or matchmaking, the loop pauses 150 ms between frames;
					// during play it reads again at once.
					if(GameManager.Instance != null && !GameManager.Instance.IsMatchingOrPlaying())
						Thread.Sleep(150);
                }

                Debug.Log("Terminating READ thread");
            });
            // A background thread does not keep the process alive when the app quits.
            m_pReadThread.IsBackground = true;
            m_pReadThread.Start();
        }

    }

    //------------------------------------------------------------------------------------------------------------------------
    private void ProcessWrites()
    {
        // Runs only while connected, so packets queued while disconnected wait here until the next
        // connection.
        if (m_kDataToSend.Count <= 0)
            return;

        if (m_bStopWriting)
        {
            // After a disconnect, the remaining packets are dropped instead of being written.
            m_kDataToSend.Clear();
            return;
        }

        while (m_kDataToSend.Count > 0)
            SendToServerInternal(m_kDataToSend.Dequeue());
    }
    public void ConnectTo(string strCustomHost)
    {
        Connect(strCustomHost);
    }

    //------------------------------------------------------------------------------------------------------------------------
    public void Connect(string strHost = null)
    {
        if (IsConnected)
            return;

        UIDebug.Log("BeginConnect");
        Debug.Log("Connecting to " + GetServerHost());

        // A TcpClient takes one connect, so each attempt builds a fresh one and an earlier attempt
        // still pending is dropped. NoDelay disables Nagle batching so small messages leave at once.
        if (m_pClientConnection != null)
            m_pClientConnection.Close();

        m_pClientConnection = new TcpClient();
        m_pClientConnection.NoDelay = true;
        m_pClientConnection.ReceiveBufferSize = BUFFER_RECEIVE_SIZE;
        m_pClientConnection.SendBufferSize = BUFFER_SEND_SIZE;

        m_fReconnectTimer = 0.0f;
        // A null strHost falls back to the host chosen by Server; ConnectTo passes an explicit
        // one.
        string strUseHost = (strHost == null) ? GetServerHost() 
                                               : strHost;

        // The client is passed as the callback state so that OnConnect can tell which attempt
        // finished.
        m_pClientConnection.BeginConnect(strUseHost, PORT, new AsyncCallback(OnConnect), m_pClientConnection);

    }

    //------------------------------------------------------------------------------------------------------------------------
    public static string GetServerHost()
    {
        // Maps Server to its host constant; any value not listed falls back to the local host.
        if (Server == GameClient.Servers.Local)
            return HOST_LOCAL;
        if (Server == GameClient.Servers.LocalCasa)
            return HOST_LOCAL_HOME;
        if (Server == GameClient.Servers.LocalSBS)
            return HOST_LOCAL_SBS;
		if (Server == GameClient.Servers.Development)
			return HOST_DEVELOP;
		if(Server == GameClient.Servers.Live)
			return HOST_LIVE;
			
        return HOST_LOCAL;
    }

    //------------------------------------------------------------------------------------------------------------------------
    public void Disconnect(string strReason)
    {
        if (AvoidDisconnection)
            return;
		if(!IsConnected)
			return;

        UIDebug.Log("Disconnect  " + strReason);
        Debug.Log("Disconnect " + strReason);

        m_fReconnectTimer = 0.0f;
        // Listeners hear the disconnect synchronously under code "d", before the state below is
        // cleared, so the packet still carries the old ID, e.g. "7_paused app".
        var kData = new MsgPacket(MsgPacket.MsgTypeInfo.MsgTypes.DISCONNECT, ID + "_" + strReason);
        m_kListeners["d"](kData);

        //CLEAN
        ID              = -1;
        RTT             = 0;
        IsConnected     = false;
        // The read thread leaves its loop once its current read returns or fails.
        m_bStopReadingThread = true;
        m_bStopWriting = true;

        if (m_pNetworkStream != null)
        {
            m_pNetworkStream.Flush();
            m_pNetworkStream.Close();
        }
        m_pNetworkStream = null;

        if (m_pClientConnection != null)
            m_pClientConnection.Close();

        m_pClientConnection = null;
        m_pReadThread = null;
    }

    //------------------------------------------------------------------------------------------------------------------------
    private void UpdatePing()
    {
        if (!IsConnected)
            return;

        m_fPingTimer += Time.deltaTime;

        // Fires about once a second; SendPing resets the timer.
        if (m_fPingTimer >= 1.0f)
            SendPing();
    }

    //------------------------------------------------------------------------------------------------------------------------
    private void ReadDataFromStream()
    {
        if (m_pNetworkStream == null)
            return;

        if (m_pNetworkStream.CanRead) // Data from Server?
        {
            try
            {
                // Each frame is a 4-byte length in platform byte order (BitConverter) followed by
                // the payload. ReadExactly waits for the whole frame, however TCP splits it, and
                // throws EndOfStreamException when the server closes the connection.
                byte[] bufferLengthBytes = new byte[4];
                m_pNetworkStream.ReadExactly(bufferLengthBytes, 0, 4);
                // The length is decoded in this device's byte order, so it must match the byte
                // order the server writes.
                int iMessageLength = System.BitConverter.ToInt32(bufferLengthBytes, 0);

                // Read Data
                byte[] buffer = new byte[iMessageLength];
                // A zero length reads nothing, and the frame is skipped.
                m_pNetworkStream.ReadExactly(buffer, 0, iMessageLength);

                // Convert Data
                if (iMessageLength > 0)
                {
                    // The payload is decoded as ASCII, one byte per character, and
                    // OnDataFromServer then parses it on this read thread.
                    var strData = Encoding.ASCII.GetString(buffer, 0, iMessageLength);
                    if (!String.IsNullOrEmpty(strData))
                        OnDataFromServer(strData);
                }
                m_pNetworkStream.Flush();
            }
            catch (IOException kException)
            {
                // The connection is closed or broken: the read loop ends, and Update disconnects.
                Debug.LogWarning(kException.ToString());
                m_bStopReadingThread = true;
            }
            catch (Exception kException)
            {
                // Other exceptions (a malformed packet) are only logged, and the read loop keeps going.
                Debug.LogWarning(kException.ToString());
            }
        }
    }

    //------------------------------------------------------------------------------------------------------------------------
    private void SendPing()
    {
        // Stamped when the ping is queued, not when it is written; ProcessWrites sends it later in
        // the same Update.
        m_kLastPingTimeTicks = DateTime.Now.Ticks;
        m_fPingTimer = 0.0f;

        // The payload is "<ID>_<RTT>", e.g. "7_48", which reports the current smoothed RTT to the
        // server.
        SendToServer(new MsgPacket(MsgPacket.MsgTypeInfo.MsgTypes.PING, ID + "_" + RTT));
    }

    //------------------------------------------------------------------------------------------------------------------------
    public void SendToServer(MsgPacket kData)
    {
        // Only queues the packet; it is written in the next Update that finds the client
        // connected.
        m_kDataToSend.Enqueue(kData);
    }

    //------------------------------------------------------------------------------------------------------------------------
    private void SendToServerInternal(MsgPacket kData)
    {
        if (m_pStreamWriter == null)
        {
            Disconnect("stream writer is null");
            return;
        }

        // Outgoing packets carry no length prefix; the braces from MsgPacket.ToString delimit
        // them, e.g. "{b7_48}".
        string strDataToSend = kData.ToString();
        // Counts characters, not encoded bytes.
        int iBytes = strDataToSend.Length;
        m_iTotalBytesSent += iBytes;

        // The window closes only on a send, and m_iBps includes the packet that closed it. For
        // example, after 1.2 s with 300 characters sent, this one included, Bps becomes 300.
        if (m_fBytesTimer >= 1.0f)
        {
            m_iBps = m_iTotalBytesSent;
            m_fBytesTimer = 0.0f;
            m_iTotalBytesSent = 0;
        }
        try
        {
            m_pStreamWriter.Write(strDataToSend);
            m_pStreamWriter.Flush();
        }
        catch (Exception e)
        {
            // A failed write disconnects, with the exception text as the reason.
            Disconnect("exception during write " + e.ToString());

        }
    }

    //------------------------------------------------------------------------------------------------------------------------
    public int Bps()
    {
        return m_iBps;
    }

    //------------------------------------------------------------------------------------------------------------------------
    public string GetUsersMatchingString()
    {
        return m_strUsersMatchmakingClasses;
    }

    //------------------------------------------------------------------------------------------------------------------------
    private void OnData(MsgPacket kData)
    {
        if (m_kListeners == null)
            return;//===>No Listeners

        int iClientID   = kData.ClientID();
        var strAction   = MsgPacket.GetType(kData.Type);
    }

    //------------------------------------------------------------------------------------------------------------------------
    private void OnDataFromServer(string strData)
    {
        // Called on the read thread for each frame's text.
        MsgPacket kData = new MsgPacket(strData);
        if (kData == null)
            return;

        if (kData.invalidPacket)
            return;

        string strType = MsgPacket.GetType(kData.Type);
        if (string.IsNullOrEmpty(strType))
            return;

        int iClientID = kData.ClientID();

        // The first START sets ID; any later START while ID is already set is only logged.
        if (strType == MsgPacket.GetType(MsgPacket.MsgTypeInfo.MsgTypes.START))
        {
            if (ID == -1)
            {
                ID = iClientID;
                print("received my id " + iClientID);
            }
            else
                print("other id received " + iClientID);
        }

        // Only a PANG carrying this client's ID counts as the answer to its ping.
        if (strType == MsgPacket.GetType(MsgPacket.MsgTypeInfo.MsgTypes.PANG) && iClientID == ID)
        {
            var lastRTT = RTT;
            // Ticks are 100 ns, so dividing by TicksPerMillisecond gives milliseconds; the next
            // line averages this with the old value, e.g. old 40 and new 60 give 50.
            RTT = (DateTime.Now.Ticks - m_kLastPingTimeTicks) / TimeSpan.TicksPerMillisecond;
            RTT = (RTT + lastRTT)/2;
        }

        Action<MsgPacket> pAction = null;
        m_kListeners.TryGetValue(strType, out pAction);

        // Packets without a listener are dropped here, after ID and RTT have already been updated.
        if (pAction != null)
        {
            m_kReceivedData.Enqueue(kData);
        }
    }
}
