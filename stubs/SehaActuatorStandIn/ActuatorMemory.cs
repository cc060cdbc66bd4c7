// Stand-in for a SEHA electric actuator: its object memory. Each object holds its bytes; a fixed
// object keeps its length, a variable object (a table or the definition file) holds text that ends
// with two line feeds. Graph objects hold additional bytes per index; P-commands hold the text they
// answer once finished. Loaded from a text file, one entry a line:
//   OBJ <id> HEX <hex bytes>          fixed-length object
//   OBJ <id> ASCII <length> <text>    fixed-length text, NUL padded
//   OBJ <id> TEXT <text>              variable object (\t, \n escapes)
//   OBJ <id> FILE <path>              variable object read from a file (relative to the memory file)
//   ADD <id> <index> TEXT <text>      additional bytes of an object at an index
//   PREPLY <id> <polls> <text>        P-command: answers "busy" <polls> times, then <text>
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace SehaActuatorStandIn
{
    public sealed class MemoryObject
    {
        public bool Fixed;
        public byte[] Bytes;
        public Dictionary<int, byte[]> Additional = new Dictionary<int, byte[]>();
        public int PReplyPolls;
        public string PReplyText;
        public int PollsLeft = -1;
    }

    public sealed class ActuatorMemory
    {
        internal static readonly Encoding TextEncoding = Encoding.GetEncoding(1252);

        private readonly Dictionary<int, MemoryObject> m_objects = new Dictionary<int, MemoryObject>();

        public static ActuatorMemory Load(string path)
        {
            ActuatorMemory memory = new ActuatorMemory();
            string folder = Path.GetDirectoryName(Path.GetFullPath(path));
            int lineNumber = 0;
            foreach (string raw in File.ReadAllLines(path, Encoding.UTF8))
            {
                lineNumber++;
                string line = raw.Trim();
                if (line.Length == 0 || line.StartsWith("#"))
                {
                    continue;
                }
                string[] parts = line.Split(new[] { ' ' }, 4);
                try
                {
                    switch (parts[0])
                    {
                        case "OBJ":
                            memory.LoadObject(int.Parse(parts[1], CultureInfo.InvariantCulture), parts[2], parts.Length > 3 ? parts[3] : "", folder);
                            break;
                        case "ADD":
                            string[] add = line.Split(new[] { ' ' }, 5);
                            if (add[3] != "TEXT")
                            {
                                throw new FormatException("ADD takes TEXT");
                            }
                            memory.Get(int.Parse(add[1], CultureInfo.InvariantCulture)).Additional[int.Parse(add[2], CultureInfo.InvariantCulture)] = TextEncoding.GetBytes(Unescape(add[4]));
                            break;
                        case "PREPLY":
                            MemoryObject command = memory.Get(int.Parse(parts[1], CultureInfo.InvariantCulture));
                            command.PReplyPolls = int.Parse(parts[2], CultureInfo.InvariantCulture);
                            command.PReplyText = parts.Length > 3 ? Unescape(parts[3]) : "";
                            break;
                        default:
                            throw new FormatException("unknown entry " + parts[0]);
                    }
                }
                catch (Exception ex)
                {
                    throw new FormatException(string.Format("{0}({1}): {2}", path, lineNumber, ex.Message), ex);
                }
            }
            return memory;
        }

        private void LoadObject(int id, string kind, string value, string folder)
        {
            MemoryObject obj = new MemoryObject();
            switch (kind)
            {
                case "HEX":
                    obj.Fixed = true;
                    obj.Bytes = ParseHex(value);
                    break;
                case "ASCII":
                    obj.Fixed = true;
                    string[] lengthAndText = value.Split(new[] { ' ' }, 2);
                    obj.Bytes = new byte[int.Parse(lengthAndText[0], CultureInfo.InvariantCulture)];
                    byte[] text = TextEncoding.GetBytes(lengthAndText.Length > 1 ? lengthAndText[1] : "");
                    Array.Copy(text, obj.Bytes, Math.Min(text.Length, obj.Bytes.Length));
                    break;
                case "TEXT":
                    obj.Bytes = TextEncoding.GetBytes(Unescape(value));
                    break;
                case "FILE":
                    string content = File.ReadAllText(Path.Combine(folder, value), TextEncoding).Replace("\r\n", "\n");
                    obj.Bytes = TextEncoding.GetBytes(content.TrimEnd('\n') + "\n\n");
                    break;
                default:
                    throw new FormatException("unknown object kind " + kind);
            }
            m_objects[id] = obj;
        }

        public bool TryGet(int id, out MemoryObject obj)
        {
            return m_objects.TryGetValue(id, out obj);
        }

        private MemoryObject Get(int id)
        {
            MemoryObject obj;
            if (!m_objects.TryGetValue(id, out obj))
            {
                throw new FormatException("object " + id + " must be declared first");
            }
            return obj;
        }

        private static byte[] ParseHex(string hex)
        {
            hex = hex.Replace(" ", "");
            byte[] bytes = new byte[hex.Length / 2];
            for (int i = 0; i < bytes.Length; i++)
            {
                bytes[i] = byte.Parse(hex.Substring(i * 2, 2), NumberStyles.HexNumber, CultureInfo.InvariantCulture);
            }
            return bytes;
        }

        private static string Unescape(string text)
        {
            return text.Replace("\\t", "\t").Replace("\\n", "\n").Replace("\\\\", "\\");
        }
    }
}
