// Stand-in for the game's server (stubs/GameServer): matchmaking, rooms, casts, hits, status, deaths, respawns,
// bonuses, warsong flags, bots and match results, with the server's own simple rules.
using System;
using System.Collections.Generic;
using System.Linq;

namespace GameServer
{
    /// <summary>
    /// Tick groups queued requests by mode into rooms once enough are waiting or the bot-fill delay
    /// has passed, fills the remaining places with bots, and runs RoomTick on each room, which
    /// completes timed casts, respawns heroes, regenerates mana, drives bots, spawns bonuses and
    /// the flag, and sends the clock and changed statuses. TryCast validates a cast, and Complete
    /// then either resolves it through Apply or records it so that clients' hit reports within the
    /// window get applied. Apply may call Kill, whose point check may run EndMatch to pay rewards
    /// and remove the room, so loops recheck room.Ended after such calls.
    /// </summary>
    enum Fx { Frozen, Stunned, Poly, Silenced, Rooted, Feared, Invisible, Blazing, Thunder, Incinerate, IceBarrier, HolyShield, MagicBarrier, Slow, Speed, Count }

    class Waiting
    {
        public Conn Conn;
        public int Mode, Class, Pots, Fee;       // Pots: 1 xp, 2 hp, 4 power
        public double Time;
    }

    class Cast
    {
        public SkillInfo Skill;
        public int Target;
        public string Pos, Dir;
        public double EndAt;
    }

    /// <summary>A cast whose hits the clients report (SKILL_HIT), de-duplicated per target and per reporter.</summary>
    class CastRecord
    {
        public int Skill, MaxHits;
        public double Time;
        public readonly Dictionary<int, int> Accepted = new Dictionary<int, int>();
        public readonly Dictionary<long, int> Reports = new Dictionary<long, int>();
    }

    class Hero
    {
        public int Id, Class, Team = -1, Spawn, Rank;
        public string Nick;
        public Conn Conn;                        // null for a bot
        public bool IsBot { get { return Conn == null; } }
        public int Hp, MaxHp, Mana = 10, Absorb, IceAbsorb, Charges, Points, Kills, Deaths, Captures;
        public double NextMana, RespawnAt, Gcd, NextResend;
        public bool Dead, XpPot, HadIce;
        public float Power = 1;
        public readonly double[] Until = new double[(int)Fx.Count];
        public readonly Dictionary<int, double> Cooldowns = new Dictionary<int, double>();
        public Cast Pending;
        public readonly List<CastRecord> Casts = new List<CastRecord>();
        public string LastStatus;
        public int BotTarget = -1;
        public bool BotInRange;
        public double BotRangeAt = -100, BotNextCast;
    }

    class Room
    {
        public int Id, Mode;
        public readonly List<Hero> Heroes = new List<Hero>();
        public double Start, NextSecond, NextBonus, FlagRespawnAt;
        public int BluePoints, RedPoints, FlagState = 2, FlagCarrier = -1;   // flag: 0 at the centre, 1 carried, 2 away
        public readonly Dictionary<int, int[]> Bonuses = new Dictionary<int, int[]>();   // id -> type, position
        public int NextBonusId;
        public bool Friend, Ended;
    }

    public partial class Server
    {
        const int PRACTICE = 5, DUEL = 6, DEATHMATCH = 7, WARSONG = 8, BLUE = 44, RED = 66;
        const double HitWindow = 15;
        static readonly string[] ModeNames = { "PRACTICE", "DUEL", "DEATHMATCH", "WARSONG" };
        static readonly string[] BotNames = { "Grimble", "Vexa", "Murlok", "Tosk", "Elwyn", "Brakka", "Sylas", "Orin" };

        readonly List<Waiting> m_kQueue = new List<Waiting>();
        readonly List<Room> m_kRooms = new List<Room>();
        int m_iNextBotId = 100001, m_iNextRoomId = 1;

        int RoomSize(int mode)
        {
            return mode == DEATHMATCH ? Math.Max(2, S.DeathmatchPlayers) : mode == WARSONG ? 2 * Math.Max(1, S.WarsongTeamSize) : 2;
        }

        int Fee(int mode)
        {
            return mode == PRACTICE ? S.PracticeFee : mode == DUEL ? S.DuelFee : mode == DEATHMATCH ? S.DeathmatchFee : S.WarsongFee;
        }

        int Reward(int mode)
        {
            return mode == PRACTICE ? S.PracticeReward : mode == DUEL ? S.DuelReward : mode == DEATHMATCH ? S.DeathmatchReward : S.WarsongReward;
        }

        bool On(Hero h, Fx fx)
        {
            return h.Until[(int)fx] > Now;
        }

        static bool IsEnemy(Hero a, Hero b)
        {
            return a != b && (a.Team == -1 || a.Team != b.Team);
        }

        static bool IsAlly(Hero a, Hero b)
        {
            return a == b || (a.Team != -1 && a.Team == b.Team);
        }

        static Hero Find(Room room, int id)
        {
            return room.Heroes.FirstOrDefault(h => h.Id == id);
        }

        static IEnumerable<Hero> Humans(Room room)
        {
            return room.Heroes.Where(h => !h.IsBot).ToList();
        }

        void Broadcast(Room room, string body, Hero except = null)
        {
            foreach (Hero h in Humans(room))
            {
                if (h != except)
                    Send(h.Conn, body);
            }
        }

        /// <summary>Sends type + recipient id + rest to each member (messages whose field 0 means nothing).</summary>
        void BroadcastId(Room room, string type, string rest)
        {
            foreach (Hero h in Humans(room))
                Send(h.Conn, type + h.Conn.Id + rest);
        }

        // ---------------------------------------------------------------- matchmaking

        void MatchRequest(Conn c, string[] f)
        {
            int mode = Array.IndexOf(ModeNames, F(f, 1)) + PRACTICE;
            if (mode < PRACTICE)
                return;
            LeaveMatch(c, false);
            PlayerRecord p = c.Player;
            if (p.Gold < Fee(mode))
            {
                Send(c, "i" + c.Id);
                return;
            }
            var w = new Waiting { Conn = c, Mode = mode, Fee = Fee(mode), Time = Now };
            p.Gold -= w.Fee;
            string pots = F(f, 4);
            w.Pots = (Take(ref p.PotXp, pots, 0) ? 1 : 0) | (Take(ref p.PotHp, pots, 1) ? 2 : 0) | (Take(ref p.PotPw, pots, 2) ? 4 : 0);
            if (F(f, 2) != "")
                p.Nickname = CleanName(F(f, 2));
            p.Class = w.Class = GameData.ParseClass(F(f, 3), p.Class);
            SendPlayerData(c);
            c.Wait = w;
            m_kQueue.Add(w);
            Send(c, "m" + c.Id + "_" + mode + "_" + S.MapName);
        }

        /// <summary>Uses one potion when its flag (MATCH_REQUEST field 4) is set and one is owned.</summary>
        static bool Take(ref int count, string flags, int i)
        {
            if (flags.Length <= i || flags[i] != '1' || count <= 0)
                return false;
            count--;
            return true;
        }

        void Tick()
        {
            foreach (int mode in new[] { PRACTICE, DUEL, DEATHMATCH, WARSONG })
            {
                List<Waiting> waiting = m_kQueue.Where(w => w.Mode == mode).ToList();
                int humans = mode == PRACTICE ? 1 : RoomSize(mode);
                while (waiting.Count > 0 && (waiting.Count >= humans || Now - waiting[0].Time >= S.BotFillSeconds))
                {
                    List<Waiting> group = waiting.Take(humans).ToList();
                    waiting.RemoveRange(0, group.Count);
                    CreateRoom(mode, group, false);
                }
            }
            foreach (Room room in m_kRooms.ToList())
                RoomTick(room);
        }

        void CreateRoom(int mode, List<Waiting> group, bool friend)
        {
            var room = new Room { Id = m_iNextRoomId++, Mode = mode, Start = Now, NextSecond = Now + 1, NextBonus = Now + S.BonusSeconds, Friend = friend };
            foreach (Waiting w in group)
            {
                m_kQueue.Remove(w);
                w.Conn.Wait = null;
                AddHero(room, w.Conn, w.Class, w.Pots);
            }
            while (room.Heroes.Count < RoomSize(mode))
                AddHero(room, null, m_kRnd.Next(5), 0);
            for (int i = 0; i < room.Heroes.Count; i++)
            {
                room.Heroes[i].Team = mode == WARSONG ? (i % 2 == 0 ? BLUE : RED) : -1;
                room.Heroes[i].Spawn = mode == WARSONG ? i / 2 : i;
            }
            m_kRooms.Add(room);

            string users = string.Concat(room.Heroes.Select(h => h.Nick + "$" + h.Id + "$" + h.Class + "$" + h.Team + "$" + h.Spawn + "$" + h.Rank + "|"));
            BroadcastId(room, "l", "_" + room.Id + "_" + mode + "_" + users + "_" + S.PointsToWin);
            Sync(room);
            SendClock(room);
            if (mode == WARSONG)
            {
                room.FlagState = 0;
                BroadcastId(room, "Z", "");
            }
            Log("match " + room.Id + " mode " + mode + ": " + users);
        }

        void AddHero(Room room, Conn c, int cls, int pots)
        {
            var h = new Hero { Conn = c, Class = cls };
            if (c != null)
            {
                PlayerRecord p = c.Player;
                int level = p.Level[cls];
                h.Id = c.Id;
                h.Nick = p.Nickname;
                h.Rank = level;
                h.MaxHp = S.BaseHp + level * S.HpPerLevel;
                if ((pots & 2) != 0)
                    h.MaxHp = h.MaxHp * 5 / 4;
                h.Power = 1 + (level - 1) * S.PowerPerLevel / 100f;
                if ((pots & 4) != 0)
                    h.Power *= 1.25f;
                h.XpPot = (pots & 1) != 0;
                c.Room = room;
                c.Hero = h;
            }
            else
            {
                h.Id = m_iNextBotId++;
                List<string> names = BotNames.Where(n => room.Heroes.All(x => x.Nick != n)).ToList();
                h.Nick = names.Count > 0 ? names[m_kRnd.Next(names.Count)] : "Bot" + h.Id;
                h.Rank = -1;
                h.MaxHp = S.BaseHp + S.HpPerLevel;
                h.Power = S.BotPowerPercent / 100f;
                h.BotNextCast = Now + 3;
            }
            h.Hp = h.MaxHp;
            h.NextMana = Now + S.ManaRegenSeconds;
            room.Heroes.Add(h);
        }

        /// <summary>Leaves the queue (refunding fee and potions) or the room (MATCH_LEAVE, or a dropped connection).</summary>
        void LeaveMatch(Conn c, bool notifySelf)
        {
            if (c.Wait != null)
            {
                Waiting w = c.Wait;
                m_kQueue.Remove(w);
                c.Wait = null;
                c.Player.Gold += w.Fee;
                c.Player.PotXp += w.Pots & 1;
                c.Player.PotHp += (w.Pots >> 1) & 1;
                c.Player.PotPw += (w.Pots >> 2) & 1;
                if (notifySelf)
                    SendPlayerData(c);
            }
            Room room = c.Room;
            Hero h = c.Hero;
            c.Room = null;
            c.Hero = null;
            if (notifySelf)
                Send(c, "i" + c.Id);
            if (room == null)
                return;
            room.Heroes.Remove(h);
            Broadcast(room, "i" + h.Id);
            Log("match " + room.Id + ": " + h.Id + " left");
            if (room.FlagState == 1 && room.FlagCarrier == h.Id)
                DropFlag(room);
            if (!room.Heroes.Any(x => !x.IsBot))
            {
                room.Ended = true;
                m_kRooms.Remove(room);
            }
            else if (Humans(room).All(x => !room.Heroes.Any(y => IsEnemy(x, y))))
                EndMatch(room, true);
        }

        void Relay(Conn c, string body)
        {
            if (c.Room != null && !c.Room.Ended)
                Broadcast(c.Room, body, c.Hero);
        }

        // ---------------------------------------------------------------- room clock

        void RoomTick(Room room)
        {
            if (Now - room.Start >= S.MatchSeconds)
            {
                EndMatch(room, false);
                return;
            }
            foreach (Hero h in room.Heroes.ToList())
            {
                if (h.Pending != null && Now >= h.Pending.EndAt)
                    Complete(room, h, h.Pending);
                if (room.Ended)
                    return;
                if (h.Dead && Now >= h.RespawnAt)
                    Respawn(room, h);
                if (!h.Dead && h.Mana < 10 && Now >= h.NextMana)
                {
                    h.Mana++;
                    h.NextMana = Now + S.ManaRegenSeconds;
                }
                if (h.Mana >= 10)
                    h.NextMana = Now + S.ManaRegenSeconds;
                if (h.IsBot && !h.Dead)
                    BotThink(room, h);
                if (room.Ended)
                    return;
            }
            if (Now >= room.NextBonus)
                SpawnBonus(room);
            if (room.Mode == WARSONG && room.FlagState == 2 && Now >= room.FlagRespawnAt)
            {
                room.FlagState = 0;
                BroadcastId(room, "Z", "");
            }
            if (Now >= room.NextSecond)
            {
                room.NextSecond += 1;
                SendClock(room);
            }
            Sync(room);
        }

        int SecondsLeft(Room room)
        {
            return Math.Max(0, S.MatchSeconds - (int)(Now - room.Start));
        }

        void SendClock(Room room)
        {
            BroadcastId(room, "k", "_" + SecondsLeft(room) + "_" + S.MatchSeconds + "_0");
        }

        string StatusBody(Hero h)
        {
            Func<Fx, char> b = fx => On(h, fx) ? '1' : '0';
            int speed = h.Dead || On(h, Fx.Frozen) || On(h, Fx.Stunned) || On(h, Fx.Rooted) ? 0 : On(h, Fx.Blazing) ? 6 : On(h, Fx.Slow) ? 2 : On(h, Fx.Speed) ? 4 : 3;
            string cc = "" + b(Fx.Frozen) + b(Fx.Stunned) + b(Fx.Poly) + b(Fx.Silenced) + b(Fx.Rooted) + b(Fx.Feared) + b(Fx.Invisible) + Math.Min(9, h.Charges);
            string buffs = "" + b(Fx.Blazing) + b(Fx.Thunder) + b(Fx.Incinerate) + b(Fx.IceBarrier) + b(Fx.HolyShield);
            int respawn = h.Dead ? Math.Max(0, (int)Math.Floor(h.RespawnAt - Now)) : 0;   // whole seconds left: the client adds 1
            return "w" + h.Id + "_" + cc + "_" + buffs + "_" + (h.Dead ? 0 : Math.Max(1, h.Hp)) + "_" + h.MaxHp + "_" + h.Mana
                + "_" + speed + "_" + respawn + "_" + (On(h, Fx.MagicBarrier) ? h.Absorb : 0);
        }

        /// <summary>Sends STATUS_UPDATE for each hero whose status changed, and for all every 3 s.</summary>
        void Sync(Room room)
        {
            if (room.Ended)
                return;
            foreach (Hero h in room.Heroes)
            {
                bool ice = On(h, Fx.IceBarrier);
                if (h.HadIce && !ice && !h.Dead)
                    AddRecord(h, GameData.FROST_NOVA);   // the clients blow a FROST_NOVA when the barrier goes
                h.HadIce = ice;
                string body = StatusBody(h);
                if (body != h.LastStatus || Now >= h.NextResend)
                {
                    Broadcast(room, body);
                    h.LastStatus = body;
                    h.NextResend = Now + 3;
                }
            }
        }

        // ---------------------------------------------------------------- casts

        void StartCast(Conn c, string[] f)
        {
            string refused = c.Room == null || c.Room.Ended ? "not in a match" : TryCast(c.Room, c.Hero, I(f, 2), I(f, 1), F(f, 3), F(f, 4), F(f, 5));
            if (refused == null)
                return;
            Log("cast " + F(f, 2) + " by " + c.Id + " refused: " + refused);
            Send(c, "u" + c.Id + "_" + c.Id + "_0");
        }

        bool Blocked(Hero h, SkillInfo k)
        {
            if (h.Dead || On(h, Fx.Silenced))
                return true;
            if ((On(h, Fx.Frozen) || On(h, Fx.Stunned)) && !k.CastableInCC)
                return true;
            return (On(h, Fx.Poly) || On(h, Fx.Feared)) && !k.CastableInCC && !k.CastableInPolyFear;
        }

        /// <summary>Validates and starts a cast; returns why it failed, or null.</summary>
        string TryCast(Room room, Hero h, int skill, int targetId, string pos, string dir, string heroPos)
        {
            SkillInfo k;
            if (!D.Skills.TryGetValue(skill, out k) || !D.ClassSkills[h.Class].Contains(skill))
                return "not a skill of the class";
            if (h.Pending != null)
                return "already casting";
            if (Blocked(h, k))
                return "dead or crowd-controlled";
            if (h.Mana <= 0 || h.Mana < k.Mana)
                return "no mana";
            double cd;
            if (Now < h.Gcd - 0.25 || (k.HasCooldown && h.Cooldowns.TryGetValue(skill, out cd) && Now < cd - 0.25))
                return "cooldown";
            Fx activation = skill == GameData.THUNDERBOLT ? Fx.Thunder : Fx.Incinerate;
            if (k.NeedActivation && !On(h, activation))
                return "not activated";
            Hero t = Find(room, targetId);
            if (k.Target == 'S' || (k.Target == 'A' && (t == null || t.Dead || !IsAlly(h, t))))
                t = h;
            else if ((k.Target == 'E' || k.Target == 'X') && (t == null || t.Dead || (k.Target == 'E' && !IsEnemy(h, t))))
                return "no target";
            else if (t != null && t.Dead)
                t = null;

            h.Gcd = Now + S.GlobalCooldown;
            if (skill != GameData.INVISIBILITY)
                h.Until[(int)Fx.Invisible] = 0;
            if (k.NeedActivation)
                h.Until[(int)activation] = 0;
            var cast = new Cast { Skill = k, Target = t == null ? -1 : t.Id, Pos = pos == "" ? "bxx" : pos, Dir = dir == "" ? "0" : dir };
            if (k.Timed)
            {
                cast.EndAt = Now + k.CastTime;
                h.Pending = cast;
                Broadcast(room, "s" + h.Id + "_" + h.Id + "_" + cast.Target + "_" + skill + "_" + k.CastTime + "_" + (heroPos == "" ? "0" : heroPos));
            }
            else
                Complete(room, h, cast);
            return null;
        }

        /// <summary>Ends a cast: END_CAST to the room, then the server's own resolution or a hit record.</summary>
        void Complete(Room room, Hero h, Cast cast)
        {
            h.Pending = null;
            SkillInfo k = cast.Skill;
            Hero t = Find(room, cast.Target);
            bool needTarget = k.Target != 'N';
            if (Blocked(h, k) || h.Mana < k.Mana || (needTarget && (t == null || t.Dead)))
            {
                CancelCast(room, h);
                return;
            }
            h.Mana -= k.Mana;
            int level = h.IsBot ? 0 : SkillLevel(h.Conn.Player, k.Type);
            int cd = 0;
            if (k.HasCooldown && k.Cooldown > 0)
            {
                double c = k.Cooldown * (k.CdByLevel ? 1 - level * S.SkillsCdReductionPerLevel / 100.0 : 1);
                cd = Math.Max(1, (int)Math.Round(c));
                h.Cooldowns[k.Type] = Now + cd;
            }
            if (k.ServerResolved)
                Apply(room, h, t ?? h, k, cd);
            else
            {
                Broadcast(room, "u" + h.Id + "_" + h.Id + "_1_" + k.Type + "_" + cast.Pos + "_" + cast.Dir + "_" + h.Mana + "_" + cast.Target + "_" + (needTarget ? 1 : 0) + "_" + cd);
                AddRecord(h, k.Type);
            }
        }

        /// <summary>A cast stopped by the server: STOP_CAST to the others, a failed END_CAST to the caster.</summary>
        void CancelCast(Room room, Hero h)
        {
            h.Pending = null;
            foreach (Hero x in Humans(room))
                Send(x.Conn, x == h ? "u" + h.Id + "_" + h.Id + "_0" : "t" + h.Id);
        }

        void StopCast(Conn c)
        {
            if (c.Room == null || c.Hero.Pending == null)
                return;
            c.Hero.Pending = null;
            Broadcast(c.Room, "t" + c.Hero.Id, c.Hero);
        }

        void AddRecord(Hero h, int skill)
        {
            h.Casts.RemoveAll(r => Now - r.Time > HitWindow);
            h.Casts.Add(new CastRecord { Skill = skill, Time = Now, MaxHits = skill == GameData.MAGIC_MISSILE ? 2 : 1 });
        }

        void SkillHit(Conn c, string[] f)
        {
            Room room = c.Room;
            if (room == null || room.Ended)
                return;
            Hero caster = Find(room, I(f, 1)), target = Find(room, I(f, 2));
            SkillInfo k;
            if (caster == null || target == null || target.Dead || (!caster.IsBot && caster != c.Hero))
                return;
            if (!D.Skills.TryGetValue(I(f, 3), out k) || k.ServerResolved || ((k.Target == 'E' || k.Target == 'N') && !IsEnemy(caster, target)))
                return;
            long key = ((long)c.Id << 32) | (uint)target.Id;
            foreach (CastRecord r in caster.Casts)
            {
                int mine, accepted;
                r.Reports.TryGetValue(key, out mine);
                if (r.Skill != k.Type || Now - r.Time > HitWindow || mine >= r.MaxHits)
                    continue;
                r.Reports[key] = mine + 1;
                r.Accepted.TryGetValue(target.Id, out accepted);
                if (mine + 1 > accepted)
                {
                    r.Accepted[target.Id] = accepted + 1;
                    Apply(room, caster, target, k, 0);
                }
                return;
            }
        }

        /// <summary>The server's own rules for what a skill does to its target; broadcasts SKILL_HIT.</summary>
        void Apply(Room room, Hero h, Hero t, SkillInfo k, int cd)
        {
            int level = h.IsBot ? 0 : SkillLevel(h.Conn.Player, k.Type);
            float power = h.Power * (k.PowerByLevel ? 1 + level * S.SkillsPowerAddPerLevel / 100f : 1);
            double until = Now + k.Effect;
            int dmg = 0, amount = 0;
            bool crit = false, ally = IsAlly(h, t);
            switch (k.Type)
            {
                case GameData.MAGIC_BARRIER: t.Until[(int)Fx.MagicBarrier] = until; t.Absorb = (int)(k.Heal * power); break;
                case GameData.ICE_BARRIER: t.Until[(int)Fx.IceBarrier] = until; t.IceAbsorb = (int)(k.Heal * power); break;
                case GameData.HOLY_SHIELD: t.Until[(int)Fx.HolyShield] = until; break;
                case GameData.BLAZING_SPEED: t.Until[(int)Fx.Blazing] = until; break;
                case GameData.INVISIBILITY: t.Until[(int)Fx.Invisible] = until; break;
                case GameData.HEAL: case 11: amount = (int)(k.Heal * power); break;
                case GameData.FLASH_OF_LIGHT: case GameData.BOLT_OF_LIGHT:
                    if (ally)
                        amount = (int)(k.Heal * power);
                    else
                        dmg = (int)(k.Damage * power);
                    break;
                default: dmg = (int)(k.Damage * power); break;
            }
            if (k.Type == GameData.ICE_LANCE && On(t, Fx.Frozen))
                dmg *= 2;
            if (k.Type == GameData.ARCANE_BLAST)
            {
                dmg += (int)(t.Charges * k.Heal * power);
                t.Charges = Math.Min(9, t.Charges + 1);
            }
            if (k.Type == GameData.MANA_DRAIN || k.Type == GameData.MIND_ROT)
            {
                int m = Math.Min(t.Mana, k.Heal);
                t.Mana -= m;
                if (k.Type == GameData.MANA_DRAIN)
                    h.Mana = Math.Min(10, h.Mana + m);
            }
            if (k.Type == GameData.FIREBOLT)
                h.Until[(int)Fx.Thunder] = Now + 10;
            if (k.Type == GameData.IMMOLATE)
                h.Until[(int)Fx.Incinerate] = Now + 10;

            Fx cc = Fx.Count;
            switch (k.Type)
            {
                case GameData.FROSTBOLT: cc = Fx.Slow; break;
                case GameData.FLAME_BLAST: case GameData.THUNDERBOLT: cc = Fx.Stunned; break;
                case GameData.ENTANGLING_ROOTS: cc = Fx.Rooted; break;
                case GameData.FREEZE: case GameData.FROST_NOVA: case GameData.RING_OF_FROST: cc = Fx.Frozen; break;
                case GameData.POLYMORPH: cc = Fx.Poly; break;
                case GameData.FEAR: cc = Fx.Feared; break;
                case GameData.SILENCE: cc = Fx.Silenced; break;
            }
            if (cc != Fx.Count && !ally && !On(t, Fx.HolyShield))
            {
                t.Until[(int)cc] = until;
                if (cc != Fx.Slow && cc != Fx.Rooted && t.Pending != null)
                    CancelCast(room, t);
            }

            int absorbed = 0;
            if (dmg > 0 && m_kRnd.Next(100) < 15)
            {
                dmg = dmg * 3 / 2;
                crit = true;
            }
            if (dmg > 0 && On(t, Fx.HolyShield))
            {
                absorbed = dmg;
                dmg = 0;
            }
            absorbed += Soak(t, Fx.MagicBarrier, ref t.Absorb, ref dmg) + Soak(t, Fx.IceBarrier, ref t.IceAbsorb, ref dmg);
            if (dmg > 0)
            {
                t.Hp -= dmg;
                t.Until[(int)Fx.Poly] = 0;
            }
            if (amount > 0)
                t.Hp = Math.Min(t.MaxHp, t.Hp + amount);
            if (k.Type == GameData.DRAIN_LIFE)
                h.Hp = Math.Min(h.MaxHp, h.Hp + dmg);
            Broadcast(room, "v" + h.Id + "_" + h.Id + "_" + t.Id + "_" + dmg + "_" + k.Type + "_" + (absorbed > 0 ? -absorbed : amount)
                + "_" + cd + "_0" + (crit ? 1 : 0) + (absorbed > 0 ? 1 : 0) + "0");
            if (t.Hp <= 0)
                Kill(room, h, t);
        }

        /// <summary>A barrier takes what it can of the damage and breaks when emptied.</summary>
        int Soak(Hero t, Fx barrier, ref int pool, ref int dmg)
        {
            if (dmg <= 0 || !On(t, barrier))
                return 0;
            int a = Math.Min(dmg, pool);
            pool -= a;
            dmg -= a;
            if (pool <= 0)
                t.Until[(int)barrier] = 0;
            return a;
        }

        // ---------------------------------------------------------------- deaths, respawns, bonuses, flags

        void Kill(Room room, Hero killer, Hero victim)
        {
            victim.Dead = true;
            victim.Hp = 0;
            victim.RespawnAt = Now + S.RespawnSeconds;
            victim.Pending = null;
            Array.Clear(victim.Until, 0, victim.Until.Length);
            victim.Absorb = victim.IceAbsorb = victim.Charges = 0;
            victim.HadIce = false;
            victim.Deaths++;
            if (killer != victim)
            {
                killer.Kills++;
                if (room.Mode != WARSONG)
                    killer.Points++;
            }
            if (room.FlagState == 1 && room.FlagCarrier == victim.Id)
                DropFlag(room);
            CheckPoints(room);
        }

        void Respawn(Room room, Hero h)
        {
            h.Dead = false;
            h.Hp = h.MaxHp;
            h.Mana = 10;
            h.Pending = null;
            Array.Clear(h.Until, 0, h.Until.Length);
            Broadcast(room, "z" + h.Id + "_1_" + h.Spawn);
        }

        void RespawnRequest(Conn c)
        {
            Hero h = c.Hero;
            if (c.Room == null || c.Room.Ended)
                return;
            if (h.Dead && Now >= h.RespawnAt - 0.5)
                Respawn(c.Room, h);
            else if (h.Dead)
                Send(c, "z" + h.Id + "_0_" + h.Spawn);
            else
                h.LastStatus = null;   // alive already: resend its status
        }

        void SpawnBonus(Room room)
        {
            room.NextBonus = Now + S.BonusSeconds;
            List<int> free = Enumerable.Range(0, 4).Where(i => room.Bonuses.Values.All(b => b[1] != i)).ToList();
            if (room.Bonuses.Count >= 2 || free.Count == 0)
                return;
            int pos = free[m_kRnd.Next(free.Count)];
            int type = m_kRnd.Next(3);   // the client's Bonus.BonusTypes: 0 SPEED, 1 POWER, 2 LIFE
            int id = ++room.NextBonusId;
            room.Bonuses[id] = new[] { type, pos };
            Broadcast(room, "q" + type + "_" + pos + "_" + id);
        }

        void BonusCollect(Conn c, int bonusId)
        {
            Room room = c.Room;
            int[] bonus;
            if (room == null || room.Ended || c.Hero.Dead || !room.Bonuses.TryGetValue(bonusId, out bonus))
                return;
            room.Bonuses.Remove(bonusId);
            Broadcast(room, "r" + c.Hero.Id + "_" + bonusId);
            if (bonus[0] == 2)
                c.Hero.Hp = Math.Min(c.Hero.MaxHp, c.Hero.Hp + c.Hero.MaxHp * 30 / 100);
            else if (bonus[0] == 1)
                c.Hero.Mana = 10;
            else if (bonus[0] == 0)
                c.Hero.Until[(int)Fx.Speed] = Now + S.SpeedBonusSeconds;
        }

        void FlagTaken(Conn c, int who)
        {
            Room room = c.Room;
            Hero h = room == null ? null : Find(room, who);
            if (h == null || h.Dead || room.Ended || room.Mode != WARSONG || room.FlagState != 0)
                return;
            room.FlagState = 1;
            room.FlagCarrier = who;
            BroadcastId(room, "X", "_" + who);
        }

        void FlagCaptured(Conn c, int who)
        {
            Room room = c.Room;
            Hero h = room == null ? null : Find(room, who);
            if (h == null || h.Dead || room.Ended || room.FlagState != 1 || room.FlagCarrier != who)
                return;
            if (h.Team == BLUE)
                room.BluePoints++;
            else
                room.RedPoints++;
            h.Captures++;
            BroadcastId(room, "W", "_" + who);
            room.FlagState = 2;
            room.FlagCarrier = -1;
            room.FlagRespawnAt = Now + S.FlagRespawnSeconds;
            CheckPoints(room);
        }

        void DropFlag(Room room)
        {
            BroadcastId(room, "Y", "_" + room.FlagCarrier);
            room.FlagState = 2;
            room.FlagCarrier = -1;
            room.FlagRespawnAt = Now + S.FlagRespawnSeconds;
        }

        // ---------------------------------------------------------------- bots

        void BotRange(Conn c, string[] f)
        {
            Hero bot = c.Room == null ? null : Find(c.Room, I(f, 1));
            if (bot == null || !bot.IsBot)
                return;
            Hero t = Find(c.Room, I(f, 2));
            bot.BotTarget = t == null ? -1 : t.Id;
            bot.BotInRange = I(f, 3) == 1;
            bot.BotRangeAt = Now;
        }

        void BotThink(Room room, Hero b)
        {
            if (b.Pending != null || Now < b.BotNextCast)
                return;
            Hero t = Find(room, b.BotTarget);
            if (!(Now - b.BotRangeAt < 3.5 && b.BotInRange && t != null && !t.Dead && IsEnemy(b, t)))
            {
                if (Now - b.BotRangeAt < 6 || Now - room.Start < 6)
                    return;
                List<Hero> enemies = room.Heroes.Where(x => !x.Dead && IsEnemy(b, x)).ToList();
                if (enemies.Count == 0)
                    return;
                t = enemies[m_kRnd.Next(enemies.Count)];
            }
            b.BotNextCast = Now + S.BotCastSeconds * (0.8 + 0.5 * m_kRnd.NextDouble());
            foreach (int skill in D.ClassSkills[b.Class].OrderBy(x => m_kRnd.Next()))
            {
                SkillInfo k = D.Skills[skill];
                bool self = k.Target == 'S' || k.Target == 'A';
                if (self ? b.Hp * 2 > b.MaxHp : k.Damage <= 0 && k.Effect <= 0)
                    continue;
                string dir = k.ShotType == "DirectionalRadial" ? "bxx" : "0";
                if (TryCast(room, b, skill, self ? b.Id : t.Id, "bxx", dir, "0") == null)
                    return;
            }
        }

        // ---------------------------------------------------------------- the end

        void CheckPoints(Room room)
        {
            int best = room.Mode == WARSONG ? Math.Max(room.BluePoints, room.RedPoints) : room.Heroes.Max(h => h.Points);
            if (best >= S.PointsToWin && !room.Ended)
                EndMatch(room, false);
        }

        /// <summary>UPDATE_PLAYER_DATA with the rewards, then the final GAME_UPDATE, to each member.</summary>
        void EndMatch(Room room, bool otherLeft)
        {
            Sync(room);
            room.Ended = true;
            m_kRooms.Remove(room);
            Log("match " + room.Id + " ended");
            foreach (Hero h in Humans(room))
            {
                Conn c = h.Conn;
                PlayerRecord p = c.Player;
                int mine, best;
                if (room.Mode == WARSONG)
                {
                    mine = h.Team == BLUE ? room.BluePoints : room.RedPoints;
                    best = h.Team == BLUE ? room.RedPoints : room.BluePoints;
                }
                else
                {
                    mine = h.Points;
                    best = room.Heroes.Where(x => x != h).Select(x => x.Points).DefaultIfEmpty(0).Max();
                }
                int result = otherLeft ? 4 : mine > best ? 1 : mine < best ? 2 : 3;
                bool won = result == 1 || result == 4;
                int gold = won ? Reward(room.Mode) : result == 3 ? Reward(room.Mode) / 2 : 0;
                int xp = (won ? S.XpWin : result == 3 ? S.XpDraw : S.XpLose) * (h.XpPot ? 2 : 1);
                p.Gold += gold;
                p.GamesCompleted++;
                if (won)
                    p.Rating += S.RatingWin;
                else if (result == 2)
                    p.Rating = Math.Max(0, p.Rating - S.RatingLose);
                p.Xp[h.Class] += xp;
                while (p.Level[h.Class] < 99 && p.Xp[h.Class] >= p.Level[h.Class] * S.ExpNextRateBase)
                {
                    p.Xp[h.Class] -= p.Level[h.Class] * S.ExpNextRateBase;
                    p.Level[h.Class]++;
                }
                p.Xp[h.Class] = Math.Min(999, p.Xp[h.Class]);
                CountQuests(p, room.Mode, won, h);
                c.Room = null;
                c.Hero = null;
                SendPlayerData(c);
                Send(c, "k" + c.Id + "_" + SecondsLeft(room) + "_" + S.MatchSeconds + "_1_" + result + "_" + gold + "_" + xp + "_" + p.Level[h.Class]);
            }
        }
    }
}
