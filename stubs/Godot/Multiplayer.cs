// Stand-in for Godot's high-level multiplayer: MultiplayerApi with its peer events and RPCs, and an
// ENetMultiplayerPeer carried over a small TCP transport on the port the game names. The server is
// peer 1 and relays between clients; a client takes a random positive id. An RPC obeys its
// method's [Rpc] mode: Authority calls run only when sent by the node's multiplayer authority,
// CallLocal runs it on the caller too, and a method without [Rpc] is refused.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using Godot.StandIn;

namespace Godot;

public partial class MultiplayerApi : GodotObject
{
	/// <summary>
	/// An RPC goes from Rpc or RpcId through SendRpc to the peer's Send and crosses the network as
	/// a length-prefixed frame. On the other side it reaches Received on the connection's reading
	/// thread, then waits in the Events queue until Poll runs Execute; the peer notices in that
	/// queue become the peer signals.
	/// </summary>
	public enum RpcMode { Disabled, AnyPeer, Authority }

	public delegate void PeerConnectedEventHandler(long id);

	public delegate void PeerDisconnectedEventHandler(long id);

	private int _remoteSender;

	public event PeerConnectedEventHandler PeerConnected
	{
		add => AddSignalHandler("peer_connected", value);
		remove => RemoveSignalHandler("peer_connected", value);
	}

	public event PeerDisconnectedEventHandler PeerDisconnected
	{
		add => AddSignalHandler("peer_disconnected", value);
		remove => RemoveSignalHandler("peer_disconnected", value);
	}

	public event Action ConnectedToServer
	{
		add => AddSignalHandler("connected_to_server", value);
		remove => RemoveSignalHandler("connected_to_server", value);
	}

	public event Action ServerDisconnected
	{
		add => AddSignalHandler("server_disconnected", value);
		remove => RemoveSignalHandler("server_disconnected", value);
	}

	// Godot starts every tree with an offline peer: the server, id 1, with no peers.
	public MultiplayerPeer MultiplayerPeer { get; set; } = new OfflineMultiplayerPeer();

	public bool HasMultiplayerPeer() => MultiplayerPeer != null;

	public bool IsServer() => MultiplayerPeer?.UniqueId == 1;

	public int GetUniqueId() => MultiplayerPeer?.UniqueId ?? 0;

	public int[] GetPeers() => MultiplayerPeer?.Peers.ToArray() ?? System.Array.Empty<int>();

	public int GetRemoteSenderId() => _remoteSender;

	internal Error SendRpc(Node node, string method, long target, Variant[] args)
	{
		var rpc = Reflect.FindMethod(node.GetType(), method)?.GetCustomAttribute<RpcAttribute>();
		if (rpc == null)
		{
			GD.PrintErr($"Unable to get the RPC configuration for the function \"{method}\" at path: \"{node.GetPath()}\". The method is missing or not marked for RPCs.");
			return Error.Unconfigured;
		}
		if (!node.IsInsideTree() || MultiplayerPeer == null)
		{
			GD.PrintErr($"Can't send the RPC \"{method}\": the node is not inside the tree or there is no multiplayer peer.");
			return Error.Unconfigured;
		}
		int self = GetUniqueId();
		if (target == self && !rpc.CallLocal)
		{
			GD.PrintErr($"RPC \"{method}\" on yourself is not allowed by its mode.");
			return Error.InvalidParameter;
		}
		if (target != self) MultiplayerPeer.Send(new RpcMessage(self, (int)target, node.GetPath(), method, args));
		if ((target == 0 || target == self) && rpc.CallLocal) Execute(self, node.GetPath(), method, args);
		return Error.Ok;
	}

	// Runs an RPC that reached this peer, after the checks Godot makes.
	private void Execute(int sender, string path, string method, Variant[] args)
	{
		var node = App.Current.Tree.Root.GetNodeOrNull(path);
		var info = node == null ? null : Reflect.FindMethod(node.GetType(), method);
		var rpc = info?.GetCustomAttribute<RpcAttribute>();
		// A method marked with RpcMode.Disabled still runs here once these checks pass, whereas
		// Godot refuses RPCs to Disabled methods.
		if (node == null) GD.PrintErr($"RPC \"{method}\" from peer {sender}: node not found: {path}.");
		else if (rpc == null) GD.PrintErr($"RPC \"{method}\" from peer {sender} is not allowed on node {path}: the method is not marked for RPCs.");
		else if (rpc.Mode == RpcMode.Authority && sender != node.GetMultiplayerAuthority())
			GD.PrintErr($"RPC \"{method}\" from peer {sender} is not allowed on node {path}: only its authority {node.GetMultiplayerAuthority()} may call it.");
		else
		{
			int previous = _remoteSender;
			_remoteSender = sender;
			Reflect.Invoke(node, info, args, $"RPC \"{method}\"");
			_remoteSender = previous;
		}
	}

	// Each frame: what arrived from the network, in order.
	internal void Poll()
	{
		var peer = MultiplayerPeer;
		while (peer != null && peer == MultiplayerPeer && peer.Events.TryDequeue(out var e))
		{
			switch (e)
			{
				case PeerEvent.Connected c:
					peer.Peers.Add(c.Id);
					EmitSignal("peer_connected", c.Id);
					break;
				case PeerEvent.Disconnected d:
					peer.Peers.Remove(d.Id);
					EmitSignal("peer_disconnected", d.Id);
					break;
				case PeerEvent.JoinedServer:
					EmitSignal("connected_to_server");
					break;
				case PeerEvent.LostServer:
					foreach (var id in peer.Peers.ToList())
					{
						peer.Peers.Remove(id);
						EmitSignal("peer_disconnected", id);
					}
					EmitSignal("server_disconnected");
					break;
				case RpcMessage m:
					Execute(m.From, m.Path, m.Method, m.Args);
					break;
			}
		}
	}
}

public partial class MultiplayerPeer : GodotObject
{
	internal int UniqueId;
	internal readonly SortedSet<int> Peers = new();
	internal readonly ConcurrentQueue<object> Events = new();

	public virtual void Close()
	{
	}

	internal virtual void Send(RpcMessage message)
	{
	}
}

internal sealed partial class OfflineMultiplayerPeer : MultiplayerPeer
{
	public OfflineMultiplayerPeer() => UniqueId = 1;
}

internal abstract record PeerEvent
{
	internal sealed record Connected(int Id) : PeerEvent;
	internal sealed record Disconnected(int Id) : PeerEvent;
	internal sealed record JoinedServer : PeerEvent;
	internal sealed record LostServer : PeerEvent;
}

internal sealed record RpcMessage(int From, int To, string Path, string Method, Variant[] Args);

public partial class ENetMultiplayerPeer : MultiplayerPeer
{
	private const byte Hello = 1, Welcome = 2, PeerAdded = 3, PeerRemoved = 4, Call = 5;

	private TcpListener _listener;
	private readonly Dictionary<int, Connection> _clients = new();
	private Connection _server;
	private volatile bool _closed;

	// Listens on the port; fails when another program holds it.
	public Error CreateServer(int port, int maxClients = 32, int maxChannels = 0, int inBandwidth = 0, int outBandwidth = 0)
	{
		// maxClients, the channel count and the bandwidth limits are ignored, so any number of
		// clients can join, unlike Godot's ENet host, which refuses clients beyond maxClients.
		try
		{
			_listener = new TcpListener(IPAddress.Any, port);
			_listener.Start();
		}
		catch (SocketException e)
		{
			GD.PrintErr($"Couldn't create an ENet host on port {port}: {e.Message}");
			_listener = null;
			return Error.CantCreate;
		}
		UniqueId = 1;
		new Thread(AcceptClients) { IsBackground = true }.Start();
		return Error.Ok;
	}

	// Connects in the background, as ENet does; the game learns of it through the peer events.
	public Error CreateClient(string address, int port, int channelCount = 0, int inBandwidth = 0, int outBandwidth = 0, int localPort = 0)
	{
		// channelCount, the bandwidths and localPort are ignored here, whereas Godot's ENet client
		// honors them.
		UniqueId = Random.Shared.Next(2, int.MaxValue);
		new Thread(() =>
		{
			try
			{
				var client = new TcpClient(address, port);
				_server = new Connection(client, this, 1);
				_server.Send(w => { w.Write(Hello); w.Write(UniqueId); });
				_server.Start();
			}
			catch (SocketException e)
			{
				// A failed connection only prints this error, whereas Godot emits the
				// connection_failed signal, which this stub's MultiplayerApi does not define.
				GD.PrintErr($"Couldn't connect to {address}:{port}: {e.Message}");
			}
		}) { IsBackground = true }.Start();
		return Error.Ok;
	}

	public override void Close()
	{
		_closed = true;
		_listener?.Stop();
		lock (_clients)
			foreach (var connection in _clients.Values) connection.Close();
		_server?.Close();
		Peers.Clear();
	}

	private void AcceptClients()
	{
		try
		{
			while (!_closed) new Connection(_listener.AcceptTcpClient(), this, 0).Start();
		}
		catch (Exception) when (_closed)
		{
		}
		catch (SocketException)
		{
		}
	}

	internal override void Send(RpcMessage message)
	{
		lock (_clients)
		{
			if (UniqueId != 1) _server?.Send(w => WriteCall(w, message));
			else if (message.To == 0) Broadcast(message, except: message.From);
			else if (_clients.TryGetValue(message.To, out var client)) client.Send(w => WriteCall(w, message));
			else GD.PrintErr($"RPC \"{message.Method}\" to unknown peer {message.To}.");
		}
	}

	private void Broadcast(RpcMessage message, int except)
	{
		foreach (var (id, client) in _clients.ToList())
			if (id != except) client.Send(w => WriteCall(w, message));
	}

	private static void WriteCall(BinaryWriter w, RpcMessage m)
	{
		w.Write(Call);
		w.Write(m.From);
		w.Write(m.To);
		w.Write(m.Path);
		w.Write(m.Method);
		w.Write(m.Args.Length);
		foreach (var arg in m.Args) Wire.Write(w, arg);
	}

	// Called on the reading thread of a connection; what the game must see goes to Events, and
	// the server's own bookkeeping (ids, relaying) happens under a lock.
	private void Received(Connection connection, BinaryReader r)
	{
		byte kind = r.ReadByte();
		lock (_clients)
		{
			switch (kind)
			{
				case Hello:
					connection.Id = r.ReadInt32();
					var others = _clients.Keys.ToList();
					connection.Send(w => { w.Write(Welcome); w.Write(others.Count); others.ForEach(w.Write); });
					foreach (var other in _clients.Values) other.Send(w => { w.Write(PeerAdded); w.Write(connection.Id); });
					_clients[connection.Id] = connection;
					Events.Enqueue(new PeerEvent.Connected(connection.Id));
					break;
				case Welcome:
					Events.Enqueue(new PeerEvent.Connected(1));
					for (int n = r.ReadInt32(); n > 0; n--) Events.Enqueue(new PeerEvent.Connected(r.ReadInt32()));
					Events.Enqueue(new PeerEvent.JoinedServer());
					break;
				case PeerAdded:
					Events.Enqueue(new PeerEvent.Connected(r.ReadInt32()));
					break;
				case PeerRemoved:
					Events.Enqueue(new PeerEvent.Disconnected(r.ReadInt32()));
					break;
				case Call:
					var m = new RpcMessage(r.ReadInt32(), r.ReadInt32(), r.ReadString(), r.ReadString(), null);
					var args = new Variant[r.ReadInt32()];
					for (int i = 0; i < args.Length; i++) args[i] = Wire.Read(r);
					m = m with { Args = args };
					if (UniqueId == 1 && m.From != connection.Id) m = m with { From = connection.Id };
					if (UniqueId == 1 && m.To == 0) Broadcast(m, except: m.From);
					if (UniqueId == 1 && m.To > 1)
					{
						if (_clients.TryGetValue(m.To, out var target)) target.Send(w => WriteCall(w, m));
						break;
					}
					Events.Enqueue(m);
					break;
			}
		}
	}

	private void Lost(Connection connection)
	{
		if (_closed) return;
		lock (_clients)
		{
			if (UniqueId != 1)
			{
				Events.Enqueue(new PeerEvent.LostServer());
				return;
			}
			if (!_clients.Remove(connection.Id)) return;
			foreach (var other in _clients.Values) other.Send(w => { w.Write(PeerRemoved); w.Write(connection.Id); });
			Events.Enqueue(new PeerEvent.Disconnected(connection.Id));
		}
	}

	// One TCP connection: frames of a length and a body, read on a thread of its own.
	private sealed class Connection
	{
		private readonly TcpClient _client;
		private readonly NetworkStream _stream;
		private readonly ENetMultiplayerPeer _owner;

		public int Id;

		public Connection(TcpClient client, ENetMultiplayerPeer owner, int id)
		{
			_client = client;
			_client.NoDelay = true;
			_stream = client.GetStream();
			_owner = owner;
			Id = id;
		}

		public void Start() => new Thread(Read) { IsBackground = true }.Start();

		public void Send(Action<BinaryWriter> write)
		{
			var body = new MemoryStream();
			using (var writer = new BinaryWriter(body, System.Text.Encoding.UTF8, leaveOpen: true)) write(writer);
			var frame = BitConverter.GetBytes((int)body.Length).Concat(body.ToArray()).ToArray();
			try
			{
				lock (this) _stream.Write(frame);
			}
			catch (Exception e) when (e is IOException or ObjectDisposedException)
			{
			}
		}

		public void Close() => _client.Close();

		private void Read()
		{
			try
			{
				var reader = new BinaryReader(_stream);
				while (true)
				{
					int length = reader.ReadInt32();
					using var body = new BinaryReader(new MemoryStream(reader.ReadBytes(length)));
					_owner.Received(this, body);
				}
			}
			catch (Exception e) when (e is IOException or ObjectDisposedException or EndOfStreamException)
			{
				_owner.Lost(this);
			}
		}
	}
}

// How RPC arguments travel: a Variant's type, then its value; collections element by element.
internal static class Wire
{
	public static void Write(BinaryWriter w, Variant value)
	{
		var type = value.VariantType == Variant.Type.Object ? Variant.Type.Nil : value.VariantType;
		w.Write((byte)type);
		switch (value.Obj)
		{
			case bool b: w.Write(b); break;
			case long l: w.Write(l); break;
			case double d: w.Write(d); break;
			case string or StringName or NodePath: w.Write(value.Obj.ToString()); break;
			case Vector2 v: w.Write(v.X); w.Write(v.Y); break;
			case Color c: w.Write(c.R); w.Write(c.G); w.Write(c.B); w.Write(c.A); break;
			case Collections.Array a:
				w.Write(a.Count);
				foreach (var item in a) Write(w, item);
				break;
			case Collections.Dictionary d:
				w.Write(d.Count);
				foreach (var (k, v) in d) { Write(w, k); Write(w, v); }
				break;
		}
	}

	public static Variant Read(BinaryReader r)
	{
		switch ((Variant.Type)r.ReadByte())
		{
			case Variant.Type.Bool: return r.ReadBoolean();
			case Variant.Type.Int: return r.ReadInt64();
			case Variant.Type.Float: return r.ReadDouble();
			case Variant.Type.String: return r.ReadString();
			case Variant.Type.StringName: return new StringName(r.ReadString());
			case Variant.Type.NodePath: return new NodePath(r.ReadString());
			case Variant.Type.Vector2: return new Vector2(r.ReadSingle(), r.ReadSingle());
			case Variant.Type.Color: return new Color(r.ReadSingle(), r.ReadSingle(), r.ReadSingle(), r.ReadSingle());
			case Variant.Type.Array:
				var array = new Collections.Array();
				for (int n = r.ReadInt32(); n > 0; n--) array.Add(Read(r));
				return array;
			case Variant.Type.Dictionary:
				var dictionary = new Collections.Dictionary();
				for (int n = r.ReadInt32(); n > 0; n--) dictionary[Read(r)] = Read(r);
				return dictionary;
			default: return default;
		}
	}
}
