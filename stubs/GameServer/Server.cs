// Stand-in for the game's server, which can't be had: a plain console server on 127.0.0.1:15150 that speaks
// the game's wire protocol (client -> server: concatenated "{<type><fields joined by _>}"; server -> client: one message a
// frame, 4-byte little-endian length + ASCII payload, field 0 an integer, never a trailing "_"). It keeps each
// player's record in memory by UDID, answers the menu requests and runs matches with its own simple rules.
//
// Use (tests run it in-process; the port is fixed at 15150 unless Settings.Port says otherwise, 0 = any free port):
//   var server = new GameServer.Server(new GameServer.Settings { MatchSeconds = 30 });
//   server.Start();                 // loads Data/*.json, listens, runs its own threads; throws if the port is taken
//   server.Port                     // the port it listens on
//   server.FindPlayer(udid)         // the PlayerRecord kept for that UDID (or null)
//   server.Stop();                  // closes every connection and stops
//
// Choices beyond the protocol:
// - Casts: skills.json's SkillCastType decides who resolves a skill: Cast and InstantRequireEndCast by the
//   clients' SKILL_HIT after END_CAST (hits de-duplicated per cast, target and reporter; MAGIC_MISSILE two a cast;
//   accepted for 15 s), Instant by the server (SKILL_HIT at once, cooldown in its field 6). Damage, heals, cast
//   times, cooldowns and effect times are the server's own table (Data.cs). FIREBOLT hits make THUNDERBOLT ready and
//   IMMOLATE hits make INCINERATE ready for 10 s. No range check (bot positions are never sent).
// - A dead hero respawns by itself after RespawnSeconds ({z<who>_1_<spawn>} + STATUS_UPDATE); a RESPAWN request
//   before that gets {z<id>_0_<spawn>}.
// - BONUS_COLLECTED: client -> server {r<id>_<bonusId>}; the server broadcasts {r<who>_<bonusId>} to the room, then
//   applies the bonus (type as the client's Bonus.BonusTypes: 2 LIFE +30% of max HP, 1 POWER full mana, 0 SPEED
//   speed 4 for SpeedBonusSeconds, against 3 otherwise) and sends STATUS_UPDATE.
//   BONUS_SPAWNED {q<type>_<pos 0..3>_<bonusId>} every BonusSeconds, at most two bonuses at a time.
// - WARSONG: {X<id>_<who>} takes the centre flag if it is free, {W<id>_<who>} scores if who carries it; the flag
//   drops (Y) when its carrier dies or leaves, and respawns (Z) FlagRespawnSeconds after a capture or drop; Z is
//   also sent at match start (the client hides the flag in OnMatchStart). A capture scores for the capturer's team.
//   Other modes: a kill scores for the killer; first to PointsToWin, or the most points when time runs out, wins.
// - Results: win = the mode's reward, draw = half, loss = 0; XP XpWin/XpDraw/XpLose (doubled by an XP potion);
//   rating +RatingWin / -RatingLose. HP potion: +25% max HP, power potion: +25% damage, for that match.
//   The last human enemy leaving ends the match with result 4 for those left. Leaving the queue refunds the fee
//   and potions. An accepted friend match is a DUEL without a fee.
// - FRIEND_STATUS reply as PLAN.md: {N<id>_<token>_<online>_<nickname>_<motto>_<rank>_<rating>} ("none", rank 0 and
//   rating 0 for an unknown token). A friend token that lost its last character (empty motto) still matches.
//   FRIEND_MATCH_REQUEST to a friend who is offline, unknown or playing answers {Q<id>_<token>} to the requester.
// - SPIN_AND_WIN prizes: 25, 50 or 100 gold, or one XP, health or power potion, as text ("50 gold", "1 xp potion").
//   VALIDATE_PURCHASE always answers -1 (failed): no store can confirm a purchase here.
// - FREE_GOLD, QUEST_COMPLETE and QUEST_SPECIAL_REWARD are not followed by UPDATE_PLAYER_DATA: the client's coin
//   feedback credits that gold itself (UIGoldFeedback), so a new total would be counted twice.
// - Quests: three drawn from quests.json (q00 only if there are too few others), renewed every QuestRefreshSeconds.
//   Progress after each match, by the quest's id, title and description: "kill"/"defeat" counts kills,
//   "flag"/"capture" flag captures, "win"/"victor" won matches, anything else matches played; a quest naming a mode
//   (practice, duel, deathmatch, warsong) counts only that mode.
// - Bots cast when BOT_RANGE reports their target in range; a bot no client reports on (deathmatch, where the
//   clients find no opponent for a bot without a team) casts at a random enemy after 6 s without reports.
// - Client messages whose field 0 is not the connection's ID (stale queue) are ignored; nicknames are kept to
//   printable ASCII without the protocol's separators.
using System;
using System.Buffers.Binary;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace GameServer
{
    class Conn
    {
        public int Id;
        public TcpClient Tcp;
        public NetworkStream Stream;
        public readonly BlockingCollection<byte[]> Out = new BlockingCollection<byte[]>();
        public PlayerRecord Player;
        public Room Room;
        public Hero Hero;
        public Waiting Wait;
        public string InviteToken;               // friend this player invited
        public int InviteClass;
        public bool Closed;
    }

    public partial class Server
    {
        readonly Settings S;
        readonly object m_kLock = new object();
        readonly Random m_kRnd;
        readonly Stopwatch m_kClock = Stopwatch.StartNew();
        GameData D;
        TcpListener m_pListener;
        Thread m_pAcceptThread, m_pTickThread;
        volatile bool m_bRunning;
        readonly List<Conn> m_kConns = new List<Conn>();
        readonly Dictionary<string, PlayerRecord> m_kPlayers = new Dictionary<string, PlayerRecord>();
        readonly Dictionary<string, string> m_kGoogleIds = new Dictionary<string, string>();
        int m_iNextConnId = 1;

        public Server(Settings settings)
        {
            S = settings;
            m_kRnd = S.RandomSeed != 0 ? new Random(S.RandomSeed) : new Random();
        }

        public int Port { get; private set; }

        double Now { get { return m_kClock.Elapsed.TotalSeconds; } }

        public void Start()
        {
            D = GameData.Load(S.DataFolder ?? Path.Combine(AppContext.BaseDirectory, "Data"), S.Log);
            m_pListener = new TcpListener(IPAddress.Parse(S.Host), S.Port);
            m_pListener.Start();
            Port = ((IPEndPoint)m_pListener.LocalEndpoint).Port;
            m_bRunning = true;
            m_pAcceptThread = new Thread(AcceptLoop) { IsBackground = true, Name = "GameServer accept" };
            m_pTickThread = new Thread(TickLoop) { IsBackground = true, Name = "GameServer tick" };
            m_pAcceptThread.Start();
            m_pTickThread.Start();
            Log("listening on " + S.Host + ":" + Port);
        }

        public void Stop()
        {
            if (!m_bRunning)
                return;
            m_bRunning = false;
            m_pListener.Stop();
            List<Conn> conns;
            lock (m_kLock)
                conns = new List<Conn>(m_kConns);
            foreach (Conn c in conns)
                Drop(c);
            m_pAcceptThread.Join();
            m_pTickThread.Join();
            Log("stopped");
        }

        public PlayerRecord FindPlayer(string udid)
        {
            lock (m_kLock)
            {
                PlayerRecord p;
                m_kPlayers.TryGetValue(udid, out p);
                return p;
            }
        }

        void Log(string s)
        {
            if (S.Log != null)
                S.Log.WriteLine("[server] " + s);
        }

        // ---------------------------------------------------------------- network

        void AcceptLoop()
        {
            while (m_bRunning)
            {
                TcpClient tcp;
                try
                {
                    tcp = m_pListener.AcceptTcpClient();
                }
                catch (Exception)
                {
                    continue;   // Stop() closed the listener
                }
                tcp.NoDelay = true;
                var c = new Conn { Tcp = tcp, Stream = tcp.GetStream() };
                lock (m_kLock)
                {
                    if (!m_bRunning)
                    {
                        tcp.Close();
                        return;
                    }
                    c.Id = m_iNextConnId++;
                    m_kConns.Add(c);
                    Send(c, "a" + c.Id);
                }
                Log("connection " + c.Id);
                new Thread(() => WriteLoop(c)) { IsBackground = true }.Start();
                new Thread(() => ReadLoop(c)) { IsBackground = true }.Start();
            }
        }

        void WriteLoop(Conn c)
        {
            try
            {
                foreach (byte[] frame in c.Out.GetConsumingEnumerable())
                    c.Stream.Write(frame, 0, frame.Length);   // length and payload in one write
            }
            catch (Exception)
            {
            }
            Drop(c);
        }

        void ReadLoop(Conn c)
        {
            var buffer = new byte[4096];
            var chars = new char[Encoding.UTF8.GetMaxCharCount(buffer.Length)];
            Decoder decoder = new UTF8Encoding(false).GetDecoder();
            var text = new StringBuilder();
            try
            {
                int n;
                while ((n = c.Stream.Read(buffer, 0, buffer.Length)) > 0)
                {
                    text.Append(chars, 0, decoder.GetChars(buffer, 0, n, chars, 0));
                    while (true)
                    {
                        string s = text.ToString();
                        int open = s.IndexOf('{');
                        int close = open < 0 ? -1 : s.IndexOf('}', open + 1);
                        if (close < 0)
                        {
                            text.Remove(0, open < 0 ? s.Length : open);
                            break;
                        }
                        text.Remove(0, close + 1);
                        if (close > open + 1)
                        {
                            lock (m_kLock)
                            {
                                if (!c.Closed)
                                    Handle(c, s[open + 1], s.Substring(open + 2, close - open - 2));
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
            Drop(c);
        }

        void Drop(Conn c)
        {
            lock (m_kLock)
            {
                if (c.Closed)
                    return;
                LeaveMatch(c, false);
                c.Closed = true;
                m_kConns.Remove(c);
                c.Out.CompleteAdding();
            }
            try
            {
                c.Tcp.Close();
            }
            catch (Exception)
            {
            }
            Log("connection " + c.Id + " closed");
        }

        /// <summary>Queues one framed message; body is "<type><fields>" without the braces.</summary>
        void Send(Conn c, string body)
        {
            if (c == null || c.Closed)
                return;
            if (body.EndsWith("_"))
                Log("BUG: trailing _ in " + body);
            byte[] payload = Encoding.ASCII.GetBytes("{" + body + "}");
            if (payload.Length > 8192)
            {
                Log("BUG: frame too long, dropped: " + body.Substring(0, 40));
                return;
            }
            var frame = new byte[4 + payload.Length];
            BinaryPrimitives.WriteInt32LittleEndian(frame, payload.Length);
            Buffer.BlockCopy(payload, 0, frame, 4, payload.Length);
            try
            {
                c.Out.Add(frame);
            }
            catch (InvalidOperationException)
            {
            }
        }

        void TickLoop()
        {
            while (m_bRunning)
            {
                Thread.Sleep(50);
                lock (m_kLock)
                {
                    try
                    {
                        Tick();
                    }
                    catch (Exception e)
                    {
                        Log("tick failed: " + e);
                    }
                }
            }
        }

        static string F(string[] f, int i)
        {
            return i < f.Length ? f[i] : "";
        }

        static int I(string[] f, int i)
        {
            int v;
            return int.TryParse(F(f, i), out v) ? v : 0;
        }

        /// <summary>Keeps printable ASCII without the protocol's separators.</summary>
        static string Clean(string s, int max)
        {
            var sb = new StringBuilder();
            foreach (char ch in s)
            {
                if (ch >= 32 && ch < 127 && "_{}$|-=,".IndexOf(ch) < 0)
                    sb.Append(ch);
            }
            string r = sb.ToString().Trim();
            return r.Length > max ? r.Substring(0, max) : r;
        }

        static string CleanName(string s)
        {
            string r = Clean(s, 16);
            return r.Length > 0 ? r : "Player";
        }

        /// <summary>Tokens are equal, or one lost its last character (CLASS_SELECT with an empty motto).</summary>
        static bool TokenMatch(string a, string b)
        {
            if (string.IsNullOrEmpty(a) || string.IsNullOrEmpty(b))
                return false;
            return a == b || (a.Length + 1 == b.Length && b.StartsWith(a)) || (b.Length + 1 == a.Length && a.StartsWith(b));
        }

        static int Secs(DateTime t)
        {
            return (int)Math.Ceiling((t - DateTime.UtcNow).TotalSeconds);
        }

        // ---------------------------------------------------------------- messages

        void Handle(Conn c, char type, string data)
        {
            string[] f = data.Split('_');
            int id;
            if (!int.TryParse(f[0], out id) || id != c.Id)
                return;   // stale message queued before this connection's START
            Room room = c.Room;
            try
            {
                Dispatch(c, type, f, data);
            }
            catch (Exception e)
            {
                Log("message {" + type + data + "} failed: " + e);
            }
            if (room != null && !room.Ended)
                Sync(room);
            if (c.Room != null && c.Room != room && !c.Room.Ended)
                Sync(c.Room);
        }

        void Dispatch(Conn c, char type, string[] f, string data)
        {
            if (type == 'b')
            {
                Send(c, "c" + c.Id);
                return;
            }
            if (type == 'e')
            {
                ClassSelect(c, f);
                return;
            }
            if (c.Player == null)
                return;
            switch (type)
            {
                case 'g': MatchRequest(c, f); break;
                case 'h': LeaveMatch(c, true); break;
                case 'o': Relay(c, "o" + data); break;
                case 'p': Relay(c, "p" + data); break;
                case 'r': BonusCollect(c, I(f, 1)); break;
                case 's': StartCast(c, f); break;
                case 't': StopCast(c); break;
                case 'v': SkillHit(c, f); break;
                case 'z': RespawnRequest(c); break;
                case 'M': BotRange(c, f); break;
                case 'X': FlagTaken(c, I(f, 1)); break;
                case 'W': FlagCaptured(c, I(f, 1)); break;
                case 'B': Spin(c, I(f, 1) == 1); break;
                case 'C': ValidatePurchase(c, F(f, 1)); break;
                case 'G': SoftPurchase(c, F(f, 1)); break;
                case 'I': FreeGold(c); break;
                case 'J': GoogleToken(c, F(f, 1)); break;
                case 'L': UsersOnline(c); break;
                case 'N': FriendStatus(c, F(f, 1)); break;
                case 'O': FriendMatchRequest(c, F(f, 1), F(f, 2)); break;
                case 'R': FriendMatchAccept(c, F(f, 1), F(f, 2), F(f, 3)); break;
                case 'Q': FriendMatchDecline(c, F(f, 1), F(f, 2)); break;
                case 'S': QuestComplete(c, F(f, 1)); break;
                case 'T': QuestRefresh(c); break;
                case 'U': QuestSpecialReward(c); break;
                case 'V': Leaderboards(c); break;
                default: break;   // E, F, H, K: accepted, no reply
            }
        }

        void ClassSelect(Conn c, string[] f)
        {
            if (I(f, 1) < S.RequiredClientVersion)
            {
                Send(c, "A" + c.Id);
                return;
            }
            string udid = F(f, 2);
            if (S.BannedUdids.Contains(udid))
            {
                Send(c, "D" + c.Id);
                return;
            }
            PlayerRecord p;
            if (!m_kPlayers.TryGetValue(udid, out p))
            {
                p = new PlayerRecord { Udid = udid, Gold = S.StartGold, FreeGoldNext = DateTime.UtcNow, DailyChestNext = DateTime.UtcNow };
                m_kPlayers[udid] = p;
            }
            p.Nickname = CleanName(F(f, 3));
            p.Class = GameData.ParseClass(F(f, 4), p.Class);
            string token = Clean(F(f, 5), 8);
            if (!(token.Length + 1 == p.FriendToken.Length && p.FriendToken.StartsWith(token)))
                p.FriendToken = token;   // keep the whole token when this one lost its last character
            p.Motto = Clean(string.Join(" ", f.Skip(6)), 40);
            c.Player = p;
            RefreshQuests(p, false);
            Log("login " + c.Id + " " + udid + " " + p.Nickname);

            DateTime now = DateTime.UtcNow;
            Send(c, "f" + c.Id + "_" + p.Nickname + "_" + p.Class + "_" + S.InstanceName
                + "_" + S.GlobalCooldown.ToString(CultureInfo.InvariantCulture) + "_" + (now >= p.DailyChestNext ? 1 : 0)
                + "_" + Secs(p.FreeGoldNext) + "_" + S.FreeGoldAmount + "_" + S.PracticeFee + "_" + S.DuelFee + "_" + S.DeathmatchFee
                + "_" + S.PotCostXp + "_" + S.PotCostHp + "_" + S.PotCostPw + "_" + S.PracticeReward + "_" + S.DuelReward
                + "_" + S.DeathmatchReward + "_" + S.MinLevelForPractice + "_" + S.DuelRequiredMatches + "_" + S.DeathmatchRequiredMatches
                + "_" + S.QuestSpecialRewardPoints + "_" + S.QuestSpecialRewardAmount + "_" + p.QuestPoints + "_" + Secs(p.QuestsExpire)
                + "_" + S.WarsongFee + "_" + S.WarsongReward + "_" + S.WarsongRequiredMatches);
            SendPlayerData(c);
        }

        int SkillLevel(PlayerRecord p, int skill)
        {
            int l;
            return p != null && p.SkillLevels.TryGetValue(skill, out l) ? l : 0;
        }

        void SendPlayerData(Conn c)
        {
            PlayerRecord p = c.Player;
            var sb = new StringBuilder("j" + c.Id + "_");
            for (int i = 0; i < 5; i++)
                sb.Append((i > 0 ? "," : "") + i + p.Level[i].ToString("00") + Math.Min(999, p.Xp[i]).ToString("000"));
            sb.Append("_" + S.ExpNextRateBase + "_" + p.Gold + "_" + S.BaseHp + "_" + S.HpPerLevel + "_" + S.PowerPerLevel
                + "_" + (S.UnlockedWarlock ? 1 : 0) + "_" + (S.UnlockedSorcerer ? 1 : 0) + "_" + S.LevelToUnlockSkill3
                + "_" + S.LevelToUnlockSkill4 + "_" + S.LevelToUnlockSkill5 + "_" + (S.UnlockedPotions ? 1 : 0)
                + "_" + p.PotXp + "_" + p.PotHp + "_" + p.PotPw + "_" + p.Rating + "_" + p.Chests + "_" + p.GamesCompleted);
            foreach (int cls in new[] { GameData.WIZARD, GameData.SHAMAN, GameData.PRIEST, GameData.WARLOCK, GameData.SORCERER })
                sb.Append("_" + string.Join("$", D.ClassSkills[cls].Select(k => SkillLevel(p, k))));
            sb.Append("_" + S.SkillsUpgradeCost + "_" + S.SkillsPowerAddPerLevel + "_" + S.SkillsCdReductionPerLevel + "_" + QuestString(p));
            Send(c, sb.ToString());
        }

        string QuestString(PlayerRecord p)
        {
            if (p.Quests.Count == 0)
                return "-";
            return string.Join("-", p.Quests.Select(q => q.Id + "=" + q.Progress + "=" + q.Status));
        }

        bool RefreshQuests(PlayerRecord p, bool force)
        {
            DateTime now = DateTime.UtcNow;
            if (!force && now < p.QuestsExpire)
                return false;
            p.QuestsExpire = now.AddSeconds(S.QuestRefreshSeconds);
            List<QuestInfo> pool = D.Quests.Where(q => q.Id != "q00").ToList();
            if (pool.Count < 3)
                pool = D.Quests.ToList();
            p.Quests.Clear();
            while (p.Quests.Count < 3 && pool.Count > 0)
            {
                int i = m_kRnd.Next(pool.Count);
                p.Quests.Add(new QuestState { Id = pool[i].Id });
                pool.RemoveAt(i);
            }
            return true;
        }

        void QuestRefresh(Conn c)
        {
            bool changed = RefreshQuests(c.Player, false);
            Send(c, "T" + c.Id + "_" + QuestString(c.Player) + "_" + Secs(c.Player.QuestsExpire));
            if (changed)
                SendPlayerData(c);
        }

        void QuestComplete(Conn c, string questId)
        {
            PlayerRecord p = c.Player;
            QuestState q = p.Quests.FirstOrDefault(x => x.Id == questId && x.Status == 1);
            QuestInfo info = D.Quests.FirstOrDefault(x => x.Id == questId);
            if (q == null || info == null || p.QuestPoints >= S.QuestSpecialRewardPoints)
                return;
            q.Status = 2;
            p.Gold += info.Gold;
            p.QuestPoints = Math.Min(S.QuestSpecialRewardPoints, p.QuestPoints + info.Points);
            Send(c, "S" + c.Id + "_" + questId);   // no player data: the client's coins credit the gold
        }

        void QuestSpecialReward(Conn c)
        {
            PlayerRecord p = c.Player;
            bool ok = p.QuestPoints >= S.QuestSpecialRewardPoints;
            if (ok)
            {
                p.Gold += S.QuestSpecialRewardAmount;
                p.QuestPoints = 0;
            }
            Send(c, "U" + c.Id + "_" + (ok ? 1 : 0));   // no player data: the client's coins credit the gold
        }

        /// <summary>After a match: counts the quests the match advances (see the rules at the top).</summary>
        void CountQuests(PlayerRecord p, int mode, bool won, Hero h)
        {
            string[] modes = { "practice", "duel", "deathmatch", "warsong" };
            foreach (QuestState q in p.Quests)
            {
                QuestInfo info = D.Quests.FirstOrDefault(x => x.Id == q.Id);
                if (info == null || q.Status != 0)
                    continue;
                string t = info.Text;
                List<int> named = Enumerable.Range(0, 4).Where(i => t.Contains(modes[i])).ToList();
                if (named.Count > 0 && !named.Contains(mode - PRACTICE))
                    continue;
                int n = 1;
                if (t.Contains("kill") || t.Contains("defeat"))
                    n = h.Kills;
                else if (t.Contains("flag") || t.Contains("capture"))
                    n = h.Captures;
                else if (t.Contains("win") || t.Contains("victor"))
                    n = won ? 1 : 0;
                q.Progress = Math.Min(info.Amount, q.Progress + n);
                if (q.Progress >= info.Amount)
                    q.Status = 1;
            }
        }

        void SoftPurchase(Conn c, string product)
        {
            PlayerRecord p = c.Player;
            bool ok = false;
            if (product == "PotXp" || product == "PotHp" || product == "PotPw")
            {
                int cost = product == "PotXp" ? S.PotCostXp : product == "PotHp" ? S.PotCostHp : S.PotCostPw;
                if (p.Gold >= cost)
                {
                    p.Gold -= cost;
                    ok = true;
                    if (product == "PotXp")
                        p.PotXp++;
                    else if (product == "PotHp")
                        p.PotHp++;
                    else
                        p.PotPw++;
                }
            }
            else
            {
                SkillInfo k = D.Skills.Values.FirstOrDefault(x => x.Name.Replace("_", "").ToLowerInvariant() == product
                    && D.ClassSkills.Any(cs => cs.Contains(x.Type)));
                if (k != null && !k.NotUpgradable)
                {
                    int level = SkillLevel(p, k.Type);
                    int cost = S.SkillsUpgradeCost * (1 + level);
                    if (level < 9 && p.Gold >= cost)
                    {
                        p.Gold -= cost;
                        p.SkillLevels[k.Type] = level + 1;
                        ok = true;
                    }
                }
            }
            Send(c, "G" + c.Id + "_" + (ok ? 1 : 0) + "_" + p.Gold);
            if (ok)
                SendPlayerData(c);
        }

        void Spin(Conn c, bool free)
        {
            PlayerRecord p = c.Player;
            DateTime now = DateTime.UtcNow;
            string result = "fail";
            if (free ? now >= p.DailyChestNext : p.Chests > 0)
            {
                if (free)
                    p.DailyChestNext = now.AddSeconds(S.DailyChestSeconds);
                else
                    p.Chests--;
                switch (m_kRnd.Next(6))
                {
                    case 0: p.Gold += 25; result = "25 gold"; break;
                    case 1: p.Gold += 50; result = "50 gold"; break;
                    case 2: p.Gold += 100; result = "100 gold"; break;
                    case 3: p.PotXp++; result = "1 xp potion"; break;
                    case 4: p.PotHp++; result = "1 health potion"; break;
                    default: p.PotPw++; result = "1 power potion"; break;
                }
            }
            Send(c, "B" + c.Id + "_" + result);
            SendPlayerData(c);
        }

        /// <summary>No store can confirm a purchase here: always "failed" (-1), echoing the product.</summary>
        void ValidatePurchase(Conn c, string product)
        {
            product = new string(product.Where(ch => char.IsAsciiLetterOrDigit(ch) || ch == '-' || ch == '.').ToArray());
            Send(c, "C" + c.Id + "_-1_" + (product == "" ? "none" : product));
            SendPlayerData(c);
        }

        void FreeGold(Conn c)
        {
            PlayerRecord p = c.Player;
            DateTime now = DateTime.UtcNow;
            if (now < p.FreeGoldNext)
            {
                Send(c, "I" + c.Id + "_fail_" + Secs(p.FreeGoldNext));
                return;
            }
            p.Gold += S.FreeGoldAmount;
            p.FreeGoldNext = now.AddSeconds(S.FreeGoldSeconds);
            Send(c, "I" + c.Id + "_" + S.FreeGoldAmount + "_" + Secs(p.FreeGoldNext));   // no player data: the client's coins credit the gold
        }

        void GoogleToken(Conn c, string googleId)
        {
            if (googleId == "")
                return;
            string udid;
            PlayerRecord other;
            if (m_kGoogleIds.TryGetValue(googleId, out udid) && udid != c.Player.Udid && m_kPlayers.TryGetValue(udid, out other))
                Send(c, "J" + c.Id + "_" + udid + "_" + other.Nickname);
            else
                m_kGoogleIds[googleId] = c.Player.Udid;
        }

        void UsersOnline(Conn c)
        {
            Func<int, int> count = mode => m_kRooms.Where(r => r.Mode == mode).Sum(r => r.Heroes.Count(h => !h.IsBot))
                + m_kQueue.Count(w => w.Mode == mode);
            Send(c, "L" + c.Id + "_" + m_kConns.Count(x => x.Player != null) + "_" + count(PRACTICE) + "_" + count(DUEL) + "_" + count(DEATHMATCH));
        }

        void Leaderboards(Conn c)
        {
            List<PlayerRecord> top = m_kPlayers.Values.OrderByDescending(x => x.Rating).ThenByDescending(x => x.GamesCompleted).Take(100).ToList();
            if (!top.Contains(c.Player))
                top[99] = c.Player;
            var entries = new string[100];
            for (int i = 0; i < 100; i++)
            {
                if (i >= top.Count)
                {
                    entries[i] = "";
                    continue;
                }
                PlayerRecord p = top[i];
                string levels = "";
                foreach (int cls in new[] { GameData.WIZARD, GameData.SHAMAN, GameData.PRIEST, GameData.WARLOCK, GameData.SORCERER })
                    levels += p.Level[cls] >= 10 ? "A" : p.Level[cls].ToString();
                entries[i] = p.Nickname + "-" + p.Rating + "-" + p.GamesCompleted + "-" + levels + "-" + (p == c.Player ? 1 : 0);
            }
            Send(c, "V" + c.Id + "_" + string.Join("$", entries));
        }

        // ---------------------------------------------------------------- friends

        Conn FindOnline(string token)
        {
            return m_kConns.FirstOrDefault(x => x.Player != null && TokenMatch(x.Player.FriendToken, token));
        }

        void FriendStatus(Conn c, string token)
        {
            if (token == "")
                return;
            PlayerRecord q = m_kPlayers.Values.FirstOrDefault(x => TokenMatch(x.FriendToken, token));
            if (q == null)
            {
                Send(c, "N" + c.Id + "_" + token + "_0_none__0_0");
                return;
            }
            bool online = m_kConns.Any(x => x.Player == q);
            Send(c, "N" + c.Id + "_" + token + "_" + (online ? 1 : 0) + "_" + q.Nickname + "_" + q.Motto + "_" + q.Level[q.Class] + "_" + q.Rating);
        }

        /// <summary>"myToken" fields carry the whole token: mend a record token that lost its last character.</summary>
        static void MendToken(PlayerRecord p, string token)
        {
            token = Clean(token, 8);
            if (token.Length == p.FriendToken.Length + 1 && token.StartsWith(p.FriendToken))
                p.FriendToken = token;
        }

        void FriendMatchRequest(Conn c, string token, string className)
        {
            Conn friend = FindOnline(token);
            if (friend == null || friend == c || friend.Room != null)
            {
                Send(c, "Q" + c.Id + "_" + (token == "" ? "none" : token));
                return;
            }
            c.InviteToken = friend.Player.FriendToken;
            c.InviteClass = GameData.ParseClass(className, c.Player.Class);
            Send(friend, "O" + friend.Id + "_" + c.Player.FriendToken);
        }

        void FriendMatchAccept(Conn c, string requesterToken, string myToken, string className)
        {
            MendToken(c.Player, myToken);
            Conn r = FindOnline(requesterToken);
            if (r == null || r == c || r.Room != null || !TokenMatch(r.InviteToken, c.Player.FriendToken))
            {
                Send(c, "Q" + c.Id + "_" + (requesterToken == "" ? "none" : requesterToken));
                return;
            }
            Send(r, "R" + r.Id + "_" + c.Player.FriendToken);
            LeaveMatch(r, false);
            LeaveMatch(c, false);
            r.InviteToken = null;
            c.Player.Class = GameData.ParseClass(className, c.Player.Class);
            r.Player.Class = r.InviteClass;
            Send(r, "m" + r.Id + "_" + DUEL + "_" + S.MapName);
            Send(c, "m" + c.Id + "_" + DUEL + "_" + S.MapName);
            CreateRoom(DUEL, new List<Waiting> {
                new Waiting { Conn = r, Mode = DUEL, Class = r.InviteClass },
                new Waiting { Conn = c, Mode = DUEL, Class = c.Player.Class } }, true);
        }

        void FriendMatchDecline(Conn c, string otherToken, string myToken)
        {
            MendToken(c.Player, myToken);
            Conn o = FindOnline(otherToken);
            if (o != null && o != c)
            {
                Send(o, "Q" + o.Id + "_" + c.Player.FriendToken);
                if (TokenMatch(o.InviteToken, c.Player.FriendToken))
                    o.InviteToken = null;
            }
            c.InviteToken = null;
        }
    }
}
