// Stand-in for the game's web server (its PHP endpoints under /games/<title>/<phpFolder>/) and for
// geoplugin's json.gp geo-IP service, reached as an HTTP proxy through http_proxy. A minimal HTTP/1.1
// server over TcpListener on 127.0.0.1; all data in memory; replies in the formats the game's code parses.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace Stubs.GameServer
{
	/// One player account (a guest's account has its IP as login and password).
	public sealed class Account
	{
		public string Login = "", Password = "", Nickname = "";
		public int XP;
		/// accountStatusNum in the login reply: 1 = banned from chat.
		public int Status;
		/// Set by playerSetCountryCode.php; "" until then.
		public string CountryCode = "";
		public bool IsGuest;
		/// Creation order, the tie-break of the leaders list.
		public int Id;
	}

	/// Where the geo-IP service says the caller is.
	public sealed class Location
	{
		public string CountryCode = "", CountryName = "", ContinentCode = "", ContinentName = "";
		public double Latitude, Longitude;

		static readonly string[] table =
		{
			"US|United States|NA|38|-97", "CA|Canada|NA|60|-95", "MX|Mexico|NA|23|-102", "BR|Brazil|SA|-10|-55",
			"AR|Argentina|SA|-34|-64", "GB|United Kingdom|EU|54|-2", "IE|Ireland|EU|53|-8", "FR|France|EU|46|2",
			"DE|Germany|EU|51|9", "NL|Netherlands|EU|52.5|5.75", "BE|Belgium|EU|50.8|4", "ES|Spain|EU|40|-4",
			"PT|Portugal|EU|39.5|-8", "IT|Italy|EU|42.8|12.8", "CH|Switzerland|EU|47|8", "AT|Austria|EU|47.3|13.3",
			"PL|Poland|EU|52|20", "SE|Sweden|EU|62|15", "NO|Norway|EU|62|10", "FI|Finland|EU|64|26",
			"DK|Denmark|EU|56|10", "RU|Russia|EU|60|100", "UA|Ukraine|EU|49|32", "TR|Turkey|AS|39|35",
			"IN|India|AS|20|77", "CN|China|AS|35|105", "JP|Japan|AS|36|138", "KR|South Korea|AS|37|127.5",
			"ID|Indonesia|AS|-5|120", "PH|Philippines|AS|13|122", "AU|Australia|OC|-27|133", "NZ|New Zealand|OC|-41|174",
			"ZA|South Africa|AF|-29|24", "EG|Egypt|AF|27|30", "NG|Nigeria|AF|10|8",
		};
		static readonly Dictionary<string, string> continents = new Dictionary<string, string>
		{
			["NA"] = "North America", ["SA"] = "South America", ["EU"] = "Europe", ["AS"] = "Asia", ["OC"] = "Oceania", ["AF"] = "Africa",
		};

		/// The location of a country (ISO 3166 two-letter code); unknown codes keep their code as name and sit at 0,0.
		public static Location ForCountry(string code)
		{
			code = (code ?? "").Trim().ToUpperInvariant();
			var loc = new Location { CountryCode = code, CountryName = code };
			string row = table.FirstOrDefault(r => r.StartsWith(code + "|", StringComparison.Ordinal));
			if (row != null)
			{
				string[] f = row.Split('|');
				loc.CountryName = f[1];
				loc.ContinentCode = f[2];
				loc.ContinentName = continents[f[2]];
				loc.Latitude = double.Parse(f[3], CultureInfo.InvariantCulture);
				loc.Longitude = double.Parse(f[4], CultureInfo.InvariantCulture);
			}
			else
			{
				try { loc.CountryName = new RegionInfo(code).EnglishName; } catch (ArgumentException) { }
			}
			return loc;
		}
	}

	public sealed class GameServer : IDisposable
	{
		/// The login hash the game sends (phpLogin.hash) with playerLogin.php and getNews.
		public string LoginHash = "YOUR_LOGIN_HASH";
		/// The key pool of playerUpdate.php's checksum (GameManager.savePlayerData).
		public string HashKey = "YOUR_HASH_KEY_HERE";
		public Location Location;

		/// Lock this while touching the data below from another thread than the server's.
		public readonly object Sync = new object();
		public readonly Dictionary<string, Account> Accounts = new Dictionary<string, Account>(StringComparer.OrdinalIgnoreCase);
		/// Logins (and guest IPs) refused at login and on XP updates, left out of ranks and leaders.
		public readonly HashSet<string> BannedLogins = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
		/// Lobby chat, oldest first, at most ChatLimit lines.
		public readonly List<string> ChatLines = new List<string>();
		public int ChatLimit = 50;
		/// Players in the lobby: login -> nickname, in order of arrival.
		public readonly OrderedDictionary<string, string> LobbyPlayers = new OrderedDictionary<string, string>(StringComparer.OrdinalIgnoreCase);
		public string News = "";
		public int LeadersLimit = 100;
		/// Each reportPlayer.php request's fields.
		public readonly List<Dictionary<string, string>> Reports = new List<Dictionary<string, string>>();
		/// Every request handled, as "METHOD file" (e.g. "POST playerLogin.php", "GET json.gp").
		public readonly List<string> RequestLog = new List<string>();

		readonly TcpListener listener;
		readonly List<TcpClient> open = new List<TcpClient>();
		int nextId;
		volatile bool stopped;

		public int Port { get; }

		GameServer(int port, Location location)
		{
			Location = location;
			listener = new TcpListener(IPAddress.Loopback, port);
			listener.Start();
			Port = ((IPEndPoint)listener.LocalEndpoint).Port;
			new Thread(AcceptLoop) { IsBackground = true, Name = "GameServer" }.Start();
		}

		/// Starts listening on 127.0.0.1:port (0 picks a free port); the geo-IP service answers with country.
		public static GameServer Start(int port = 8080, string country = "US") => new GameServer(port, Location.ForCountry(country));

		public void Dispose()
		{
			if (stopped) return;
			stopped = true;
			listener.Stop();
			lock (open) { foreach (TcpClient c in open) c.Close(); open.Clear(); }
		}

		// ---- data ----

		/// Adds (or replaces) an account; for tests to seed.
		public Account AddAccount(string login, string password, string nickname, int xp = 0)
		{
			lock (Sync)
			{
				var a = new Account { Login = login, Password = password, Nickname = nickname, XP = xp, Id = ++nextId };
				Accounts[login] = a;
				return a;
			}
		}

		IEnumerable<Account> Ranked() => Accounts.Values.Where(a => !BannedLogins.Contains(a.Login))
			.OrderByDescending(a => a.XP).ThenBy(a => a.Id);

		/// 1 + the number of (unbanned) accounts with more XP; 0 for an unknown login.
		public int Rank(string login)
		{
			lock (Sync)
			{
				if (!Accounts.TryGetValue(login ?? "", out Account a)) return 0;
				return 1 + Ranked().Count(o => o.XP > a.XP);
			}
		}

		/// The leaders, most XP first.
		public List<Account> Leaders()
		{
			lock (Sync) return Ranked().Take(LeadersLimit).ToList();
		}

		/// The checksum GameManager.savePlayerData sends as "hash" for an XP update from initXP to xp.
		public static string Checksum(int xp, int initXP, string key)
		{
			string digits = xp + "" + (initXP + xp * 2);
			var sb = new StringBuilder();
			int total = digits[0] - '0', prev = total;
			foreach (char c in digits)
			{
				int num = c - '0';
				total += num;
				total += prev * 7;
				if (prev > 5) total += 1;
				if (num < 5) total += 3;
				total += num * 13;
				total %= key.Length;
				sb.Append(key[total]);
				prev = num;
			}
			return sb.ToString();
		}

		// ---- endpoints ----

		sealed class Reply
		{
			public int Code = 200;
			public string Body = "", Type = "text/html; charset=UTF-8";
			public Reply(string body, int code = 200) { Body = body; Code = code; }
		}

		Reply Handle(string file, Dictionary<string, string> f, string ip)
		{
			string F(string name) => f.TryGetValue(name, out string v) ? v : "";
			lock (Sync)
			{
				switch (file)
				{
					case "playerLogin.php": return PlayerLogin(F("hash"), F("formLogin"), F("formPassword"), F("formNickname"), F("guiMode"), F("requestNickname") == "1", ip);
					case "getRank.php": return new Reply(Rank(F("loginName")).ToString(CultureInfo.InvariantCulture));
					case "playerSetCountryCode.php":
					{
						if (!Accounts.TryGetValue(F("login"), out Account a)) return new Reply("noAccount");
						string code = F("countryCode").Trim().ToUpperInvariant();
						if (code.Length != 2) return new Reply("badCountryCode");
						a.CountryCode = code;
						return new Reply("success");
					}
					case "playerUpdate.php":
					{
						if (!Accounts.TryGetValue(F("login"), out Account a)) return new Reply("noAccount");
						if (BannedLogins.Contains(a.Login)) return new Reply("banned");
						if (!int.TryParse(F("xp"), NumberStyles.None, CultureInfo.InvariantCulture, out int xp)) return new Reply("badXP", 400);
						if (F("hash") != Checksum(xp, a.XP, HashKey)) return new Reply("badHash", 403);
						if (xp < a.XP) return new Reply("badXP", 403);
						a.XP = xp;
						return new Reply("success");
					}
					case "reportPlayer.php":
						Reports.Add(new Dictionary<string, string>(f));
						return new Reply("success");
					case "getLeaders.php":
						return new Reply(string.Join("~", Leaders().Select(a => a.Nickname + "," + a.XP + "," + (a.CountryCode.Length == 2 ? a.CountryCode : "XX"))));
					case "callback.php": return Callback(F("callback"), f, F);
				}
			}
			return new Reply("Not Found", 404);
		}

		Reply PlayerLogin(string hash, string login, string password, string nickname, string mode, bool requestNickname, string ip)
		{
			if (hash != LoginHash) return new Reply("badHash", 403);
			login = login.Trim();
			nickname = nickname.Trim();
			Account a;
			if (login == "Guest" && password == "Guest")
			{
				// A guest plays on an account named after its IP (phpLogin's loggedWithIP); values[2] carries its nickname.
				if (BannedLogins.Contains(ip)) return new Reply("banned");
				bool created = !Accounts.TryGetValue(ip, out a);
				if (created)
				{
					int n = Accounts.Count + 1;
					while (Accounts.Values.Any(o => o.Nickname.Equals("Guest" + n, StringComparison.OrdinalIgnoreCase))) n++;
					a = AddAccount(ip, ip, "Guest" + n);
					a.IsGuest = true;
				}
				if (!requestNickname && created) return new Reply("createdIPAccount");
				return new Reply(a.Login + "~" + a.XP + "~" + (requestNickname ? a.Nickname : a.Status.ToString(CultureInfo.InvariantCulture)));
			}
			if (login.Length == 0 || password.Length == 0) return new Reply("missingLoginOrPass");
			if (mode == "newAccount")
			{
				if (Accounts.ContainsKey(login)) return new Reply("accountAlreadyExists");
				if (nickname.Length == 0) nickname = login;
				if (Accounts.Values.Any(o => o.Nickname.Equals(nickname, StringComparison.OrdinalIgnoreCase))) return new Reply("nicknameTaken");
				AddAccount(login, password, nickname);
				return new Reply("createdAccount");
			}
			if (!Accounts.TryGetValue(login, out a)) return new Reply("noAccount");
			if (a.Password != password) return new Reply("wrongPassword");
			if (BannedLogins.Contains(a.Login)) return new Reply("banned");
			return new Reply(a.Nickname + "~" + a.XP + "~" + a.Status);
		}

		Reply Callback(string action, Dictionary<string, string> f, Func<string, string> F)
		{
			switch (action)
			{
				case "getLobbyChat": return new Reply(string.Join("~", ChatLines));
				case "sendLobbyChat":
					foreach (string line in F("myMessagesTxt").Split('~'))
						if (line.Trim().Length > 0) ChatLines.Add(line);
					if (ChatLines.Count > ChatLimit) ChatLines.RemoveRange(0, ChatLines.Count - ChatLimit);
					return new Reply("success");
				case "addLobbyPlayer":
					if (F("formLogin").Length == 0) return new Reply("missingLogin");
					LobbyPlayers[F("formLogin")] = F("formNickname");
					return new Reply("success");
				case "removeLobbyPlayer":
					LobbyPlayers.Remove(F("formLogin"));
					return new Reply("success");
				case "getLobbyNicknames": return new Reply(string.Join("~", LobbyPlayers.Values));
				case "getNews":
					if (F("hash") != LoginHash) return new Reply("badHash", 403);
					return new Reply(News);
			}
			return new Reply("unknownCallback", 400);
		}

		/// <summary>
		/// The public json.gp service finds the caller's location from its IP address and also
		/// returns fields that are missing here, such as city, region and currency. This reply
		/// always carries the one Location the server was started with, so every caller gets the
		/// same country. The ip argument is only echoed back as geoplugin_request, and the
		/// coordinates are one fixed point per country from the table in Location.
		/// </summary>
		string GeoJson(string ip)
		{
			Location l = Location;
			string N(double d) => d.ToString("0.####", CultureInfo.InvariantCulture);
			// The game cuts the code, longitude and latitude out by position: no spaces, quoted numbers, each followed by a comma.
			return "{\"geoplugin_request\":\"" + ip + "\",\"geoplugin_countryCode\":\"" + l.CountryCode +
				"\",\"geoplugin_countryName\":\"" + l.CountryName + "\",\"geoplugin_continentCode\":\"" + l.ContinentCode +
				"\",\"geoplugin_continentName\":\"" + l.ContinentName + "\",\"geoplugin_latitude\":\"" + N(l.Latitude) +
				"\",\"geoplugin_longitude\":\"" + N(l.Longitude) + "\",\"geoplugin_status\":200}";
		}

		// ---- HTTP ----

		void AcceptLoop()
		{
			while (!stopped)
			{
				TcpClient c;
				try { c = listener.AcceptTcpClient(); }
				catch (Exception) { if (stopped) return; continue; }
				lock (open) { if (stopped) { c.Close(); return; } open.Add(c); }
				new Thread(() => Serve(c)) { IsBackground = true }.Start();
			}
		}

		void Serve(TcpClient c)
		{
			try
			{
				c.ReceiveTimeout = 30000;
				string ip = ((IPEndPoint)c.Client.RemoteEndPoint).Address.ToString();
				var stream = new BufferedStream(c.GetStream());
				while (!stopped)
				{
					string requestLine = ReadLine(stream);
					if (requestLine == null) break;
					if (requestLine.Length == 0) continue;
					var headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
					for (string h; (h = ReadLine(stream)) != null && h.Length > 0;)
					{
						int colon = h.IndexOf(':');
						if (colon > 0) headers[h.Substring(0, colon).Trim()] = h.Substring(colon + 1).Trim();
					}
					byte[] body = ReadBody(stream, headers);
					string[] parts = requestLine.Split(' ');
					string method = parts[0], target = parts.Length > 1 ? parts[1] : "/";
					Reply reply = Dispatch(method, target, headers, body, ip);
					bool close = (headers.TryGetValue("Connection", out string conn) || headers.TryGetValue("Proxy-Connection", out conn))
						&& conn.Equals("close", StringComparison.OrdinalIgnoreCase);
					byte[] payload = Encoding.UTF8.GetBytes(reply.Body);
					string head = "HTTP/1.1 " + reply.Code + " " + Reason(reply.Code) + "\r\nContent-Type: " + reply.Type +
						"\r\nContent-Length: " + payload.Length + "\r\nConnection: " + (close ? "close" : "keep-alive") + "\r\n\r\n";
					byte[] headBytes = Encoding.ASCII.GetBytes(head);
					stream.Write(headBytes, 0, headBytes.Length);
					if (method != "HEAD") stream.Write(payload, 0, payload.Length);
					stream.Flush();
					if (close) break;
				}
			}
			catch (Exception) { }
			finally
			{
				lock (open) open.Remove(c);
				c.Close();
			}
		}

		Reply Dispatch(string method, string target, Dictionary<string, string> headers, byte[] body, string ip)
		{
			string path = target, query = "";
			// A general HTTP proxy would forward any absolute URL and tunnel CONNECT requests.
			// Here, CONNECT, https and any host or path other than geoplugin's json.gp get a 502
			// reply and are only logged, so no other site is reachable through http_proxy while
			// this server stands in for the proxy.
			if (target.StartsWith("http://", StringComparison.OrdinalIgnoreCase) || target.StartsWith("https://", StringComparison.OrdinalIgnoreCase) || method == "CONNECT")
			{
				// Proxied: only geoplugin's json.gp is served.
				if (method != "CONNECT" && Uri.TryCreate(target, UriKind.Absolute, out Uri uri) && uri.Scheme == "http"
					&& (uri.Host.Equals("www.geoplugin.net", StringComparison.OrdinalIgnoreCase) || uri.Host.Equals("geoplugin.net", StringComparison.OrdinalIgnoreCase))
					&& uri.AbsolutePath.TrimEnd('/').EndsWith("/json.gp", StringComparison.OrdinalIgnoreCase))
				{
					lock (Sync) RequestLog.Add(method + " json.gp");
					return new Reply(GeoJson(ip)) { Type = "application/json; charset=utf-8" };
				}
				lock (Sync) RequestLog.Add(method + " " + target);
				return new Reply("Bad Gateway: this proxy only serves http://www.geoplugin.net/json.gp", 502);
			}
			int q = target.IndexOf('?');
			if (q >= 0) { path = target.Substring(0, q); query = target.Substring(q + 1); }
			string file = Uri.UnescapeDataString(path.Substring(path.LastIndexOf('/') + 1));
			var fields = ParseUrlEncoded(query);
			headers.TryGetValue("Content-Type", out string type);
			foreach (var kv in ParseForm(type ?? "", body)) fields[kv.Key] = kv.Value;
			lock (Sync) RequestLog.Add(method + " " + file);
			return Handle(file, fields, ip);
		}

		static string Reason(int code) => code switch
		{
			200 => "OK", 400 => "Bad Request", 403 => "Forbidden", 404 => "Not Found", 502 => "Bad Gateway", _ => "Error",
		};

		static string ReadLine(Stream s)
		{
			var sb = new StringBuilder();
			int b;
			while ((b = s.ReadByte()) >= 0)
			{
				if (b == '\n') return sb.ToString().TrimEnd('\r');
				sb.Append((char)b);
			}
			return sb.Length > 0 ? sb.ToString() : null;
		}

		static byte[] ReadBody(Stream s, Dictionary<string, string> headers)
		{
			var body = new MemoryStream();
			if (headers.TryGetValue("Transfer-Encoding", out string te) && te.Contains("chunked", StringComparison.OrdinalIgnoreCase))
			{
				while (true)
				{
					string size = ReadLine(s) ?? "0";
					int n = Convert.ToInt32(size.Split(';')[0].Trim(), 16);
					if (n == 0) { while (!string.IsNullOrEmpty(ReadLine(s))) { } break; }
					Copy(s, body, n);
					ReadLine(s);
				}
			}
			else if (headers.TryGetValue("Content-Length", out string len) && int.TryParse(len, out int length)) Copy(s, body, length);
			return body.ToArray();
		}

		static void Copy(Stream from, Stream to, int n)
		{
			var buffer = new byte[8192];
			while (n > 0)
			{
				int r = from.Read(buffer, 0, Math.Min(n, buffer.Length));
				if (r <= 0) throw new EndOfStreamException();
				to.Write(buffer, 0, r);
				n -= r;
			}
		}

		static Dictionary<string, string> ParseUrlEncoded(string s)
		{
			var d = new Dictionary<string, string>();
			foreach (string pair in s.Split('&', StringSplitOptions.RemoveEmptyEntries))
			{
				int eq = pair.IndexOf('=');
				string k = eq < 0 ? pair : pair.Substring(0, eq), v = eq < 0 ? "" : pair.Substring(eq + 1);
				d[Uri.UnescapeDataString(k.Replace('+', ' '))] = Uri.UnescapeDataString(v.Replace('+', ' '));
			}
			return d;
		}

		/// Fields of an application/x-www-form-urlencoded or multipart/form-data body.
		static Dictionary<string, string> ParseForm(string contentType, byte[] body)
		{
			if (!contentType.StartsWith("multipart/form-data", StringComparison.OrdinalIgnoreCase))
				return contentType.StartsWith("application/x-www-form-urlencoded", StringComparison.OrdinalIgnoreCase) || contentType.Length == 0
					? ParseUrlEncoded(Encoding.UTF8.GetString(body)) : new Dictionary<string, string>();
			var d = new Dictionary<string, string>();
			int bi = contentType.IndexOf("boundary=", StringComparison.OrdinalIgnoreCase);
			if (bi < 0) return d;
			string boundary = contentType.Substring(bi + 9).Split(';')[0].Trim().Trim('"');
			string text = Encoding.Latin1.GetString(body);   // byte-preserving; values are decoded as UTF-8 below
			foreach (string part in text.Split("--" + boundary))
			{
				int split = part.IndexOf("\r\n\r\n", StringComparison.Ordinal);
				if (split < 0) continue;
				string head = part.Substring(0, split);
				int ni = head.IndexOf("name=\"", StringComparison.OrdinalIgnoreCase);
				if (ni < 0) continue;
				string name = head.Substring(ni + 6, head.IndexOf('"', ni + 6) - ni - 6);
				string value = part.Substring(split + 4);
				if (value.EndsWith("\r\n", StringComparison.Ordinal)) value = value.Substring(0, value.Length - 2);
				d[name] = Encoding.UTF8.GetString(Encoding.Latin1.GetBytes(value));
			}
			return d;
		}
	}
}
