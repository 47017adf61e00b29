/*
 * Serves 31 lazily built strings, each cut from one shared byte table. The static constructor runs
 * once before any member is used and rewrites every byte of the table in place. After that, each
 * StringN method checks its slot in the cache array; when the slot is empty, it asks Decode to
 * read a fixed slice of the table as UTF-8, store it in that slot and return it. Later calls
 * return the cached string without reading the table again, so a change to the table after a slot
 * is filled never reaches that slot.
 */
using System.Text;
using System.Management;
namespace RenvoNor
{
    using System.Text;
    using System.Resources;                         
    
    /// <summary>
    /// Auto layout and the charset setting only affect how the runtime lays out and marshals
    /// instances; every member here is static, so neither changes how the strings are produced.
    /// </summary>
    [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto, CharSet=System.Runtime.InteropServices.CharSet.Auto)]
    internal class StringTable
    {
        /// <summary>
        /// Byte table shared by all slices; after the static constructor it holds transformed
        /// bytes. The offsets and lengths in the StringN methods are positions in this array, so
        /// inserting or removing a byte shifts every later slice.
        /// </summary>
        internal static byte[] g;
        /// <summary>
        /// Cache indexed by string number, where a null slot means not yet decoded; its 31 slots
        /// match String0 through String30, and a number past 30 would throw
        /// IndexOutOfRangeException in Decode.
        /// </summary>
        internal static string[] h;
        
        static StringTable() {
            // Slots start null, which is the condition every StringN method tests.
            h = new string[31];
            // The raw table holds 260 bytes, and the slices used by String1 through String30 cover
            // it end to end with no gap or overlap.
            g = new byte[] {
                    249,
                    206,
                    196,
                    204,
                    205,
                    219,
                    140,
                    135,
                    130,
                    197,
                    210,
                    206,
                    203,
                    135,
                    243,
                    204,
                    212,
                    136,
                    138,
                    230,
                    252,
                    222,
                    207,
                    216,
                    240,
                    220,
                    209,
                    195,
                    210,
                    228,
                    209,
                    199,
                    227,
                    234,
                    228,
                    199,
                    251,
                    226,
                    238,
                    232,
                    240,
                    208,
                    229,
                    237,
                    227,
                    228,
                    240,
                    165,
                    176,
                    187,
                    254,
                    235,
                    241,
                    242,
                    188,
                    202,
                    251,
                    253,
                    163,
                    163,
                    201,
                    213,
                    253,
                    250,
                    153,
                    184,
                    141,
                    133,
                    139,
                    140,
                    152,
                    205,
                    200,
                    195,
                    134,
                    147,
                    137,
                    138,
                    196,
                    178,
                    147,
                    149,
                    203,
                    203,
                    161,
                    175,
                    142,
                    146,
                    145,
                    150,
                    131,
                    130,
                    153,
                    133,
                    164,
                    135,
                    165,
                    168,
                    173,
                    186,
                    189,
                    160,
                    190,
                    132,
                    166,
                    172,
                    176,
                    164,
                    168,
                    164,
                    178,
                    154,
                    173,
                    180,
                    170,
                    181,
                    186,
                    235,
                    238,
                    237,
                    252,
                    183,
                    188,
                    189,
                    149,
                    135,
                    144,
                    147,
                    105,
                    68,
                    70,
                    95,
                    75,
                    93,
                    88,
                    72,
                    80,
                    109,
                    65,
                    85,
                    79,
                    81,
                    65,
                    11,
                    94,
                    87,
                    84,
                    23,
                    84,
                    79,
                    91,
                    19,
                    88,
                    67,
                    85,
                    86,
                    24,
                    71,
                    90,
                    82,
                    36,
                    105,
                    101,
                    121,
                    118,
                    57,
                    56,
                    117,
                    58,
                    53,
                    92,
                    94,
                    98,
                    104,
                    103,
                    112,
                    119,
                    126,
                    118,
                    109,
                    127,
                    118,
                    50,
                    112,
                    125,
                    119,
                    117,
                    125,
                    109,
                    53,
                    120,
                    124,
                    4,
                    14,
                    27,
                    75,
                    84,
                    18,
                    23,
                    79,
                    13,
                    1,
                    10,
                    4,
                    5,
                    19,
                    23,
                    71,
                    64,
                    15,
                    25,
                    27,
                    18,
                    26,
                    15,
                    83,
                    26,
                    7,
                    29,
                    29,
                    88,
                    29,
                    7,
                    26,
                    36,
                    101,
                    56,
                    45,
                    40,
                    97,
                    62,
                    57,
                    36,
                    109,
                    35,
                    50,
                    48,
                    105,
                    62,
                    44,
                    42,
                    117,
                    32,
                    53,
                    45,
                    39,
                    114,
                    45,
                    34,
                    39,
                    40,
                    127,
                    34,
                    47,
                    32,
                    123,
                    206,
                    196,
                    203,
                    209};
            // Runs once, inside the static constructor, so the transform is finished before any
            // StringN call can read the table.
            for (int i = 0; (i < g.Length); i = (i + 1)) {
                // Each byte is XORed with its own index and then with 170, and the cast keeps only
                // the low eight bits; from index 256 on, the index wraps, so at i = 256 only the
                // 170 changes the byte, and at i = 257 the byte is flipped by 1 just as at index
                // 1. XOR undoes itself, so a second pass would restore the raw table.
                g[i] = ((byte)((g[i] ^ i) ^ 170));
            }
        }
        /// <summary>
        /// Every accessor follows one pattern: while its slot is null, it calls Decode with its
        /// slot number, a start offset and a byte count, and otherwise it returns the cached
        /// string. This one passes a count of 0, so no table bytes are read.
        /// </summary>
        public static string String0() {
            if ((h[0] == null)) {
                h[0] = Decode(0, 0, 0);
            }
            return h[0];
        }
        /// <summary>
        /// Bytes 0 to 28 (offset 0, count 29); String2 starts at 29 = 0 + 29, and each later
        /// accessor likewise starts where the previous slice ends.
        /// </summary>
        public static string String1() {
            if ((h[1] == null)) {
                h[1] = Decode(1, 0, 29);
            }
            return h[1];
        }
        /// <summary>
        /// Offset 29 plus count 12 gives 41, which is where String3 begins.
        /// </summary>
        public static string String2() {
            if ((h[2] == null)) {
                h[2] = Decode(2, 29, 12);
            }
            return h[2];
        }
        public static string String3() {
            if ((h[3] == null)) {
                h[3] = Decode(3, 41, 24);
            }
            return h[3];
        }
        /// <summary>
        /// Offset 65 is the sum 41 + 24 of the previous slice's start and length.
        /// </summary>
        public static string String4() {
            if ((h[4] == null)) {
                h[4] = Decode(4, 65, 29);
            }
            return h[4];
        }
        public static string String5() {
            if ((h[5] == null)) {
                h[5] = Decode(5, 94, 11);
            }
            return h[5];
        }
        public static string String6() {
            if ((h[6] == null)) {
                h[6] = Decode(6, 105, 19);
            }
            return h[6];
        }
        public static string String7() {
            if ((h[7] == null)) {
                h[7] = Decode(7, 124, 23);
            }
            return h[7];
        }
        /// <summary>
        /// Offset 147 follows 124 + 23 from String7; the slices from here on are mostly short,
        /// between 1 and 16 bytes.
        /// </summary>
        public static string String8() {
            if ((h[8] == null)) {
                h[8] = Decode(8, 147, 4);
            }
            return h[8];
        }
        public static string String9() {
            if ((h[9] == null)) {
                h[9] = Decode(9, 151, 5);
            }
            return h[9];
        }
        public static string String10() {
            if ((h[10] == null)) {
                h[10] = Decode(10, 156, 4);
            }
            return h[10];
        }
        public static string String11() {
            if ((h[11] == null)) {
                h[11] = Decode(11, 160, 4);
            }
            return h[11];
        }
        public static string String12() {
            if ((h[12] == null)) {
                h[12] = Decode(12, 164, 3);
            }
            return h[12];
        }
        public static string String13() {
            if ((h[13] == null)) {
                h[13] = Decode(13, 167, 3);
            }
            return h[13];
        }
        /// <summary>
        /// String14 and String15 each read a single byte, at 170 and 171; a lone byte of 0x80 or
        /// above is not a complete UTF-8 sequence and comes back as the replacement character.
        /// </summary>
        public static string String14() {
            if ((h[14] == null)) {
                h[14] = Decode(14, 170, 1);
            }
            return h[14];
        }
        public static string String15() {
            if ((h[15] == null)) {
                h[15] = Decode(15, 171, 1);
            }
            return h[15];
        }
        /// <summary>
        /// Slice boundaries count bytes, not characters, so a multi-byte UTF-8 character split
        /// across two slices would decode as replacement characters in both.
        /// </summary>
        public static string String16() {
            if ((h[16] == null)) {
                h[16] = Decode(16, 172, 16);
            }
            return h[16];
        }
        public static string String17() {
            if ((h[17] == null)) {
                h[17] = Decode(17, 188, 9);
            }
            return h[17];
        }
        public static string String18() {
            if ((h[18] == null)) {
                h[18] = Decode(18, 197, 1);
            }
            return h[18];
        }
        public static string String19() {
            if ((h[19] == null)) {
                h[19] = Decode(19, 198, 11);
            }
            return h[19];
        }
        public static string String20() {
            if ((h[20] == null)) {
                h[20] = Decode(20, 209, 6);
            }
            return h[20];
        }
        public static string String21() {
            if ((h[21] == null)) {
                h[21] = Decode(21, 215, 5);
            }
            return h[21];
        }
        public static string String22() {
            if ((h[22] == null)) {
                h[22] = Decode(22, 220, 5);
            }
            return h[22];
        }
        public static string String23() {
            if ((h[23] == null)) {
                h[23] = Decode(23, 225, 4);
            }
            return h[23];
        }
        public static string String24() {
            if ((h[24] == null)) {
                h[24] = Decode(24, 229, 4);
            }
            return h[24];
        }
        public static string String25() {
            if ((h[25] == null)) {
                h[25] = Decode(25, 233, 4);
            }
            return h[25];
        }
        public static string String26() {
            if ((h[26] == null)) {
                h[26] = Decode(26, 237, 4);
            }
            return h[26];
        }
        public static string String27() {
            if ((h[27] == null)) {
                h[27] = Decode(27, 241, 5);
            }
            return h[27];
        }
        public static string String28() {
            if ((h[28] == null)) {
                h[28] = Decode(28, 246, 5);
            }
            return h[28];
        }
        public static string String29() {
            if ((h[29] == null)) {
                h[29] = Decode(29, 251, 4);
            }
            return h[29];
        }
        /// <summary>
        /// The last slice is offset 255 with count 5, ending at index 259, the table's final byte;
        /// any larger offset or count would make GetString throw ArgumentOutOfRangeException.
        /// </summary>
        public static string String30() {
            if ((h[30] == null)) {
                h[30] = Decode(30, 255, 5);
            }
            return h[30];
        }
        /// <summary>
        /// Decodes k bytes starting at offset j and stores the result in slot i itself, so the
        /// caller's own assignment writes the same string a second time. With no lock, two threads
        /// making the first call for one slot at once may both decode; each gets an equal string,
        /// and the last write stays.
        /// </summary>
        private static string Decode(int i, int j, int k) {
            // Encoding.UTF8 substitutes U+FFFD for invalid byte sequences instead of throwing, so
            // bad bytes appear in the string rather than as an exception.
            string s = System.Text.Encoding.UTF8.GetString(g, j, k);
            h[i] = s;
            return s;
        }
    }
}
