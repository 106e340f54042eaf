/*
 * Reads and patches a CCS file as a flat byte image: a prefix of CONFIG_OFFSET bytes, then a
 * configuration block of CONFIG_SIZE bytes, then the code area. The constants are offsets inside
 * the configuration block, so they need CONFIG_OFFSET added to become file positions, which
 * WriteConfigByte and GetChipConfigword do. WriteRecordItem and WriteConfigItem instead seek to
 * the addresses they are given as absolute file offsets. Each static method opens its own
 * FileStream, seeks, reads or writes, and closes the stream after its try/catch. Failures inside
 * the try are logged through IDEGlobal.ErrorOutput instead of being thrown.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Xml;

namespace IDE
{
    /// <summary>
    /// Has no instance state: callers pass either a file path or a stream that they opened with
    /// Open and must release with Close.
    /// </summary>
    public class CcsFile
    {
        /// <summary>
        /// 磁盘扇区1大小 Sector Size
        /// </summary>
        public const int SECTOR_SIZE = 512;
        /// <summary>
        /// 磁盘扇区0 第一个扇区
        /// </summary>
        public const int SECTOR0 = 0;

        /// <summary>
        /// 磁盘扇区0内配置信息，偏移地址
        /// </summary>
        public const int CONFIG_OFFSET = 36;
        /// <summary>
        /// 磁盘扇区0内配置信息，长度
        /// </summary>
        public const int CONFIG_SIZE = 32768;

        /// <summary>
        /// 项目名称
        /// </summary>
        public const int CONFIG_PROJECT_NAME = 0;
        /// <summary>
        /// 芯片版本
        /// </summary>
        public const int CONFIG_CHIP_VER = 32;
        /// <summary>
        /// 滚动码地址0 0~7 优先计算该地址
        /// </summary>
        public const int CONFIG_ROLLING_ADDR0 = 33;
        /// <summary>
        /// 滚动码地址1 8~15 
        /// </summary>
        public const int CONFIG_ROLLING_ADDR1 = 34;
        /// <summary>
        /// 滚动码地址2 16~23 
        /// </summary>
        public const int CONFIG_ROLLING_ADDR2 = 35;
        /// <summary>
        /// 滚动码地址3 24~31
        /// </summary>
        public const int CONFIG_ROLLING_ADDR3 = 36;
        /// <summary>
        /// 滚动码地址4 32~39
        /// </summary>
        public const int CONFIG_ROLLING_ADDR4 = 37;
        /// <summary>
        /// 滚动码地址5 40~47
        /// </summary>
        public const int CONFIG_ROLLING_ADDR5 = 38;
        /// <summary>
        /// 滚动码地址6 48~55
        /// </summary>
        public const int CONFIG_ROLLING_ADDR6 = 39;
        /// <summary>
        /// 滚动码地址7 56~63
        /// </summary>
        public const int CONFIG_ROLLING_ADDR7 = 40;
        /// <summary>
        /// 滚动码起始值0 0~7
        /// </summary>
        public const int CONFIG_ROLLING_START_VAL0 = 41;
        /// <summary>
        /// 滚动码起始值1 8~15
        /// </summary>
        public const int CONFIG_ROLLING_START_VAL1 = 42;
        /// <summary>
        /// 滚动码起始值2 16~23
        /// </summary>
        public const int CONFIG_ROLLING_START_VAL2 = 43;
        /// <summary>
        /// 滚动码起始值3 24~31
        /// </summary>
        public const int CONFIG_ROLLING_START_VAL3 = 44;
        /// <summary>
        /// 滚动码起始值4 32~39
        /// </summary>
        public const int CONFIG_ROLLING_START_VAL4 = 45;
        /// <summary>
        /// 滚动码起始值5 40~47
        /// </summary>
        public const int CONFIG_ROLLING_START_VAL5 = 46;
        /// <summary>
        /// 滚动码起始值6 48~55
        /// </summary>
        public const int CONFIG_ROLLING_START_VAL6 = 47;
        /// <summary>
        /// 滚动码起始值7 56~63
        /// </summary>
        public const int CONFIG_ROLLING_START_VAL7 = 48;
        /// <summary>
        /// 滚动码结束值0 0~7
        /// </summary>
        public const int CONFIG_ROLLING_END_VAL0 = 49;
        /// <summary>
        /// 滚动码结束值1 8~15
        /// </summary>
        public const int CONFIG_ROLLING_END_VAL1 = 50;
        /// <summary>
        /// 滚动码结束值2 16~23
        /// </summary>
        public const int CONFIG_ROLLING_END_VAL2 = 51;
        /// <summary>
        /// 滚动码结束值3 24~31
        /// </summary>
        public const int CONFIG_ROLLING_END_VAL3 = 52;
        /// <summary>
        /// 滚动码结束值4 32~39
        /// </summary>
        public const int CONFIG_ROLLING_END_VAL4 = 53;
        /// <summary>
        /// 滚动码结束值5 40~47
        /// </summary>
        public const int CONFIG_ROLLING_END_VAL5 = 54;
        /// <summary>
        /// 滚动码结束值6 48~55
        /// </summary>
        public const int CONFIG_ROLLING_END_VAL6 = 55;
        /// <summary>
        /// 滚动码结束值7 56~63
        /// </summary>
        public const int CONFIG_ROLLING_END_VAL7 = 56;
        /// <summary>
        /// 滚动码步进
        /// </summary>
        public const int CONFIG_ROLLING_FSTEP = 57;
        /// <summary>
        /// 计算步程 +1/-1
        /// </summary>
        public const int CONFIG_ROLLING_FMODE = 58;
        /// <summary>
        /// 滚动码按地址滚动计算
        /// </summary>
        public const int CONFIG_ROLLING_FENABLE = 59;
        /// <summary>
        /// 滚动码地址数量，范围1~8
        /// </summary>
        public const int CONFIG_ROLLING_FADDRCOUNT = 60;
        /// <summary>
        /// 芯片配置字0 PB4 PB3 PB2 PB1 PB0
        /// </summary>
        public const int CONFIG_CONFIGWORD0_L = 64;
        /// <summary>
        /// High byte of config word 0. Each config word takes two adjacent offsets, low byte first,
        /// so word n for n 0..4 sits at 64+2n and 65+2n; word 3, for example, is 70 and 71. Through
        /// WriteConfigByte this byte lands at file offset 36+65 = 101.
        /// </summary>
        public const int CONFIG_CONFIGWORD0_H = 65;
        /// <summary>
        /// 芯片配置字1 PA1 PA0 PD6 PD4 PD2
        /// </summary>
        public const int CONFIG_CONFIGWORD1_L = 66;
        public const int CONFIG_CONFIGWORD1_H = 67;
        /// <summary>
        /// 芯片配置字2 PC3 PC2 PC1 PC0 PD7
        /// </summary>
        public const int CONFIG_CONFIGWORD2_L = 68;
        public const int CONFIG_CONFIGWORD2_H = 69;
        /// <summary>
        /// 芯片配置字3 PB5 PB6 PB7 PC4 PC7
        /// </summary>
        public const int CONFIG_CONFIGWORD3_L = 70;
        public const int CONFIG_CONFIGWORD3_H = 71;
        /// <summary>
        /// 芯片配置字4 PA2 PA4 PD3 PD5 PA5
        /// </summary>
        public const int CONFIG_CONFIGWORD4_L = 72;
        public const int CONFIG_CONFIGWORD4_H = 73;
        /// <summary>
        /// 芯片ID
        /// </summary>
        public const int CONFIG_CHIP_ID_L = 74;
        /// <summary>
        /// The chip ID pair is 74 and 75; GetChipConfigword's first read stops just before
        /// CONFIG_CHIP_ID_L, so the ID is not part of what it returns.
        /// </summary>
        public const int CONFIG_CHIP_ID_H = 75;
        /// <summary>
        /// 芯片OTP内测试信息 0:BIT4:电压1.8V ;BIT3:电压2.3V;  BIT2:电压3.0V; BIT1:电压5.5V; BIT0:有效性位
        /// </summary>
        public const int CONFIG_TEST_INFO0 = 76;
        /// <summary>
        /// 代码HEX区长度
        /// </summary>
        public const int CONFIG_CODE_LENGTH_L = 77;
        public const int CONFIG_CODE_LENGTH_H = 78;
        /// <summary>
        /// 芯片OTP内测试参数0~9
        /// </summary>
        public const int CONFIG_TEST_OPTION0 = 79;
        /// <summary>
        /// Options 1..9 follow option 0 at consecutive offsets, so option k for k 0..9 is at 79+k.
        /// </summary>
        public const int CONFIG_TEST_OPTION1 = 80;
        public const int CONFIG_TEST_OPTION2 = 81;
        public const int CONFIG_TEST_OPTION3 = 82;
        public const int CONFIG_TEST_OPTION4 = 83;
        public const int CONFIG_TEST_OPTION5 = 84;
        public const int CONFIG_TEST_OPTION6 = 85;
        public const int CONFIG_TEST_OPTION7 = 86;
        public const int CONFIG_TEST_OPTION8 = 87;
        public const int CONFIG_TEST_OPTION9 = 88;
        /// <summary>
        /// 节奏灯通道数量
        /// </summary>
        public const int CONFIG_LEARN_KEY_COUNT = 89;
        /// <summary>
        /// 节奏灯输出引脚0~23
        /// </summary>
        public const int CONFIG_BREAK_KEY0 = 90;
        /// <summary>
        /// The 24 entries 0..23 occupy 90..113 consecutively, with entry k at 90+k.
        /// </summary>
        public const int CONFIG_BREAK_KEY1 = 91;
        public const int CONFIG_BREAK_KEY2 = 92;
        public const int CONFIG_BREAK_KEY3 = 93;
        public const int CONFIG_BREAK_KEY4 = 94;
        public const int CONFIG_BREAK_KEY5 = 95;
        public const int CONFIG_BREAK_KEY6 = 96;
        public const int CONFIG_BREAK_KEY7 = 97;
        public const int CONFIG_BREAK_KEY8 = 98;
        public const int CONFIG_BREAK_KEY9 = 99;
        public const int CONFIG_BREAK_KEY10 = 100;
        public const int CONFIG_BREAK_KEY11 = 101;
        public const int CONFIG_BREAK_KEY12 = 102;
        public const int CONFIG_BREAK_KEY13 = 103;
        public const int CONFIG_BREAK_KEY14 = 104;
        public const int CONFIG_BREAK_KEY15 = 105;
        public const int CONFIG_BREAK_KEY16 = 106;
        public const int CONFIG_BREAK_KEY17 = 107;
        public const int CONFIG_BREAK_KEY18 = 108;
        public const int CONFIG_BREAK_KEY19 = 109;
        public const int CONFIG_BREAK_KEY20 = 110;
        public const int CONFIG_BREAK_KEY21 = 111;
        public const int CONFIG_BREAK_KEY22 = 112;
        public const int CONFIG_BREAK_KEY23 = 113;

        /// <summary>
        /// 芯片OTP内测试参数10~19
        /// </summary>
        public const int CONFIG_TEST_OPTION10 = 114;
        /// <summary>
        /// Options 10..19 sit at 114..123 and are not contiguous with options 0..9: option k for k
        /// from 10 is at 104+k, so option 15 is at 119.
        /// </summary>
        public const int CONFIG_TEST_OPTION11 = 115;
        public const int CONFIG_TEST_OPTION12 = 116;
        public const int CONFIG_TEST_OPTION13 = 117;
        public const int CONFIG_TEST_OPTION14 = 118;
        public const int CONFIG_TEST_OPTION15 = 119;
        public const int CONFIG_TEST_OPTION16 = 120;
        public const int CONFIG_TEST_OPTION17 = 121;
        public const int CONFIG_TEST_OPTION18 = 122;
        public const int CONFIG_TEST_OPTION19 = 123;

        /// <summary>
        /// 是否有烧录信息
        /// </summary>
        public const int CONFIG_HAS_TEST_INFO = 124;
        /// <summary>
        /// AD校正
        /// </summary>
        public const int CONFIG_AD_ADJ = 125;
        /// <summary>
        /// AD自检 0 不自检 1 高标准 3 低标准
        /// </summary>
        public const int CONFIG_AD_TEST = 126;
        /// <summary>
        /// 重写PT电阻，避开PB23引脚
        /// </summary>
        public const int CONFIG_HS2250PT_REWRITE = 127;
        /// <summary>
        /// HS2250PT HS22P4060四个引脚，不做PT检测温度采样电阻
        /// </summary>
        public const int CONFIG_HS2250PT_TEMP_L = 128;
        /// <summary>
        /// Low byte at 128, high byte here at 129, like the config word pairs.
        /// </summary>
        public const int CONFIG_HS2250PT_TEMP_H = 129;
        /// <summary>
        /// HS2250PT HS22P4060四个引脚，2号引脚库仑计电阻~~不做检测
        /// </summary>
        public const int CONFIG_HS2250PT_RF_L = 130;
        public const int CONFIG_HS2250PT_RF_H = 131;
        /// <summary>
        /// 测试IO置高检测使能 0x5A为批量烧录测试pin脚0:关闭 1:开启 2:只保存不开启
        /// </summary>
        public const int CONFIG_PIN_TEST_ENABLE = 132;
        /// <summary>
        /// 额外的防止oc门芯片返回的结果
        /// </summary>
        public const int CONFIG_HS23P4060_F = 133;
        /// <summary>
        /// 额外的防止oc门芯片返回的结果
        /// </summary>
        public const int CONFIG_HS2303PLF = 134;

        /// <summary>
        /// 芯片配置字5 AD配置 CVREF CHS CLDO 0X88 0x97 0X0A(主机验证：AD相关的配置不对)
        /// </summary>
        public const int CONFIG_CONFIGWORD5_L = 135;
        /// <summary>
        /// Words 5..19 run contiguously from here to 164, with word n's low byte at 125+2n (word 5
        /// at 135, word 19 at 163). This range is the second read of GetChipConfigword.
        /// </summary>
        public const int CONFIG_CONFIGWORD5_H = 136;

        /// <summary>
        /// 芯片配置字6 CT采样电压值(TRIM寄存器 0000:1.68V,0001:1.76V...1101:3.20V,1110/1111:TRIM值为0)
        /// </summary>
        public const int CONFIG_CONFIGWORD6_L = 137;
        public const int CONFIG_CONFIGWORD6_H = 138;
        /// <summary>
        /// 芯片配置字7 HSE比较器通道，TS通道，内部LDO电压
        /// </summary>
        public const int CONFIG_CONFIGWORD7_L = 139;
        public const int CONFIG_CONFIGWORD7_H = 140;
        /// <summary>
        /// 芯片配置字8 参考电压校准值
        /// </summary>
        public const int CONFIG_CONFIGWORD8_L = 141;
        public const int CONFIG_CONFIGWORD8_H = 142;
        /// <summary>
        /// 芯片配置字9
        /// </summary>
        public const int CONFIG_CONFIGWORD9_L = 143;
        public const int CONFIG_CONFIGWORD9_H = 144;
        /// <summary>
        /// 芯片配置字10
        /// </summary>
        public const int CONFIG_CONFIGWORD10_L = 145;
        public const int CONFIG_CONFIGWORD10_H = 146;
        /// <summary>
        /// 芯片配置字11
        /// </summary>
        public const int CONFIG_CONFIGWORD11_L = 147;
        public const int CONFIG_CONFIGWORD11_H = 148;
        /// <summary>
        /// 芯片配置字12
        /// </summary>
        public const int CONFIG_CONFIGWORD12_L = 149;
        public const int CONFIG_CONFIGWORD12_H = 150;
        /// <summary>
        /// 芯片配置字13
        /// </summary>
        public const int CONFIG_CONFIGWORD13_L = 151;
        public const int CONFIG_CONFIGWORD13_H = 152;
        /// <summary>
        /// 芯片配置字14
        /// </summary>
        public const int CONFIG_CONFIGWORD14_L = 153;
        public const int CONFIG_CONFIGWORD14_H = 154;
        /// <summary>
        /// 芯片配置字15
        /// </summary>
        public const int CONFIG_CONFIGWORD15_L = 155;
        public const int CONFIG_CONFIGWORD15_H = 156;
        /// <summary>
        /// 芯片配置字16
        /// </summary>
        public const int CONFIG_CONFIGWORD16_L = 157;
        public const int CONFIG_CONFIGWORD16_H = 158;
        /// <summary>
        /// 芯片配置字17
        /// </summary>
        public const int CONFIG_CONFIGWORD17_L = 159;
        public const int CONFIG_CONFIGWORD17_H = 160;
        /// <summary>
        /// 芯片配置字18
        /// </summary>
        public const int CONFIG_CONFIGWORD18_L = 161;
        public const int CONFIG_CONFIGWORD18_H = 162;
        /// <summary>
        /// 芯片配置字19
        /// </summary>
        public const int CONFIG_CONFIGWORD19_L = 163;
        /// <summary>
        /// Last byte that GetChipConfigword reads; its second read is 164+1-135 = 30 bytes long.
        /// </summary>
        public const int CONFIG_CONFIGWORD19_H = 164;

        //165 ~ 171为芯片测试信息：pin脚测试上下拉电流和历史记录，具体可以的见《global.h》
        /// <summary>
        /// 1024*16块代码HEX大小
        /// </summary>
        public const int CONFIG_CODE_LENGTH1_L = 172;
        /// <summary>
        /// Second code length pair at 172 and 173, placed after the 165..171 range noted above.
        /// </summary>
        public const int CONFIG_CODE_LENGTH1_H = 173;

        /// <summary>
        /// 滚动码地址8组共64地址
        /// </summary>
        public const int CONFIG_ROLLING_ADDR01 = 174;
        /// <summary>
        /// Named ADDRij with i 0..7 and group j 1..3, each at 174 + 8(j-1) + i; for example ADDR52
        /// is 174+8+5 = 187. The groups run without gaps up to 197.
        /// </summary>
        public const int CONFIG_ROLLING_ADDR11 = 175;
        public const int CONFIG_ROLLING_ADDR21 = 176;
        public const int CONFIG_ROLLING_ADDR31 = 177;
        public const int CONFIG_ROLLING_ADDR41 = 178;
        public const int CONFIG_ROLLING_ADDR51 = 179;
        public const int CONFIG_ROLLING_ADDR61 = 180;
        public const int CONFIG_ROLLING_ADDR71 = 181;
        public const int CONFIG_ROLLING_ADDR02 = 182;
        public const int CONFIG_ROLLING_ADDR12 = 183;
        public const int CONFIG_ROLLING_ADDR22 = 184;
        public const int CONFIG_ROLLING_ADDR32 = 185;
        public const int CONFIG_ROLLING_ADDR42 = 186;
        public const int CONFIG_ROLLING_ADDR52 = 187;
        public const int CONFIG_ROLLING_ADDR62 = 188;
        public const int CONFIG_ROLLING_ADDR72 = 189;
        public const int CONFIG_ROLLING_ADDR03 = 190;
        public const int CONFIG_ROLLING_ADDR13 = 191;
        public const int CONFIG_ROLLING_ADDR23 = 192;
        public const int CONFIG_ROLLING_ADDR33 = 193;
        public const int CONFIG_ROLLING_ADDR43 = 194;
        public const int CONFIG_ROLLING_ADDR53 = 195;
        public const int CONFIG_ROLLING_ADDR63 = 196;
        public const int CONFIG_ROLLING_ADDR73 = 197;

        /// <summary>
        /// 芯片频率 定值，IO配置CONFIGWORD中也有相应配置：输出配置CONFIGWORD13~16  输入配置 CONFIGWORD17 18  唤醒沿配置 CONFIGWORD19
        /// </summary>
        public const int CONFIG_FREQ = 198;
        /// <summary>
        /// 灌IDE自定义代码保护 0x4F
        /// </summary>
        public const int CONFIG_CCS_PROTECTED = 199;
        /// <summary>
        /// 是否校准IRC
        /// </summary>
        public const int CONFIG_CAL_IRC = 200;
        /// <summary>
        /// 是否开启即写即校
        /// </summary>
        public const int CONFIG_IMM_PROGRAM = 201;
        /// <summary>
        /// Complier版本
        /// </summary>
        public const int CONFIG_COMPILER_VER0 = 202;
        /// <summary>
        /// One byte per version part: compiler version at 202..205 and, below, IDE version at
        /// 206..209.
        /// </summary>
        public const int CONFIG_COMPILER_VER1 = 203;
        public const int CONFIG_COMPILER_VER2 = 204;
        public const int CONFIG_COMPILER_VER3 = 205;
        /// <summary>
        /// IDE 版本
        /// </summary>
        public const int CONFIG_IDE_VER0 = 206;
        public const int CONFIG_IDE_VER1 = 207;
        public const int CONFIG_IDE_VER2 = 208;
        public const int CONFIG_IDE_VER3 = 209;
        /// <summary>
        ///CCS燒錄文件創建時間
        /// </summary>
        public const int CONFIG_CCS_YEAR_L = 210;
        /// <summary>
        /// The year takes a two-byte pair at 210 and 211, while month and day are single bytes at
        /// 212 and 213.
        /// </summary>
        public const int CONFIG_CCS_YEAR_H = 211;
        public const int CONFIG_CCS_MONTH = 212;
        public const int CONFIG_CCS_DAY = 213;

        /// <summary>
        /// 燒錄器版本主次方子
        /// </summary>
        public const int CONFIG_HSWRITER_VER_MAJOR = 214;
        /// <summary>
        /// Three single-byte version parts at 214, 215 and 216.
        /// </summary>
        public const int CONFIG_HSWRITER_VER_MID = 215;
        public const int CONFIG_HSWRITER_VER_MINOR = 216;

        /// <summary>
        /// 是否产生src库文件
        /// </summary>
        public const int CONFIG_GEN_SRC = 217;
        /// <summary>
        /// src库的版本
        /// </summary>
        public const int CONFIG_SRC_VER0 = 218;
        /// <summary>
        /// Four single-byte version parts at 218..221.
        /// </summary>
        public const int CONFIG_SRC_VER1 = 219;
        public const int CONFIG_SRC_VER2 = 220;
        public const int CONFIG_SRC_VER3 = 221;
        /// <summary>
        /// 占位，为将来扩展所有单片机使用CCS文件提供一个声明
        /// </summary>
        public const int CONFIG_CODETYPE0 = 222;
        /// <summary>
        /// Two bytes, 222 and 223.
        /// </summary>
        public const int CONFIG_CODETYPE1 = 223;
        /// <summary>
        /// Build Time
        /// </summary>
        public const int CONFIG_CREATE_YEAR = 224;
        /// <summary>
        /// Unlike CONFIG_CCS_YEAR, this year is a single byte; month, day, hour, minute and seconds
        /// follow one byte each at 225..229.
        /// </summary>
        public const int CONFIG_CREATE_MONTH = 225;
        public const int CONFIG_CREATE_DAY = 226;
        public const int CONFIG_CREATE_HOUR = 227;
        public const int CONFIG_CREATE_MINUTE = 228;
        public const int CONFIG_CREATE_SECONDS = 229;


        /// <summary>
        /// 打开文件流
        /// </summary>
        public static FileStream Open(string ccsFilePath)
        {
            // FileMode.Open throws when the file does not exist; this constructor opens the file
            // for reading and writing. The caller owns the stream and must pass it to Close.
            return new FileStream(ccsFilePath, FileMode.Open);
        }

        /// <summary>
        /// 写入字节，绝对地址
        /// </summary>
        public static void WriteByte(FileStream fs, int offset, byte value)
        {
            // The offset counts from the start of the file, so config constants passed here are
            // not shifted by CONFIG_OFFSET. Seeking past the end and then writing extends the
            // file.
            fs.Seek(offset, SeekOrigin.Begin);
            fs.WriteByte(value);
        }
        /// <summary>
        /// 写入配置，配置磁盘偏移
        /// </summary>
        public static void WriteConfigByte(FileStream fs, int offset, byte value)
        {
            // Shifts a config constant by CONFIG_OFFSET, so CONFIG_CHIP_VER (32) is written at
            // file offset 68.
            fs.Seek(CONFIG_OFFSET + offset, SeekOrigin.Begin);
            fs.WriteByte(value);
        }

        /// <summary>
        /// 关闭文件
        /// </summary>
        public static void Close(FileStream fs)
        {
            fs.Close();
        }

        /// <summary>
        /// 写入配置项 addr -> value
        /// </summary>
        /// <param name="rdMap"></param>
        public static void WriteRecordItem(string ccsFilePath, Dictionary<string, IDE.Src.CcsRecordItem> rdMap)
        {
            // A null argument or a missing file is only logged, and the method returns without
            // touching anything.
            if (ccsFilePath == null || rdMap == null || !File.Exists(ccsFilePath))
            {
                IDEGlobal.ErrorOutput("Record Item write failed");
                return;
            }
            FileStream fs = CcsFile.Open(ccsFilePath);

            try
            {
                // The dictionary keys are not used: each item's Addr is an absolute file offset
                // written through WriteByte, not WriteConfigByte, and its Value is cast to a byte.
                foreach (KeyValuePair<string, IDE.Src.CcsRecordItem> kv in rdMap)
                {
                    CcsFile.WriteByte(fs, (int)kv.Value.Addr, (byte)kv.Value.Value);
                }
            }
            catch (Exception e)
            {
                // An exception stops the loop, so items written before it stay in the file and the
                // remaining ones are skipped.
                IDEGlobal.ErrorOutput(e.Message + e.StackTrace);
                IDEGlobal.ErrorOutput("Record Item write failed:" + e.Message);
            }
            // Sits after the catch, so the stream is closed both on success and after a logged
            // failure.
            CcsFile.Close(fs);

        }

        /// <summary>
        /// Returns the code area both as raw bytes and as 16-bit words, one word per two bytes. A
        /// null path gives two empty arrays.
        /// </summary>
        public static Tuple<byte[], uint[]> GetCode(string ccsFilePath, int codeLen)
        {
            if (ccsFilePath == null)
            {
                IDEGlobal.ErrorOutput("Record Item write failed");
                return new Tuple<byte[], uint[]>(new byte[0], new uint[0]);
            }

            // codeLen counts 16-bit words, so a codeLen of 1024 reads 2048 bytes.
            int ccsLen = codeLen * 2;
            byte[] byteBuffer = new byte[ccsLen];

            // Holds the prefix before the configuration block (the first CONFIG_OFFSET = 36
            // bytes), not the configuration itself.
            byte[] configBuffer = new byte[CcsFile.CONFIG_OFFSET];
            uint[] codes = new uint[codeLen];

            FileStream fs = CcsFile.Open(ccsFilePath);

            try
            {
                fs.Read(configBuffer, 0, CcsFile.CONFIG_OFFSET);
                // The code area follows the CONFIG_SIZE bytes of the configuration block. If
                // the file ends early, Read fills fewer bytes and the rest of byteBuffer stays
                // zero.
                fs.Seek(CcsFile.CONFIG_SIZE + CcsFile.CONFIG_OFFSET, SeekOrigin.Begin);
                fs.Read(byteBuffer, 0, ccsLen);

                // Indexes the 36-byte prefix, not the configuration block, so this checks the byte
                // at file offset 35 to choose between the decoding path and the plain path.
                if (configBuffer[(int)CcsFile.CONFIG_ROLLING_ADDR2] == 0x04)//code协议解码
                {
                    // Decoding runs in two steps of a fixed order: ByteXOR works on the raw byte
                    // buffer before any words are assembled, and DecodeCodeWithout0 then works on
                    // the word array.
                    CodeProtector cp = new CodeProtector();
                    cp.ByteXOR(byteBuffer);
                    for (int i = 0; i < codeLen; i++)
                    {
                        // Little-endian assembly, with the shift binding tighter than |: the bytes
                        // 0x34 and 0x12 give 0x1234.
                        codes[i] = (uint)(byteBuffer[2 * i] | byteBuffer[2 * i + 1] << 8);
                    }
                    cp.DecodeCodeWithout0(codes);
                    for (int i = 0; i < codeLen; i++)
                    {
                        // Writes the decoded words back as low and high bytes so that both
                        // returned arrays describe the same data.
                        byteBuffer[2 * i] = (byte)((codes[i] >> 0) & 0xFF);
                        byteBuffer[2 * i + 1] = (byte)((codes[i] >> 8) & 0xFF);
                    }
                }
                else
                {
                    for (int i = 0; i < codeLen; i++)
                    {
                        // The plain path assembles words in the same little-endian way with no
                        // transformation.
                        codes[i] = (uint)(byteBuffer[2 * i] | byteBuffer[2 * i + 1] << 8);
                    }
                }
            }
            catch (Exception e)
            {
                // After a logged failure the arrays are still returned, holding whatever had been
                // filled, with zeros elsewhere.
                IDEGlobal.ErrorOutput(e.Message + e.StackTrace);
                IDEGlobal.ErrorOutput("Record Item write failed:" + e.Message);
            }

            CcsFile.Close(fs);
            return new Tuple<byte[], uint[]>(byteBuffer, codes);
        }


        /// <summary>
        /// Get ChipConfigword item
        /// </summary>
        /// <param name="ccsFilePath"></param>
        /// <returns></returns>
        public static byte[] GetChipConfigword(string ccsFilePath)
        {
            // A null path is logged and gives an empty array; otherwise the result is 64 bytes
            // long.
            if (ccsFilePath == null)
            {
                IDEGlobal.ErrorOutput("Record Item write failed");
                return new byte[0];
            }
            // Uses CONFIG_CONFIGWORD0_L (64) as a length. Only indexes 0..39 are filled below, and
            // the rest stay zero.
            byte[] buffer = new byte[CcsFile.CONFIG_CONFIGWORD0_L];
            FileStream fs = CcsFile.Open(ccsFilePath);

            try
            {
                // buf0 is 74-64 = 10 bytes, covering words 0..4; buf is 30 bytes, covering words
                // 5..19.
                byte[] buf0 = new byte[CcsFile.CONFIG_CHIP_ID_L - CcsFile.CONFIG_CONFIGWORD0_L];
                byte[] buf = new byte[CcsFile.CONFIG_CONFIGWORD19_H + 1 - CcsFile.CONFIG_CONFIGWORD5_L];
                // Config offset 64 maps to file offset 36+64 = 100; the second seek goes to 36+135
                // = 171.
                fs.Seek(CcsFile.CONFIG_OFFSET + CcsFile.CONFIG_CONFIGWORD0_L, SeekOrigin.Begin);
                fs.Read(buf0, 0, buf0.Length);
                fs.Seek(CcsFile.CONFIG_OFFSET + CcsFile.CONFIG_CONFIGWORD5_L, SeekOrigin.Begin);
                fs.Read(buf, 0, buf.Length);
                for (int i = 0; i < buf0.Length; i++)
                {
                        buffer[i] = buf0[i];
                }
                for (int i = 0; i < buf.Length; i++)
                {
                    // Placing buf at index 10 puts word 5 directly after word 4, so output indexes
                    // 2n and 2n+1 hold word n for all 20 words. For example, word 7's low byte, at
                    // config offset 139, is buf[4] and lands at output index 14.
                    buffer[i + 10] = buf[i];
                }

            }
            catch (Exception e)
            {
                IDEGlobal.ErrorOutput(e.Message + e.StackTrace);
                IDEGlobal.ErrorOutput("Record Item write failed:" + e.Message);
            }

            CcsFile.Close(fs);
            return buffer;

        }

        /// <summary>
        /// 写入配置项 addr -> value
        /// </summary>
        /// <param name="chipName"></param>
        /// <param name="ccsFilePath"></param>
        public static void WriteConfigItem(string chipName, string ccsFilePath)
        {
            // The chip description file is expected at configuration\chips\<chipName>.chip under
            // the application's startup folder.
            string chipFilePath = Application.StartupPath + string.Format("\\configuration\\chips\\{0}.chip", chipName);

            XmlDocument xmlDoc = new XmlDocument();
            // With no resolver, external resources such as a referenced DTD are not fetched during
            // Load.
            xmlDoc.XmlResolver = null;
            // Runs outside the try, so a missing or malformed chip file throws to the caller
            // before the CCS file is opened.
            xmlDoc.Load(chipFilePath);
            XmlNodeList xmlNodeList = xmlDoc.SelectNodes("/chip/ccs-config/config-item");


            FileStream fs = CcsFile.Open(ccsFilePath);
            try
            {
                for (int p = 0; p < xmlNodeList.Count; p++)
                {
                    // An element without an addr or bit attribute throws here; the catch below
                    // logs it, and no later items are applied.
                    string addr = xmlNodeList[p].Attributes["addr"].Value.Trim().ToLower();
                    string bit = xmlNodeList[p].Attributes["bit"].Value.Trim().ToLower();
                    string value = xmlNodeList[p].InnerText.Trim().ToLower();
                    uint configAddr = 0x0;
                    // Parses the address as a decimal number, so text such as 0x40 fails and the
                    // item is skipped without a log. The address is an absolute file offset, not
                    // shifted by CONFIG_OFFSET.
                    if (uint.TryParse(addr, out configAddr))
                    {
                        // bit="no" replaces the whole byte; any other bit text is treated as a bit
                        // position within the existing byte.
                        if (bit == "no")
                        {
                            byte b = 0;
                            // When parsing fails, for example on text above 255, TryParse leaves b
                            // at 0, so a 0 byte is written.
                            byte.TryParse(value, out b);
                            fs.Seek(configAddr, SeekOrigin.Begin);
                            fs.WriteByte(b);
                        }
                        else
                        {
                            byte data = 0;
                            byte bitpos = 0;
                            byte.TryParse(value, out data);
                            byte.TryParse(bit, out bitpos);
                            fs.Seek(configAddr, SeekOrigin.Begin);
                            // ReadByte returns -1 at end of file, which the cast turns into 0xFF.
                            byte t = (byte)fs.ReadByte();
                            int temp = 1;
                            // Builds the mask 1 << bitpos; bit "3" gives 8.
                            for (int i = 0; i < bitpos; i++)
                            {
                                temp <<= 1;
                            }
                            // Clears the target bit, then ORs in the value as given, without
                            // shifting it. For bit 3, a value of 8 sets the bit and 0 leaves it
                            // cleared, while a value of 1 would set bit 0 instead.
                            t &= (byte)~temp;
                            t |= (byte)data;
                            // Seeks back because ReadByte moved the position one byte past
                            // configAddr.
                            fs.Seek(configAddr, SeekOrigin.Begin);
                            fs.WriteByte(t);
                        }
                    }

                }
            }
            catch (Exception e)
            {
                IDEGlobal.ErrorOutput(e.Message + e.StackTrace);
                IDEGlobal.ErrorOutput("CCS Config Item write failed:" + e.Message);
            }
            // Runs after the catch, so the stream is closed whether all items were written or the
            // loop stopped early.
            CcsFile.Close(fs);
        }

    }
}
