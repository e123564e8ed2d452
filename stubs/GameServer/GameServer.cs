// Stand-in for the game's own server: one JSON object a line over TCP; users and their attributes kept in memory.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text.Json.Nodes;
using System.Threading;

/// <summary>
/// Answers each request {"type": cmd, ...} with one line {"type": cmd, "errorCode": "ok" or the error, ...}.
/// A connection signs in with user.login; kit/attr.* work on the signed-in user. players.json beside the
/// program holds the players registered before the start. Usage: GameServer [port] (else GAME_SERVER_PORT,
/// else 2801; 0 takes a free port); the first line printed names the port.
/// </summary>
static class GameServer
{
	class User
	{
		public int id;
		public string name, password, networkType, networkID;
		public JsonObject attrs = new JsonObject();
	}

	static readonly List<User> sUsers = new List<User>();

	static void Main(string[] args)
	{
		string seed = Path.Combine(AppContext.BaseDirectory, "players.json");
		if (File.Exists(seed))
			foreach (JsonObject p in JsonNode.Parse(File.ReadAllText(seed))["players"].AsArray())
				sUsers.Add(new User { id = sUsers.Count + 1, name = Str(p["name"]), password = Str(p["password"]), networkType = Str(p["networkType"]), networkID = Str(p["networkID"]), attrs = p["attrs"].DeepClone().AsObject() });

		var listener = new TcpListener(IPAddress.Loopback, int.Parse(args.Length > 0 ? args[0] : Environment.GetEnvironmentVariable("GAME_SERVER_PORT") ?? "2801"));
		listener.Start();
		Console.WriteLine("[GameServer] listening on 127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port + ", " + sUsers.Count + " players");
		while (true)
		{
			TcpClient client = listener.AcceptTcpClient();
			new Thread(() => Serve(client)) { IsBackground = true }.Start();
		}
	}

	static string Str(JsonNode node)
	{
		return node == null ? null : node.ToString();
	}

	static void Serve(TcpClient client)
	{
		User user = null;
		try
		{
			var reader = new StreamReader(client.GetStream());
			var writer = new StreamWriter(client.GetStream()) { AutoFlush = true, NewLine = "\n" };
			string line;
			while ((line = reader.ReadLine()) != null)
			{
				JsonObject request = JsonNode.Parse(line).AsObject();
				JsonObject reply;
				lock (sUsers)
					reply = Answer(request, ref user);
				request.Remove("password");
				Console.WriteLine("[GameServer] " + request.ToJsonString() + " -> " + reply.ToJsonString());
				writer.WriteLine(reply.ToJsonString());
			}
		}
		catch (Exception e)
		{
			Console.WriteLine("[GameServer] connection broken: " + e.Message);
		}
		client.Close();
	}

	static JsonObject Answer(JsonObject request, ref User user)
	{
		string type = Str(request["type"]);
		var reply = new JsonObject { ["type"] = type, ["errorCode"] = "ok" };
		if (request["_clientTime"] != null)
			reply["_clientTime"] = request["_clientTime"].DeepClone();
		User named = sUsers.FirstOrDefault(u => u.name == Str(request["name"]));
		string error = null;
		switch (type)
		{
			case "user.register":
				if (named != null)
				{
					error = "userExists";
					break;
				}
				named = new User { id = sUsers.Count + 1, name = Str(request["name"]), password = Str(request["password"]), networkType = Str(request["networktype"]), networkID = Str(request["networkid"]) };
				sUsers.Add(named);
				reply["id"] = named.id;
				break;
			case "user.login":
				if (named == null || named.password != Str(request["password"]))
				{
					error = named == null ? "userNotFound" : "wrongPassword";
					break;
				}
				user = named;
				reply["id"] = user.id;
				reply["name"] = user.name;
				break;
			case "user.logout":
			case "common/user.logout":
				user = null;
				break;
			case "kit/user.ping":
				break;
			case "kit/attr.set":
				if (user == null)
					error = "notLoggedIn";
				else
					user.attrs[Str(request["key"])] = request["val"] == null ? null : request["val"].DeepClone();
				break;
			case "kit/attr.getMulti":
				reply["tag"] = request["tag"] == null ? null : request["tag"].DeepClone();
				reply["networkID"] = Str(request["networkID"]);
				reply["networkType"] = Str(request["networkType"]);
				User other = sUsers.FirstOrDefault(u => u.networkType == Str(request["networkType"]) && u.networkID == Str(request["networkID"]));
				if (user == null || other == null)
				{
					error = user == null ? "notLoggedIn" : "userNotFound";
					break;
				}
				var keys = request["keys"] == null ? other.attrs.Select(a => a.Key) : request["keys"].AsArray().Select(Str);
				reply["data"] = new JsonArray(keys.Where(other.attrs.ContainsKey).Select(k => (JsonNode)new JsonObject { ["key"] = k, ["val"] = other.attrs[k] == null ? null : other.attrs[k].DeepClone() }).ToArray());
				break;
			default:
				error = "unknownRequest";
				break;
		}
		if (error != null)
			reply["errorCode"] = error;
		return reply;
	}
}
