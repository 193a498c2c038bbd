// Support for the Photon stand-in (not a Photon type): the local relay's message format. A frame is an int32 length
// and a payload: an op byte, then values tagged with their type (the payload types the game sends: null, bool,
// byte, short, int, long, float, double, string, byte[], int[], string[], object[] and Hashtable).
using System;
using System.IO;
using System.Net.Sockets;
using System.Text;
using ExitGames.Client.Photon;

namespace Photon.Realtime
{
	internal enum RelayOp : byte
	{
		// client -> relay
		Hello = 1,
		JoinLobby = 2,
		CreateRoom = 3,
		JoinRoom = 4,
		SetRoomProperties = 5,
		SetRoomFlags = 6,
		SetPlayerProperties = 7,
		RaiseEvent = 8,
		// relay -> client
		ConnectedToMaster = 101,
		JoinedLobby = 102,
		RoomList = 103,
		JoinedRoom = 104,
		CreateRoomFailed = 105,
		JoinRoomFailed = 106,
		PlayerEntered = 107,
		PlayerLeft = 108,
		RoomProperties = 109,
		PlayerProperties = 110,
		Event = 111,
		RoomFlags = 112,
	}

	internal static class RelayWire
	{
		const int MaxFrame = 256 * 1024 * 1024;

		enum Tag : byte { Null, Bool, Byte, Short, Int, Long, Float, Double, String, Bytes, Ints, Strings, Objects, Hashtable }

		internal static byte[] Frame(RelayOp op, Action<BinaryWriter> body)
		{
			var stream = new MemoryStream();
			using (var writer = new BinaryWriter(stream, Encoding.UTF8, true))
			{
				writer.Write(0);
				writer.Write((byte)op);
				body?.Invoke(writer);
				writer.Seek(0, SeekOrigin.Begin);
				writer.Write((int)stream.Length - 4);
			}
			return stream.ToArray();
		}

		/// <summary>Reads one frame; null when the connection has closed.</summary>
		internal static BinaryReader ReadFrame(NetworkStream stream, out RelayOp op)
		{
			op = 0;
			byte[] header = ReadExactly(stream, 4);
			if (header == null)
				return null;
			int length = BitConverter.ToInt32(header, 0);
			if (length < 1 || length > MaxFrame)
				throw new IOException("Bad relay frame length " + length);
			byte[] payload = ReadExactly(stream, length);
			if (payload == null)
				return null;
			op = (RelayOp)payload[0];
			var reader = new BinaryReader(new MemoryStream(payload, 1, length - 1), Encoding.UTF8);
			return reader;
		}

		static byte[] ReadExactly(NetworkStream stream, int count)
		{
			var buffer = new byte[count];
			int read = 0;
			while (read < count)
			{
				int n = stream.Read(buffer, read, count - read);
				if (n <= 0)
					return null;
				read += n;
			}
			return buffer;
		}

		internal static void WriteString(BinaryWriter w, string s)
		{
			w.Write(s != null);
			if (s != null)
				w.Write(s);
		}

		internal static string ReadString(BinaryReader r) => r.ReadBoolean() ? r.ReadString() : null;

		internal static void WriteValue(BinaryWriter w, object value)
		{
			switch (value)
			{
				case null: w.Write((byte)Tag.Null); break;
				case bool b: w.Write((byte)Tag.Bool); w.Write(b); break;
				case byte b: w.Write((byte)Tag.Byte); w.Write(b); break;
				case short s: w.Write((byte)Tag.Short); w.Write(s); break;
				case int i: w.Write((byte)Tag.Int); w.Write(i); break;
				case long l: w.Write((byte)Tag.Long); w.Write(l); break;
				case float f: w.Write((byte)Tag.Float); w.Write(f); break;
				case double d: w.Write((byte)Tag.Double); w.Write(d); break;
				case string s: w.Write((byte)Tag.String); w.Write(s); break;
				case byte[] bytes: w.Write((byte)Tag.Bytes); w.Write(bytes.Length); w.Write(bytes); break;
				case int[] ints:
					w.Write((byte)Tag.Ints); w.Write(ints.Length);
					foreach (int i in ints) w.Write(i);
					break;
				case string[] strings:
					w.Write((byte)Tag.Strings); w.Write(strings.Length);
					foreach (string s in strings) WriteString(w, s);
					break;
				case object[] objects:
					w.Write((byte)Tag.Objects); w.Write(objects.Length);
					foreach (object o in objects) WriteValue(w, o);
					break;
				case Hashtable table:
					w.Write((byte)Tag.Hashtable); w.Write(table.Count);
					foreach (System.Collections.DictionaryEntry entry in table)
					{
						WriteValue(w, entry.Key);
						WriteValue(w, entry.Value);
					}
					break;
				// Photon serializes more types than these, for example float[] or registered
				// custom types, but here any other type throws.
				default:
					throw new ArgumentException("Photon stand-in cannot serialize type " + value.GetType().FullName);
			}
		}

		internal static object ReadValue(BinaryReader r)
		{
			switch ((Tag)r.ReadByte())
			{
				case Tag.Null: return null;
				case Tag.Bool: return r.ReadBoolean();
				case Tag.Byte: return r.ReadByte();
				case Tag.Short: return r.ReadInt16();
				case Tag.Int: return r.ReadInt32();
				case Tag.Long: return r.ReadInt64();
				case Tag.Float: return r.ReadSingle();
				case Tag.Double: return r.ReadDouble();
				case Tag.String: return r.ReadString();
				case Tag.Bytes: return r.ReadBytes(r.ReadInt32());
				case Tag.Ints:
				{
					var ints = new int[r.ReadInt32()];
					for (int i = 0; i < ints.Length; i++) ints[i] = r.ReadInt32();
					return ints;
				}
				case Tag.Strings:
				{
					var strings = new string[r.ReadInt32()];
					for (int i = 0; i < strings.Length; i++) strings[i] = ReadString(r);
					return strings;
				}
				case Tag.Objects:
				{
					var objects = new object[r.ReadInt32()];
					for (int i = 0; i < objects.Length; i++) objects[i] = ReadValue(r);
					return objects;
				}
				case Tag.Hashtable:
				{
					int count = r.ReadInt32();
					var table = new Hashtable(count);
					for (int i = 0; i < count; i++)
					{
						object key = ReadValue(r);
						table[key] = ReadValue(r);
					}
					return table;
				}
				default: throw new IOException("Bad relay value tag");
			}
		}

		internal static void WriteTable(BinaryWriter w, Hashtable table) => WriteValue(w, table ?? new Hashtable());

		internal static Hashtable ReadTable(BinaryReader r) => ReadValue(r) as Hashtable ?? new Hashtable();

		/// <summary>Applies changed properties to a table as Photon does: a null value removes the key.</summary>
		internal static void Merge(Hashtable target, Hashtable changed)
		{
			foreach (System.Collections.DictionaryEntry entry in changed)
			{
				if (entry.Value == null)
					target.Remove(entry.Key);
				else
					target[entry.Key] = entry.Value;
			}
		}
	}
}
