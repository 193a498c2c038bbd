// Stand-in for the game's own web servers (version check, scores, bug reports, multiplayer game files), which are not
// rebuilt: a plain HttpListener on the base address's loopback port (GameServerAddress). It answers "no newer
// version" with the newest active frontier of the shipped StreamingAssets/Frontiers/frontiers_latest.json, score
// lists ranked from the scores sent to it, and "success" to uploads; what is sent it stores under its folder (env
// PROJECT_ROME_SERVER_FOLDER, else persistentDataPath/GameServer/) and serves back. The first game process whose
// request finds nothing listening starts it on a background thread; a second one on this machine then finds it.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http.Headers;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace PlatformStubs
{
	internal sealed class LocalGameServer
	{
		const string FolderVariable = "PROJECT_ROME_SERVER_FOLDER";

		// Bundle 0 on every platform: no update is flagged; no featured maps. The latest frontier follows.
		const string LatestVersion = "{\"latest_steam_dev_bundle\":0,\"latest_steam_dev_version\":\"\","
			+ "\"latest_steam_dev_multiplayer_bundle\":0,\"latest_steam_dev_multiplayer_version\":\"\","
			+ "\"latest_steam_prod_bundle\":0,\"latest_steam_prod_version\":\"\","
			+ "\"latest_gog_dev_bundle\":0,\"latest_gog_dev_version\":\"\","
			+ "\"latest_gog_prod_bundle\":0,\"latest_gog_prod_version\":\"\","
			+ "\"featured_maps\":[],\"latest_frontier\":";

		static LocalGameServer s_Server;

		readonly HttpListener m_Listener;
		readonly string m_Folder;
		readonly object m_WriteGate = new object();

		LocalGameServer(HttpListener listener, string folder)
		{
			m_Listener = listener;
			m_Folder = folder;
		}

		string MultiplayerFolder => Path.Combine(m_Folder, "multiplayer");
		string BugReportFolder => Path.Combine(m_Folder, "game_data");
		string ScoreFolder => Path.Combine(m_Folder, "scores");

		/// <summary>Starts the server in this process on the base address's port; false if it could not listen there.</summary>
		internal static bool TryStart()
		{
			lock (typeof(LocalGameServer))
			{
				if (s_Server != null)
					return true;
				Uri local = GameServerAddress.Base;
				if (local == null || !local.IsLoopback)
					return false;
				string folder = Environment.GetEnvironmentVariable(FolderVariable);
				if (string.IsNullOrEmpty(folder))
					folder = Path.Combine(UnityEngine.Application.persistentDataPath, "GameServer");
				var listener = new HttpListener();
				listener.Prefixes.Add("http://" + local.Host + ":" + local.Port + "/");
				try
				{
					listener.Start();
				}
				catch (Exception e) when (e is HttpListenerException || e is System.Net.Sockets.SocketException)
				{
					listener.Close();
					return false;
				}
				s_Server = new LocalGameServer(listener, folder);
				new Thread(s_Server.AcceptLoop) { IsBackground = true, Name = "Game server stand-in" }.Start();
				UnityEngine.Debug.Log("Game server stand-in: started on " + local.Host + ":" + local.Port + ", files in " + folder);
				return true;
			}
		}

		void AcceptLoop()
		{
			while (true)
			{
				HttpListenerContext context;
				try { context = m_Listener.GetContext(); }
				catch (Exception) { return; }
				ThreadPool.QueueUserWorkItem(_ => Answer(context));
			}
		}

		void Answer(HttpListenerContext context)
		{
			HttpListenerResponse response = context.Response;
			try
			{
				Handle(context.Request, response);
			}
			catch (Exception e)
			{
				UnityEngine.Debug.LogWarning("Game server stand-in: " + context.Request.Url + " failed: " + e.Message);
				try { Reply(response, 500, "text/plain", Encoding.UTF8.GetBytes("server error")); }
				catch (Exception) { }
			}
			finally
			{
				try { response.Close(); }
				catch (Exception) { }
			}
		}

		// Paths are <base><remote host>/<remote path>: the last segment (or the folder before a file) names the call.
		void Handle(HttpListenerRequest request, HttpListenerResponse response)
		{
			string[] segments = request.Url.AbsolutePath.Split('/', StringSplitOptions.RemoveEmptyEntries);
			string last = segments.Length > 0 ? Uri.UnescapeDataString(segments[segments.Length - 1]) : "";
			string parent = segments.Length > 1 ? segments[segments.Length - 2] : "";
			bool post = request.HttpMethod == "POST";

			if (!post && parent == "multiplayer")
			{
				ServeFile(response, MultiplayerFolder, last);
			}
			else if (!post && parent == "game_data")
			{
				ServeFile(response, BugReportFolder, last);
			}
			else if (last == "latest")
			{
				JObject frontier = LatestFrontier();
				ReplyText(response, 200, "application/json", LatestVersion
					+ JsonConvert.SerializeObject(new { id = (string)frontier?["id"], bundle = (int?)frontier?["minBundle"] ?? 0, version = "" }) + "}");
			}
			else if (last == "scores")
			{
				List<ScoreEntry> board = Leaderboard(StoredScores(), request.QueryString["scenarioID"]);
				int offset = int.TryParse(request.QueryString["offset"], out int skip) ? skip : 0;
				int limit = int.TryParse(request.QueryString["limit"], out int take) ? take : board.Count;
				ReplyText(response, 200, "application/json", JsonConvert.SerializeObject(board.Skip(offset).Take(limit)));
			}
			else if (last == "scores_player")
			{
				string player = request.QueryString["playerID"];
				var mine = new List<ScoreEntry>();
				List<ScoreEntry> stored = StoredScores();
				foreach (string scenarioId in stored.Select(s => s.ScenarioID).Distinct())
					mine.AddRange(Leaderboard(stored, scenarioId).Where(s => s.PlayerID == player || s.Player2ID == player).Take(1));
				ReplyText(response, 200, "application/json", JsonConvert.SerializeObject(mine));
			}
			else if (post && last == "submit_score")
			{
				Form form = Form.Read(request);
				string name = DateTime.UtcNow.ToString("yyyyMMddHHmmssfff") + "_" + Guid.NewGuid().ToString("N").Substring(0, 8);
				form.fields["Created"] = DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm:ss.fff");
				ScoreEntry sent = JsonConvert.DeserializeObject<ScoreEntry>(JsonConvert.SerializeObject(form.fields));
				lock (m_WriteGate)
				{
					// Updated only when the score beats the best stored for the player (or pair) on that map.
					ScoreEntry best = Leaderboard(StoredScores(), sent.ScenarioID).Find(s => s.PlayerID == sent.PlayerID && s.Player2ID == sent.Player2ID);
					Store(ScoreFolder, name + ".json", Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(form.fields, Formatting.Indented)));
					if (form.files.TryGetValue("ScoreData", out byte[] scoreData))
						Store(ScoreFolder, name + ".zip", scoreData);
					if (best != null && long.Parse(best.Score) <= long.Parse(sent.Score))
						ReplyText(response, 200, "application/json", "{\"Success\":true,\"Updated\":false}");
					else
						ReplyText(response, 200, "application/json", JsonConvert.SerializeObject(new { Success = true, Updated = true, sent.Score,
							Leaderboard(StoredScores(), sent.ScenarioID).Find(s => s.PlayerID == sent.PlayerID && s.Player2ID == sent.Player2ID).Rank }));
				}
			}
			else if (post && last == "upload_multiplayer.php")
			{
				StoreUpload(request, response, MultiplayerFolder, ".dat");
			}
			else if (post && last == "upload_bug_report.php")
			{
				StoreUpload(request, response, BugReportFolder, ".zip");
			}
			else if (last == "get_game_datas.php")
			{
				var results = new List<object>();
				if (Directory.Exists(BugReportFolder))
					foreach (string path in Directory.GetFiles(BugReportFolder))
						results.Add(new { user = "", message = "", version = "", date = File.GetLastWriteTimeUtc(path).ToString("yyyy-MM-dd HH:mm:ss"), filename = Path.GetFileName(path) });
				ReplyText(response, 200, "application/json", JsonConvert.SerializeObject(new { results }));
			}
			else
			{
				ReplyText(response, 404, "text/plain", "not found");
			}
		}

		/// <summary>A score sent to submit_score, in the shape of the game's HighScoreEntry.</summary>
		sealed class ScoreEntry
		{
			public string Created, ScenarioID, ScenarioName, PlayerID, PlayerName, Player2ID, Player2Name, Score;
			public int Rank;
		}

		List<ScoreEntry> StoredScores()
		{
			var scores = new List<ScoreEntry>();
			lock (m_WriteGate)
				if (Directory.Exists(ScoreFolder))
					foreach (string path in Directory.GetFiles(ScoreFolder, "*.json"))
						scores.Add(JsonConvert.DeserializeObject<ScoreEntry>(File.ReadAllText(path)));
			return scores;
		}

		/// <summary>A map's leaderboard from the stored scores: the best score of each player (or pair), best first, ranked from 1. A lower score is
		/// better on every kind of map: the game sends a time, or int.MaxValue less the money or points it measures.</summary>
		static List<ScoreEntry> Leaderboard(List<ScoreEntry> stored, string scenarioId)
		{
			List<ScoreEntry> board = stored.Where(s => s.ScenarioID == scenarioId)
				.OrderBy(s => long.Parse(s.Score)).ThenBy(s => s.Created, StringComparer.Ordinal)
				.GroupBy(s => (s.PlayerID, s.Player2ID)).Select(g => g.First()).ToList();
			for (int i = 0; i < board.Count; i++)
				board[i].Rank = i + 1;
			return board;
		}

		/// <summary>The newest ACTIVE frontier of the shipped frontiers_latest.json (CoreManager.LoadFrontiers reads it), or null.</summary>
		static JObject LatestFrontier()
		{
			string path = Path.Combine(UnityEngine.Application.streamingAssetsPath ?? "", "Frontiers", "frontiers_latest.json");
			if (!File.Exists(path))
				return null;
			// status is CoreManager.ServerFrontier.Status as the engine's JsonUtility writes it: ACTIVE is 0.
			return JObject.Parse(File.ReadAllText(path))["frontiers"]?.Children<JObject>().Where(f => (int)f["status"] == 0)
				.OrderByDescending(f => (string)f["id"], StringComparer.Ordinal).FirstOrDefault();
		}

		/// <summary>A multipart upload of ZipData named by GameID, stored as GameID + extension; answers "success".</summary>
		void StoreUpload(HttpListenerRequest request, HttpListenerResponse response, string folder, string extension)
		{
			Form form = Form.Read(request);
			form.fields.TryGetValue("GameID", out string gameId);
			if (!IsPlainName(gameId) || !form.files.TryGetValue("ZipData", out byte[] data))
			{
				ReplyText(response, 200, "text/plain", "missing or invalid GameID or ZipData");
				return;
			}
			Store(folder, gameId + extension, data);
			ReplyText(response, 200, "text/plain", "success");
		}

		void Store(string folder, string fileName, byte[] data)
		{
			lock (m_WriteGate)
			{
				Directory.CreateDirectory(folder);
				File.WriteAllBytes(Path.Combine(folder, fileName), data);
			}
		}

		void ServeFile(HttpListenerResponse response, string folder, string fileName)
		{
			string path = Path.Combine(folder, fileName);
			byte[] data = null;
			if (IsPlainName(fileName))
				lock (m_WriteGate)
					if (File.Exists(path))
						data = File.ReadAllBytes(path);
			if (data == null)
				ReplyText(response, 404, "text/plain", "not found");
			else
				Reply(response, 200, "application/octet-stream", data);
		}

		/// <summary>A file name with no folder part (nothing outside the server's folder is reached).</summary>
		static bool IsPlainName(string name)
			=> !string.IsNullOrEmpty(name) && name != "." && name != ".." && name.IndexOfAny(Path.GetInvalidFileNameChars()) < 0
				&& name.IndexOf('/') < 0 && name.IndexOf('\\') < 0;

		static void ReplyText(HttpListenerResponse response, int status, string contentType, string text)
			=> Reply(response, status, contentType + "; charset=utf-8", Encoding.UTF8.GetBytes(text));

		static void Reply(HttpListenerResponse response, int status, string contentType, byte[] body)
		{
			response.StatusCode = status;
			response.ContentType = contentType;
			response.ContentLength64 = body.Length;
			response.OutputStream.Write(body, 0, body.Length);
		}

		/// <summary>The posted fields: multipart/form-data or url-encoded.</summary>
		sealed class Form
		{
			public readonly Dictionary<string, string> fields = new Dictionary<string, string>();
			public readonly Dictionary<string, byte[]> files = new Dictionary<string, byte[]>();

			public static Form Read(HttpListenerRequest request)
			{
				var form = new Form();
				var body = new MemoryStream();
				request.InputStream.CopyTo(body);
				byte[] data = body.ToArray();
				MediaTypeHeaderValue type = MediaTypeHeaderValue.TryParse(request.ContentType, out MediaTypeHeaderValue parsed) ? parsed : null;
				if (type?.MediaType == "multipart/form-data")
				{
					foreach (NameValueHeaderValue parameter in type.Parameters)
						if (string.Equals(parameter.Name, "boundary", StringComparison.OrdinalIgnoreCase))
							form.ReadMultipart(data, parameter.Value.Trim('"'));
				}
				else
				{
					foreach (string pair in Encoding.UTF8.GetString(data).Split('&', StringSplitOptions.RemoveEmptyEntries))
					{
						int equals = pair.IndexOf('=');
						string name = WebUtility.UrlDecode(equals < 0 ? pair : pair.Substring(0, equals));
						form.fields[name] = equals < 0 ? "" : WebUtility.UrlDecode(pair.Substring(equals + 1));
					}
				}
				return form;
			}

			void ReadMultipart(byte[] data, string boundary)
			{
				byte[] opening = Encoding.ASCII.GetBytes("--" + boundary);
				byte[] delimiter = Encoding.ASCII.GetBytes("\r\n--" + boundary);
				byte[] headerEnd = Encoding.ASCII.GetBytes("\r\n\r\n");
				int position = IndexOf(data, opening, 0);
				if (position < 0)
					return;
				position += opening.Length;
				while (true)
				{
					// After a delimiter: "--" closes the form, a line break starts the next part.
					if (position + 1 >= data.Length || (data[position] == '-' && data[position + 1] == '-'))
						return;
					int headersStart = position + 2;
					int headersEnd = IndexOf(data, headerEnd, headersStart);
					if (headersEnd < 0)
						return;
					int contentStart = headersEnd + headerEnd.Length;
					int contentEnd = IndexOf(data, delimiter, contentStart);
					if (contentEnd < 0)
						return;
					string name = null;
					bool isFile = false;
					foreach (string line in Encoding.UTF8.GetString(data, headersStart, headersEnd - headersStart).Split("\r\n"))
					{
						int colon = line.IndexOf(':');
						if (colon > 0 && line.Substring(0, colon).Trim().Equals("Content-Disposition", StringComparison.OrdinalIgnoreCase)
							&& ContentDispositionHeaderValue.TryParse(line.Substring(colon + 1).Trim(), out ContentDispositionHeaderValue disposition))
						{
							name = disposition.Name?.Trim('"');
							isFile = disposition.FileName != null || disposition.FileNameStar != null;
						}
					}
					if (name != null)
					{
						byte[] content = new byte[contentEnd - contentStart];
						Buffer.BlockCopy(data, contentStart, content, 0, content.Length);
						if (isFile)
							files[name] = content;
						else
							fields[name] = Encoding.UTF8.GetString(content);
					}
					position = contentEnd + delimiter.Length;
				}
			}

			static int IndexOf(byte[] data, byte[] pattern, int start)
			{
				for (int i = Math.Max(start, 0); i <= data.Length - pattern.Length; i++)
				{
					int j = 0;
					while (j < pattern.Length && data[i + j] == pattern[j])
						j++;
					if (j == pattern.Length)
						return i;
				}
				return -1;
			}
		}
	}
}
