/*
 * Purpose: Hand-rolled Protocol Buffers wire-format encode/decode with no external dependency
 * (no protobuf-net): the encoding is written out so the code stays self-contained.
 * Wire format: a field is a varint key 'number<<3 | wireType' followed by a value in a
 * wire-specific encoding. Wire types handled: varint (0), 64-bit (1), length-delimited (2) and
 * 32-bit (5). uint32/int32/bool/enum go as varint (negative int32 sign-extended to 64 bits),
 * float as fixed32, string/bytes/nested messages length-delimited.
 * Repeated fields: the PARSER keeps every occurrence of every field number in wire order;
 * count(field) reports how many a given field number has, singular getters take the LAST
 * occurrence (proto last-wins).
 */

using System.Collections.Generic;
using System.Text;
using System.IO;
using System;

namespace SOLNOTEC.Support
{
    /// <summary>
    /// Minimal protobuf message READER: parses a serialized message's top-level fields.
    /// Values are decoded by wire type in their NATURAL form - varint as ulong, 64-bit and 32-bit as
    /// their bit pattern, length-delimited as a byte copy - which the typed getters below reinterpret.
    /// Fields may repeat: EVERY occurrence of every field number is retained, so repeated fields are
    /// read via count/messages/numbers while singular getters resolve to the last occurrence
    /// (proto last-wins).
    /// </summary>
    public class SOLNOTECProto {
        // Every occurrence decoded: field number -> occurrences in wire order.
        private readonly Dictionary<int, List<object>> occurrences = new Dictionary<int, List<object>>();

        /// <summary>
        /// A null array gives length 0 here, so the three-argument constructor takes its null path
        /// and yields an empty message instead of throwing.
        /// </summary>
        public SOLNOTECProto(byte[] bytes) : this(bytes, 0, bytes != null ? bytes.Length : 0) { }

        public SOLNOTECProto(byte[] bytes, int offset, int length) {
            if (bytes == null) return; // empty message: no fields, every getter returns its zero
            // 'end' is one past the last byte read; for example, offset 10 and length 5 parse
            // bytes 10 to 14 only.
            int at = offset, end = offset + length;
            // The extent is checked before any byte is read; the comparison runs after the null
            // check, so a null array never reaches it.
            if (offset < 0 || end > bytes.Length) throw new InvalidDataException("message extent outside the received bytes");
            while (at < end) {
                ulong key = varint(bytes, ref at, end);
                // Keys are limited to 32 bits, so 'key >> 3' fits an int below. For example, key
                // 0x1A is field 3 with wire type 2.
                if (key >> 32 != 0) throw new InvalidDataException("field number too large");
                int number = (int)(key >> 3), wire = (int)(key & 7);
                // A key below 8 gives field number 0, which is rejected.
                if (number <= 0) throw new InvalidDataException("invalid field number");
                object value;
                switch (wire) {
                    case 0: value = varint(bytes, ref at, end); break;                                              // varint
                    // Eight bytes must remain inside 'end', not just inside the array, or a nested
                    // extent could read past its own length.
                    case 1: if (at + 8 > end) throw new InvalidDataException("truncated 64-bit field");             // double
                            value = new Boxed64 { bits = BitConverter.ToUInt64(bytes, at) }; at += 8; break;
                    case 5: if (at + 4 > end) throw new InvalidDataException("truncated 32-bit field");             // fixed32 / float
                            value = new Boxed32 { bits = BitConverter.ToUInt32(bytes, at) }; at += 4; break;
                    // A length of 2^63 or more turns negative in the cast to long and is caught by
                    // 'len < 0'.
                    case 2: long len = (long)varint(bytes, ref at, end);                                            // message / string / bytes
                            // After this check 'at + len' is at most 'end', so the int casts below
                            // cannot overflow.
                            if (len < 0 || at + len > end) throw new InvalidDataException("length-delimited overflows");
                            // The payload is copied into its own array, so the getters and nested
                            // parses index from 0 rather than from 'at'.
                            byte[] sub = new byte[len]; Buffer.BlockCopy(bytes, at, sub, 0, (int)len); at += (int)len;
                            value = sub; break;
                    default: throw new InvalidDataException("unsupported wire type " + wire);
                }
                List<object> list;
                // A field number gets its list on its first occurrence, so a list in the
                // dictionary is never empty.
                if (!occurrences.TryGetValue(number, out list)) occurrences[number] = list = new List<object>();
                list.Add(value); // repeated fields accumulate in order
            }
        }

        /// <summary>Like the length/offset constructor, but returns null instead of throwing for non-protobuf.</summary>
        public static SOLNOTECProto tryParse(byte[] bytes) {
            // Any exception becomes null, not only InvalidDataException; callers cannot tell a
            // malformed message from other failures.
            try { return new SOLNOTECProto(bytes); }
            catch (Exception) { return null; }
        }

        /// <summary>The distinct field numbers present in the message.</summary>
        public IEnumerable<int> fields { get { return occurrences.Keys; } }

        public bool has(int field) { return occurrences.ContainsKey(field); }

        /// <summary>How many times the field occurs - 0 when absent. The
        /// number/integer/flag/single/real/text/message getters read the LAST occurrence (proto
        /// last-wins).</summary>
        public int count(int field) { List<object> v; return occurrences.TryGetValue(field, out v) ? v.Count : 0; }

        // Latest occurrence of a field (proto last-wins for repeated scalars), or null when absent.
        private object last(int field) {
            List<object> v;
            // Lists are created with one element already added, so 'Count - 1' is always a valid
            // index.
            return occurrences.TryGetValue(field, out v) ? v[v.Count - 1] : null;
        }

        /// <summary>An unsigned varint value - for uint32/int32/bool/enum fields; a fixed 32-bit or
        /// 64-bit field yields its raw bits; 0 when the field is absent.</summary>
        public ulong number(int field) {
            object v = last(field);
            // The ulong check comes first; a length-delimited occurrence matches none of the
            // branches and reads as 0.
            if (v is ulong) return (ulong)v;
            Boxed32 b32 = v as Boxed32;
            if (b32 != null) return b32.bits;
            Boxed64 b64 = v as Boxed64;
            if (b64 != null) return b64.bits;
            return 0;
        }

        /// <summary>The signed int32 truncation of the value - the low 32 bits.</summary>
        public int integer(int field) { return (int)number(field); }

        /// <summary>A bool field - present with any non-zero value.</summary>
        public bool flag(int field) { return number(field) != 0; }

        /// <summary>A 'float' (fixed32) field; null when absent.</summary>
        public float? single(int field) {
            object v = last(field);
            Boxed32 b32 = v as Boxed32;
            // The bits are reinterpreted in machine byte order, the same order BitConverter used
            // when the 32-bit field was read.
            if (b32 != null) return BitConverter.ToSingle(BitConverter.GetBytes(b32.bits), 0);
            // A varint occurrence is converted by value through long, so a varint of 2^63 or more
            // reads as a negative float.
            if (v is ulong) return (float)(long)(ulong)v;
            return null;
        }

        /// <summary>A 'double' (64-bit) field; null when absent.</summary>
        public double? real(int field) {
            Boxed64 b64 = last(field) as Boxed64;
            return b64 != null ? (double?)BitConverter.ToDouble(BitConverter.GetBytes(b64.bits), 0) : null;
        }

        /// <summary>A length-delimited field's raw bytes (string/bytes/nested message); null when absent.</summary>
        public byte[] bytes(int field) { return last(field) as byte[]; }

        /// <summary>A 'string' field decoded as UTF-8; empty when absent.</summary>
        public string text(int field) { byte[] b = bytes(field); return b != null ? Encoding.UTF8.GetString(b) : string.Empty; }

        /// <summary>A nested-message field parsed out; an empty message (every getter zero) when absent.</summary>
        public SOLNOTECProto message(int field) { return tryParse(bytes(field) ?? new byte[0]) ?? new SOLNOTECProto(null); }

        /// <summary>Every nested-message payload for a (possibly repeated) message field, in wire order.
        /// Non-message occurrences are skipped, so scalars or strings sharing the number cannot trip it.</summary>
        public List<SOLNOTECProto> messages(int field) {
            List<SOLNOTECProto> result = new List<SOLNOTECProto>();
            List<object> v; SOLNOTECProto inner;
            if (occurrences.TryGetValue(field, out v))
                foreach (object occurrence in v) {
                    byte[] payload = occurrence as byte[];
                    // Occurrences that fail to parse are dropped. A string whose bytes happen to
                    // form valid fields is still returned as a message.
                    if (payload != null && (inner = tryParse(payload)) != null) result.Add(inner);
                }
            return result;
        }

        /// <summary>Every occurrence of a (possibly packed) unsigned varint field in wire order: both
        /// packed runs (one length-delimited field) and one element per occurrence are covered.</summary>
        public List<ulong> numbers(int field) {
            List<ulong> result = new List<ulong>();
            List<object> v;
            if (!occurrences.TryGetValue(field, out v)) return result;
            foreach (object occurrence in v) {
                if (occurrence is ulong) result.Add((ulong)occurrence);
                else {
                    byte[] run = occurrence as byte[];
                    // A malformed packed run stops at its first bad varint; the values decoded
                    // before it stay in the result.
                    if (run != null) { int at = 0; try { while (at < run.Length) result.Add(varint(run, ref at, run.Length)); } catch (Exception) { } }
                }
            }
            return result;
        }

        /// <summary>Readable form: 'field=value' pairs in field order, nested messages braced,
        /// repeated fields expanded one per occurrence.</summary>
        public override string ToString() {
            StringBuilder sb = new StringBuilder("message{");
            foreach (KeyValuePair<int, List<object>> f in occurrences)
                foreach (object v in f.Value) {
                    if (sb.Length > "message{".Length) sb.Append(' ');
                    sb.Append(f.Key).Append('=');
                    byte[] b = v as byte[];
                    if (b != null) {
                        // Empty payloads and payloads that do not parse are printed as quoted
                        // UTF-8 text instead of as a nested message.
                        SOLNOTECProto inner = (b.Length > 0) ? tryParse(b) : null;
                        if (inner != null && inner.occurrences.Count > 0) sb.Append(inner.ToString());
                        else sb.Append('"').Append(Encoding.UTF8.GetString(b)).Append('"');
                    } else if (v is Boxed32) sb.Append(BitConverter.ToSingle(BitConverter.GetBytes(((Boxed32)v).bits), 0)).Append('f');
                    else if (v is Boxed64) sb.Append(BitConverter.ToDouble(BitConverter.GetBytes(((Boxed64)v).bits), 0)).Append('d');
                    else sb.Append(v.ToString());
                }
            return sb.Append('}').ToString();
        }

        // Decode one base-128 varint ('end' bounds its preceding length claim; also against the buffer).
        public static ulong varint(byte[] b, ref int at, int end) {
            // 'end' is clamped to the array, so an overstated length claim reports "truncated
            // varint" rather than an index error.
            end = Math.Min(end, b.Length);
            ulong result = 0; int shift = 0;
            while (true) {
                if (at >= end) throw new InvalidDataException("truncated varint");
                byte x = b[at++];
                // Seven bits are added per byte, least significant group first. For example, 0xAC
                // 0x02 gives 0x2C | (2 << 7) = 300.
                result |= (ulong)(x & 0x7F) << shift;
                if ((x & 0x80) == 0) return result;
                shift += 7;
                // At most ten bytes are accepted; a tenth byte with its continuation bit set
                // pushes 'shift' to 70 and throws.
                if (shift > 63) throw new InvalidDataException("varint too long");
            }
        }
        // Encode one base-128 varint (unsigned form).
        public static void writeVarint(Stream s, ulong v) {
            // Seven bits are written per byte, low group first, with the high bit set on all but
            // the last; 300 is written as 0xAC 0x02.
            while (v >= 0x80) { s.WriteByte((byte)(v | 0x80)); v >>= 7; }
            s.WriteByte((byte)v);
        }

        // Boxed raw values for the fixed 64-bit and 32-bit wire types.
        private sealed class Boxed64 { public ulong bits; }
        private sealed class Boxed32 { public uint bits; }
    }

    /// <summary>
    /// Minimal protobuf message WRITER - the send-side twin of SOLNOTECProto. Fields are appended in call
    /// order; repeated strings/bytes fields are one field() call per element. Unsigned numbers go as
    /// varint, floats as fixed32, strings/bytes length-delimited.
    /// </summary>
    public class SOLNOTECProtoWriter {
        private readonly MemoryStream stream = new MemoryStream();

        /// <summary>uint32/uint64/enum-style unsigned varint field.</summary>
        public SOLNOTECProtoWriter number(int field, ulong value) {
            if (field <= 0) throw new ArgumentOutOfRangeException("field");
            // Wire type 0 leaves the low three key bits zero, so no OR is needed.
            SOLNOTECProto.writeVarint(stream, (ulong)field << 3); // wire type 0
            SOLNOTECProto.writeVarint(stream, value);
            return this;
        }

        /// <summary>int32 field (negatives are sign-extended to 64 bits - 10 varint bytes).</summary>
        public SOLNOTECProtoWriter integer(int field, int value) { return number(field, (ulong)value); }

        /// <summary>bool field (true is written as 1).</summary>
        public SOLNOTECProtoWriter flag(int field, bool value) { return number(field, value ? 1ul : 0ul); }

        /// <summary>fixed32 field (wire type 5).</summary>
        public SOLNOTECProtoWriter fixed32(int field, uint value) {
            SOLNOTECProto.writeVarint(stream, ((ulong)field << 3) | 5);
            // The value is written in machine byte order, the same order the reader's BitConverter
            // uses.
            stream.Write(BitConverter.GetBytes(value), 0, 4);
            return this;
        }

        /// <summary>float (fixed32) field.</summary>
        public SOLNOTECProtoWriter single(int field, float value) { return fixed32(field, BitConverter.ToUInt32(BitConverter.GetBytes(value), 0)); }

        /// <summary>bytes field (length-delimited, wire type 2).</summary>
        public SOLNOTECProtoWriter bytes(int field, byte[] value) {
            // A null value is still written, as a zero-length field, so the field stays present
            // for the reader's 'has'.
            value = value ?? new byte[0];
            if (field <= 0) throw new ArgumentOutOfRangeException("field");
            SOLNOTECProto.writeVarint(stream, ((ulong)field << 3) | 2);
            // The prefix is the byte count, not the character count; for example, "é" is written
            // with length 2.
            SOLNOTECProto.writeVarint(stream, (ulong)value.Length);
            stream.Write(value, 0, value.Length);
            return this;
        }

        /// <summary>string field (UTF-8, length-delimited).</summary>
        public SOLNOTECProtoWriter text(int field, string value) { return bytes(field, Encoding.UTF8.GetBytes(value ?? string.Empty)); }

        /// <summary>nested-message field - 'inner' is another writer, written length-delimited.</summary>
        public SOLNOTECProtoWriter message(int field, SOLNOTECProtoWriter inner) { return bytes(field, inner != null ? inner.toArray() : null); }

        /// <summary>Append pre-encoded key+value bytes verbatim - for fields whose wire type is already
        /// chosen by the caller.</summary>
        public SOLNOTECProtoWriter raw(byte[] fields) {
            // The bytes are appended unchecked; a malformed run here makes the reader throw on the
            // whole message.
            if (fields != null) stream.Write(fields, 0, fields.Length);
            return this;
        }

        /// <summary>The serialized message.</summary>
        public byte[] toArray() { return stream.ToArray(); }
    }
}
