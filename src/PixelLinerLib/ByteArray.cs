/*
 * Provides a growable byte buffer with one cursor, `position`, shared by reads and writes, so a
 * sequence of values can be encoded and decoded in big-endian order. `bytes` is the backing store
 * and its size is the capacity; `bytes_length` is the logical length, which only writes, `alloc`
 * and the array constructor raise. Every single-byte read goes through `rbyte`, which throws
 * ERROR_EOF past the logical length. Multi-byte reads collect bytes into one static scratch array
 * before handing it to BitConverter. Length-prefixed arrays, strings, dictionaries and byte blocks
 * are written and read by paired methods that must be called in the same order on both sides.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;

namespace PixelLiner.PixelLinerLib
{
    /**
	 * バイトアレイ
	 */
    public class ByteArray
    {
        /// <summary>
        /// Backing store. Its size is the capacity, which can be larger than `Length`; callers may
        /// index it directly.
        /// </summary>
        public byte[] bytes;
        /// <summary>
        /// Logical length: the size of the source data, or the highest position reached by a write
        /// or by `alloc` with extend_length. Reads may not pass it.
        /// </summary>
        private ulong bytes_length;
        /// <summary>
        /// Scratch buffer of 8 bytes, shared by every instance, used to reverse byte order before
        /// BitConverter.
        /// </summary>
        private static byte[] Arev;
        /// <summary>
        /// Message carried by the Exception thrown on any read past `Length`.
        /// </summary>
        public const string ERROR_EOF = "ERROR_EOF";
        /** 読み込み位置 */
        public ulong position;

        /// <summary>
        /// Reserves `alloc` bytes of capacity but leaves `Length` at 0, so nothing can be read
        /// until something is written.
        /// </summary>
        public ByteArray(uint alloc = 0)
        {
            if (Arev == null) Arev = new byte[8];
            this.bytes = new byte[alloc];
        }
        /// <summary>
        /// Copies `_B` through `writeBytes`, which leaves the cursor at the end; the cursor is
        /// reset to 0 unless position_set_to_foot is true.
        /// </summary>
        public ByteArray(ByteArray _B, bool position_set_to_foot = false)
        {
            if (Arev == null) Arev = new byte[8];
            this.bytes = new byte[_B.Length];
            this.writeBytes(_B);
            if (!position_set_to_foot) this.position = 0;
        }
        /// <summary>
        /// Copies `_bytes` and sets `Length` to its size; the cursor stays at 0 unless
        /// position_set_to_foot moves it to the end.
        /// </summary>
        public ByteArray(byte[] _bytes, bool position_set_to_foot = false)
        {
            if (Arev == null) Arev = new byte[8];
            this.bytes = new byte[_bytes.Length];
            this.bytes_length = (ulong)this.bytes.Length;
            Array.Copy(_bytes, 0, this.bytes, 0, _bytes.Length);
            if (position_set_to_foot) this.position = this.bytes_length;
        }

        /** 使用可能な全体の長さ */
        public ulong Length
        {
            // The logical length, not the capacity `bytes.Length`.
            get
            {
                return this.bytes_length;
            }
        }

        /** 読み込み可能残り */
        public ulong bytesAvailable
        {
            // Can wrap around as a ulong if the cursor was moved past `Length`.
            get
            {
                return this.bytes_length - this.position;
            }
        }

        /** 残りが count byte 以上あるかを確認する */
        private void requireAvailable(ulong count)
        {
            ulong total = this.bytes_length;
            // Checked against Length, not capacity; the first test avoids the wraparound that
            // count > total - position would otherwise hit when position is past the end.
            if (this.position > total || count > total - this.position)
            {
                throw new Exception(ERROR_EOF);
            }
        }

        /** private */
        private int rbyte()
        {
            // The bound is the logical length, so spare capacity past `Length` is never read.
            if (this.position >= this.bytes_length)
            {
                throw new Exception(ERROR_EOF);
            }
            return this.bytes[this.position++];
        }

        /** 読み込み文字列を取得（1byte） => true or false */
        public bool readBoolean()
        {
            // Any nonzero byte reads as true.
            return this.rbyte() == 0 ? false : true;
        }

        /** 読み込み文字列を取得（1byte） => char */
        public char readChar()
        {
            // The byte is widened without a sign, so the result is 0..255.
            return (char)this.rbyte();
        }

        /** 読み込み文字列を取得（1byte） */
        public int readByte()
        {
            // Goes through readChar, so the value is 0..255, not a signed byte.
            return this.readChar();
        }

        /** 読み込み文字列を取得（1byte）符号なし */
        public byte readUByte()
        {
            return (byte)this.rbyte();
        }

        /** 読み込み文字列を取得（2byte） => short */
        public short readShort()
        {
            // The first byte read goes to the highest slot. On a little-endian machine
            // BitConverter then treats it as the high byte, which matches the big-endian order
            // used by writeShort.
            ByteArray.Arev[1] = (byte)this.rbyte();
            ByteArray.Arev[0] = (byte)this.rbyte();
            return BitConverter.ToInt16(Arev, 0);
        }

        /** 読み込み文字列を取得（2byte）符号なし=> ushort */
        public ushort readUShort()
        {
            Arev[1] = (byte)this.rbyte();
            Arev[0] = (byte)this.rbyte();
            return BitConverter.ToUInt16(Arev, 0);
        }

        /** 読み込み文字列を取得（4byte） => int */
        public int readInt()
        {
            // Big-endian on the wire. For example, bytes 00 00 01 02 fill Arev as 02 01 00 00 and
            // yield 258 on a little-endian machine.
            Arev[3] = (byte)this.rbyte();
            Arev[2] = (byte)this.rbyte();
            Arev[1] = (byte)this.rbyte();
            Arev[0] = (byte)this.rbyte();
            return BitConverter.ToInt32(Arev, 0);
        }

        /** 読み込み文字列を取得（4byte）符号なし => uint */
        public uint readUInt()
        {
            Arev[3] = (byte)this.rbyte();
            Arev[2] = (byte)this.rbyte();
            Arev[1] = (byte)this.rbyte();
            Arev[0] = (byte)this.rbyte();
            return BitConverter.ToUInt32(Arev, 0);
        }

        /** 符号なしの 4byte */
        public uint readUnsignedInt()
        {
            return readUInt();
        }

        /** 読み込み文字列を取得（8byte）符号なし => ulong */
        public ulong readULong()
        {
            // Same reversal across 8 bytes; this is the counterpart of writeULong.
            Arev[7] = (byte)this.rbyte();
            Arev[6] = (byte)this.rbyte();
            Arev[5] = (byte)this.rbyte();
            Arev[4] = (byte)this.rbyte();
            Arev[3] = (byte)this.rbyte();
            Arev[2] = (byte)this.rbyte();
            Arev[1] = (byte)this.rbyte();
            Arev[0] = (byte)this.rbyte();
            return BitConverter.ToUInt64(Arev, 0);
        }

        /** 読み込み文字列を取得（4byte） => float */
        public float readFloat()
        {
            // The IEEE bits are reversed the same way, which matches writeFloat's
            // writeBytesReverse of BitConverter output.
            Arev[3] = (byte)this.rbyte();
            Arev[2] = (byte)this.rbyte();
            Arev[1] = (byte)this.rbyte();
            Arev[0] = (byte)this.rbyte();
            return BitConverter.ToSingle(Arev, 0);
        }

        /** 読み込み文字列を取得（8byte） => double */
        public double readDouble()
        {
            Arev[7] = (byte)this.rbyte();
            Arev[6] = (byte)this.rbyte();
            Arev[5] = (byte)this.rbyte();
            Arev[4] = (byte)this.rbyte();
            Arev[3] = (byte)this.rbyte();
            Arev[2] = (byte)this.rbyte();
            Arev[1] = (byte)this.rbyte();
            Arev[0] = (byte)this.rbyte();
            return BitConverter.ToDouble(Arev, 0);
        }

        /** 日付(秒ベース) */
        public DateTime readDate()
        {
            // Reads a double count of seconds and adds it to the same fixed base moment that
            // writeDate subtracts.
            DateTime Base = new DateTime(2020, 8, 28, 8, 28, 0);
            return Base.AddSeconds(this.readDouble());
        }

        /** Byte を配列で読み込む(最初2byteは要素数)
		 * unsigned flag : 符号なしとして読み込む
		 **/
        public void readByteA(ref byte[] Af, bool unsigned_flag = false)
        {
            int i, len;
            // The element count is a ushort prefix (0..65535). The array is only ever grown, so
            // when Af is longer than the count, the slots past the count keep their old values.
            len = this.readUShort();
            if (Af.Length < len)
            {
                Array.Resize(ref Af, len);
            }
            for (i = 0; i < len; i++)
            {
                if (unsigned_flag) Af[i] = this.readUByte();
                else Af[i] = (byte)this.readByte();
            }
        }

        /**	float を配列で読み込む(最初2byteは要素数) */
        public void readFloatA(ref float[] Af)
        {
            int i, len;
            // Reads a ushort count and then 4 bytes per element. Af is replaced only when it is
            // too short.
            len = this.readUShort();
            if (Af.Length < len)
            {
                Array.Resize(ref Af, len);
            }
            for (i = 0; i < len; i++)
            {
                Af[i] = this.readFloat();
            }
        }

        /**	int を配列で読み込む(最初2byteは要素数) */
        public void readIntA(ref int[] Af)
        {
            int i, len;
            // Reads a ushort count and then 4-byte big-endian ints. Slots past the count in a
            // longer Af are left unchanged.
            len = this.readUShort();
            if (Af.Length < len)
            {
                Array.Resize(ref Af, len);
            }
            for (i = 0; i < len; i++)
            {
                Af[i] = this.readInt();
            }
        }

        /** 
         * 長さ指定で文字列を読み込む
         * encoding=="utf-8" を指定で utf-8 形式で読み込む
         */
        public string readMultiByte(int len, string encoding = "utf-8")
        {
            String ret;
            // Fails before decoding when fewer than len bytes remain. A negative len becomes a
            // huge ulong here, so it also throws.
            this.requireAvailable((ulong)len);
            // Only the exact string "utf-8" selects UTF-8; any other value decodes as ASCII.
            if (encoding == "utf-8")
            {
                ret = System.Text.Encoding.UTF8.GetString(this.bytes, (int)this.position, len);
                this.position += (uint)len;
                return ret;
            }
            else
            {
                ret = System.Text.Encoding.ASCII.GetString(this.bytes, (int)this.position, len);
                this.position += (uint)len;
                return ret;
            }
        }

        /** Pascal形式の文字列を読み込む(先頭1byteに長さを持つ) */
        public string readPascalString(string encoding = "utf-8")
        {
            byte len;
            len = this.readUByte();
            // A zero length returns "" without calling readMultiByte.
            if (len == 0) return "";
            return this.readMultiByte(len, encoding);
        }

        /** 文字列を読み込む(先頭2byteに読み込む長さをushort形式で持つ) */
        public string readString(string encoding = "utf-8")
        {
            ushort len;
            // Pairs with writeString, which writes 0 for both null and "", so both read back as
            // "".
            len = this.readUShort();
            if (len == 0) return "";
            return this.readMultiByte(len, encoding);
        }

        /** bytesを ByteArray にコピー */
        public void readBytes(ByteArray DestBytes, uint dest_offset, uint length)
        {
            // Grows DestBytes and raises its Length to cover the target range before copying. The
            // copy then goes through rbyte, so a short source throws partway through, after some
            // bytes have already been copied.
            DestBytes.alloc(dest_offset + length, true);
            // Zero is handled here because the do-while below runs at least once and would
            // underflow `length`.
            if (length == 0) return;
            do DestBytes.bytes[dest_offset++] = (byte)this.rbyte(); while (--length > 0);
        }

        /** 
         * kvのUTF-8辞書を読み込む
         * 読み込み形式 (numの数, {UTF-8Len, Uft-8文字列, 値})
         */
        public Dictionary<string, int> readDictionaryStrInt()
        {
            Dictionary<string, int> ret = new Dictionary<string, int>();
            // Format: a ushort count, then for each entry a readString key followed by a 4-byte
            // int. A repeated key keeps the last value.
            int item_num = this.readUShort();
            int i;
            String key;
            for (i = 0; i < item_num; i++)
            {
                key = this.readString();
                ret[key] = this.readInt();
            }
            return ret;
        }
        public Dictionary<string, byte> readDictionaryStrByte()
        {
            Dictionary<string, byte> ret = new Dictionary<string, byte>();
            // Same layout as readDictionaryStrInt, but each value is one raw byte.
            int item_num = this.readUShort();
            int i;
            String key;
            for (i = 0; i < item_num; i++)
            {
                key = this.readString();
                ret[key] = (byte)this.rbyte();
            }
            return ret;
        }

        /**
         * kvの 文字列用 Enum⇔int化した数値⇔float 辞書を読み込む
         * 読み込み形式 (格納数, {int, float})
         * @param FnConvertInt2T で、 int を T にして返すこと。
         */
        public Dictionary<T, float> readDictionaryTFloat<T>(Func<int, T> FnConvertInt2T)
        {
            Dictionary<T, float> O = new Dictionary<T, float>();
            // Keys are stored as ints and mapped back through FnConvertInt2T. If two ints map to
            // the same key, the later value wins.
            int O_length = this.readUShort();
            T key;
            for (int i = 0; i < O_length; i++)
            {
                key = FnConvertInt2T(this.readInt());
                O[key] = this.readFloat();
            }
            return O;
        }
        public Dictionary<T, int> readDictionaryTInt<T>(Func<int, T> FnConvertInt2T)
        {
            Dictionary<T, int> O = new Dictionary<T, int>();
            // Int-valued counterpart of readDictionaryTFloat: a ushort count, then int key and int
            // value pairs.
            int O_length = this.readUShort();
            T key;
            for (int i = 0; i < O_length; i++)
            {
                key = FnConvertInt2T(this.readInt());
                O[key] = this.readInt();
            }
            return O;
        }

        /**
         * 長さ(len_count byte)付きのバイト列を ByteArray にして返す
         */
        public ByteArray readExtractBytes(int len_count = 4)
        {
            uint item_num;
            // A len_count of 4 reads a uint prefix, 2 reads a ushort, and any other value reads
            // one byte.
            if (len_count == 4) item_num = this.readUInt();
            else if (len_count == 2) item_num = this.readUShort();
            else item_num = this.readUByte();
            // Checked up front so a truncated block throws before anything is allocated or copied.
            this.requireAvailable(item_num);
            // The new array's capacity is item_num, and readBytes sets its Length; its cursor
            // stays at 0.
            ByteArray O = new ByteArray(item_num);
            this.readBytes(O, 0, item_num);
            return O;
        }

        /**
         * extractShifted の readExtractBytes版
         * ByteArray で返す
         */
        public ByteArray readExtractBytesShifted(int len_count = 4)
        {
            uint item_num;
            if (len_count == 4) item_num = this.readUInt();
            else if (len_count == 2) item_num = this.readUShort();
            else item_num = this.readUByte();
            byte shift;
            // The shift byte follows the length prefix; this mirrors writeExtractBytesShifted.
            shift = (byte)this.readByte();
            this.requireAvailable(item_num);
            ByteArray O = new ByteArray(item_num);
            O.alloc(item_num, true);
            int i;
            for (i = 0; i < (int)item_num; i++)
            {
                // Undoes the writer's (b + sh) & 0xff. With sh = 0x49, a stored 0x59 gives (0x59 +
                // 256 - 0x49) & 0xff = 0x10. Adding 256 keeps the sum positive before masking.
                O.bytes[i] = (byte)((this.rbyte() + 256 - shift) & 0xff);
            }
            O.position = 0;
            return O;
        }

        /** allocate (bytes.Length == 全体の長さ、 length:位置) */
        public void alloc(ulong length, bool extend_length = false)
        {
            // Capacity grows only to the exact requested size and never shrinks. The cast to int
            // limits sizes to int range.
            if ((uint)this.bytes.Length < length)
            {
                Array.Resize(ref this.bytes, (int)length);
            }
            // Without extend_length only the capacity grows, and `Length` stays as it was.
            if (extend_length) this.bytes_length = MathUtil.Max(this.bytes_length, length);
        }

        /** write (byte) */
        public void writeByte(int b)
        {
            // Once the cursor reaches capacity, grows by 512 bytes; for example, the first write
            // into a zero-capacity buffer makes the capacity 512.
            if (this.position >= (uint)this.bytes.Length)
            {
                this.alloc((ulong)this.bytes.Length + 512, false);
            }
            this.bytes[this.position++] = (byte)b;
            // Writing below the end overwrites in place and leaves `Length` unchanged.
            this.bytes_length = MathUtil.Max(this.bytes_length, this.position);
        }

        public void writeBool(bool b)
        {
            this.writeByte(b ? 1 : 0);
        }

        /// <summary>
        /// Big-endian: the high byte is written first.
        /// </summary>
        public void writeUInt(uint b)
        {
            this.writeByte((int)(b >> 24) & 0xff);
            this.writeByte((int)(b >> 16) & 0xff);
            this.writeByte((int)(b >> 8) & 0xff);
            this.writeByte((int)b & 0xff);
        }

        /// <summary>
        /// Big-endian: 8 bytes, highest first.
        /// </summary>
        public void writeULong(ulong b)
        {
            this.writeByte((int)((b >> 56) & 0xff));
            this.writeByte((int)((b >> 48) & 0xff));
            this.writeByte((int)((b >> 40) & 0xff));
            this.writeByte((int)((b >> 32) & 0xff));
            this.writeByte((int)((b >> 24) & 0xff));
            this.writeByte((int)((b >> 16) & 0xff));
            this.writeByte((int)((b >> 8) & 0xff));
            this.writeByte((int)(b & 0xff));
        }

        /// <summary>
        /// The bit pattern is reinterpreted as uint, so negatives come out as two's complement; for
        /// example, -1 becomes FF FF FF FF.
        /// </summary>
        public void writeInt(int b)
        {
            this.writeUInt((uint)b);
        }

        /// <summary>
        /// Big-endian, 2 bytes; the arithmetic shift keeps the sign bits, and the mask drops them.
        /// </summary>
        public void writeShort(short b)
        {
            this.writeByte(((int)b >> 8) & 0xff);
            this.writeByte((int)b & 0xff);
        }

        public void writeUShort(ushort b)
        {
            this.writeByte(((int)b >> 8) & 0xff);
            this.writeByte((int)b & 0xff);
        }

        /// <summary>
        /// BitConverter follows machine order; reversing it gives big-endian on a little-endian
        /// machine, which matches readFloat.
        /// </summary>
        public void writeFloat(float f)
        {
            byte[] bytes = BitConverter.GetBytes(f);
            this.writeBytesReverse(bytes);
        }
        public void writeDouble(double f)
        {
            byte[] bytes = BitConverter.GetBytes(f);
            this.writeBytesReverse(bytes);
        }

        public void writeDate(DateTime D)
        {
            // Stores fractional seconds from the fixed base moment; dates before the base give
            // negative values.
            TimeSpan Ts = D - new DateTime(2020, 8, 28, 8, 28, 0, 0);
            this.writeDouble(Ts.TotalSeconds);
        }

        /** byteArray を 16bit(uint16)値で書き込む */
        public void writeByteA(byte[] Af)
        {
            int i;
            int len = Af.Length;
            // The count is cast to ushort, so an array longer than 65535 gets a prefix that wraps
            // while every element is still written.
            this.writeUShort((ushort)len);
            for (i = 0; i < len; i++)
            {
                this.writeByte(Af[i]);
            }
        }

        /** float[] を 16bit(uint16)値で書き込む */
        public void writeFloatA(float[] Af)
        {
            int i;
            int len = Af.Length;
            // A ushort count followed by 4 bytes per float, read back by readFloatA.
            this.writeUShort((ushort)len);
            for (i = 0; i < len; i++)
            {
                this.writeFloat(Af[i]);
            }
        }

        /** int[] を 16bit(uint16)値で書き込む */
        public void writeIntA(int[] Af)
        {
            int i;
            int len = Af.Length;
            // A ushort count followed by big-endian ints, read back by readIntA.
            this.writeUShort((ushort)len);
            for (i = 0; i < len; i++)
            {
                this.writeInt(Af[i]);
            }
        }

        /**
         * 先頭2byteに長さを付けて文字列を書き込む。
         * "" の時は 0 長を書き込む。
         */
        public void writeString(string text, string encoding = "utf-8")
        {
            if (text == "" || text == null)
            {
                this.writeUShort(0);
            }
            else
            {
                byte[] b;
                if (encoding == "utf-8")
                {
                    b = System.Text.Encoding.UTF8.GetBytes(text);
                }
                else
                {
                    b = System.Text.Encoding.ASCII.GetBytes(text);
                }
                // Truncated to 65535 bytes so the length fits the ushort prefix that readString
                // reads.
                if (b.Length > 65535) Array.Resize(ref b, 65535);
                this.writeUShort((ushort)b.Length);
                this.writeBytes(b);
            }
        }

        /** Pascal形式の文字列を書く */
        public void writePascalString(string text, string encoding = "utf-8")
        {
            if (text == "" || text == null)
            {
                this.writeByte(0);
            }
            else
            {
                byte[] b;
                if (encoding == "utf-8")
                {
                    b = System.Text.Encoding.UTF8.GetBytes(text);
                }
                else
                {
                    b = System.Text.Encoding.ASCII.GetBytes(text);
                }
                // Capped at 255 bytes because the length prefix is a single byte.
                if (b.Length > 255) Array.Resize(ref b, 255);
                this.writeByte(b.Length);
                this.writeBytes(b);
            }
        }

        /** 長さを記録せずに文字列を書き込む */
        public void writeMultiByte(string text, string encoding = "utf-8")
        {
            // No prefix is written, so the reader must already know the byte count to pass to
            // readMultiByte.
            if (text == "" || text == null) return;
            byte[] b;
            if (encoding == "utf-8")
            {
                b = System.Text.Encoding.UTF8.GetBytes(text);
            }
            else
            {
                b = System.Text.Encoding.ASCII.GetBytes(text);
            }
            this.writeBytes(b);
        }

        /** write byte[] */
        public void writeBytes(byte[] data)
        {
            int i;
            int cnt = data.Length;
            for (i = 0; i < cnt; i++)
            {
                this.writeByte(data[i]);
            }
        }

        /** write byte[] (reverse) */
        public void writeBytesReverse(byte[] data)
        {
            int i;
            // Walks from the last element to the first; used to turn BitConverter's machine-order
            // output into big-endian.
            for (i = data.Length - 1; i >= 0; i--)
            {
                this.writeByte(data[i]);
            }
        }

        /** write ByteArray */
        public void writeBytes(ByteArray Src, int src_start = 0, int src_length = -1)
        {
            // A negative src_length means everything from src_start to Src.Length. For example,
            // start 2 with Length 10 copies 8 bytes.
            if (src_length < 0) src_length = (int)Src.Length - src_start;
            // src_length becomes the exclusive end index. Src.bytes is read directly, so
            // Src.position is neither used nor moved.
            src_length += src_start;
            for (int i = src_start; i < src_length; i++)
            {
                this.writeByte(Src.bytes[i]);
            }
        }

        /// <summary>
        /// Writes bytes 0 to the cursor, not to `Length`, so the cursor must be at the end. It
        /// returns the writer, created here when null, so later calls can reuse it.
        /// </summary>
        public BinaryWriter writeToFileStream(FileStream Fs, BinaryWriter Wr)
        {
            if (Wr == null) Wr = new BinaryWriter(Fs);
            Wr.Write(this.bytes, 0, (int)this.position);
            return Wr;
        }

        /** key:value(string-int) dictionary - int saver */
        public void writeDictionary(Dictionary<string, int> O)
        {
            // The order of the keys follows the dictionary's enumeration order. Each entry is a
            // writeString key and a 4-byte int, matching readDictionaryStrInt.
            string[] keys = MathUtil.objKeys(O);
            int length = keys.Length;
            writeUShort((ushort)length);
            for (int i = 0; i < length; i++)
            {
                this.writeString(keys[i], "utf-8");
                this.writeInt(O[keys[i]]);
            }
        }
        public void writeDictionary(Dictionary<string, byte> O)
        {
            // Same layout with a single byte value, matching readDictionaryStrByte.
            string[] keys = MathUtil.objKeys(O);
            int length = keys.Length;
            writeUShort((ushort)length);
            for (int i = 0; i < length; i++)
            {
                this.writeString(keys[i], "utf-8");
                this.writeByte(O[keys[i]]);
            }
        }
        public void writeDictionaryT<T>(Dictionary<T, float> O, Func<T, int> FnConvertT2Int)
        {
            // Keys are converted to ints by FnConvertT2Int; pairs are written in enumeration order
            // after a ushort count.
            this.writeUShort((ushort)O.Count);
            foreach (KeyValuePair<T, float> Item in O)
            {
                this.writeInt(FnConvertT2Int(Item.Key));
                this.writeFloat(Item.Value);
            }
        }
        public void writeDictionaryT<T>(Dictionary<T, int> O, Func<T, int> FnConvertT2Int)
        {
            // Writes an int key and an int value per entry, read back by readDictionaryTInt.
            this.writeUShort((ushort)O.Count);
            foreach (KeyValuePair<T, int> Item in O)
            {
                this.writeInt(FnConvertT2Int(Item.Key));
                this.writeInt(Item.Value);
            }
        }

        /**
         * write ByteArray byte length
         * write before content that until read_len.
         * @param read_len assign. if not assigned, use Src.length
         */
        public ByteArray writeExtractBytes(ByteArray srcBa, int len_count = 4, int read_len = -1)
        {
            // Writes a length prefix sized by len_count and then the first read_len bytes of
            // srcBa, matching readExtractBytes. It returns srcBa unchanged.
            if (read_len < 0) read_len = (int)srcBa.Length;
            if (len_count == 4) this.writeUInt((uint)read_len);
            else if (len_count == 2) this.writeUShort((ushort)read_len);
            else this.writeByte((byte)read_len);
            this.writeBytes(srcBa, 0, read_len);
            return srcBa;
        }

        /**
         * シフトをかけて保存する版の書き込み
         */
        public ByteArray writeExtractBytesShifted(ByteArray srcBa, byte sh = 0x49, int len_count = 4, int read_len = -1)
        {
            // Layout is the length prefix, the shift byte sh, then each byte plus sh modulo 256;
            // readExtractBytesShifted subtracts the shift back.
            if (read_len < 0) read_len = (int)srcBa.Length;
            if (len_count == 4) this.writeUInt((uint)read_len);
            else if (len_count == 2) this.writeUShort((ushort)read_len);
            else this.writeByte((byte)read_len);
            this.writeByte(sh);
            for (int i = 0; i < read_len; i++)
            {
                this.writeByte((srcBa.bytes[i] + sh) & 0xff);
            }
            return srcBa;
        }

        /** set position 0 and return self */
        public ByteArray SeekSet()
        {
            // Used to read back from the start after writing, since reads and writes share the
            // cursor.
            this.position = 0;
            return this;
        }
    }
}
