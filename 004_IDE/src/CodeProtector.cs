namespace IDE
{
    /// <summary>
    /// 代码加/解密
    /// </summary>
    public class CodeProtector
    {
        public CodeProtector()
        {
        }

        /// <summary>
        /// Entry i uses key i mod 8192. Words equal to 0 or to their key are skipped, and XOR turns
        /// only the key into 0 and only 0 into the key, so DecodeCodeWithout0 restores the input.
        /// </summary>
        public void EncodeCodeWithout0(uint[] codes)
        {
            int nCodeLen = codes.Length;
            uint code = 0;

            for (int i = 0; i < nCodeLen; i++)
            {
                code = (uint)recryptCode_V2[i % 8192];
                if (codes[i] == 0 || codes[i] == code)
                {
                    continue;
                }
                else
                {
                    codes[i] = codes[i] ^ code;
                }
            }
        }

        public void DecodeCodeWithout0(uint[] codes)
        {
            int nCodeLen = codes.Length;
            uint code = 0;

            for (int i = 0; i < nCodeLen; i++)
            {
                code = (uint)recryptCode_V2[i % 8192];
                if (codes[i] == 0 || codes[i] == code)
                {
                    continue;
                }
                else
                {
                    codes[i] = codes[i] ^ code;
                }
            }
        }

        /// <summary>
        /// The key is a counter mod 255 that advances only when a byte changes; for example,
        /// {5,0,5} becomes {5,0,4}.
        /// </summary>
        public void ByteXOR(byte[] btDats)
        {
            int nCodeLen = btDats.Length;
            int i1 = 0;
            byte btCode = 0;

            for (int i = 0; i < nCodeLen; i++)
            {
                btCode = (byte)(btDats[i] ^ (byte)((byte)(i1 % 255)));
                if (btDats[i] == 0)
                {
                    continue;
                }
                if (btCode == 0)
                {
                    continue;
                }
                else
                {
                    btDats[i] = btCode;
                    i1++;
                }
            }
        }

        public static int[] recryptCode_old = new int[8192];

        /// <summary>
        /// Both uint methods read this table, so it must match between encoding and decoding.
        /// </summary>
        public static int[] recryptCode_V2 = new int[8192];
    }
}
