/*
 * Turns a sampled QR symbol matrix into its text. DecodeData copies the grid into m_CodeData,
 * reads the format bits to get the error-correction level and mask number, removes the mask, and
 * marks finder, timing, alignment, format and version modules with NOT_DATA. GetCodeWord then
 * walks the remaining modules in a two-column zigzag to fill m_byAllCodeWord. CorrectDataBlocks
 * de-interleaves the blocks, passes each to RsDecode and gathers their data into m_byDataCodeWord.
 * ParseDataCodeWord reads mode segments from that buffer through GetBitStream into m_strData;
 * because the steps share state through the public fields, they depend on this call order.
 */
using System;
using System.Windows.Forms;

namespace Alleza.Net.QRReaderLib
{
	/// <summary>
	/// All intermediate buffers are public fields, so an instance holds the state of the last
	/// symbol decoded and each later call overwrites it.
	/// </summary>
	public class ContentDecoder
	{
		public VERSIONINFO versioninfo = new VERSIONINFO();


		private const int QR_VERSION_S = 0;
		private const int QR_VERSION_M = 1;
		private const int QR_VERSION_L = 2;

		private const int QR_LEVEL_L = 0;
		private const int QR_LEVEL_M = 1;
		private const int QR_LEVEL_Q = 2;
		private const int QR_LEVEL_H = 3;

		/// <summary>
		/// The buffers are sized once to these limits and reused for every symbol.
		/// </summary>
		private const int MAX_ALLCODEWORD = 3706;
		private const int MAX_DATACODEWORD = 2956;
		private const int MAX_CODEBLOCK = 153;

		private const int MAX_MODULESIZE = 177;

		/// <summary>
		/// Written into m_CodeData for modules that carry no codeword bits; it differs from the 0
		/// and 1 that data modules hold, which GetCodeWord relies on to skip them.
		/// </summary>
		private const int NOT_DATA = 111;

		public byte[,] m_CodeData = new byte[MAX_MODULESIZE, MAX_MODULESIZE];
		public byte[] m_byAllCodeWord = new byte[MAX_ALLCODEWORD];
		public byte[] m_byDataCodeWord = new byte[MAX_DATACODEWORD];
		public byte[] m_byRSWork = new byte[MAX_CODEBLOCK];

		public int m_nCodeSize;
		public int m_nLevel;
		public int m_nVersion;
		public int m_nMaskingNo;
		public int m_nVersionGroup;
		public string m_strData;

		public int m_ncAllCodeWord;
		public int m_ncDataCodeWord;
		public int m_ncRSCodeWord;
		/// <summary>
		/// Bit cursor into m_byDataCodeWord used by GetBitStream; -1 means a read ran past the data
		/// and stops ParseDataCodeWord.
		/// </summary>
		public int m_nIndex;

		public bool DecodeData(int nCodeSize, int nVersion, byte[,] CodeData)
		{
			m_nCodeSize = nCodeSize;
			m_nVersion = nVersion;

			int j;
			int i;
			for (j = 0; j < nCodeSize; j++)
			{
				for (i = 0; i < nCodeSize; i++)
					m_CodeData[j, i] = CodeData[j, i];
			}

			// Format bits are read here, before the unmasking loop below flips modules across the
			// whole grid, including the format areas.
			int nFormatInfo = GetFormatInfo();

			// Bits 3 and 4 of the returned index hold the level field; the switch maps it to the
			// L, M, Q, H order used to index ncDataCodeWord and RS_BlockInfo1, e.g. field 1
			// becomes QR_LEVEL_L (0) and field 0 becomes QR_LEVEL_M (1). The switch tests the
			// value once, so the swaps do not chain.
			m_nLevel = (nFormatInfo & 0x18) >> 3;

			switch (m_nLevel)
			{
				case QR_LEVEL_M: m_nLevel = QR_LEVEL_L; break;
				case QR_LEVEL_L: m_nLevel = QR_LEVEL_M; break;
				case QR_LEVEL_H: m_nLevel = QR_LEVEL_Q; break;
				case QR_LEVEL_Q: m_nLevel = QR_LEVEL_H; break;
			}

			// The low three bits pick one of the eight mask formulas below.
			m_nMaskingNo = nFormatInfo & 7;

			for (j = 0; j < m_nCodeSize; j++)
			{
				for (i = 0; i < m_nCodeSize; i++)
				{
					bool bMask;
					switch (m_nMaskingNo)
					{
						case 0: bMask = ((i + j) % 2 == 0); break;
						case 1: bMask = (j % 2 == 0); break;
						case 2: bMask = (i % 3 == 0); break;
						case 3: bMask = ((i + j) % 3 == 0); break;
						case 4: bMask = ((j / 2 + i / 3) % 2 == 0); break;
						case 5: bMask = ((j * i) % 2 + (j * i) % 3 == 0); break;
						case 6: bMask = (((j * i) % 2 + (j * i) % 3) % 2 == 0); break;
						default: bMask = (((j * i) % 3 + (i + j) % 2) % 2 == 0); break;
					}

					// The XOR with the mask bit restores each module. Function-pattern modules are
					// flipped too but are overwritten with NOT_DATA afterwards, which is why the
					// marking must follow this loop: an XOR on 111 would give 110, and GetCodeWord
					// would then read that module as data.
					int a = Convert.ToByte(bMask);
					m_CodeData[i, j] = Convert.ToByte(m_CodeData[i, j] ^ a);

				}
			}

			SetFinderPattern();
			// This also reserves the timing row and column, which version 1, with no alignment
			// points, has too.
			SetAlignmentPattern();
			SetFormatPattern();
			SetVersionPattern();

			// Needs the NOT_DATA marks just set; CorrectDataBlocks then sets m_ncDataCodeWord,
			// which ParseDataCodeWord and GetBitStream read, so this order is fixed.
			GetCodeWord();
			// A block with more errors than it can correct fails the decode.
			if (!CorrectDataBlocks())
				return false;
			ParseDataCodeWord();

			return true;
		}


		public void GetCodeWord()
		{
			// Clearing is needed because the loop below adds bits into the bytes with +=, and the
			// buffer keeps values from any earlier symbol.
			m_ncAllCodeWord = versioninfo.QR_VersionInfo[m_nVersion].ncAllCodeWord;
			int xx;
			for (xx = 0; xx < m_ncAllCodeWord; xx++)
			{
				m_byAllCodeWord[xx] = 0;
			}

			// j is the first index of m_CodeData and k the second; c swaps j between the two
			// columns of a pair and d is the walk direction along k. Starting from j = size, the
			// first step gives size+1, moves k out of range to size, clamps it to size-1, reverses
			// d and sets j to size-1, so modules are read as [size-1, size-1], [size-2, size-1],
			// [size-1, size-2], and so on.
			int j = m_nCodeSize, k = m_nCodeSize - 1, c = 1, d = 1, b = 0;

			int a;
			while (b < m_ncAllCodeWord)
			{
				for (a = 0; a < 8; a++)
				{
					do
					{
						j += c;

						c *= -1;

						if (c < 0)
						{
							k += d;
							// At an edge the walk turns round and moves two columns to the next
							// pair; index 6, the timing line, is skipped by stepping to 5, so the
							// later pairs are (5,4), (3,2) and (1,0).
							if (k < 0 || k == m_nCodeSize)
							{
								k = (k < 0) ? 0 : m_nCodeSize - 1;

								d *= -1;

								j -= 2;

								if (j == 6)
									j--;
							}
						}
					} while (m_CodeData[j, k] == NOT_DATA);

					// Modules are 0 or 1 after unmasking, so placing bit a at position 7 - a fills
					// each byte most significant bit first.
					m_byAllCodeWord[b] += Convert.ToByte(m_CodeData[j, k] << (7 - a));
				}
				b++;
			}
		}


		public void ParseDataCodeWord()
		{
			// Version groups 0 (below 10), 1 (10 to 26) and 2 (27 and up) index the
			// character-count lengths in versioninfo.
			if (m_nVersion < 27)
				m_nVersionGroup = (m_nVersion < 10) ? 0 : 1;
			else
				m_nVersionGroup = 2;


			m_nIndex = 0;
			m_strData = "";

			// Each pass reads one segment: a 4-bit mode, a count, then its characters. The loop
			// ends on mode 0, on an unknown mode, or after an overrun (m_nIndex -1); once overrun,
			// reads return 0, so the rest of the current segment appends characters decoded from
			// 0.
			for (int i = 0; i < m_ncDataCodeWord && m_nIndex != -1; i++)
			{
				int nLen;

				ushort n = (ushort)GetBitStream(4);


				if (n == 0)
				{
					return;
				}
				else if (n == 0x01)
				{
					ushort m = (ushort)GetBitStream(versioninfo.nIndicatorLenNumeral[m_nVersionGroup]);

					for (nLen = 0; nLen < m; nLen += 3)
					{
						string str;
						if (nLen < m - 2)
						{
							// Digits are packed three to 10 bits, with two to 7 bits and one to 4
							// bits for the remainder.
							n = (ushort)GetBitStream(10);
							// Example: n = 7 gives "007", so leading zeros survive; with m = 8 the
							// passes at nLen 0 and 3 read 10 bits each and nLen 6 reads 7 bits for
							// the last two digits.
							str = (n / 100).ToString() + ((n % 100) / 10) + (n % 10);
							m_strData += str;
						}
						else if (nLen == m - 2)
						{
							n = (ushort)GetBitStream(7);
							str = (n / 10).ToString() + (n % 10);
							m_strData += str;
						}
						else if (nLen == m - 1)
						{
							n = (ushort)GetBitStream(4);
							str = (n).ToString();
							m_strData += str;
						}
					}
				}
				else if (n == 0x02)
				{
					ushort m = (ushort)GetBitStream(versioninfo.nIndicatorLenAlphabet[m_nVersionGroup]);

					for (nLen = 0; nLen < m; nLen += 2)
					{
						if (nLen < m - 1)
						{
							// Two characters are packed into 11 bits as first*45 + second: n = 779
							// gives 17 ('H') and 14 ('E').
							n = (ushort)GetBitStream(11);
							m_strData = m_strData + BinaryToAlphabet((byte)(n / 45));
							m_strData = m_strData + BinaryToAlphabet((byte)(n % 45));
						}
						else
						{
							n = (ushort)GetBitStream(6);
							m_strData = m_strData + BinaryToAlphabet((byte)n);
						}
					}
				}
				else if (n == 0x04)
				{
					ushort m = (ushort)GetBitStream(versioninfo.nIndicatorLen8Bit[m_nVersionGroup]);

					for (nLen = 0; nLen < m; nLen++)
					{
						n = (ushort)GetBitStream(8);
						// Each byte value becomes the char with the same code, so bytes above 127
						// are not decoded as multi-byte text.
						m_strData = m_strData + ((char)n);
					}
				}
				else if (n == 0x0d)
				{
					ushort m = (ushort)GetBitStream(versioninfo.nIndicatorLenHanzi[m_nVersionGroup]);

					for (nLen = 0; nLen < m; nLen++)
					{
						n = (ushort)GetBitStream(13);
						// The 13-bit value is split into a high part n / 0x60 and a low part n %
						// 0x60, each offset back to a byte value and appended as its own char,
						// e.g. n = 197 gives 0xA3 and 0xA6.
						byte byHanziH = Convert.ToByte(n / 0x60);
						if (byHanziH <= 9)
							byHanziH += ((0xa1) & 0xff);
						else
							byHanziH += ((0xa6) & 0xff);
						byte s = Convert.ToByte(n % 0x60);

						s += ((0xa1) & 0xff);
						m_strData = m_strData + ((char)byHanziH);
						m_strData = m_strData + ((char)s);
					}
				}
				else
				{
					return;
				}
			}
		}



		/// <summary>
		/// Reads ncData bits (at most 16) from m_byDataCodeWord starting at bit m_nIndex, taking
		/// each byte from its top bit down, and returns them with the first bit read as the
		/// highest. Example: m_nIndex 6 and ncData 4 take the last two bits of byte 0 and the first
		/// two of byte 1, then move the cursor to 10.
		/// </summary>
		public UInt16 GetBitStream(int ncData)
		{
			UInt16 wBitStream = 0;

			// A read that would pass the end of the data codewords sets the cursor to -1 and
			// returns 0; the -1 sticks, so every later call also returns 0.
			if (m_nIndex == -1 || m_nIndex + ncData > m_ncDataCodeWord * 8)
			{
				m_nIndex = -1;
				return 0;
			}

			for (int i = 0; i < ncData; i++)
			{
				int j = ((m_byDataCodeWord[(m_nIndex + i) / 8]));
				int k = 1 << 7 - ((m_nIndex + i) % 8);

				if ((m_byDataCodeWord[(m_nIndex + i) / 8] & (1 << (7 - ((m_nIndex + i) % 8)))) > 0)
				{
					wBitStream |= Convert.ToUInt16(1 << (ncData - i - 1));
				}
			}
			m_nIndex += ncData;

			return wBitStream;
		}

		/// <summary>
		/// Maps a value to the 45-character alphanumeric set: digits, A to Z, space and $%*+-./:;
		/// any value above 43 returns ':'.
		/// </summary>
		public char BinaryToAlphabet(byte by)
		{
			if (by >= 0 && by <= 9)
				return Convert.ToChar(by + '0');
			else if (by >= 10 && by <= 35)
				return Convert.ToChar(by - 10 + 'A');
			else if (by == 36)
				return ' ';
			else if (by == 37)
				return '$';
			else if (by == 38)
				return '%';
			else if (by == 39)
				return '*';
			else if (by == 40)
				return '+';
			else if (by == 41)
				return '-';
			else if (by == 42)
				return '.';
			else if (by == 43)
				return '/';
			else
				return ':';
		}
		/// <summary>
		/// Marks 8x8 squares at three corners; the corner at [size-1, size-1], where GetCodeWord
		/// starts, is left as data.
		/// </summary>
		public void SetFinderPattern()
		{
			int i, j;
			for (i = 0; i < 8; i++)
				for (j = 0; j < 8; j++)
					m_CodeData[i, j] = NOT_DATA;

			for (i = m_nCodeSize - 1; i >= m_nCodeSize - 8; i--)
				for (j = 0; j < 8; j++)
					m_CodeData[i, j] = NOT_DATA;

			for (i = 0; i < 8; i++)
				for (j = m_nCodeSize - 1; j >= m_nCodeSize - 8; j--)
					m_CodeData[i, j] = NOT_DATA;
		}
		public void SetAlignmentPattern()
		{
			int i;
			// Row and column 6 are marked across their whole length.
			for (i = 0; i < m_nCodeSize; i++)
			{
				m_CodeData[6, i] = NOT_DATA;
				m_CodeData[i, 6] = NOT_DATA;
			}

			// Each alignment centre gets a 5x5 square. Centres pair 6 with every entry of
			// nAlignPoint except the last, and every entry with every entry; squares that overlap
			// modules already marked do no harm, since marking only writes NOT_DATA.
			for (i = 0; i < versioninfo.QR_VersionInfo[m_nVersion].ncAlignPoint; i++)
			{
				int m, n;
				if (i < versioninfo.QR_VersionInfo[m_nVersion].ncAlignPoint - 1)
				{
					for (m = -2; m <= 2; m++)
						for (n = -2; n <= 2; n++)
							m_CodeData[6 + m, versioninfo.QR_VersionInfo[m_nVersion].nAlignPoint[i] + n] = NOT_DATA;
					for (m = -2; m <= 2; m++)
						for (n = -2; n <= 2; n++)
							m_CodeData[versioninfo.QR_VersionInfo[m_nVersion].nAlignPoint[i] + m, 6 + n] = NOT_DATA;
				}
				for (int j = 0; j < versioninfo.QR_VersionInfo[m_nVersion].ncAlignPoint; j++)
					for (m = -2; m <= 2; m++)
						for (n = -2; n <= 2; n++)
							m_CodeData[versioninfo.QR_VersionInfo[m_nVersion].nAlignPoint[i] + m, versioninfo.QR_VersionInfo[m_nVersion].nAlignPoint[j] + n] = NOT_DATA;
			}
		}
		/// <summary>
		/// Marks row and column 8 up to index 8, plus the last eight modules of each, covering
		/// every module GetFormatInfo reads.
		/// </summary>
		public void SetFormatPattern()
		{
			int i;
			for (i = 0; i <= 8; i++)
			{
				m_CodeData[i, 8] = NOT_DATA;
				m_CodeData[8, i] = NOT_DATA;
			}

			for (i = m_nCodeSize - 1; i >= m_nCodeSize - 8; i--)
				m_CodeData[i, 8] = NOT_DATA;
			for (i = m_nCodeSize - 1; i >= m_nCodeSize - 8; i--)
				m_CodeData[8, i] = NOT_DATA;
		}
		/// <summary>
		/// For version 7 and up, marks the 3x6 blocks at [size-11..size-9, 0..5] and [0..5,
		/// size-11..size-9], the same blocks GetVersionInfo reads.
		/// </summary>
		public void SetVersionPattern()
		{
			int i, j;
			if (m_nVersion >= 7)
			{
				for (i = m_nCodeSize - 11; i <= m_nCodeSize - 9; i++)
					for (j = 0; j <= 5; j++)
						m_CodeData[i, j] = NOT_DATA;

				for (i = 0; i <= 5; i++)
					for (j = m_nCodeSize - 11; j <= m_nCodeSize - 9; j++)
						m_CodeData[i, j] = NOT_DATA;
			}
		}

		/// <summary>
		/// Reads 18 version bits from the first block and returns 7 plus the index of the first of
		/// the 34 VersionInfoBit entries that differs in at most 3 bits, comparing bit j of the
		/// pattern with bit j of the entry. If none matches it tries the second block, and it
		/// returns 0 when both fail.
		/// </summary>
		public int GetVersionInfo()
		{
			int i, j, k;
			byte[] byVersionInfo = new byte[18];

			k = 0;
			for (j = 0; j <= 5; j++)
				for (i = m_nCodeSize - 11; i <= m_nCodeSize - 9; i++)
					byVersionInfo[k++] = m_CodeData[i, j];

			int nDiff = 0;
			int nVersion = 0;
			int v;
			for (v = 0; v <= 33; v++)
			{

				nDiff = 0;
				for (j = 0; j < 18; j++)
					if (((byVersionInfo[j] ^ (versioninfo.VersionInfoBit[v] >> j)) % 2) == 1) nDiff++;

				if (nDiff <= 3)
				{
					break;

				}
			}
			if (nDiff <= 3) return (7 + v);

			k = 0;
			for (i = 0; i <= 5; i++)
				for (j = m_nCodeSize - 11; j <= m_nCodeSize - 9; j++)
					byVersionInfo[k++] = m_CodeData[i, j];

			nDiff = 0;
			nVersion = 0;
			for (v = 0; v <= 33; v++)
			{

				nDiff = 0;
				for (j = 0; j < 18; j++)
					if ((byVersionInfo[j] ^ (versioninfo.VersionInfoBit[v] >> j)) % 2 == 1) nDiff++;

				if (nDiff <= 3)
				{
					break;

				}
			}

			if (nDiff <= 3) return (7 + v);

			return 0;
		}

		/// <summary>
		/// Collects 15 format bits beside the top-left corner, skipping index 6 in the row and in
		/// the column, and flips bit i wherever bit i of 21522 is set. It returns the index of the
		/// first of 32 FormatInfoBit entries that differs in at most 3 bits; otherwise it reads the
		/// second copy near the other two corners, and if both fail it returns 0, which DecodeData
		/// handles like entry 0.
		/// </summary>
		public int GetFormatInfo()
		{
			int i, j;
			byte[] byFormatInfo = new byte[15];

			for (i = 0; i <= 5; i++)
				byFormatInfo[i] = m_CodeData[8, i];
			byFormatInfo[6] = m_CodeData[8, 7];
			byFormatInfo[7] = m_CodeData[8, 8];
			byFormatInfo[8] = m_CodeData[7, 8];
			for (i = 9; i <= 14; i++)
				byFormatInfo[i] = m_CodeData[14 - i, 8];

			for (i = 0; i < 15; i++)
			{
				int a = (bool)((21522 & (1 << i)) != 0) ? 1 : 0;

				byFormatInfo[i] = (byte)(byFormatInfo[i] ^ (0x1 & a));
			}

			int nDiff = 0;
			int nData = 0;


			for (nData = 0; nData < 32; nData++)
			{
				nDiff = 0;

				for (i = 0; i < 15; i++)
				{
					if (((byFormatInfo[i] ^ (versioninfo.FormatInfoBit[nData] >> i)) % 2) == 1) nDiff++;
				}

				if (nDiff <= 3)
				{
					break;
				}
			}

			if (nDiff <= 3) return nData;


			for (i = 0; i <= 7; i++)
				byFormatInfo[i] = m_CodeData[m_nCodeSize - 1 - i, 8];
			for (i = 8; i <= 14; i++)
				byFormatInfo[i] = m_CodeData[8, m_nCodeSize - 15 + i];

			for (i = 0; i < 15; i++)
			{
				int a = (bool)((21522 & (1 << i)) != 0) ? 1 : 0;
				byFormatInfo[i] = (byte)(byFormatInfo[i] ^ (0x1 & a));
			}

			nDiff = 0;
			nData = 0;
			for (nData = 0; nData < 32; nData++)
			{
				nDiff = 0;
				for (i = 0; i < 15; i++)
				{
					if (((byFormatInfo[i] ^ (versioninfo.FormatInfoBit[nData] >> i)) % 2) == 1) nDiff++;
				}

				if (nDiff <= 3)
				{
					break;
				}
			}
			if (nDiff <= 3) return nData;

			return 0;
		}
		/// <summary>
		/// Sets m_ncAllCodeWord, m_ncDataCodeWord and m_ncRSCodeWord from versioninfo, then
		/// corrects each block. A positive decode result is added to a correction count and a
		/// negative one marks a failed block; the method returns false if any block failed.
		/// </summary>
		public bool CorrectDataBlocks()
		{
			int j, i, nErrorCorrectCode, cnt0 = 0, cnt1 = 0;
			m_ncAllCodeWord = versioninfo.QR_VersionInfo[m_nVersion].ncAllCodeWord;
			m_ncDataCodeWord = versioninfo.QR_VersionInfo[m_nVersion].ncDataCodeWord[m_nLevel];
			m_ncRSCodeWord = m_ncAllCodeWord - m_ncDataCodeWord;

			int ncRSBlock = versioninfo.QR_VersionInfo[m_nVersion].RS_BlockInfo1[m_nLevel].ncRSBlock;

			int RSBlockOrder = ncRSBlock;

			// The correction codewords are taken as split evenly over the blocks, and RsDecode is
			// given half of each block's share.
			int nCodedBlockSize = m_ncRSCodeWord / RSBlockOrder;

			if (RSBlockOrder == 1)
			{
				RsDecode pRS = new RsDecode(nCodedBlockSize / 2);

				nErrorCorrectCode = pRS.decode(m_byAllCodeWord, m_ncAllCodeWord);

				if (nErrorCorrectCode > 0) cnt0 += nErrorCorrectCode;
				else if (nErrorCorrectCode < 0) cnt1++;

				for (j = 0; j < m_ncDataCodeWord; j++)
					m_byDataCodeWord[j] = m_byAllCodeWord[j];
				return cnt1 == 0;
			}

			int[] cap_tmp = new int[m_ncAllCodeWord];
			for (j = 0; j < m_ncAllCodeWord; j++)
			{
				cap_tmp[j] = 0;
			}

			int modGroup = m_ncAllCodeWord % RSBlockOrder;

			// Equal blocks are interleaved: codeword i of block j sits at i * RSBlockOrder + j,
			// e.g. with 4 blocks, index 9 is codeword 2 of block 1.
			if (modGroup == 0)
			{
				int maxLength = m_ncAllCodeWord / RSBlockOrder;
				byte[,] bocks = new byte[RSBlockOrder, maxLength];
				for (j = 0; j < RSBlockOrder; j++)
				{
					i = 0;
					while (i < maxLength)
					{
						bocks[j, i] = 0;
						i++;
					}
				}
				byte[] tmpCodeBlock = new byte[maxLength];
				for (j = 0; j < RSBlockOrder; j++)
				{
					for (i = 0; i < maxLength; i++)
					{
						// Each block is copied into both bocks and tmpCodeBlock; only
						// tmpCodeBlock goes to the decoder, and the corrected block is copied
						// back into bocks, where the data bytes are gathered below.
						bocks[j, i] = m_byAllCodeWord[i * RSBlockOrder + j];
						tmpCodeBlock[i] = m_byAllCodeWord[i * RSBlockOrder + j];
					}
					RsDecode pRS = new RsDecode(nCodedBlockSize / 2);

					nErrorCorrectCode = pRS.decode(tmpCodeBlock, maxLength);

					if (nErrorCorrectCode > 0) cnt0 += nErrorCorrectCode;
					else if (nErrorCorrectCode < 0) cnt1++;
					for (i = 0; i < maxLength; i++)
						bocks[j, i] = tmpCodeBlock[i];

				}
				// The first maxLength - nCodedBlockSize bytes of each corrected block are its
				// data, appended block after block.
				int cntC = 0;
				for (j = 0; j < RSBlockOrder; j++)
				{
					for (i = 0; i < maxLength - nCodedBlockSize; i++)
					{
						cap_tmp[cntC++] = bocks[j, i];
					}
				}
			}
			else
			{
				// Otherwise group0 short blocks of maxLength codewords come first, followed by
				// modGroup long blocks that each hold one extra data codeword.
				int maxLength = (m_ncAllCodeWord / RSBlockOrder);
				int maxLength1 = (m_ncAllCodeWord / RSBlockOrder) + 1;
				int group0 = RSBlockOrder - modGroup;

				byte[,] bocks = new byte[group0, maxLength];
				for (j = 0; j < group0; j++)
				{
					i = 0;
					while (i < maxLength)
					{
						bocks[j, i] = 0;
						i++;
					}
				}
				byte[] tmpCodeBlock = new byte[maxLength];
				byte[,] bocks1 = new byte[modGroup, maxLength1];

				for (j = 0; j < modGroup; j++)
				{
					i = 0;
					while (i < maxLength1)
					{
						bocks1[j, i] = 0;
						i++;
					}
				}
				byte[] tmp1CodeBlock = new byte[maxLength1];
				for (j = 0; j < RSBlockOrder; j++)
				{
					int offset;
					if (j < group0)
					{
						offset = 0;
						for (i = 0; i < maxLength; i++)
						{
							// Past its data, a short block's codewords sit modGroup places later,
							// because the long blocks' extra data codewords come first. Example
							// with 4 blocks of 5, 5, 6 and 6 codewords and 2 correction codewords
							// each: block 0 reads 0, 4, 8, then 14 and 18.
							if (i == (maxLength - nCodedBlockSize))
								offset = modGroup;
							bocks[j, i] = m_byAllCodeWord[i * RSBlockOrder + j + offset];
							tmpCodeBlock[i] = m_byAllCodeWord[i * RSBlockOrder + j + offset];
						}
						RsDecode pRS = new RsDecode(nCodedBlockSize / 2);

						nErrorCorrectCode = pRS.decode(tmpCodeBlock, maxLength);
						if (nErrorCorrectCode > 0) cnt0 += nErrorCorrectCode;
						else if (nErrorCorrectCode < 0) cnt1++;
						for (i = 0; i < maxLength; i++)
							bocks[j, i] = tmpCodeBlock[i];

					}
					else
					{
						offset = 0;
						for (i = 0; i < maxLength1; i++)
						{
							// From the extra data codeword on, a long block's index moves back by
							// group0, because the short blocks have no codeword in that row: block
							// 3 in the example reads 3, 7, 11, then 13, 17 and 21.
							if (i == (maxLength - nCodedBlockSize))
								offset = group0;
							bocks1[j - group0, i] = m_byAllCodeWord[i * RSBlockOrder + j - offset];
							tmp1CodeBlock[i] = m_byAllCodeWord[i * RSBlockOrder + j - offset];

						}
						RsDecode pRS = new RsDecode(nCodedBlockSize / 2);

						nErrorCorrectCode = pRS.decode(tmp1CodeBlock, maxLength1);

						if (nErrorCorrectCode > 0) cnt0 += nErrorCorrectCode;
						else if (nErrorCorrectCode < 0) cnt1++;
						for (i = 0; i < maxLength1; i++)
							bocks1[j - group0, i] = tmp1CodeBlock[i];

					}
				}
				int xx = 0;
				for (j = 0; j < RSBlockOrder; j++)
				{
					if (j < group0)
					{
						for (i = 0; i < maxLength - nCodedBlockSize; i++)
						{
							cap_tmp[xx++] = bocks[j, i];
						}
					}
					else
					{
						for (i = 0; i < maxLength1 - nCodedBlockSize; i++)
						{
							cap_tmp[xx++] = bocks1[j - group0, i];
						}
					}
				}
			}

			// Only the first m_ncDataCodeWord gathered bytes are kept.
			for (j = 0; j < m_ncDataCodeWord; j++)
				m_byDataCodeWord[j] = Convert.ToByte(cap_tmp[j]);
			return cnt1 == 0;
		}

	}
}
