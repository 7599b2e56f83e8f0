using System.Text;
using System;

namespace SOLNOTEC.Support {
    /// <summary>
    /// Small pure SHA-1 implementation: the standard FIPS 180-1 SHA-1 plus the RFC 2104 HMAC
    /// construction. The initial hash values and round constants are stored XOR 0x5A5A5A5A and
    /// restored where they are used.
    /// </summary>
    public static class CPLLCSHA1 {
        // Sink the console hook: when wired, traces the entry parameters of the invoked member.
        public static System.Action<string> onConsole;

        // SHA-1 initial hash values (FIPS 180-1), each stored XOR 0x5A5A5A5A.
        private static readonly uint[] initialH = { 0x3D1F795Bu, 0xB597F1D3u, 0xC2E086A4u, 0x4A680E2Cu, 0x9988BBAAu };
        // SHA-1 round constants (FIPS 180-1), each stored XOR 0x5A5A5A5A.
        private static readonly uint[] K = { 0x00D823C3u, 0x3483B1FBu, 0xD541E686u, 0x90389B8Cu };

        // The 20-byte SHA-1 digest of 'data'.
        public static byte[] compute(byte[] data) {
            // Only the length is traced, never the data.
            if (onConsole != null) onConsole("SHA1.compute(" + (data != null ? data.Length : 0) + ")");
            if (data == null) data = new byte[0];
            return compute(data, 0, data.Length);
        }

        // The digest of the 'count' bytes of 'data' starting at 'offset' - lets HMAC hash a caller
        // buffer in place.
        public static byte[] compute(byte[] data, int offset, int count) {
            if (onConsole != null) onConsole("SHA1.compute(count:" + count + ", offset:" + offset + ")");
            if (data == null) data = new byte[0];
            // The check is written as 'offset > data.Length - count' so that 'offset + count' can
            // never overflow int.
            if (offset < 0 || count < 0 || offset > data.Length - count) throw new ArgumentException("offset/count outside of data");
            // Working state: five 32-bit words holding h0..h4 as the message is consumed.
            uint[] h = { initialH[0] ^ 0x5A5A5A5Au, initialH[1] ^ 0x5A5A5A5Au, initialH[2] ^ 0x5A5A5A5Au, initialH[3] ^ 0x5A5A5A5Au, initialH[4] ^ 0x5A5A5A5Au };
            // The schedule is allocated once per message and reused by every chunk transform.
            uint[] w = new uint[80]; // message schedule
            // For example, count 130 gives 2 whole chunks and 'rem' 2.
            int count64 = count / 64;      // whole 512-bit chunks
            int rem = count % 64;          // trailing bytes of the message

            // Full chunks are transformed straight from the source buffer - never copied.
            for (int chunk = 0; chunk < count64; chunk++) transform(h, w, data, offset + chunk * 64);

            // Pad the trailing bytes (FIPS 180-1 section 5.2): a 0x80 terminator, zero fill, then the
            // 64-bit message length in bits - in the final chunk, or a second one when they don't all fit.
            byte[] tail = new byte[(rem < 56) ? 64 : 128];
            // With 'rem' 55, the 0x80 byte at 55 and the length in 56..63 fit one block; with
            // 'rem' 56, the length no longer fits and 128 bytes are needed.
            ulong bitCount = (ulong)count * 8; // message length in bits
            Buffer.BlockCopy(data, offset + count64 * 64, tail, 0, rem);
            tail[rem] = 0x80;
            // The bit count goes big-endian into the last 8 bytes of the tail; the bytes in
            // between stay zero.
            for (int b = 0; b < 8; b++) tail[tail.Length - 1 - b] = (byte)(bitCount >> (8 * b));
            for (int chunk = 0; chunk < tail.Length; chunk += 64) transform(h, w, tail, chunk);

            // Serialize the five words big-endian for the 20-byte digest.
            byte[] digest = new byte[20];
            // 'i / 4' picks the word, and the shift takes its bytes high first; for example, i = 0
            // is 'h[0] >> 24'.
            for (int i = 0; i < 20; i++) digest[i] = (byte)(h[i / 4] >> (24 - ((i % 4) * 8)));
            return digest;
        }

        // Digest as hex (lower-case unless 'upper').
        public static string computeHex(byte[] data, bool upper = false) {
            if (onConsole != null) onConsole("SHA1.computeHex(" + (data != null ? data.Length : 0) + ")");
            byte[] digest = compute(data);
            StringBuilder sb = new StringBuilder(40);
            foreach (byte b in digest) sb.Append(b.ToString(upper ? "X2" : "x2"));
            return sb.ToString();
        }

        // Digest of a string's raw UTF-8 bytes, as hex.
        public static string computeHex(string text, bool upper = false) {
            // This trace includes the text itself, not just its length.
            if (onConsole != null) onConsole("SHA1.computeHex(text:'" + text + "')");
            return computeHex(Encoding.UTF8.GetBytes(text ?? string.Empty), upper);
        }

        // HMAC-SHA1 (RFC 2104) of 'data' under 'key' - the 20-byte tag.
        public static byte[] hmac(byte[] key, byte[] data) {
            if (onConsole != null) onConsole("SHA1.hmac(key:" + (key != null ? key.Length : 0) + ", data:" + (data != null ? data.Length : 0) + ")");
            if (key == null) key = new byte[0];
            if (data == null) data = new byte[0];
            // An over-long key becomes its 20-byte digest, which the loop below zero-pads to 64
            // bytes.
            if (key.Length > 64) key = compute(key);                     // keys longer than the block are hashed first (RFC 2104 section 2)
            byte[] inner = new byte[64 + data.Length];                    // (key ^ 0x36) pad + data - the data is copied once, then hashed in place
            byte[] outer = new byte[64 + 20];                              // (key ^ 0x5c) pad + the inner digest
            for (int i = 0; i < 64; i++) {
                byte k = (i < key.Length) ? key[i] : (byte)0;
                inner[i] = (byte)(k ^ 0x36);
                outer[i] = (byte)(k ^ 0x5C);
            }
            Buffer.BlockCopy(data, 0, inner, 64, data.Length);
            // The outer input is the outer pad followed by the inner digest, hashed as 84 bytes.
            Buffer.BlockCopy(compute(inner), 0, outer, 64, 20);
            return compute(outer);
        }

        // Transform one 64-byte chunk (FIPS 180-1) into 'h': 'w' is the caller's per-message scratch.
        private static void transform(uint[] h, uint[] w, byte[] data, int at) {
            if (onConsole != null) onConsole("SHA1.transform(at:" + at + ")");
            int t;
            for (t = 0; t < 16; t++) {
                int i = at + t * 4;
                // Words are read big-endian.
                w[t] = ((uint)data[i] << 24) | ((uint)data[i + 1] << 16) | ((uint)data[i + 2] << 8) | data[i + 3];
            }
            for (int i = 16; i < 80; i++) {
                uint x = w[i - 3] ^ w[i - 8] ^ w[i - 14] ^ w[i - 16];
                // The schedule word is rotated left by 1.
                w[i] = (x << 1) | (x >> 31);
            }

            // 80-round compression over this chunk.
            uint a = h[0], b = h[1], c = h[2], d = h[3], e = h[4];
            for (t = 0; t < 80; t++) {
                uint f;
                // Rounds 0-19 use choose, 20-39 and 60-79 use parity, and 40-59 use majority.
                if (t < 20) f = (b & c) | (~b & d);
                else if (t < 40) f = b ^ c ^ d;
                else if (t < 60) f = (b & c) | (b & d) | (c & d);
                else f = b ^ c ^ d;
                // 'K[t / 20]' picks one constant per 20-round group, and the XOR restores it. uint
                // additions wrap modulo 2^32.
                uint temp = ((a << 5) | (a >> 27)) + f + e + (K[t / 20] ^ 0x5A5A5A5Au) + w[t];
                e = d;
                d = c;
                // 'b' is rotated left by 30.
                c = (b << 30) | (b >> 2);
                b = a;
                a = temp;
            }

            // Fold the chunk into the running hash.
            h[0] += a; h[1] += b; h[2] += c; h[3] += d; h[4] += e;
        }
    }
}
