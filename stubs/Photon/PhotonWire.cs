// Stand-in for Photon's wire protocol: length-prefixed frames (int32 length, little endian) holding
// one object[] message in a small tagged binary encoding, shared by the client and the game server.
using System;
using System.Collections;
using System.IO;
using UnityEngine;

namespace Stubs {
    internal static class PhotonWire {
        const byte Null = 0, Bool = 1, Byte = 2, Int = 3, Long = 4, Float = 5, Double = 6, String = 7,
            Vec2 = 8, Vec3 = 9, Quat = 10, Table = 11, Objects = 12, Ints = 13, Strings = 14;

        public const int MaxFrame = 64 << 20;

        /// <summary>The whole frame, length prefix included. Throws for a type it cannot encode.</summary>
        public static byte[] Frame(object[] message) {
            MemoryStream ms = new MemoryStream();
            BinaryWriter w = new BinaryWriter(ms);
            w.Write(0);
            Write(w, message);
            w.Flush();
            byte[] bytes = ms.ToArray();
            int len = bytes.Length - 4;
            bytes[0] = (byte)len; bytes[1] = (byte)(len >> 8); bytes[2] = (byte)(len >> 16); bytes[3] = (byte)(len >> 24);
            return bytes;
        }

        /// <summary>The next message, or null at the end of the stream.</summary>
        public static object[] ReadFrame(Stream s) {
            byte[] head = ReadExactly(s, 4, true);
            if (head == null) return null;
            int len = head[0] | (head[1] << 8) | (head[2] << 16) | (head[3] << 24);
            if (len < 0 || len > MaxFrame) throw new IOException("bad frame length " + len);
            byte[] body = ReadExactly(s, len, false);
            BinaryReader r = new BinaryReader(new MemoryStream(body));
            object[] msg = Read(r) as object[];
            if (msg == null || msg.Length == 0 || !(msg[0] is string)) throw new IOException("bad message");
            return msg;
        }

        static byte[] ReadExactly(Stream s, int count, bool endOk) {
            byte[] buf = new byte[count];
            int got = 0;
            while (got < count) {
                int n = s.Read(buf, got, count - got);
                if (n <= 0) {
                    if (got == 0 && endOk) return null;
                    throw new EndOfStreamException();
                }
                got += n;
            }
            return buf;
        }

        static void Write(BinaryWriter w, object o) {
            if (o == null) { w.Write(Null); return; }
            if (o is bool) { w.Write(Bool); w.Write((bool)o); return; }
            if (o is byte) { w.Write(Byte); w.Write((byte)o); return; }
            if (o is int) { w.Write(Int); w.Write((int)o); return; }
            if (o is long) { w.Write(Long); w.Write((long)o); return; }
            if (o is float) { w.Write(Float); w.Write((float)o); return; }
            if (o is double) { w.Write(Double); w.Write((double)o); return; }
            if (o is string) { w.Write(String); w.Write((string)o); return; }
            if (o is Vector2) { Vector2 v = (Vector2)o; w.Write(Vec2); w.Write(v.x); w.Write(v.y); return; }
            if (o is Vector3) { Vector3 v = (Vector3)o; w.Write(Vec3); w.Write(v.x); w.Write(v.y); w.Write(v.z); return; }
            if (o is Quaternion) { Quaternion q = (Quaternion)o; w.Write(Quat); w.Write(q.x); w.Write(q.y); w.Write(q.z); w.Write(q.w); return; }
            if (o is Hashtable) {
                Hashtable h = (Hashtable)o;
                w.Write(Table);
                w.Write(h.Count);
                foreach (DictionaryEntry e in h) { Write(w, e.Key); Write(w, e.Value); }
                return;
            }
            if (o is int[]) { int[] a = (int[])o; w.Write(Ints); w.Write(a.Length); foreach (int x in a) w.Write(x); return; }
            if (o is string[]) { string[] a = (string[])o; w.Write(Strings); w.Write(a.Length); foreach (string x in a) { w.Write(x != null); if (x != null) w.Write(x); } return; }
            if (o.GetType() == typeof(object[])) { object[] a = (object[])o; w.Write(Objects); w.Write(a.Length); foreach (object x in a) Write(w, x); return; }
            // Real Photon serializes more types than this stub, such as short, byte[] and other
            // typed arrays, and custom types registered with PhotonPeer.RegisterType; in this stub
            // all of these reach this line and throw.
            throw new ArgumentException("Photon cannot serialize a value of type " + o.GetType().FullName);
        }

        static object Read(BinaryReader r) {
            byte tag = r.ReadByte();
            int n;
            switch (tag) {
                case Null: return null;
                case Bool: return r.ReadBoolean();
                case Byte: return r.ReadByte();
                case Int: return r.ReadInt32();
                case Long: return r.ReadInt64();
                case Float: return r.ReadSingle();
                case Double: return r.ReadDouble();
                case String: return r.ReadString();
                case Vec2: return new Vector2(r.ReadSingle(), r.ReadSingle());
                case Vec3: return new Vector3(r.ReadSingle(), r.ReadSingle(), r.ReadSingle());
                case Quat: return new Quaternion(r.ReadSingle(), r.ReadSingle(), r.ReadSingle(), r.ReadSingle());
                case Table:
                    n = r.ReadInt32();
                    ExitGames.Client.Photon.Hashtable h = new ExitGames.Client.Photon.Hashtable();
                    for (int i = 0; i < n; i++) {
                        object key = Read(r);
                        h[key] = Read(r);
                    }
                    return h;
                case Objects:
                    n = r.ReadInt32();
                    object[] a = new object[n];
                    for (int i = 0; i < n; i++) a[i] = Read(r);
                    return a;
                case Ints:
                    n = r.ReadInt32();
                    int[] ia = new int[n];
                    for (int i = 0; i < n; i++) ia[i] = r.ReadInt32();
                    return ia;
                case Strings:
                    n = r.ReadInt32();
                    string[] sa = new string[n];
                    for (int i = 0; i < n; i++) sa[i] = r.ReadBoolean() ? r.ReadString() : null;
                    return sa;
                default: throw new IOException("unknown wire tag " + tag);
            }
        }
    }
}
