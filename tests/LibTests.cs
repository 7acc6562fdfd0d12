/*
 * Writes one value of every kind ByteArray supports, then reads them back in the same order and
 * compares each one. It also checks that a file written from the buffer holds the same bytes.
 * Further tests cover reads past the end, MathUtil's range, clamp and array helpers, and an atlas
 * region's key, hit tests and power-of-two sizes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using PixelLiner;
using PixelLiner.PixelLinerLib;
using Xunit;

public class LibTests
{
	[Fact]
	public void ByteArrayReadsBackWhatItWrites()
	{
		DateTime Day = new DateTime(2024, 1, 2, 3, 4, 5);
		ByteArray W = new ByteArray();
		W.writeByte(200);
		W.writeBool(true);
		W.writeShort(-2);
		W.writeUShort(65000);
		W.writeInt(-70000);
		W.writeUInt(0x7741A8FF);
		W.writeULong(0x0102030405060708);
		W.writeFloat(1.5f);
		W.writeDouble(-2.25);
		W.writeString("ポーズ");
		W.writePascalString("pose");
		W.writeMultiByte("PXLS");
		W.writeByteA(new byte[] { 1, 255 });
		W.writeFloatA(new[] { 0.5f });
		W.writeIntA(new[] { -1, 2 });
		W.writeDictionary(new Dictionary<string, int> { ["a"] = -5 });
		W.writeDictionary(new Dictionary<string, byte> { ["b"] = 9 });
		W.writeDictionaryT(new Dictionary<int, float> { [3] = 0.25f }, k => k);
		W.writeDictionaryT(new Dictionary<int, int> { [4] = 40 }, k => k);
		W.writeDate(Day);
		W.writeExtractBytes(new ByteArray(new byte[] { 7, 8 }), 2);
		W.writeExtractBytesShifted(new ByteArray(new byte[] { 0xF0, 0x01 }), 0x20, 1);

		// The reader is a copy of the writer rewound with SeekSet. No value carries a tag, so the
		// reads must follow the write order exactly.
		ByteArray R = new ByteArray(W).SeekSet();
		Assert.Equal((200, true, (short)-2, (ushort)65000, -70000, 0x7741A8FFu), (R.readByte(), R.readBoolean(), R.readShort(), R.readUShort(), R.readInt(), R.readUnsignedInt()));
		Assert.Equal((0x0102030405060708ul, 1.5f, -2.25), (R.readULong(), R.readFloat(), R.readDouble()));
		// readMultiByte is told the length 4 of "PXLS", while the two string readers take no
		// count.
		Assert.Equal(("ポーズ", "pose", "PXLS"), (R.readString(), R.readPascalString(), R.readMultiByte(4)));
		byte[] Ab = new byte[0];
		float[] Af = new float[0];
		int[] Ai = new int[0];
		R.readByteA(ref Ab, true);
		R.readFloatA(ref Af);
		R.readIntA(ref Ai);
		Assert.Equal(new byte[] { 1, 255 }, Ab);
		Assert.Equal(new[] { 0.5f }, Af);
		Assert.Equal(new[] { -1, 2 }, Ai);
		Assert.Equal(-5, R.readDictionaryStrInt()["a"]);
		Assert.Equal(9, R.readDictionaryStrByte()["b"]);
		Assert.Equal(0.25f, R.readDictionaryTFloat(k => k)[3]);
		Assert.Equal(40, R.readDictionaryTInt(k => k)[4]);
		Assert.Equal(Day, R.readDate());
		Assert.Equal(new byte[] { 7, 8 }, R.readExtractBytes(2).bytes);
		// The bytes were written with a shift of 0x20, and reading them undoes it, giving back
		// 0xF0 and 0x01.
		ByteArray Shifted = R.readExtractBytesShifted(1);
		Assert.Equal(new byte[] { 0xF0, 0x01 }, Shifted.bytes);
		// Nothing is left over, which shows each read consumed exactly what its writer produced.
		// One more read throws an Exception whose message is ERROR_EOF.
		Assert.Equal(0ul, R.bytesAvailable);
		Assert.Equal(ByteArray.ERROR_EOF, Assert.Throws<Exception>(() => R.readByte()).Message);

		string file = Path.GetTempFileName();
		// Only the first Length bytes of the buffer count, because the backing array can be longer
		// than the data written.
		using (FileStream Fs = File.Create(file)) W.writeToFileStream(Fs, null).Flush();
		Assert.Equal(W.bytes[..(int)W.Length], File.ReadAllBytes(file));
	}

	[Fact]
	public void ReadingPastTheEndFails()
	{
		// Read as a length, the leading 0,0,0,9 asks for 9 bytes when only 1 follows.
		ByteArray R = new ByteArray(new byte[] { 0, 0, 0, 9, 1 });
		Assert.Equal(ByteArray.ERROR_EOF, Assert.Throws<Exception>(() => R.readExtractBytes()).Message);
		// A ushort needs 2 bytes, and only 1 is there.
		Assert.Equal(ByteArray.ERROR_EOF, Assert.Throws<Exception>(() => new ByteArray(new byte[] { 1 }).readUShort()).Message);
	}

	[Fact]
	public void MathUtilRanges()
	{
		// The low end is included and the high end is not: 0 lies in 0..3, but 3 does not.
		Assert.Equal((true, false), (MathUtil.IsBetween(0, 0, 3), MathUtil.IsBetween(0, 3, 3)));
		// 0..10 and 8..20 overlap, while 11..20 is 1 apart from 0..10. The extra margin of 2 on
		// the next line closes that gap.
		Assert.Equal((true, false), (MathUtil.isCovering(0, 10, 8, 20), MathUtil.isCovering(0, 10, 11, 20)));
		Assert.True(MathUtil.isCovering(0, 10, 11, 20, 2));
		// The end counts as inside: 2..10 fits in 0..10, but 2..11 does not.
		Assert.Equal((true, false), (MathUtil.isContaining(0, 10, 2, 10), MathUtil.isContaining(0, 10, 2, 11)));
		// The arguments are in the order minimum, value, maximum.
		Assert.Equal((10, 0, 5), (MathUtil.Clamp(0, 15, 10), MathUtil.Clamp(0, -3, 10), MathUtil.Clamp(0, 5, 10)));
		Assert.Equal(2, MathUtil.Min(7, 2));
	}

	[Fact]
	public void MathUtilArrays()
	{
		string[] A = { "a", "b", "c", "d" };
		// Shifting by 1 drops the first entry, moves the rest forward and leaves null in the freed
		// end slot.
		MathUtil.shiftEmpty(A, 1);
		Assert.Equal(new[] { "b", "c", "d", null }, A);
		int[] P = null;
		// pushA creates the array when the ref is null and appends on later calls.
		MathUtil.pushA(ref P, new[] { 1, 2 });
		MathUtil.pushA(ref P, new[] { 3 });
		Assert.Equal(new[] { 1, 2, 3 }, P);
	}

	[Fact]
	public void AtlasKeysBoxesAndSizes()
	{
		PxlsImgAtlasUv U = new PxlsImgAtlasUv(255, 3) { x = 10, y = 10, width = 10, height = 10 };
		Assert.Equal("EDIff_3", U.key);
		// A width of 10 starting at x 10 covers 10..19, so 20 is outside. Setting extend_pixel to
		// 1 widens the region by one pixel and takes 20 in.
		Assert.Equal((true, false), (U.isin(10, 19), U.isin(20, 15)));
		U.extend_pixel = 1;
		Assert.True(U.isin(20, 15));
		PxlsImgAtlasUv Inner = new PxlsImgAtlasUv(1, 1) { x = 12, y = 12, width = 4, height = 4 };
		PxlsImgAtlasUv Apart = new PxlsImgAtlasUv(2, 2) { x = 30, y = 12, width = 4, height = 4 };
		// Inner spans 12..15 on both axes, so it both overlaps U and lies inside it. Apart starts
		// at x 30 and does neither.
		Assert.Equal((true, true, false, false), (U.isCovering(Inner), U.isContaining(Inner), U.isCovering(Apart), U.isContaining(Apart)));
		// calcReso rounds up to a power of two: 300 becomes 512, 256 stays 256, and 0 gives the
		// minimum 1.
		Assert.Equal((512u, 1u, 256u), (PxlsImgAtlas.calcReso(300), PxlsImgAtlas.calcReso(0), PxlsImgAtlas.calcReso(256)));
		// Pow(4) with no exponent squares its base.
		Assert.Equal((27u, 1u, 16u), (PxlsImgAtlas.Pow(3, 3), PxlsImgAtlas.Pow(5, 0), PxlsImgAtlas.Pow(4)));
	}
}
