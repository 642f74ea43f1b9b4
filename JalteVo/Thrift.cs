/*
 * Encodes and decodes whole Thrift binary-protocol messages in memory. WriteMessage writes the
 * strict version header with the message type, then the name, the sequence id and the argument
 * struct. It recurses through WriteValue, which uses TypeOf to pick each value's wire type.
 * ReadMessage walks the same layout back with ReadValue and returns the body struct. Text turns a
 * string field, which is read back as bytes, into text.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace JalteVo
{
    /// <summary>
    /// Thrift's binary protocol, as Evernote's user store and note store speak it over HTTP. A
    /// struct is a dictionary of field id to value; values are bool, int, long, string or byte[]
    /// (both read back as byte[]), a struct, or a list of values of one kind.
    /// </summary>
    public static class Thrift
    {
        /// <summary>
        /// Message types, carried in the low byte of the message header.
        /// </summary>
        public const byte CALL = 1, REPLY = 2, EXCEPTION = 3;
        /// <summary>
        /// Wire type ids for the kinds written here; the other kinds ReadValue accepts are matched
        /// by their bare numbers.
        /// </summary>
        private const byte STOP = 0, BOOL = 2, I32 = 8, I64 = 10, STRING = 11, STRUCT = 12, LIST = 15;

        private static byte TypeOf(object value)
        {
            if (value is bool) return BOOL;
            if (value is int) return I32;
            if (value is long) return I64;
            if (value is string || value is byte[]) return STRING;
            if (value is Dictionary<short, object>) return STRUCT;
            if (value is List<object>) return LIST;
            throw new ArgumentException("No Thrift type for " + value.GetType());
        }

        /// <summary>
        /// Writes big-endian, as the binary protocol requires; for example, 300 is written as 00 00
        /// 01 2C.
        /// </summary>
        private static void WriteI32(Stream s, int v) { s.Write(new[] { (byte)(v >> 24), (byte)(v >> 16), (byte)(v >> 8), (byte)v }, 0, 4); }

        private static void WriteValue(Stream s, object value)
        {
            switch (TypeOf(value))
            {
                case BOOL: s.WriteByte((bool)value ? (byte)1 : (byte)0); break;
                case I32: WriteI32(s, (int)value); break;
                // A long goes out as its high 32 bits, then its low 32 bits; 0x100000002 is
                // written as 00 00 00 01 00 00 00 02.
                case I64: WriteI32(s, (int)((long)value >> 32)); WriteI32(s, (int)(long)value); break;
                case STRING:
                    // The length prefix counts UTF-8 bytes, not characters; é gives a length of 2.
                    byte[] bytes = value as byte[] ?? Encoding.UTF8.GetBytes((string)value);
                    WriteI32(s, bytes.Length);
                    s.Write(bytes, 0, bytes.Length);
                    break;
                case STRUCT:
                    // Each field is written as its type byte, a big-endian 16-bit id and then the
                    // value. Null values are skipped, so an unset field is simply absent, and STOP
                    // closes the struct.
                    foreach (var field in (Dictionary<short, object>)value)
                    {
                        if (field.Value == null) continue;
                        s.WriteByte(TypeOf(field.Value));
                        s.WriteByte((byte)(field.Key >> 8));
                        s.WriteByte((byte)field.Key);
                        WriteValue(s, field.Value);
                    }
                    s.WriteByte(STOP);
                    break;
                case LIST:
                    var list = (List<object>)value;
                    // Only one element type is written, so every element must share the first
                    // one's type. An empty list is marked STRUCT so that the header is still
                    // complete.
                    s.WriteByte(list.Count > 0 ? TypeOf(list[0]) : STRUCT);
                    WriteI32(s, list.Count);
                    list.ForEach(item => WriteValue(s, item));
                    break;
            }
        }

        public static byte[] WriteMessage(string name, byte type, int seqId, Dictionary<short, object> body)
        {
            using (var s = new MemoryStream())
            {
                // 0x80010000 marks strict binary protocol version 1, and the message type fills
                // the low byte; CALL gives 80 01 00 01.
                WriteI32(s, unchecked((int)0x80010000) | type);
                WriteValue(s, name);
                WriteI32(s, seqId);
                WriteValue(s, body);
                return s.ToArray();
            }
        }

        private static byte[] ReadBytes(Stream s, int count)
        {
            var buffer = new byte[count];
            // Loops because Stream.Read may return fewer bytes than asked for. Running out of data
            // throws EndOfStreamException rather than returning a short buffer.
            for (int read = 0; read < count;)
            {
                int n = s.Read(buffer, read, count - read);
                if (n <= 0) throw new EndOfStreamException();
                read += n;
            }
            return buffer;
        }

        private static int ReadI32(Stream s)
        {
            byte[] b = ReadBytes(s, 4);
            return (b[0] << 24) | (b[1] << 16) | (b[2] << 8) | b[3];
        }

        private static object ReadValue(Stream s, byte type)
        {
            switch (type)
            {
                case BOOL: return ReadBytes(s, 1)[0] != 0;
                // Types 3 (byte), 4 (double) and 6 (i16) are only read, so that fields of those
                // kinds in replies can be consumed. The byte and i16 come back as int.
                case 3: return (int)ReadBytes(s, 1)[0];
                // The wire is big-endian, so the bytes are reversed before BitConverter reads them
                // on a little-endian machine.
                case 4: byte[] d = ReadBytes(s, 8); Array.Reverse(d); return BitConverter.ToDouble(d, 0);
                case 6: byte[] i16 = ReadBytes(s, 2); return (i16[0] << 8) | i16[1];
                case I32: return ReadI32(s);
                // The low word is taken as uint so its sign does not spill into the high bits;
                // halves 1 and -1 give 0x1FFFFFFFF.
                case I64: return ((long)ReadI32(s) << 32) | (uint)ReadI32(s);
                // Strings come back as raw bytes, because the same wire type also carries binary
                // data; Text decodes them when text is wanted.
                case STRING: return ReadBytes(s, ReadI32(s));
                case STRUCT:
                    var fields = new Dictionary<short, object>();
                    // Reads fields until the STOP byte. A repeated id keeps the last value read.
                    for (byte fieldType = ReadBytes(s, 1)[0]; fieldType != STOP; fieldType = ReadBytes(s, 1)[0])
                    {
                        byte[] id = ReadBytes(s, 2);
                        fields[(short)((id[0] << 8) | id[1])] = ReadValue(s, fieldType);
                    }
                    return fields;
                case LIST:
                // Type 14 (set) has the same layout as a list and is read back as a list.
                case 14:
                    byte elementType = ReadBytes(s, 1)[0];
                    return Enumerable.Range(0, ReadI32(s)).Select(i => ReadValue(s, elementType)).ToList();
                default:
                    throw new InvalidDataException("Thrift type " + type + " is not read here");
            }
        }

        public static Dictionary<short, object> ReadMessage(byte[] message, out string name, out byte type)
        {
            using (var s = new MemoryStream(message))
            {
                int version = ReadI32(s);
                // Only the low byte is used; the version bits are not checked.
                type = (byte)(version & 0xFF);
                name = Encoding.UTF8.GetString((byte[])ReadValue(s, STRING));
                // The sequence id is read past and discarded.
                ReadI32(s);
                return (Dictionary<short, object>)ReadValue(s, STRUCT);
            }
        }

        /// <summary>
        /// A string field of a struct read back, or null when it is not there.
        /// </summary>
        public static string Text(Dictionary<short, object> fields, short id)
        {
            // The field must have been read as STRING; a missing field or a null struct gives
            // null.
            return fields != null && fields.ContainsKey(id) ? Encoding.UTF8.GetString((byte[])fields[id]) : null;
        }
    }
}
