// Test harness: the start's scene built in this process (as stubs/UnityPlayer builds it), the server stand-in
// on loopback, frames run in real time; Peer is a raw protocol client or server for exact packets.
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using GameServer;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public sealed class Play : IDisposable
{
    public readonly Server Server;
    public readonly GameManager Game;
    public readonly string Folder;
    readonly StringWriter m_kLog = new StringWriter();

    public Play(Settings kSettings = null, bool bServer = true, string strFolder = null)
    {
        Folder = strFolder ?? Directory.CreateTempSubdirectory("play").FullName;
        if (bServer)
        {
            Server = new Server(kSettings ?? new Settings());
            Server.Start();
        }

        Engine.Reset();
        Commands.Quit = false;
        GameClient.AvoidDisconnection = false;
        GoogleIAB.TestPaysPurchases = false;
        PlayerPrefs.StoragePath = Path.Combine(Folder, "PlayerPrefs.txt");
        Debug.Output = TextWriter.Synchronized(m_kLog);
        Game = Scene.Build();
        Commands.Step();
    }

    public string Log { get { lock (m_kLog) return m_kLog.ToString(); } }

    public string Do(string strCommand)
    {
        return Commands.Run(strCommand);
    }

    public string Show()
    {
        return Commands.Show();
    }

    /// <summary>Runs frames in real time until the condition holds or the time is up; returns the condition.</summary>
    public bool Until(Func<bool> pCondition, double fSeconds = 10)
    {
        DateTime kEnd = DateTime.Now.AddSeconds(fSeconds);
        while (!pCondition())
        {
            if (DateTime.Now > kEnd)
                return false;
            Commands.Step();
        }
        return true;
    }

    public void Wait(double fSeconds)
    {
        Until(() => false, fSeconds);
    }

    public bool InMainMenu()
    {
        return Game.MainMenu.gameObject.activeSelf && Game.IsConnected() && !Game.IsMatchingOrPlaying();
    }

    public void Login(string strClassClick = "OnFrostWizardClick")
    {
        Do("click GameManager " + strClassClick);
        Assert.True(Until(InMainMenu), "main menu not reached:\n" + Show());
        if (Until(() => Game.UnlockedUI.gameObject.activeSelf, 0.2))
            Do("click UnlockedUI OnDismissClick");      // the potions unlocked are announced at the first login
    }

    public void StartMatch(string strMode)
    {
        Do("click MainMenu OnPlayClick");
        Do("click " + strMode + " OnRequestClick");
        Assert.True(Until(() => Game.ThePlayer.IsPlaying && !Game.ThePlayer.IsDead(), 20), "match not started:\n" + Show());
    }

    public PlayerRecord Record()
    {
        return Server.FindPlayer(GameManager.UDID);
    }

    public void Dispose()
    {
        Engine.ApplicationQuit();
        Engine.Reset();
        if (Server != null)
            Server.Stop();
    }
}

/// <summary>A raw protocol peer: a second client of the server stand-in, or a server of the test's own.</summary>
public sealed class Peer : IDisposable
{
    public const int PORT = 15150;
    readonly TcpListener m_pListener;
    TcpClient m_pClient;
    NetworkStream m_pStream;
    readonly BlockingCollection<string> m_kReceived = new BlockingCollection<string>();
    readonly StringBuilder m_kPending = new StringBuilder();
    public int ID = -1;

    Peer(TcpListener pListener)
    {
        m_pListener = pListener;
    }

    /// <summary>Connects to the server stand-in as a client; messages received are full "{...}" payloads.</summary>
    public static Peer Connect()
    {
        Peer pPeer = new Peer(null);
        pPeer.Attach(new TcpClient("127.0.0.1", PORT), true);
        pPeer.ID = int.Parse(pPeer.Next('a').Substring(2).TrimEnd('}'));
        return pPeer;
    }

    /// <summary>Listens on the game's port in place of the server; Accept waits for the game to connect.</summary>
    public static Peer Listen()
    {
        TcpListener pListener = new TcpListener(IPAddress.Loopback, PORT);
        pListener.Start();
        return new Peer(pListener);
    }

    public bool Accept(Play pPlay, double fSeconds = 10)
    {
        System.Threading.Tasks.Task<TcpClient> kAccept = m_pListener.AcceptTcpClientAsync();
        if (!pPlay.Until(() => kAccept.IsCompleted, fSeconds))
            return false;
        Attach(kAccept.Result, false);
        return true;
    }

    void Attach(TcpClient pClient, bool bFramed)
    {
        m_pClient = pClient;
        m_pStream = pClient.GetStream();
        System.Threading.Thread pThread = new System.Threading.Thread(() => ReadLoop(bFramed));
        pThread.IsBackground = true;
        pThread.Start();
    }

    void ReadLoop(bool bFramed)
    {
        try
        {
            byte[] aBuffer = new byte[8192];
            while (true)
            {
                if (bFramed)
                {
                    byte[] aLength = ReadExactly(4);
                    m_kReceived.Add(Encoding.ASCII.GetString(ReadExactly(BitConverter.ToInt32(aLength, 0))));
                    continue;
                }

                int iRead = m_pStream.Read(aBuffer, 0, aBuffer.Length);
                if (iRead <= 0)
                    break;
                m_kPending.Append(Encoding.UTF8.GetString(aBuffer, 0, iRead));
                string strAll = m_kPending.ToString();
                int iEnd;
                while ((iEnd = strAll.IndexOf('}')) >= 0)
                {
                    m_kReceived.Add(strAll.Substring(strAll.IndexOf('{'), iEnd - strAll.IndexOf('{') + 1));
                    strAll = strAll.Substring(iEnd + 1);
                }
                m_kPending.Clear().Append(strAll);
            }
        }
        catch (Exception)
        {
        }
        m_kReceived.CompleteAdding();
    }

    byte[] ReadExactly(int iCount)
    {
        byte[] aData = new byte[iCount];
        int iDone = 0;
        while (iDone < iCount)
        {
            int iRead = m_pStream.Read(aData, iDone, iCount - iDone);
            if (iRead <= 0)
                throw new EndOfStreamException();
            iDone += iRead;
        }
        return aData;
    }

    /// <summary>As a client: sends "{...}" as the game does. As the test's server: sends one length-prefixed frame.</summary>
    public void Send(string strMessage)
    {
        byte[] aData = Encoding.ASCII.GetBytes(strMessage);
        if (m_pListener != null)
            SendRaw(BitConverter.GetBytes(aData.Length));
        SendRaw(aData);
    }

    public void SendRaw(byte[] aData)
    {
        m_pStream.Write(aData, 0, aData.Length);
        m_pStream.Flush();
    }

    /// <summary>Ends the sending side only: the other end reads the end of the stream, its writes still arrive.</summary>
    public void StopSending()
    {
        m_pClient.Client.Shutdown(SocketShutdown.Send);
    }

    /// <summary>The next message of that type (other messages are skipped), or null after the timeout.</summary>
    public string Next(char cType, double fSeconds = 10, Play pPlay = null)
    {
        DateTime kEnd = DateTime.Now.AddSeconds(fSeconds);
        while (DateTime.Now < kEnd)
        {
            string strMessage;
            if (m_kReceived.TryTake(out strMessage, pPlay == null ? 100 : 0))
            {
                if (strMessage.Length > 1 && strMessage[1] == cType)
                    return strMessage;
            }
            else if (pPlay != null)
            {
                Commands.Step();
            }
            else if (m_kReceived.IsCompleted)
            {
                return null;
            }
        }
        return null;
    }

    /// <summary>Logs in as a client: CLASS_SELECT, then waits for CLASS_CONFIRM.</summary>
    public void Login(string strUdid, string strNickname, string strToken, string strClass = "WIZARD", string strMotto = "hi")
    {
        Send("{e" + ID + "_11_" + strUdid + "_" + strNickname + "_" + strClass + "_" + strToken + "_" + strMotto + "}");
        Assert.NotNull(Next('f'));
    }

    public void Dispose()
    {
        if (m_pClient != null)
            m_pClient.Close();
        if (m_pListener != null)
            m_pListener.Stop();
    }
}
