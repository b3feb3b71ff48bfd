/*
 * Turns a sampled QR module grid into text. DecodeData copies the grid and reads the format bits
 * for level and mask. It removes the mask and then overwrites the function-pattern cells with
 * NOT_DATA, so that GetCodeWord's zigzag walk gathers only data bits. CorrectDataBlocks splits the
 * codewords into their interleaved blocks, runs RsDecode on each and collects the data bytes.
 * ParseDataCodeWord reads mode segments from those bytes through GetBitStream. The steps hand
 * everything over through the shared m_ fields, so they rely on this order.
 */
using System;

namespace Alleza.Net.QRReaderLib
{
    public class ContentDecoder
    {
        /// <summary>
        /// Tables indexed by m_nVersion, and inside an entry by the internal level: codeword and
        /// block counts, alignment coordinates, count-indicator lengths, and the format and version
        /// code words.
        /// </summary>
        public VERSIONINFO versioninfo = new VERSIONINFO();
        private const int QR_VERSION_S = 0;
        private const int QR_VERSION_M = 1;
        private const int QR_VERSION_L = 2;
        private const int QR_LEVEL_L = 0;
        private const int QR_LEVEL_M = 1;
        private const int QR_LEVEL_Q = 2;
        private const int QR_LEVEL_H = 3;
        private const int MAX_ALLCODEWORD = 3706;
        private const int MAX_DATACODEWORD = 2956;
        private const int MAX_CODEBLOCK = 153;
        private const int MAX_MODULESIZE = 177;
        
        /// <summary>
        /// Marker written over function-pattern cells. It must differ from the data values 0 and 1,
        /// because GetCodeWord skips exactly the cells equal to it.
        /// </summary>
        private const int NOT_DATA = 111;
        public byte[,] m_CodeData = new byte[MAX_MODULESIZE, MAX_MODULESIZE];

        public int m_nCodeSize;

        /// <summary>
        /// Codewords in the order the zigzag walk reads them, still interleaved; only the first
        /// m_ncAllCodeWord entries are meaningful.
        /// </summary>
        public byte[] m_byAllCodeWord = new byte[MAX_ALLCODEWORD];
        public byte[] m_byDataCodeWord = new byte[MAX_DATACODEWORD];
        public byte[] m_byRSWork = new byte[MAX_CODEBLOCK];
        
        public int m_nLevel;
        public int m_nVersion;
        public int m_nMaskingNo;

        public int m_nVersionGroup;
        public string m_strData;

        public int m_ncAllCodeWord;
        public int m_ncDataCodeWord;
        public int m_ncRSCodeWord;

        /// <summary>
        /// Bit cursor into m_byDataCodeWord for GetBitStream; -1 marks that a read ran past the
        /// data, and it stops ParseDataCodeWord.
        /// </summary>
        public int m_nIndex;

        /// <summary>
        /// トップルーチン<br>
        /// バイナリデータのデコードを行う</br>
        /// </summary>
        public bool DecodeData(int nCodeSize, int nVersion,byte[,] CodeData)
        {
            // nCodeSize must not exceed 177, and CodeData must be at least that large in both
            // dimensions. nVersion is used directly as the index into the versioninfo tables.
            m_nCodeSize = nCodeSize;
            m_nVersion = nVersion;
            int i, j;
            for (i = 0; i < m_nCodeSize; i++)
            {
                for (j = 0; j < m_nCodeSize; j++)
                {
                    m_CodeData[i, j] = CodeData[i, j];
                }
            }

            //フォーマット情報の取得/誤り補正
            int nFormatInfo = GetFormatInfo();
            // GetFormatInfo runs before any marking, while the format cells still hold raw
            // modules. Bits 3-4 of its result are the level as coded in the symbol, and the switch
            // swaps them into the internal L, M, Q, H order. For example, result 0x1A gives level
            // bits 3, which becomes QR_LEVEL_Q, and mask 0x1A & 7 = 2.
            m_nLevel = (nFormatInfo & 0x18) >> 3;
            switch (m_nLevel)
            {
                case QR_LEVEL_M: m_nLevel = QR_LEVEL_L; break;
                case QR_LEVEL_L: m_nLevel = QR_LEVEL_M; break;
                case QR_LEVEL_H: m_nLevel = QR_LEVEL_Q; break;
                case QR_LEVEL_Q: m_nLevel = QR_LEVEL_H; break;
            }
            m_nMaskingNo = nFormatInfo & 0x07;

            // マスクパターン除去
            for (i = 0; i < m_nCodeSize; i++)
            {
                // Convert.ToByte(condition) is 1 where the mask pattern holds, so those modules
                // flip and the others stay. The condition for (i, j) is applied to cell [j, i].
                // This must run before the NOT_DATA marking, since XOR with 1 would turn the
                // marker 111 into 110, which GetCodeWord would then read as data.
                for (j = 0; j < m_nCodeSize; j++)
                {
                    bool condition;
                    switch (m_nMaskingNo)
                    {
                        case 0: condition = ((i + j) % 2) == 0; break;
                        case 1: condition = (i % 2) == 0; break;
                        case 2: condition = (j % 3) == 0; break;
                        case 3: condition = ((i + j) % 3) == 0; break;
                        case 4: condition = (((int)(j / 3) + (int)(i / 2)) % 2) == 0; break;
                        case 5: condition = (i * j % 2) + (i * j % 3) == 0; break;
                        case 6: condition = ((i * j % 2) + (i * j % 3)) % 2 == 0; break;
                        default: condition = ((i * j % 3) + ((i + j) % 2)) % 2 == 0; break;
                    }
                    m_CodeData[j, i] = Convert.ToByte(m_CodeData[j, i] ^ Convert.ToByte(condition));
                }
            }
            //ファインダー作成/配置
            SetFinderPattern();
            //アライメントパターンの配置
            // This also reserves the timing row and column, which version 1, with no alignment
            // points, has too.
            SetAlignmentPattern();
            //フォーマット情報の作成/配置
            SetFormatPattern();
            //バージョン情報の作成/配置
            SetVersionPattern();
            //コードワードの取得
            GetCodeWord();
            //ブロック単位に分けた誤り訂正
            // A block with more errors than it can correct fails the decode.
            if (!CorrectDataBlocks())
            {
                return false;
            }
            //データ復号化
            ParseDataCodeWord();
            // True means every block passed CorrectDataBlocks. ParseDataCodeWord may still have
            // stopped early on an unknown mode or on running out of bits, leaving m_strData with
            // what was read so far.
            return true;
        }

        //--------------------------------------------------------------------//
        // GetCodeWord() QRコードに書き込まれているコードワードを取得
        //--------------------------------------------------------------------//
        public void GetCodeWord()
        {
            // Needs the mask removed and all function cells set to NOT_DATA, because every cell
            // not equal to the marker is read as a bit.
            m_ncAllCodeWord = versioninfo.QR_VersionInfo[m_nVersion].ncAllCodeWord;

            int i;
            for (i = 0; i < m_ncAllCodeWord; i++)
            {
                m_byAllCodeWord[i] = 0;
            }

            int nSize = m_nCodeSize;
            // nSize is the first index, alternating between the two columns of a pair; x is the
            // second index and moves by yDir once per two bits. The start lies one past the grid,
            // so the first advance triggers the edge handling. The first three bits come from
            // [size-1, size-1], [size-2, size-1] and [size-1, size-2].
            int x = m_nCodeSize - 1;
            int nStep = 1;
            int yDir = 1;

            for (int n = 0; n < m_ncAllCodeWord; n++)
            {
                for (int p = 0; p < 8; p++)
                {
                    nSize += nStep;
                    nStep *= (-1);

                    if (nStep < 0)
                    {
                        x += yDir;
                        // At an edge, x is clamped, the direction reverses and nSize moves two
                        // places to the next pair. A pair that would start at index 6 shifts to 5,
                        // so index 6 is never read. For size 21 the pairs are 20/19 down to 8/7,
                        // then 5/4, 3/2 and 1/0.
                        if (x < 0 || x == m_nCodeSize)
                        {
                            x = x < 0 ? 0 : m_nCodeSize - 1;
                            yDir *= -1;
                            nSize -= 2;

                            if (nSize == 6)
                            {
                                nSize--;
                            }
                        }
                    }

                    // Cells marked NOT_DATA are passed over with the same stepping, so patterns
                    // inside a column pair are skipped bit by bit.
                    while (m_CodeData[nSize, x] == NOT_DATA)
                    {
                        nSize += nStep;
                        nStep *= (-1);

                        if (nStep < 0)
                        {
                            x += yDir;
                            if (x < 0 || x == m_nCodeSize)
                            {
                                x = x < 0 ? 0 : m_nCodeSize - 1;
                                yDir *= -1;
                                nSize -= 2;

                                if (nSize == 6)
                                {
                                    nSize--;
                                }
                            }
                        }
                    }
                    // Bits fill each codeword from the top: p = 0 sets bit 7, so cells
                    // 1,0,1,1,0,1,0,0 give 0xB4.
                    m_byAllCodeWord[n] += Convert.ToByte(m_CodeData[nSize, x] << (7 - p));

                }
            }
        }
        public void ParseDataCodeWord()
        {
            // Versions below 10 give group 0, 10 to 26 give group 1, and 27 and above give group
            // 2.
            m_nVersionGroup = m_nVersion < 27 ? (m_nVersion < 10 ? 0 : 1) : 2;
            m_nIndex = 0;
            m_strData = "";

            // i only caps the number of segments. The real stop is a zero mode, an unknown mode,
            // or m_nIndex becoming -1.
            for (int i = 0; i < m_ncDataCodeWord && m_nIndex != -1; i++)
            {
                UInt16 cNum, nPos;
                string LastNum, num, str;
                byte vLastAlpha, vNextAlpha;

                UInt16 nMode = GetBitStream(4);
                // A 0 mode is the terminator. GetBitStream also returns 0 when fewer than 4 bits
                // are left, so a short tail ends the parse the same way.
                if (nMode == 0) return;

                switch (nMode)
                {
                    // 数字
                    case 1:
                        cNum = GetBitStream(versioninfo.nIndicatorLenNumeral[m_nVersionGroup]);
                        nPos = 0;
                        while (nPos < cNum)
                        {
                            // Digits come in 10-bit groups of three, then 7 bits for a final pair
                            // or 4 bits for a single digit. Each digit is formatted on its own to
                            // keep leading zeros: a 10-bit value of 7 becomes "007", and a 7-bit
                            // value of 5 becomes "05".
                            if ((cNum - nPos) >= 3)
                            {
                                nMode = GetBitStream(10);
                                LastNum = (nMode / 100).ToString() + ((nMode % 100) / 10).ToString() + (nMode % 10).ToString();
                                m_strData += LastNum;
                            }
                            else if ((cNum - nPos) == 2)
                            {
                                nMode = GetBitStream(7);
                                num = (nMode / 10).ToString() + ((nMode % 10) / 1).ToString();
                                m_strData += num;
                            }
                            else if ((cNum - nPos) == 1)
                            {
                                nMode = GetBitStream(4);
                                str = nMode.ToString();
                                m_strData += str;
                            }
                            nPos += 3;
                        }
                        break;
                    // 英数字
                    case 2:
                        cNum = GetBitStream(versioninfo.nIndicatorLenAlphabet[m_nVersionGroup]);
                        nPos = 0;
                        while (nPos < cNum)
                        {
                            // Two characters share 11 bits as 45 * first + second. For example,
                            // 461 = 45 * 10 + 11 decodes to 'A' then 'B'. An odd last character
                            // takes 6 bits.
                            if ((cNum - nPos) > 1)
                            {
                                nMode = GetBitStream(11);
                                vLastAlpha = Convert.ToByte(nMode / 45);

                                m_strData += BinaryToAlphabet(vLastAlpha);
                                vNextAlpha = Convert.ToByte(nMode % 45);
                                m_strData += BinaryToAlphabet(vNextAlpha);
                            }
                            else
                            {
                                nMode = GetBitStream(6);
                                vLastAlpha = Convert.ToByte(nMode);
                                m_strData += BinaryToAlphabet(vLastAlpha);
                            }
                            nPos += 2;
                        }
                        break;
                    // バイナリ
                    case 4:
                        cNum = GetBitStream(versioninfo.nIndicatorLen8Bit[m_nVersionGroup]);
                        for (nPos = 0; nPos < cNum; nPos++)
                        {
                            nMode = GetBitStream(8);
                            // Each byte becomes one char with the same code value; multi-byte
                            // sequences are not combined into characters.
                            m_strData += ((char)nMode);
                        }
                        break;
                    // 漢字
                    case 13:
                        byte btLeft, btRight;
                        cNum = GetBitStream(versioninfo.nIndicatorLenHanzi[m_nVersionGroup]);
                        for (nPos = 0; nPos < cNum; nPos++)
                        {
                            // Each 13-bit value yields a byte pair. The quotient by 0x60 becomes
                            // the first byte: plus 0xA1 up to 9, plus 0xA6 above. The remainder
                            // plus 0xA1 becomes the second. For example, 197 = 2 * 0x60 + 5 gives
                            // 0xA3, 0xA6, appended as two separate chars.
                            nMode = GetBitStream(13);
                            btLeft = Convert.ToByte(nMode / 0x60);
                            if (btLeft <= 0x09)
                            {
                                btLeft += 0xA1;
                            }
                            else
                            {
                                btLeft += 0xA6;
                            }
                            btRight = Convert.ToByte(nMode % 0x60);
                            btRight += 0xA1;

                            m_strData += ((char)btLeft);
                            m_strData += ((char)btRight);
                        }
                        break;
                    // Any other mode stops parsing and keeps the text decoded so far.
                    default: return;
                }
            }
        }
        //---------------------------------------------------------------------
        // GetBitStream
        //	現在の開始位置より、指定されたビット長数のデータを取得する
        // Input:	ncData	取得するビット長
        // Return:	取得したデータ( 誤りの場合、0 が戻り m_nIndex が -1 になる
        //---------------------------------------------------------------------
        public UInt16 GetBitStream(int ncData)
        {
            UInt16 bit = 0;

            // The request must fit inside m_ncDataCodeWord bytes. Once m_nIndex is -1, every later
            // call also returns 0, so one overrun ends all reading.
            if (m_nIndex == -1 || (m_nIndex + ncData) > (m_ncDataCodeWord * 8))
            {
                m_nIndex = -1;
                return 0;
            }

            for (int i = 0; i < ncData; i++)
            {
                // Stream bit k is bit 7 - k % 8 of byte k / 8. It is placed at position ncData - i
                // - 1, so the first bit read is the most significant. With byte 0xB4 and m_nIndex
                // 0, reading 4 bits returns 1011 = 11.
                if ((Convert.ToUInt16(m_byDataCodeWord[(m_nIndex + i) / 8] & (0x1 << (7 - ((m_nIndex + i) % 8))))) > 0)
                {
                    bit = (UInt16)((Convert.ToUInt16((0x1 << (ncData - i - 1)))) | bit);
                }
            }
            m_nIndex += ncData;
            return bit;

        }
        //-------------------------------------------------------------------
        // BinaryToAlphabet
        //	2進数データ -> ANCII文字へ変換する
        // Input:	BYTE	byte	2進数データ
        // Return:	char	変換後のANCII文字 該当しない場合 ':' が戻る
        //-------------------------------------------------------------------
        public char BinaryToAlphabet(byte by)
        {
            // Values 0 to 9 map to digits and 10 to 35 to 'A' to 'Z' (12 gives 'C'). Values 36 to
            // 43 map to the eight symbols below, and 44 or anything larger to ':'.
            if (by >= 0 && by <= 9)
            {
                return (Convert.ToChar(by + '0'));
            }
            if ((by >= 0x0a) && (by <= 0x23))
            {
                return (Convert.ToChar((by - 0x0a) + 'A'));
            }

            if (by == 0x24) return (' ');
            if (by == 0x25) return ('$');
            if (by == 0x26) return ('%');
            if (by == 0x27) return ('*');
            if (by == 0x28) return ('+');
            if (by == 0x29) return ('-');
            if (by == 0x2a) return ('.');
            if (by == 0x2b) return ('/');
            return (':');
        }
        //-----------------------------------------------------
        // SetFinderPattern
        //	コードデータ配列に、ファインダパターン
        //	領域を書き込む
        //-----------------------------------------------------
        public void SetFinderPattern()
        {
            int i; int j;
            // Marks three 8 by 8 corner squares: the one at [0, 0], the one ending at first index
            // size-1, and the one ending at second index size-1. For size 21 the far squares span
            // indexes 13 to 20. The corner at [size-1, size-1] stays unmarked.
            for (i = 0; i < 8; i++)
            {
                for (j = 0; j < 8; j++)
                {
                    m_CodeData[i, j] = NOT_DATA;
                }
            }
            for (i = m_nCodeSize - 1; i >= m_nCodeSize - 8; i--)
            {
                for (j = 0; j < 8; j++)
                {
                    m_CodeData[i, j] = NOT_DATA;
                }
            }
            for (i = 0; i < 8; i++)
            {
                for (j = m_nCodeSize - 1; j >= m_nCodeSize - 8; j--)
                {
                    m_CodeData[i, j] = NOT_DATA;
                }
            }

            return;
        }
        //----------------------------------------------------
        // SetAlignmentPattern()
        //	コードデータ配列に、アライメントパターン
        //	領域を書き込む
        // Input:	なし
        // Output:	なし
        //----------------------------------------------------

        public void SetAlignmentPattern()
        {
            int i;
            for (i = 0; i < m_nCodeSize; i++)
            {
                m_CodeData[6, i] = NOT_DATA;
                m_CodeData[i, 6] = NOT_DATA;
            }
            // Each alignment coordinate c except the last gets a 5 by 5 block centred on [6, c]
            // and on [c, 6]. Every pair of coordinates gets one centred on [c_i, c_l]. Each c must
            // lie between 2 and size - 3, or a block would leave the array.
            for (i = 0; i < versioninfo.QR_VersionInfo[m_nVersion].ncAlignPoint; i++)
            {
                if (i < versioninfo.QR_VersionInfo[m_nVersion].ncAlignPoint - 1)
                {
                    for (int j = -2; j <= 2; j++)
                    {
                        for (int k = -2; k <= 2; k++)
                        {
                            m_CodeData[6 + j, versioninfo.QR_VersionInfo[m_nVersion].nAlignPoint[i] + k] = NOT_DATA;
                        }
                    }
                    for (int j = -2; j <= 2; j++)
                    {
                        for (int k = -2; k <= 2; k++)
                        {
                            m_CodeData[versioninfo.QR_VersionInfo[m_nVersion].nAlignPoint[i] + j, 6 + k] = NOT_DATA;
                        }
                    }
                }
                for (int l = 0; l < versioninfo.QR_VersionInfo[m_nVersion].ncAlignPoint; l++)
                {
                    for (int j = -2; j <= 2; j++)
                    {
                        for (int k = -2; k <= 2; k++)
                        {
                            m_CodeData[versioninfo.QR_VersionInfo[m_nVersion].nAlignPoint[i] + j, versioninfo.QR_VersionInfo[m_nVersion].nAlignPoint[l] + k] = NOT_DATA;
                        }
                    }
                }
            }


            return;
        }
        //-------------------------------
        // SetFormatPattern
        //	フォーマットパターンを書き込む
        // Input	なし
        // Output	なし
        //-------------------------------
        public void SetFormatPattern()
        {
            int i;
            // Marks indexes 0 to 8 along both index-8 lines, plus eight cells at the far end of
            // each line. For size 21 those are [13..20, 8] and [8, 13..20].
            for (i = 0; i <= 8; i++)
            {
                m_CodeData[i, 8] = NOT_DATA;
                m_CodeData[8, i] = NOT_DATA;
            }

            for (i = m_nCodeSize - 1; i >= m_nCodeSize - 8; i--)
            {
                m_CodeData[i, 8] = NOT_DATA;
            }
            for (i = m_nCodeSize - 1; i >= m_nCodeSize - 8; i--)
            {
                m_CodeData[8, i] = NOT_DATA;
            }

            return;
        }

        //-----------------------------------
        // SetVersionPattern
        //	バージョンパターンの書き込み
        // Input:	なし
        // Output:	なし
        //-----------------------------------
        public void SetVersionPattern()
        {
            // Versions 7 and up get two 3 by 6 blocks. For version 7 (size 45) these are first
            // indexes 34 to 36 by second indexes 0 to 5, and the transpose.
            if (m_nVersion >= 7)
            {
                for (int i = m_nCodeSize - 11; i <= m_nCodeSize - 9; i++)
                {
                    for (int j = 0; j <= 5; j++)
                    {
                        m_CodeData[i, j] = NOT_DATA;
                    }
                }
                for (int i = 0; i <= 5; i++)
                {
                    for (int j = m_nCodeSize - 11; j <= m_nCodeSize - 9; j++)
                    {
                        m_CodeData[i, j] = NOT_DATA;
                    }
                }
            }
        }
        //------------------------------------
        // GetVersionInfo() 
        //	バージョン情報の獲得・誤り訂正 
        // Input:	なし
        // Output:	Version番
        //------------------------------------
        public int GetVersionInfo()
        {

            // DecodeData does not call this. It compares m_CodeData as it stands, so the version
            // cells must still hold sampled modules, not NOT_DATA markers.
            int i, j, pos;
            byte[] bitCheckVer = new byte[18];

            // The 18 bits are read with the second index outer: bit 0 is [size-11, 0], bit 1 is
            // [size-10, 0], and bit 3 is [size-11, 1].
            pos = 0;
            for (j = 0; j <= 5; j++)
            {
                for (i = m_nCodeSize - 11; i <= m_nCodeSize - 9; i++)
                {
                    bitCheckVer[pos++] = m_CodeData[i, j];
                }
            }

            int ncDiffer = 0;
            int nVersion;
            // Entry k stands for version 7 + k, for k from 0 to 33. Bit ncJ of the entry is
            // compared with the low bit of bitCheckVer[ncJ], and the first entry within three
            // differing bits wins. If none does, the transposed block is tried the same way, and 0
            // means both failed.
            for (nVersion = 0; nVersion <= 33; nVersion++)
            {
                ncDiffer = 0;
                for (int ncJ = 0; ncJ < 18; ncJ++)
                {
                    if (((bitCheckVer[ncJ] ^ (versioninfo.VersionInfoBit[nVersion] >> ncJ)) % 2)
                        == 1)
                    {
                        ncDiffer++;
                    }
                }
                if (ncDiffer <= 3) break;
            }
            if (ncDiffer <= 3)
            {
                return (7 + nVersion);
            }

            pos = 0;
            for (i = 0; i <= 5; i++)
            {
                for (j = m_nCodeSize - 11; j <= m_nCodeSize - 9; j++)
                {
                    bitCheckVer[pos++] = m_CodeData[i, j];
                }
            }

            ncDiffer = 0;
            for (nVersion = 0; nVersion <= 33; nVersion++)
            {
                ncDiffer = 0;
                for (int ncJ = 0; ncJ < 18; ncJ++)
                {
                    if (((bitCheckVer[ncJ] ^ (versioninfo.VersionInfoBit[nVersion] >> ncJ)) % 2)
                        == 1)
                    {
                        ncDiffer++;
                    }
                }
                if (ncDiffer <= 3) break;
            }
            if (ncDiffer <= 3)
            {
                return (7 + nVersion);
            }
            return (0);
        }

        public int GetFormatInfo()
        {
            int ncJ, nVersion;
            byte[] bitCheckFormat = new byte[15];

            // Reads the first copy in bit order: [8, 0..5], [8, 7], [8, 8], [7, 8], then [5..0,
            // 8]. The cells [8, 6] and [6, 8] are skipped.
            for (ncJ = 0; ncJ <= 5; ncJ++)
            {
                bitCheckFormat[ncJ] = m_CodeData[8, ncJ];
            }
            bitCheckFormat[6] = m_CodeData[8, 7];
            bitCheckFormat[7] = m_CodeData[8, 8];
            bitCheckFormat[8] = m_CodeData[7, 8];

            for (ncJ = 9; ncJ <= 14; ncJ++)
            {
                bitCheckFormat[ncJ] = m_CodeData[14 - ncJ, 8];
            }

            // Each bit is XORed with the matching bit of 0x5412 before comparing.
            for (ncJ = 0; ncJ < 15; ncJ++)
            {
                nVersion = Convert.ToBoolean(0x5412 & (1 << ncJ)) ? 1 : 0;
                bitCheckFormat[ncJ] ^= (byte)nVersion;
            }
            int ncDiffer = 0;
            // The 32 entries cover every level and mask combination; the index of the first entry
            // within three differing bits is returned.
            for (nVersion = 0; nVersion < 32; nVersion++)
            {
                ncDiffer = 0;
                for (ncJ = 0; ncJ < 15; ncJ++)
                {
                    if (((bitCheckFormat[ncJ] ^ (versioninfo.FormatInfoBit[nVersion] >> ncJ))
                        % 2) == 1)
                    {
                        ncDiffer++;
                    }
                }
                if (ncDiffer <= 3) break;
            }
            if (ncDiffer <= 3)
            {
                return (nVersion);
            }

            // Second copy: bits 0-7 run along first indexes size-1 down to size-8 at second index
            // 8, and bits 8-14 along [8, size-7..size-1].
            for (ncJ = 0; ncJ <= 7; ncJ++)
            {
                bitCheckFormat[ncJ] = m_CodeData[m_nCodeSize - 1 - ncJ, 8];
            }
            for (ncJ = 8; ncJ <= 14; ncJ++)
            {
                bitCheckFormat[ncJ] = m_CodeData[8, m_nCodeSize - 15 + ncJ];
            }

            for (ncJ = 0; ncJ < 15; ncJ++)
            {
                nVersion = Convert.ToBoolean(0x5412 & (1 << ncJ)) ? 1 : 0;
                bitCheckFormat[ncJ] ^= (byte)nVersion;
            }

            ncDiffer = 0;
            for (nVersion = 0; nVersion < 32; nVersion++)
            {
                ncDiffer = 0;
                for (ncJ = 0; ncJ < 15; ncJ++)
                {
                    if (((bitCheckFormat[ncJ] ^ (versioninfo.FormatInfoBit[nVersion] >> ncJ))
                        % 2) == 1)
                    {
                        ncDiffer++;
                    }
                }
                if (ncDiffer <= 3) break;
            }
            if (ncDiffer <= 3)
            {
                return (nVersion);
            }
            // 0 is also a valid match. A symbol whose format bits fail both copies therefore
            // decodes as level bits 00 with mask 0.
            return (0);
        }
        //-------------------------------------
        // コードワードを、ブロック単位に分けた誤り訂正
        //-------------------------------------
        public bool CorrectDataBlocks()
        {
            //ブロック数取得
            m_ncAllCodeWord = versioninfo.QR_VersionInfo[m_nVersion].ncAllCodeWord;
            // m_nLevel must already be in the internal order, since the data count depends on it.
            // All remaining codewords are correction codewords.
            m_ncDataCodeWord = versioninfo.QR_VersionInfo[m_nVersion].ncDataCodeWord[m_nLevel];
            m_ncRSCodeWord = m_ncAllCodeWord - m_ncDataCodeWord;

            // Only the block count comes from the table. nRSBlock, the correction codewords per
            // block, is derived from the totals, and RsDecode is given half of it.
            int nBlocks = versioninfo.QR_VersionInfo[m_nVersion].RS_BlockInfo1[m_nLevel].ncRSBlock;
            int nInterleaveBlocks = nBlocks;
            //RSブロックのサイズ
            int nRSBlock = m_ncRSCodeWord / nInterleaveBlocks;

            int i, j;

            int nCorrected = 0;
            int n = 0;

            /* --- インターリーブ無し --- */
            if (nInterleaveBlocks == 1)
            {
                // With one block nothing is interleaved. m_byAllCodeWord goes to RsDecode as is,
                // and its first m_ncDataCodeWord bytes are then read back as data.
                RsDecode rs = new RsDecode(nRSBlock / 2);
                int retval = rs.decode(m_byAllCodeWord, m_ncAllCodeWord);
                // A positive result is counted as corrections and a negative one as a failed
                // block. n counts failures, and any failure makes the method return false.
                if (retval > 0)
                {
                    nCorrected += retval;
                }
                else if (retval < 0)
                {
                    n++;
                }
                for (i = 0; i < m_ncDataCodeWord; i++)
                {
                    m_byDataCodeWord[i] = m_byAllCodeWord[i];
                }
                return n == 0;
            }
            /* --------------------------- */
            int[] CodeWord = new int[m_ncAllCodeWord];
            for (i = 0; i < m_ncAllCodeWord; i++)
            {
                CodeWord[i] = 0;
            }
            {
                /* --- インターリーブ有り --- */
                int nRest = m_ncAllCodeWord % nInterleaveBlocks;
                // Byte j of block i sits at j * nInterleaveBlocks + i. When the total divides
                // evenly, every block has the same length.
                if (nRest == 0)
                {
                    //複数ブロックで、全コードワード数がnInterleaveBlocksの倍数
                    int nBlockSize1 = m_ncAllCodeWord / nInterleaveBlocks;
                    byte[,] d = new byte[nInterleaveBlocks, nBlockSize1];
                    for (i = 0; i < nInterleaveBlocks; i++)
                    {
                        for (j = 0; j < nBlockSize1; j++)
                        {
                            d[i, j] = 0;
                        }
                    }

                    byte[] b = new byte[nBlockSize1];
                    for (i = 0; i < nInterleaveBlocks; i++)
                    {
                        for (j = 0; j < nBlockSize1; j++)
                        {
                            // Example with 3 blocks of 6: block 1 takes positions 1, 4, 7, 10, 13
                            // and 16.
                            d[i, j] = m_byAllCodeWord[j * nInterleaveBlocks + i];
                            b[j] = m_byAllCodeWord[j * nInterleaveBlocks + i];
                        }
                        RsDecode rs = new RsDecode((nRSBlock / 2));
                        int retval = rs.decode(b, nBlockSize1);
                        if (retval > 0)
                        {
                            nCorrected += retval;
                        }
                        else if (retval < 0)
                        {
                            n++;
                        }
                        // The data is taken from d, so the corrected block goes back there.
                        for (j = 0; j < nBlockSize1; j++)
                        {
                            d[i, j] = b[j];
                        }

                    }
                    int cnt = 0;
                    for (i = 0; i < nInterleaveBlocks; i++)
                    {
                        for (j = 0; j < nBlockSize1 - nRSBlock; j++)
                        {
                            CodeWord[cnt++] = d[i, j]; ;
                        }
                    }
                }
                else
                {
                    //全コードワード数が、nInterleaveBlocks の倍数ではない
                    int nBlockSize1 = m_ncAllCodeWord / nInterleaveBlocks;
                    // The last nRest blocks are one codeword longer than the others, and the extra
                    // codeword is in their data part.
                    int nBlockSize2 = m_ncAllCodeWord / nInterleaveBlocks + 1;
                    int numBlock1 = nInterleaveBlocks - nRest;
                    byte[,] d1 = new byte[numBlock1, nBlockSize1];
                    for (i = 0; i < numBlock1; i++)
                    {
                        for (j = 0; j < nBlockSize1; j++)
                        {
                            d1[i, j] = 0;
                        }
                    }
                    byte[] b = new byte[nBlockSize1];
                    //端数部を含まない
                    byte[,] d2 = new byte[nRest, nBlockSize2];
                    for (i = 0; i < nRest; i++)
                    {
                        for (j = 0; j < nBlockSize2; j++)
                        {
                            d2[i, j] = 0;
                        }
                    }
                    byte[] b1 = new byte[nBlockSize2];
                    for (i = 0; i < nInterleaveBlocks; i++)
                    {
                        int m;
                        if (i < numBlock1)
                        {
                            m = 0;
                            for (j = 0; j < nBlockSize1; j++)
                            {
                                // A short block's data ends one column early, so its correction
                                // codewords start after the long blocks' extra data column and
                                // shift by nRest. Example: 3 blocks, 23 codewords, 4 correction
                                // codewords each gives nBlockSize1 7 and one short block. Block 0
                                // reads positions 0, 3, 6, then 11, 14, 17, 20.
                                if (j == (nBlockSize1 - nRSBlock)) m = nRest;
                                d1[i, j] = m_byAllCodeWord[j * nInterleaveBlocks + i + m];
                                b[j] = m_byAllCodeWord[j * nInterleaveBlocks + i + m];
                            }
                            RsDecode rs = new RsDecode((nRSBlock / 2));
                            int retval = rs.decode(b, nBlockSize1);
                            if (retval > 0)
                            {
                                nCorrected += retval;
                            }
                            else if (retval < 0)
                            {
                                n++;
                            }
                            for (j = 0; j < nBlockSize1; j++)
                            {
                                d1[i, j] = b[j];
                            }
                        }
                        else
                        {

                            int l = 0;
                            for (j = 0; j < nBlockSize2; j++)
                            {
                                // A long block reads in step with the short ones up to its extra
                                // data codeword, then shifts back by numBlock1. In the same
                                // example, block 1 reads 1, 4, 7, 9, 12, 15, 18, 21. Block 2 reads
                                // 2, 5, 8, 10, 13, 16, 19, 22, so each position 0 to 22 is used
                                // once.
                                if (j == (nBlockSize1 - nRSBlock)) l = numBlock1;
                                d2[i - numBlock1, j] = m_byAllCodeWord[j * nInterleaveBlocks + i - l];
                                b1[j] = m_byAllCodeWord[j * nInterleaveBlocks + i - l];
                            }
                            RsDecode rs = new RsDecode((nRSBlock / 2));
                            int retval = rs.decode(b1, nBlockSize2);
                            if (retval > 0)
                            {
                                nCorrected += retval;
                            }
                            else if (retval < 0)
                            {
                                n++;
                            }
                            for (j = 0; j < nBlockSize2; j++)
                            {
                                d2[i - numBlock1, j] = b1[j];
                            }
                        }
                    }
                    int cnt = 0;
                    for (i = 0; i < nInterleaveBlocks; i++)
                    {
                        if (i < numBlock1)
                        {
                            for (j = 0; j < (nBlockSize1 - nRSBlock); j++)
                            {
                                CodeWord[cnt++] = d1[i, j];
                            }
                        }
                        else
                        {
                            for (j = 0; j < (nBlockSize2 - nRSBlock); j++)
                            {
                                CodeWord[cnt++] = d2[i - numBlock1, j];
                            }
                        }
                    }
                    /* --------------------------- */
                }

            }

            for (i = 0; i < m_ncDataCodeWord; i++)
            {
                m_byDataCodeWord[i] = Convert.ToByte(CodeWord[i]);
            }
            return n == 0;
        }
    }
}
