// The commands of the game's auth, game and log servers (see ../shared/server-protocol.md, read from the client code),
// answered from what the stand-in has been sent: accounts, refresh/auth/player tokens, groups, players with their
// profiles and last game states, logs and minilogs, reset mails. Nothing comes from a fixed table.
using System;
using System.Buffers.Binary;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace ServerStandIn
{
    public class Commands
    {
        // Status codes of the client's GraphoStatusCode.
        const byte OK = 1, UnknownFailure = 2, PasswordNotGoodEnough = 3, UserAlreadyExists = 4, InvalidAuthToken = 6,
            InvalidRefreshToken = 7, InvalidLogin = 8, InvalidPlayerID = 9, NoRightsToPlayer = 0x0A, GameStateConflict = 0x0B,
            InvalidAuthCode = 0x11, InvalidPlayerToken = 0x16;

        class Account
        {
            public long id;
            public string email, password;
            public readonly List<string> groups = new List<string>();
            public readonly Dictionary<string, List<long>> groupPlayers = new Dictionary<string, List<long>>();
            public string DefaultGroup { get { return id + "_default"; } }
        }

        class LogFile
        {
            public string name;
            public byte[] data;
            public long stamp;
        }

        class PlayerRecord
        {
            public long id, owner, created, profileStamp, stateStamp, points;
            public string name, code;
            public byte gender;
            public bool excluded, hasState;
            public byte[] avatar, overview, progress, analysis;
            public readonly List<LogFile> logs = new List<LogFile>(), miniLogs = new List<LogFile>();
        }

        readonly object sync = new object();
        readonly Dictionary<string, Account> accounts = new Dictionary<string, Account>(StringComparer.OrdinalIgnoreCase);
        readonly Dictionary<string, Account> refreshTokens = new Dictionary<string, Account>();
        readonly Dictionary<string, Account> authTokens = new Dictionary<string, Account>();
        readonly Dictionary<string, long[]> playerTokens = new Dictionary<string, long[]>();
        readonly Dictionary<long, PlayerRecord> players = new Dictionary<long, PlayerRecord>();
        readonly Dictionary<int, byte[]> bundles = new Dictionary<int, byte[]>();
        readonly List<string> resetMails = new List<string>();
        long nextAccountID = 1, nextPlayerID = 1, lastStamp;

        /// <summary>The addresses that password reset mails were sent to, oldest first.</summary>
        public string[] ResetMails { get { lock (sync) return resetMails.ToArray(); } }

        /// <summary>Answers one request packet; baseURL (http://host:port) is where the log bundles it links are served.</summary>
        public byte[] Handle(byte[] packet, string baseURL)
        {
            PacketReader request = new PacketReader(packet);
            PacketWriter reply = new PacketWriter();
            byte status;
            lock (sync)
            {
                try
                {
                    status = Run(request, reply, baseURL);
                }
                catch (Exception e) when (e is InvalidCastException || e is ArgumentOutOfRangeException)
                {
                    reply = new PacketWriter();
                    status = UnknownFailure;
                }
            }
            return reply.ToPacket(request.Version, status);
        }

        /// <summary>A log bundle linked in a reply, or null.</summary>
        public byte[] Bundle(int id)
        {
            lock (sync)
                return bundles.TryGetValue(id, out byte[] bundle) ? bundle : null;
        }

        byte Run(PacketReader p, PacketWriter r, string baseURL)
        {
            switch (p.Command)
            {
                case 0x7F: r.Date(Now()); return OK;
                case 0x01: return Register(p, r);
                case 0x02: return Login(p, r);
                case 0x03: return AuthToken(p, r);
                case 0x06: return ResetMail(p);
            }
            // The other commands start with the auth token.
            Account account;
            if (!authTokens.TryGetValue(p.Next<string>(), out account))
                return InvalidAuthToken;
            switch (p.Command)
            {
                case 0x04: return LogOut(account, p.Next<string>());
                case 0x05: return ChangePassword(account, p);
                case 0x31: return CodeFree(p.Next<string>(), 0) ? OK : InvalidAuthCode;
                case 0x33: account.groups.ForEach(r.Str); return OK;
                case 0x34: return AddGroup(account, p.Next<string>());
                case 0x35: return RemoveGroup(account, p.Next<string>());
                case 0x2F: return MoveInGroup(account, p.Next<long>(), p.Next<string>(), true);
                case 0x30: return MoveInGroup(account, p.Next<long>(), p.Next<string>(), false);
                case 0x38: return GroupsAndPlayers(account, r);
                case 0x29: return PlayersOfGroup(account, p, r);
                case 0x28: return RegisterPlayer(account, p, r);
                case 0x2A: return Profiles(account, p, r);
                case 0x36: return ResearchCodes(account, p, r);
                case 0x2C: return SetGameState(account, p, r);
                case 0x2B: return GetGameState(account, p, r);
                case 0x37: return PlayerToken(account, p, r);
                case 0x53: return SendLogs(account, p, r, false);
                case 0x2D: return SendLogs(account, p, r, true);
                case 0x54: return GetLogs(account, p, r, false, baseURL);
                case 0x2E: return GetLogs(account, p, r, true, baseURL);
                case 0x52: return LogLinks(account, p, r, baseURL);
                default: return UnknownFailure;
            }
        }

        // Milliseconds since 1970 (UTC), strictly increasing, so that each change has its own time stamp.
        long Now()
        {
            lastStamp = Math.Max(lastStamp + 1, DateTimeOffset.UtcNow.ToUnixTimeMilliseconds());
            return lastStamp;
        }

        static string NewToken()
        {
            return Guid.NewGuid().ToString("N");
        }

        static bool PasswordTooWeak(string password, string email)
        {
            return password.Length < 8 || password.Equals(email, StringComparison.OrdinalIgnoreCase);
        }

        byte Register(PacketReader p, PacketWriter r)
        {
            string email = p.Next<string>(), password = p.Next<string>();
            if (email.IndexOf('@') <= 0)
                return InvalidLogin;
            if (accounts.ContainsKey(email))
                return UserAlreadyExists;
            if (PasswordTooWeak(password, email))
                return PasswordNotGoodEnough;
            Account account = new Account { id = nextAccountID++, email = email, password = password };
            account.groups.Add(account.DefaultGroup);
            account.groupPlayers[account.DefaultGroup] = new List<long>();
            accounts[email] = account;
            r.Long(account.id);
            return OK;
        }

        byte Login(PacketReader p, PacketWriter r)
        {
            Account account;
            string email = p.Next<string>(), password = p.Next<string>();
            if (!accounts.TryGetValue(email, out account) || account.password != password)
                return InvalidLogin;
            string refresh = NewToken(), auth = NewToken();
            refreshTokens[refresh] = account;
            authTokens[auth] = account;
            r.Long(account.id);
            r.Str(refresh);
            r.Str(auth);
            return OK;
        }

        byte AuthToken(PacketReader p, PacketWriter r)
        {
            Account account;
            if (!refreshTokens.TryGetValue(p.Next<string>(), out account))
                return InvalidRefreshToken;
            string auth = NewToken();
            authTokens[auth] = account;
            r.Str(auth);
            return OK;
        }

        // Logs a device out: its refresh token, if it is the account's, no longer gives auth tokens.
        byte LogOut(Account account, string refresh)
        {
            Account owner;
            if (refreshTokens.TryGetValue(refresh, out owner) && owner == account)
                refreshTokens.Remove(refresh);
            return OK;
        }

        byte ChangePassword(Account account, PacketReader p)
        {
            string newPassword = p.Next<string>(), oldPassword = p.Next<string>();
            bool logOutDevices = p.Next<bool>();
            if (oldPassword != account.password)
                return InvalidLogin;
            if (PasswordTooWeak(newPassword, account.email))
                return PasswordNotGoodEnough;
            account.password = newPassword;
            if (logOutDevices)
                foreach (string token in refreshTokens.Where(t => t.Value == account).Select(t => t.Key).ToList())
                    refreshTokens.Remove(token);
            return OK;
        }

        byte ResetMail(PacketReader p)
        {
            string email = p.Next<string>();
            if (accounts.ContainsKey(email))
                resetMails.Add(email);
            return OK;
        }

        // A research code is valid when it is given and no other player has it yet.
        bool CodeFree(string code, long playerID)
        {
            return code.Length > 0 && !players.Values.Any(player => player.id != playerID && player.code == code);
        }

        byte AddGroup(Account account, string group)
        {
            if (group.Length == 0 || account.groups.Contains(group))
                return UnknownFailure;
            account.groups.Add(group);
            account.groupPlayers[group] = new List<long>();
            return OK;
        }

        byte RemoveGroup(Account account, string group)
        {
            if (group == account.DefaultGroup || !account.groups.Remove(group))
                return UnknownFailure;
            account.groupPlayers.Remove(group);
            return OK;
        }

        // The account's player, or null with the status that refuses it.
        PlayerRecord Owned(Account account, long playerID, out byte status)
        {
            PlayerRecord player;
            players.TryGetValue(playerID, out player);
            status = player == null ? InvalidPlayerID : player.owner != account.id ? NoRightsToPlayer : OK;
            return status == OK ? player : null;
        }

        byte MoveInGroup(Account account, long playerID, string group, bool add)
        {
            byte status;
            List<long> members;
            if (Owned(account, playerID, out status) == null)
                return status;
            if (!account.groupPlayers.TryGetValue(group, out members))
                return UnknownFailure;
            members.Remove(playerID);
            if (add)
                members.Add(playerID);
            return OK;
        }

        byte GroupsAndPlayers(Account account, PacketWriter r)
        {
            r.Int(account.groups.Count);
            foreach (string group in account.groups)
            {
                r.Str(group);
                r.Int(account.groupPlayers[group].Count);
                account.groupPlayers[group].ForEach(r.Long);
            }
            return OK;
        }

        // The players of a group ("" = the account's default group), with their profile time stamps if asked.
        byte PlayersOfGroup(Account account, PacketReader p, PacketWriter r)
        {
            string group = p.Next<string>();
            bool withStamps = p.Next<bool>();
            List<long> members;
            if (!account.groupPlayers.TryGetValue(group.Length > 0 ? group : account.DefaultGroup, out members))
                return UnknownFailure;
            foreach (long id in members)
            {
                r.Long(id);
                if (withStamps)
                    r.Date(players[id].profileStamp);
            }
            return OK;
        }

        // Registers a player in a group ("" = the default group): a new player gets a new server ID, an own one is updated.
        byte RegisterPlayer(Account account, PacketReader p, PacketWriter r)
        {
            string name = p.Next<string>();
            byte gender = p.Next<byte>();
            long playerID = p.Next<long>();
            bool excluded = p.Next<bool>();
            string code = p.Next<string>();
            byte[] avatar = p.Next<byte[]>();
            string group = p.Next<string>();
            long created = p.Next<long>();

            PlayerRecord player;
            byte status;
            if (Owned(account, playerID, out status) == null)
                playerID = nextPlayerID++;
            if (code.Length > 0 && !CodeFree(code, playerID))
                return InvalidAuthCode;
            if (!players.TryGetValue(playerID, out player))
                players[playerID] = player = new PlayerRecord { id = playerID, owner = account.id, overview = new byte[0] };
            player.name = name;
            player.gender = gender;
            player.excluded = excluded;
            player.code = code;
            player.avatar = avatar;
            player.created = created;
            player.profileStamp = Now();

            if (group.Length == 0)
                group = account.DefaultGroup;
            if (!account.groupPlayers.ContainsKey(group))
                AddGroup(account, group);
            if (!account.groupPlayers[group].Contains(playerID))
                account.groupPlayers[group].Add(playerID);
            r.Long(playerID);
            return OK;
        }

        // The profiles of the asked players that changed after the time the client knows.
        byte Profiles(Account account, PacketReader p, PacketWriter r)
        {
            while (p.More)
            {
                byte status;
                PlayerRecord player = Owned(account, p.Next<long>(), out status);
                long known = p.Next<long>();
                if (player == null || player.profileStamp <= known)
                    continue;
                r.Long(player.id);
                r.Str(player.code);
                r.Str(player.name);
                r.Byte(player.gender);
                r.Date(player.profileStamp);
                r.Bytes(player.avatar);
                r.Bytes(player.overview);
                r.Date(player.miniLogs.Count > 0 ? player.miniLogs.Max(log => log.stamp) : 0);
                r.Date(player.created);
            }
            return OK;
        }

        byte ResearchCodes(Account account, PacketReader p, PacketWriter r)
        {
            while (p.More)
            {
                byte status;
                PlayerRecord player = Owned(account, p.Next<long>(), out status);
                r.Str(player != null ? player.code : string.Empty);
            }
            return OK;
        }

        // Stores a player's game state; one loaded before the stored one is refused unless forced.
        byte SetGameState(Account account, PacketReader p, PacketWriter r)
        {
            byte status;
            PlayerRecord player = Owned(account, p.Next<long>(), out status);
            if (player == null)
                return status;
            p.Next<int>();
            long loaded = p.Next<long>();
            byte[] progress = p.Next<byte[]>(), analysis = p.Next<byte[]>();
            long points = p.Next<long>();
            byte[] avatar = p.Next<byte[]>(), overview = p.Next<byte[]>();
            bool force = p.Next<bool>();
            if (player.hasState && !force && loaded < player.stateStamp)
            {
                r.Int(1);
                r.Date(player.stateStamp);
                r.Long(player.points);
                return GameStateConflict;
            }
            player.hasState = true;
            player.progress = progress;
            player.analysis = analysis;
            player.points = points;
            if (avatar.Length > 0)
                player.avatar = avatar;
            if (overview.Length > 0)
                player.overview = overview;
            player.stateStamp = player.profileStamp = Now();
            r.Date(player.stateStamp);
            return OK;
        }

        byte GetGameState(Account account, PacketReader p, PacketWriter r)
        {
            byte status;
            PlayerRecord player = Owned(account, p.Next<long>(), out status);
            if (player == null)
                return status;
            if (player.hasState)
            {
                r.Int(1);
                r.Date(player.stateStamp);
                r.Long(player.points);
                r.Bytes(player.progress);
                r.Bytes(player.analysis);
                r.Bytes(player.avatar);
                r.Bytes(player.overview);
            }
            return OK;
        }

        // A token for the log server, valid for the asked players that the account owns.
        byte PlayerToken(Account account, PacketReader p, PacketWriter r)
        {
            List<long> allowed = new List<long>();
            while (p.More)
            {
                byte status;
                PlayerRecord player = Owned(account, p.Next<long>(), out status);
                if (player != null)
                    allowed.Add(player.id);
            }
            string token = NewToken();
            playerTokens[token] = allowed.ToArray();
            r.Str(token);
            allowed.ForEach(r.Long);
            return OK;
        }

        // The player whose logs a request names: full logs need a player token for it, minilogs the account's rights.
        PlayerRecord LogPlayer(Account account, PacketReader p, bool miniLogs, out byte status)
        {
            long playerID = p.Next<long>();
            if (miniLogs)
                return Owned(account, playerID, out status);
            long[] allowed;
            PlayerRecord player;
            bool valid = playerTokens.TryGetValue(p.Next<string>(), out allowed) && allowed.Contains(playerID);
            status = valid ? OK : InvalidPlayerToken;
            return valid && players.TryGetValue(playerID, out player) ? player : null;
        }

        // Stores the sent log files (a file sent again replaces the stored one); replies the latest log time
        // before and after them.
        byte SendLogs(Account account, PacketReader p, PacketWriter r, bool miniLogs)
        {
            byte status;
            PlayerRecord player = LogPlayer(account, p, miniLogs, out status);
            if (player == null)
                return status;
            List<LogFile> logs = miniLogs ? player.miniLogs : player.logs;
            long before = logs.Count > 0 ? logs[logs.Count - 1].stamp : 0;
            int count = p.Next<int>();
            for (int i = 0; i < count; i++)
            {
                string name = p.Next<string>();
                logs.RemoveAll(log => log.name == name);
                logs.Add(new LogFile { name = name, data = p.Next<byte[]>(), stamp = Now() });
            }
            r.Date(before);
            r.Date(logs.Count > 0 ? logs[logs.Count - 1].stamp : 0);
            return OK;
        }

        // The next batch of a player's logs after the cursor (the time of the last one given), as one bundle.
        byte GetLogs(Account account, PacketReader p, PacketWriter r, bool miniLogs, string baseURL)
        {
            byte status;
            PlayerRecord player = LogPlayer(account, p, miniLogs, out status);
            if (player == null)
                return status;
            List<LogFile> logs = miniLogs ? player.miniLogs : player.logs;
            long after = Cursor(p.Next<string>());
            List<LogFile> batch = logs.Where(log => log.stamp > after).Take(p.Next<int>()).ToList();
            long last = batch.Count > 0 ? batch[batch.Count - 1].stamp : after;
            r.Str(last.ToString());
            r.Int(batch.Count > 0 ? 1 : 0);
            if (batch.Count > 0)
            {
                byte[] bundle = MakeBundle(batch);
                r.Int(bundle.Length);
                r.Str(Link(bundle, baseURL));
            }
            r.Date(last);
            r.Bool(logs.Any(log => log.stamp > last));
            return OK;
        }

        // Links to the full logs of the account's players after the cursor, one bundle each.
        byte LogLinks(Account account, PacketReader p, PacketWriter r, string baseURL)
        {
            long after = Cursor(p.Next<string>());
            int limit = p.Next<int>();
            var batch = players.Values.Where(player => player.owner == account.id)
                .SelectMany(player => player.logs.Select(log => new { player.id, log }))
                .Where(entry => entry.log.stamp > after).OrderBy(entry => entry.log.stamp).Take(limit).ToList();
            r.Str((batch.Count > 0 ? batch[batch.Count - 1].log.stamp : after).ToString());
            r.Int(batch.Count);
            foreach (var entry in batch)
            {
                r.Long(entry.id);
                r.Str(entry.log.name);
                r.Str(Link(MakeBundle(new List<LogFile> { entry.log }), baseURL));
            }
            return OK;
        }

        static long Cursor(string cursor)
        {
            long after;
            return long.TryParse(cursor, out after) ? after : 0;
        }

        // Repeated [int32 BE name length][name][int32 BE data length][data] entries.
        static byte[] MakeBundle(List<LogFile> logs)
        {
            var bundle = new MemoryStream();
            foreach (LogFile log in logs)
            {
                foreach (byte[] part in new[] { Encoding.UTF8.GetBytes(log.name), log.data })
                {
                    byte[] length = new byte[4];
                    BinaryPrimitives.WriteInt32BigEndian(length, part.Length);
                    bundle.Write(length, 0, 4);
                    bundle.Write(part, 0, part.Length);
                }
            }
            return bundle.ToArray();
        }

        string Link(byte[] bundle, string baseURL)
        {
            int id = bundles.Count + 1;
            bundles[id] = bundle;
            return baseURL + "/logs/" + id;
        }
    }
}
