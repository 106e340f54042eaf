/*
 * Describes one target chip: its memory sizes, config words, and compiler and debugger choices. It
 * turns that description into the compiler and debugger objects and the USB commands used to
 * build, download and debug a program. Compiler and debugger lookups pick an entry from
 * CompilerInfoList or DebugerInfoList by mode, by device type and version, or by device,
 * preferring a match, then a "default" entry, then the first. Choosing a debugger sets
 * CurDebugerInfo, CurRamInfo and CurSfrInfo, which the RAM read commands, the config download and
 * the disassembly then depend on. Config words are built from bit fields in ConfigItemList plus
 * per-word And/Or values, and side records move between the project, CcsRecordMap and the compiled
 * CCS file through the project and compile hooks. OnDebugStart has to follow a GetDebuger call,
 * because it loads the project's machine codes into the debugger actuator and sizes the RAM
 * buffers.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using System.Xml;
using System.Windows.Forms;
using DebugService;
namespace IDE.Src
{
    /// <summary>
    /// Lookups, command builders and project, compile and debug hooks are virtual, so a
    /// chip-specific subclass can replace them. The bodies below are the base behaviour.
    /// </summary>
    public class Chip
    {
        /// <summary>
        /// OnDebugStart passes this to MakeMachCodes, which throws when it is null.
        /// GetDisassemblyCodeSn reads its ProjectPath to locate the listing file.
        /// </summary>
        public Project CurProject { get; set; }
        public string Name { get; set; }
        /// <summary>
        /// Number of program words. It bounds the machine-code download (two bytes per word), the
        /// ReadCode dump, the disassembly listing and the CCS read in MakeMachCodes, and it becomes
        /// the actuator's MaxRomSize.
        /// </summary>
        public int UserRomSize { get; set; }

        public uint ResetAddr { get; set; }
        /// <summary>
        /// CallInsts is handed to the debugger actuator in InitDebuger.
        /// </summary>
        public List<InstItem> CallInsts { get; set; }
        public List<InstItem> ReturnInsts { get; set; }
        public int StackLevel { get; set; }
        public string Description { get; set; }
        public int MaxBreakPoint { get; set; }
        public string AsmHighLightName { get; set; }
        public string CHighLightName { get; set; }
        public int RamStartAddr { get; set; }
        public int RamSize { get; set; }
        //OTP 大小
        public int OtpBodySize { get; set; }

        public int ChipID { get; set; }
        //BIN芯片需要
        public int DebugChipID { get; set; }
        //应用那边取的版本号需要
        public int ChipVer { get; set; }
        public int CCSFileVer { get; set; }
        public bool CCSFileProtect { get; set; }
        public string AsmInc { get; set; }
        public string CLangInc { get; set; }
        /// <summary>
        /// One word per ROM address, loaded from the project's CCS file by MakeMachCodes.
        /// GetDownloadDataCmdList and GetDisassemblyCode153 read its first UserRomSize entries, so
        /// it must be at least that long.
        /// </summary>
        public uint[] MachCodes { get; set; }


        /// <summary>
        /// Rebuilt by MakeMachCodes every time machine codes are loaded.
        /// </summary>
        public List<UsbDataCommand> DownloadDataCmdList { get; set; }
        public AbstractDebuger Debuger { get; set; }

        /// <summary>
        /// Sent as byte 0 of the config download command. It defaults to 5 and is independent of
        /// how many values are passed to GetDownloadConfigWordCommand.
        /// </summary>
        public int ConfigCountInChip { get; set; }
        public List<CompilerInfo> CompilerInfoList { get; set; }
        public List<DebugerInfo> DebugerInfoList { get; set; }

        //Config 需要保存的设置
        public List<ConfigWord> ConfigWordList
        {
            get { return _configWordList; }
        }
        public List<ConfigWordItem> ConfigItemList
        {
            get { return _configItemList; }
        }

        /// <summary>
        /// Only getters are exposed, but both lists stay mutable. GetDownloadConfigWordCommand
        /// appends placeholder words to the word list, and GetConfigWordValues and
        /// SetConfigWordValues read and update the items.
        /// </summary>
        private List<ConfigWord> _configWordList = new List<ConfigWord>();
        private List<ConfigWordItem> _configItemList = new List<ConfigWordItem>();

        //当前模式的调试信息项
        public DebugerInfo CurDebugerInfo { get; set; }
        //当前模式的编译信息项
        public CompilerItemInfo CurCompilerItemInfo { get; set; }
        //当前模式的RAM信息
        public RamInfo CurRamInfo { get; private set; }
        //当前模式的SFR信息
        public SfrInfo CurSfrInfo { get; private set; }

        //EEPROM信息
        public EEPROMInfo EEPROM { get; set; }

        //当前模式的SFR信息
        public List<SfrInfo> SfrInfoList;
        //当前模式的RAM信息
        public List<RamInfo> RamInfoList;

        /// <summary>
        /// Has twenty entries, the same size as the array GetConfigWordValues returns, so
        /// CreateChip can copy the reset values index by index.
        /// </summary>
        public uint[] DefautlConfigWord { get; set; }

        //当前RAM值
        public uint[] RamValue { get; set; }
        //以前的RAM值
        public uint[] OldRamValue { get; set; }
        //RAM的地址
        public uint[] RamValueAddrMap { get; set; }
        //RAM的MASK值
        public uint[] RamValueMask { get; protected set; }

        /// <summary>
        /// Records written into the CCS file after a successful CCS compile (OnCompileFinished).
        /// GetConfigWordValues fills it from selected config values, and OnProjectOpened fills it
        /// from saved project records.
        /// </summary>
        public Dictionary<string, CcsRecordItem> CcsRecordMap { get; set; }
        /// <summary>
        /// Values that round-trip with the project. OnProjectOpened loads them, GetConfigWordValues
        /// updates them from items saved to "project", SetConfigWordValues reads them back into
        /// those items, and OnProjectWillSave copies them to the project.
        /// </summary>
        public Dictionary<string, ProjectRecordItem> ProjectRecordMap { get; set; }
        /// <summary>
        /// Creates every list and map empty, so lookups and loops can run before a chip definition
        /// fills them. RamSize 255 and five config words are defaults that the public setters can
        /// overwrite.
        /// </summary>
        public Chip()
        {
            Name = "";
            CCSFileProtect = true;
            RamSize = 255;
            SfrInfoList = new List<SfrInfo>();
            RamInfoList = new List<RamInfo>();
            ConfigCountInChip = 5;
            CallInsts = new List<InstItem>();
            ReturnInsts = new List<InstItem>();
            CompilerInfoList = new List<CompilerInfo>();
            DebugerInfoList = new List<DebugerInfo>();

            DefautlConfigWord = new uint[20];
            CcsRecordMap = new Dictionary<string, CcsRecordItem>();
            ProjectRecordMap = new Dictionary<string, ProjectRecordItem>();
        }
        /// <summary>
        /// Chains to the parameterless constructor first, so all collections exist before the name
        /// is set.
        /// </summary>
        public Chip(string name)
            :this()
        {
            Name = name;
            CCSFileProtect = true;
        }

        #region Comiler
        //S1:_chip.LangType.ToLower()
        //S2:PRJ_MODE.ToLower() default
        //S3:_chip.OutputTypeString.ToLower() "hex","ccs"
        private AbstractCompiler CreateCompiler(List<CompilerItemInfo> cItemInfoList, string langType, string outType)
        {
            // A null list gives null. Otherwise the items are walked in order, and a compiler is
            // returned for the first one that fits the language: for "asm", an item whose Type is
            // asm; for "c", an item named cc1 or cc2. The item's OutType must also equal outType,
            // and all comparisons ignore case. Any other language, or no fitting item, gives null.
            if (cItemInfoList == null)
            {
                return null;
            }
            for (int i = 0; i < cItemInfoList.Count; i++)
            {
                CompilerItemInfo info = cItemInfoList[i];
                // Set for every item examined, not only for the match. When nothing matches,
                // CurCompilerItemInfo is left on the last item of the list.
                CurCompilerItemInfo = info;
                if (langType.ToLower() == "asm")
                {
                    if (info.Type.ToLower() == "asm" && info.OutType.ToLower() == outType.ToLower())
                    {
                        return new CompilerAc0() {CurCompilerItemInfo = CurCompilerItemInfo};
                    }
                }
                else if (langType.ToLower() == "c")
                {
                    // Within one item, cc1 is tried before cc2. An item named neither is skipped.
                    if (info.Name.ToLower() == "cc1" && info.OutType.ToLower() == outType.ToLower())
                    {
                        return new CompilerPicc() {CurCompilerItemInfo = CurCompilerItemInfo};
                    }
                    if (info.Name.ToLower() == "cc2" && info.OutType.ToLower() == outType.ToLower())
                    {
                        return new CompilerSn8c() { CurCompilerItemInfo = CurCompilerItemInfo };
                    }
                }
            }
            return null;
        }
        //通过模式去获取编译信息
        private CompilerInfo GetCompileInfoByMode(string mode)
        {
            // A lone entry is returned whatever the mode. Otherwise the result is the first entry
            // whose Mode contains the mode, then the first containing "default", then the first
            // entry. Null is returned only when the list is empty. Unlike FindDebugerInfoByMode,
            // the mode is not lowercased here.
            if (mode==null)
            {
                mode = "";
            }
            if (CompilerInfoList.Count == 1)
            {
                return CompilerInfoList[0];
            }
            for (int i = 0; i < CompilerInfoList.Count; i++)
            {
                if (CompilerInfoList[i].Mode.Contains(mode))
                {
                    return CompilerInfoList[i];
                }
            }
            for (int i = 0; i < CompilerInfoList.Count; i++)
            {
                if (CompilerInfoList[i].Mode.Contains("default"))
                {
                    return CompilerInfoList[i];
                }
            }
            if (CompilerInfoList.Count > 0)
            {
                return CompilerInfoList[0];
            }
            return null;
        }
        /// <summary>
        /// Picks the compiler info for the project mode, then the compiler for the language and
        /// output type inside it. Null is returned if either step finds nothing, and the chosen
        /// info is written to the debug output.
        /// </summary>
        public virtual AbstractCompiler GetCompiler(string langType, string mode, string outType)
        {
            AbstractCompiler compiler = null;
            CompilerInfo info = GetCompileInfoByMode(mode);
            if (info != null)
            {
                compiler = CreateCompiler(info.CompilerItemInfoList, langType, outType);
                IDEGlobal.DebugOutput(info.ToString());
            }
            return compiler;
        }
        #endregion

        #region Debuger
        //获取调试器，为查询当前模式的设备编号用
        private AbstractDebuger CraateDebuger(DebugerInfo debugerInfo, string langType)
        {
            // Null info gives null. For assembly the debugger class is fixed, whatever DebugerC
            // says. For C, DebugerC selects picc or snc, and any other value falls back to the
            // picc debugger. Any other language gives null. All comparisons ignore case.
            if (debugerInfo == null)
            {
                return null;
            }
            if (langType.ToLower() == "asm")
            {
                return new DebugerAc0();
            }
            else if (langType.ToLower() == "c")
            {
                if (debugerInfo.DebugerC.ToLower() == "picc")
                {
                    return new DebugerPicc();
                }
                if (debugerInfo.DebugerC.ToLower() == "snc")
                {
                    return new DebugerSn8c();
                }
                return new DebugerPicc();
            }
            return null;
        }
        private void InitDebuger(AbstractDebuger debuger)
        {
            // Cleared first, so that missing debugger info leaves no RAM or SFR layout from an
            // earlier selection in place.
            CurRamInfo = null;
            CurSfrInfo = null;
            if (CurDebugerInfo != null)
            {
                // The RAM layout must be resolved before the actuator is wired below, because
                // GetReadDataCmdList builds its read commands from CurRamInfo.
                CurRamInfo = FindRamInfoByMode(CurDebugerInfo.Mode);
                CurSfrInfo = FindSfrInfoByMode(CurDebugerInfo.Mode);
            }
            if (debuger != null)
            {
                // The actuator receives the ROM size, the PC register addresses of the current
                // debugger info, the command objects held by Commands, the RAM read commands for
                // the current layout, and the call instructions. CurDebugerInfo is dereferenced
                // here without a check; CraateDebuger returns null for null info, so a non-null
                // debuger always comes with non-null info.
                debuger.DebugerActuator.MaxRomSize = UserRomSize;
                debuger.DebugerActuator.PCAddrL = CurDebugerInfo.PCL;
                debuger.DebugerActuator.PCAddrH = CurDebugerInfo.PCH;
                debuger.DebugerActuator.CmdReset = Commands.CmdReset;
                debuger.DebugerActuator.CmdRun = Commands.CmdRun;
                debuger.DebugerActuator.CmdStep = Commands.CmdStep;
                debuger.DebugerActuator.CmdAckNG = Commands.CmdAckNG;
                debuger.DebugerActuator.CmdAckOK = Commands.CmdAckOK;
                debuger.DebugerActuator.CmdPause = Commands.CmdPause;
                debuger.DebugerActuator.CmdRunToAddr = Commands.CmdRunToAddr;
                debuger.DebugerActuator.CmdReadPC = Commands.CmdReadPC;
                debuger.DebugerActuator.CmdWritePC = Commands.CmdWritePC;
                debuger.DebugerActuator.CmdQueryState = Commands.CmdQueryState;
                debuger.DebugerActuator.ReadDataCommandList = GetReadDataCmdList();
                debuger.DebugerActuator.CallInsts = CallInsts;
            }
        }
        //通过调试信息和芯片版本获取设备物理信号
        private DebugDevice FindDevice(List<DeviceInfo>devList,int type,int ver)
        {
            // Returns a new DebugDevice for the first DeviceInfo whose Type and Version both equal
            // the request. Returns null when none matches or the list is null. DevInfo keeps the
            // source entry, which FindDebugerInfoByDevice and GetDebuger(lang, dev) later follow
            // through its Owner.
            if (devList == null)
            {
                return null;
            }
            for (int i = 0; i < devList.Count; i++)
            {
                DeviceInfo devInfo = devList[i];
                if (devInfo.Type == type && devInfo.Version == ver)
                {
                    DebugDevice dev = new DebugDevice();
                    dev.Type = devInfo.Type;
                    dev.Version = devInfo.Version;
                    dev.DevInfo = devInfo;
                    // Each simulator entry is copied field by field into a new DebugSimulator on
                    // the device's own list.
                    for (int j = 0; j < devInfo.SimulatorList.Count; j++)
                    {
                        DebugSimulator simulator = new DebugSimulator();
                        simulator.Type = devInfo.SimulatorList[j].Type;
                        simulator.Version = devInfo.SimulatorList[j].Version;
                        simulator.Config = devInfo.SimulatorList[j].ConfigItem;
                        simulator.CodeFirst = devInfo.SimulatorList[j].CodeFirst;
                        simulator.ConfigID = devInfo.SimulatorList[j].ConfigItemId;
                        dev.SimulatorList.Add(simulator);
                    }
                    return dev;
                }
            }
            return null;
        }
        //通过模式去获取调试信息
        private DebugerInfo FindDebugerInfoByMode(string mode)
        {
            // Uses the same priority as the compiler lookup: a single entry wins outright, then
            // the first whose Mode contains the lowercased mode, then a "default" entry, then the
            // first. Null is returned only for an empty list, and a null mode is treated as the
            // empty string.
            if (mode == null)
            {
                mode = "";
            }
            if (DebugerInfoList.Count == 1)
            {
                return DebugerInfoList[0];
            }
            for (int i = 0; i < DebugerInfoList.Count; i++)
            {
                if (DebugerInfoList[i].Mode.Contains(mode.ToLower()))
                {
                    return DebugerInfoList[i];
                }
            }
            for (int i = 0; i < DebugerInfoList.Count; i++)
            {
                if (DebugerInfoList[i].Mode.Contains("default"))
                {
                    return DebugerInfoList[i];
                }
            }
            if (DebugerInfoList.Count > 0)
            {
                return DebugerInfoList[0];
            }
            return null;
        }
        private DebugerInfo FindDebugerInfoByDeviceTypeAndVer(int type, int ver)
        {
            // Searches the device lists of all debugger infos through GetDebugDevice(int, int),
            // then returns the Owner of the device found, or null.
            DebugDevice dev=GetDebugDevice(type,ver);
            return FindDebugerInfoByDevice(dev);
        }
        private DebugerInfo FindDebugerInfoByDevice(DebugDevice dev)
        {
            if (dev!=null)
            {
                return dev.DevInfo.Owner;
            }
            return null; 
        }
        //通过模式去获取Ram Info
        private RamInfo FindRamInfoByMode(List<string> modeList)
        {
            // A single layout is returned without looking at modes. Otherwise the modes are tried
            // in list order, each against every layout, so an earlier mode wins. For example,
            // modes ["a","b"] with layouts L0 {b} and L1 {a} return L1. After that comes a
            // "default" layout, then the first; an empty list gives null.
            string mode="";
            if (modeList == null)
            {
                mode = "";
            }
            if (RamInfoList.Count == 1)
            {
                return RamInfoList[0];
            }
            for (int j = 0; j < modeList.Count; j++)
            {
                mode = modeList[j];
                for (int i = 0; i < RamInfoList.Count; i++)
                {
                    if (RamInfoList[i].Mode.Contains(mode.ToLower()))
                    {
                        return RamInfoList[i];
                    }
                }
            }
            for (int i = 0; i < RamInfoList.Count; i++)
            {
                if (RamInfoList[i].Mode.Contains("default"))
                {
                    return RamInfoList[i];
                }
            }
            if (RamInfoList.Count > 0)
            {
                return RamInfoList[0];
            }
            return null;
        }
        //通过模式去获取Sfr Info
        private SfrInfo FindSfrInfoByMode(List<string> modeList)
        {
            // Runs the same search as FindRamInfoByMode, but over the SFR layouts.
            string mode="";
            if (mode == null)
            {
                mode = "";
            }
            if (SfrInfoList.Count == 1)
            {
                return SfrInfoList[0];
            }
            for (int j = 0; j < modeList.Count; j++)
            {
                mode = modeList[j];
                for (int i = 0; i < SfrInfoList.Count; i++)
                {
                    if (SfrInfoList[i].Mode.Contains(mode.ToLower()))
                    {
                        return SfrInfoList[i];
                    }
                }
            }
            for (int i = 0; i < SfrInfoList.Count; i++)
            {
                if (SfrInfoList[i].Mode.Contains("default"))
                {
                    return SfrInfoList[i];
                }
            }
            if (SfrInfoList.Count > 0)
            {
                return SfrInfoList[0];
            }
            return null;
        }

        //S1:_chip.LangType
        //S2:Prj_Mode default
        //S3:Prj_Device,
        //S4:Prj_DeviceVer
        public virtual DebugDevice GetDebugDevice(string mode, int type, int ver)
        {
            // Only the device list of the debugger info chosen for the mode is searched.
            // CurDebugerInfo stays on that info even when no device matches.
            DebugDevice dev = null;
            CurDebugerInfo = FindDebugerInfoByMode(mode);
            if (CurDebugerInfo != null)
            {
                dev = FindDevice(CurDebugerInfo.DebugDeviceList, type, ver);
                if (dev != null)
                {
                    return dev;
                }
            }
            return null;
        }

        public virtual DebugDevice GetDebugDevice(int type, int ver)
        {
            // Scans the infos in order and returns the first device found. CurDebugerInfo ends on
            // the info that held the device. When nothing matches it ends on the last info
            // scanned, or stays null for an empty list.
            CurDebugerInfo = null;
            for (int i = 0; i < DebugerInfoList.Count; i++)
            {
                CurDebugerInfo = DebugerInfoList[i];
                DebugDevice dev = FindDevice(CurDebugerInfo.DebugDeviceList, type, ver);
                if (dev != null)
                {
                    return dev;
                }
            }
            return null;
        }

        //S1:_chip.LangType.ToLower()
        //S2:PRJ_MODE
        public virtual AbstractDebuger GetDebuger(string lang, string mode=null)
        {
            // Writes CurDebugerInfo and Debuger, and InitDebuger then resets CurRamInfo and
            // CurSfrInfo. Each call therefore replaces the chip's whole debug context.
            CurDebugerInfo = FindDebugerInfoByMode(mode);
            Debuger= CraateDebuger(CurDebugerInfo, lang);
            InitDebuger(Debuger);
            Debuger.CurDebugerInfo = CurDebugerInfo;
            IDEGlobal.DebugOutput(CurDebugerInfo.ToString());
            return Debuger;
        }

        //S1:_chip.LangType.ToLower()
        //S2:_chip.DebugDeviceType
        //S3:_chip.DebugDeviceVersion
        public virtual AbstractDebuger GetDebuger(string lang, int type, int ver)
        {
            // The debugger info is taken from whichever info lists a device of this type and
            // version.
            CurDebugerInfo = FindDebugerInfoByDeviceTypeAndVer(type,ver);
            Debuger = CraateDebuger(CurDebugerInfo, lang);
            InitDebuger(Debuger);
            // No debugger info lists the device: there is no debugger for it.
            if (Debuger == null)
            {
                return null;
            }
            Debuger.CurDebugerInfo = CurDebugerInfo;
            IDEGlobal.DebugOutput(CurDebugerInfo.ToString());
            return Debuger;
        }

        public virtual AbstractDebuger GetDebuger(string lang, DebugDevice dev)
        {
            if (dev==null)
            {
                return null;
            }
            // The info comes straight from the device's DevInfo.Owner, so no mode or type search
            // runs.
            CurDebugerInfo = dev.DevInfo.Owner;
            Debuger = CraateDebuger(CurDebugerInfo, lang);
            InitDebuger(Debuger);
            Debuger.CurDebugerInfo = CurDebugerInfo;
            IDEGlobal.DebugOutput(CurDebugerInfo.ToString());
            return Debuger;
        }

        public virtual StringBuilder GetDisassemblyCode()
        {
            // The listing source follows the current debugger's C type. For picc, the text is
            // decoded from MachCodes here; for snc, it is read from the .lst file beside the
            // project. Any other type, or no current info, gives null.
            if (CurDebugerInfo != null)
            {
                if (CurDebugerInfo.DebugerC.ToLower() == "picc")
                {
                    return GetDisassemblyCode153();
                }
                else if (CurDebugerInfo.DebugerC.ToLower() == "snc")
                {
                    return GetDisassemblyCodeSn();
                }
            }
            return null;
        }
        #endregion

        //从工程加载芯片
        public static Chip LoadChipFormHsprj2File(string path)
        {
            // Reads the project XML only for the text of /project/chip and builds the chip of that
            // name. Returns null when the element is absent.
            XmlDocument xDoc = new XmlDocument();
            // With a null resolver, XmlDocument does not fetch external DTDs or entities while
            // loading.
            xDoc.XmlResolver = null;
            xDoc.Load(path);
            XmlNode xChipNode = xDoc.SelectSingleNode("/project/chip");
            Chip chip = null;
            if (xChipNode != null)
            {
                chip = CreateChip(xChipNode.InnerText);
            }
            return chip;
        }

        public static Chip CreateChip(string name)
        {
            // After loading, the default config words are computed once from the chip's config
            // items and stored in DefautlConfigWord. GetConfigWordValues also fills CcsRecordMap
            // and ProjectRecordMap from the items' selected values.
            Chip chip = ChipLoader.LoadChip(name);

            //取复位值
            uint[] configs = chip.GetConfigWordValues();
            // Both arrays have 20 entries, so the copy stays in bounds.
            for (int i = 0; i < configs.Length; i++)
            {
                chip.DefautlConfigWord[i] = configs[i];
            }
            return chip;
        }

        protected virtual List<UsbCommand> GetReadDataCmdList()
        {
            // Builds one RAM read command per USB_DATA_LEN block of each Ram range, plus one
            // command for any tail. Dat holds the device read address (bytes 0–1, low byte first),
            // the length (bytes 2–3) and the offset in the value buffer (bytes 4–5). ExtraDat
            // repeats start, end and length. For example, with a block length of 60, a range of
            // size 100 gives a 60-long read at ReadStartAddr to ValueAddr, and a 40-long read at
            // ReadStartAddr+60 to ValueAddr+60.
            List<UsbCommand> cmdsList = new List<UsbCommand>();
            List<Ram> ramList = CurRamInfo.Rams;
            for (int i = 0; i < ramList.Count; i++)
            {
                int valueAddr = ramList[i].ValueAddr;
                int readStartAddr = ramList[i].ReadStartAddr;
                int size = ramList[i].Size;
                int pages = size / Commands.USB_DATA_LEN;
                int remain = size % Commands.USB_DATA_LEN;
                int dest = 0;
                int src = 0;
                for (int j = 0; j < pages; j++)
                {
                    UsbCommand cmd = new UsbCommand(1, Commands.CMD_ID_READ_RAM, "Read RAM");
                    UsbCommandExtraDatReadRam extra = new UsbCommandExtraDatReadRam();
                    dest = valueAddr + j * Commands.USB_DATA_LEN;
                    src = readStartAddr + j * Commands.USB_DATA_LEN;
                    extra.Length = Commands.USB_DATA_LEN;
                    extra.StartAddr = src;
                    extra.EndAddr = src + extra.Length;
                    cmd.ExtraDat = extra;
                    IDEGlobal.DebugOutput(string.Format("Create Read Data CMD:ReadAddr:[{0:X4}] ValueAddr:[{1:X4}] Len:[{2}]", src, dest, Commands.USB_DATA_LEN));
                    // Dat keeps only the low 16 bits of each address; ExtraDat keeps the full int.
                    cmd.Dat[0] = (byte)src;
                    cmd.Dat[1] = (byte)(src >> 8);
                    cmd.Dat[2] = Commands.USB_DATA_LEN;
                    cmd.Dat[3] = 0x00;
                    cmd.Dat[4] = (byte)dest;
                    cmd.Dat[5] = (byte)(dest >> 8);
                    cmdsList.Add(cmd);
                }
                if (remain > 0)
                {
                    UsbCommand cmd = new UsbCommand(1, Commands.CMD_ID_READ_RAM, "Read RAM");
                    UsbCommandExtraDatReadRam extra = new UsbCommandExtraDatReadRam();
                    dest = valueAddr + pages * Commands.USB_DATA_LEN;
                    src = readStartAddr + pages * Commands.USB_DATA_LEN;
                    extra.Length = remain;
                    extra.StartAddr = src;
                    extra.EndAddr = src + extra.Length;
                    cmd.ExtraDat = extra;
                    IDEGlobal.DebugOutput(string.Format("Create Read Data CMD:ReadAddr:[{0:X4}] ValueAddr:[{1:X4}] Len:[{2}]", src, dest, remain));
                    cmd.Dat[0] = (byte)src;
                    cmd.Dat[1] = (byte)(src >> 8);
                    cmd.Dat[2] = (byte)remain;
                    cmd.Dat[3] = (byte)(remain >> 8);
                    cmd.Dat[4] = (byte)dest;
                    cmd.Dat[5] = (byte)(dest >> 8);
                    cmdsList.Add(cmd);
                }
            }

            // EEPROM reads are added only when the app setting eeprom-enable is "true" in any case
            // and the chip defines an EEPROM.
            bool enable = AppSettingsLoader.GetProperty("eeprom-enable").ToLower() == "true";
            if (EEPROM!=null && enable)
            {
                AddEepromCommand(cmdsList);
            }
            return cmdsList;
        }

        public void AddEepromCommand(List<UsbCommand> cmds)
        {
            // Appends EEPROM reads laid out exactly like the RAM reads, but with CMD_ID_READ_EE.
            // EEPROM must be set, because its fields are read before any check. The method does
            // nothing for a null list or when the list already holds an EEPROM read, so repeated
            // calls add no duplicates.
            int valueAddr = EEPROM.ValueAddr;
            int readStartAddr = EEPROM.StartAddr;
            int size = EEPROM.Size;
            int pages = size / Commands.USB_DATA_LEN;
            int remain = size % Commands.USB_DATA_LEN;
            int dest = 0;
            int src = 0;

            if (cmds == null)
            {
                return ;
            }
            UsbCommand cmd0 = cmds.Find(delegate(UsbCommand cmd) { return cmd.CmdID == Commands.CMD_ID_READ_EE; });
            if (cmd0 != null)
            {
                return ;
            }

            for (int j = 0; j < pages; j++)
            {
                UsbCommand cmd = new UsbCommand(1, Commands.CMD_ID_READ_EE, "Read EEPROM Data");
                UsbCommandExtraDatReadRam extra = new UsbCommandExtraDatReadRam();
                dest = valueAddr + j * Commands.USB_DATA_LEN;
                src = readStartAddr + j * Commands.USB_DATA_LEN;
                extra.Length = Commands.USB_DATA_LEN;
                extra.StartAddr = src;
                extra.EndAddr = src + extra.Length;
                cmd.ExtraDat = extra;
                IDEGlobal.DebugOutput(string.Format("Create Read EEPROM Data CMD:ReadAddr:[{0:X4}] ValueAddr:[{1:X4}] Len:[{2}]", src, dest, Commands.USB_DATA_LEN));
                cmd.Dat[0] = (byte)src;
                cmd.Dat[1] = (byte)(src >> 8);
                cmd.Dat[2] = Commands.USB_DATA_LEN;
                cmd.Dat[3] = 0x00;
                cmd.Dat[4] = (byte)dest;
                cmd.Dat[5] = (byte)(dest >> 8);
                cmds.Add(cmd);
            }
            if (remain > 0)
            {
                UsbCommand cmd = new UsbCommand(1, Commands.CMD_ID_READ_EE, "Read EEPROM Data");
                UsbCommandExtraDatReadRam extra = new UsbCommandExtraDatReadRam();
                dest = valueAddr + pages * Commands.USB_DATA_LEN;
                src = readStartAddr + pages * Commands.USB_DATA_LEN;
                extra.Length = remain;
                extra.StartAddr = src;
                extra.EndAddr = src + extra.Length;
                cmd.ExtraDat = extra;
                IDEGlobal.DebugOutput(string.Format("Create Read EEPROM Data CMD:ReadAddr:[{0:X4}] ValueAddr:[{1:X4}] Len:[{2}]", src, dest, remain));
                cmd.Dat[0] = (byte)src;
                cmd.Dat[1] = (byte)(src >> 8);
                cmd.Dat[2] = (byte)remain;
                cmd.Dat[3] = (byte)(remain >> 8);
                cmd.Dat[4] = (byte)dest;
                cmd.Dat[5] = (byte)(dest >> 8);
                cmds.Add(cmd);
            }
        }
        public void DelEepromCommand(List<UsbCommand> cmds)
        {
            // Removes every EEPROM read and leaves the RAM reads in place. A null list is ignored.
            if (cmds!=null)
            {
                cmds.RemoveAll(delegate(UsbCommand cmd) { return cmd.CmdID == Commands.CMD_ID_READ_EE; });
            }
        }

        protected virtual List<UsbDataCommand> GetDownloadDataCmdList()
        {
            // Serialises the first UserRomSize machine codes as two bytes each, low byte first,
            // and splits the bytes into data packets of USB_DATA_LEN. It also writes the total
            // byte count (bytes 0–3, low first) and a CRC16 of all bytes (bytes 5–6) into the
            // shared CmdDownload command, so that command matches only the most recently built
            // list. Example: 1024 words give 2048 bytes; with a packet length of 60, that is 34
            // full packets and one of 8 bytes.
            List<UsbDataCommand> cmdList = new List<UsbDataCommand>();
            int size = UserRomSize;
            byte[] dat = new byte[size*2];
            for (int i = 0; i < size; i++)
            {
                // Only bits 0–15 of each code are sent.
                dat[2 * i]      = (byte)(MachCodes[i] & 0xff);
                dat[2 * i + 1]  = (byte)((MachCodes[i]>>8) & 0xff);
            }
            size = dat.Length;
            int pages = size / Commands.USB_DATA_LEN;
            int remain = size % Commands.USB_DATA_LEN;
            Commands.CmdDownload.Dat[0] =(byte)(size & 0xff);
            Commands.CmdDownload.Dat[1] = (byte)((size>>8) & 0xff);
            Commands.CmdDownload.Dat[2] = (byte)((size>>16) & 0xff);
            Commands.CmdDownload.Dat[3] = (byte)((size>>24) & 0xff);
            ushort crc16=IDEGlobal.CalulateCRC16(dat,0);
            Commands.CmdDownload.Dat[5] = (byte)(crc16 &0xff);
            Commands.CmdDownload.Dat[6] = (byte)((crc16>>8) & 0xff);
            for (int i = 0; i < pages; i++)
            {
                UsbDataCommand cmdD = new UsbDataCommand(1,"Code Data");
                cmdD.DatLen = Commands.USB_DATA_LEN;
                UsbHID.MemCopy(cmdD.Dat, 0, dat, i * Commands.USB_DATA_LEN, Commands.USB_DATA_LEN);
                cmdList.Add(cmdD);
            }
            if (remain > 0)
            {
                UsbDataCommand cmdD = new UsbDataCommand(1, "Code Data");
                cmdD.DatLen = (byte)(remain);
                UsbHID.MemCopy(cmdD.Dat, 0, dat, pages * Commands.USB_DATA_LEN, remain);
                cmdList.Add(cmdD);
            }
            return cmdList;
        }

        /// <summary>
        /// Linear searches that return the first ConfigWord with the given Index, or with the given
        /// MapTo, or null.
        /// </summary>
        private ConfigWord GetConfigWordByIndex(int index)
        {
            for (int i = 0; i < ConfigWordList.Count; i++)
            {
                if (ConfigWordList[i].Index == index)
                {
                    return ConfigWordList[i];
                }
            }
            return null;
        }

        private ConfigWord GetConfigWordByMapto(int mapto)
        {
            for (int i = 0; i < ConfigWordList.Count; i++)
            {
                if (ConfigWordList[i].MapTo == mapto)
                {
                    return ConfigWordList[i];
                }
            }
            return null;
        }

        public virtual UsbCommand GetDownloadConfigWordCommand(uint[] configValues)
        {
            // First ensures ConfigWordList has a word for every index below the number of values.
            // Missing ones are added as new ConfigWord objects, and these stay in the chip's list
            // afterwards. Then each output slot i takes configValues[i], unless some word has
            // MapTo equal to i.
            int configCount = configValues.Length;
            uint[] dat = new uint[configCount];
            for (int i = 0; i < configCount; i++)
            {
                if (GetConfigWordByIndex(i) == null)
                {
                    ConfigWord word = new ConfigWord();
                    word.Index = i;
                    ConfigWordList.Add(word);
                }
            }
            for (int i = 0; i < configCount; i++)
            {
                dat[i] = configValues[i];
                // When a word maps to this slot, the value comes from that word's own index. For
                // example, a word with Index 3 and MapTo 0 sends configValues[3] in slot 0.
                ConfigWord word = GetConfigWordByMapto(i);
                if (word!=null)
                {
                    dat[i] = configValues[word.Index];
                }
            }

            // CurDebugerInfo must already be set by a GetDebuger call, because the config word
            // address comes from it.
            int cfgWordAddr = CurDebugerInfo.ConfigWordAddr;

            string str=string.Format("Download Configs: Addr [{0:X4}]: Count:{1}\n", cfgWordAddr, ConfigCountInChip);
            for (int i = 0; i < dat.Length; i++)
            {
                str += string.Format("[{0}]:{1:X4} ", i, dat[i]);
            }
            IDEGlobal.DebugOutput(str);
            //根据不同的芯片，CmdDownloadChipConfig可能是不等的
            UsbCommand cmd = Commands.CmdDownloadChipConfig;
            // The shared command object is filled in place and returned. Byte 0 holds
            // ConfigCountInChip, bytes 1–4 the address (low first), and each value takes two bytes
            // starting at byte 5. For example, value 1 lands in bytes 7 and 8. Only the low 16
            // bits of each value are sent.
            cmd.Dat[0] = (byte)(ConfigCountInChip & 0xff);
            cmd.Dat[1] = (byte)(cfgWordAddr & 0xff);
            cmd.Dat[2] = (byte)(cfgWordAddr>>8 &0xff);
            cmd.Dat[3] = (byte)(cfgWordAddr>>16 &0xff);
            cmd.Dat[4] = (byte)(cfgWordAddr>>24 &0xff);
            for (int i = 0; i < configCount; i++)
            {
                cmd.Dat[2*i + 5] = (byte)(dat[i] & 0xff);
                cmd.Dat[2*i + 6] = (byte)((dat[i]>>8)&0xff);
            }
            return cmd;
        }

        public virtual StringBuilder ReadCode()
        {
            StringBuilder sBuilder = new StringBuilder();
            // Reads UserRomSize+5 words back from the device, 29 words per request, then prints
            // them as a hex dump of 16 words per row. Example: UserRomSize 1024 gives 1029 words,
            // which is 35 full requests (1015 words) and a final request for 14.
            int size = UserRomSize+5;
            byte[] buf = new byte[size * 2];
            int readStartAddr = 0;

            int unitLen = 29;//(63-5)/2
            int pages = size / unitLen;
            int remain = size % unitLen;
            IDEGlobal.DebugOutput(string.Format("ReadCode times:{0} remain:{1}", pages, remain));
            UsbHID.ResetParameters();
            for (int i = 0; i < pages; i++)
            {
                IDEGlobal.DebugOutput(string.Format("Package:{0}", i));

                // Each request carries the start word address as four bytes, low first, and the
                // word count in byte 4. The address advances by 29 words per request.
                Commands.CmdReadCode.Dat[0] =(byte)( readStartAddr&0xff);
                Commands.CmdReadCode.Dat[1] = (byte)((readStartAddr>>8) &0xff);
                Commands.CmdReadCode.Dat[2] = (byte)((readStartAddr >> 16) & 0xff);
                Commands.CmdReadCode.Dat[3] = (byte)((readStartAddr >> 24) & 0xff);
                Commands.CmdReadCode.Dat[4] =(byte)unitLen;
                Commands.CmdReadCode.Send(false);
                // Send is called with false, and the reply is then collected with StartRevData and
                // GetRevData before its payload is copied out.
                UsbHID.StartRevData();
                UsbHID.GetRevData();
                // The destination offset is i*58 because each full request returns 29 two-byte
                // words, taken from offset 5 of the read buffer.
                UsbHID.MemCopy(buf, i * 58, UsbHID.ReadBuf, 5, 58);
                readStartAddr += unitLen;
            }
            if (remain > 0)
            {
                Commands.CmdReadCode.Dat[0] = (byte)(readStartAddr & 0xff);
                Commands.CmdReadCode.Dat[1] = (byte)((readStartAddr >> 8) & 0xff);
                Commands.CmdReadCode.Dat[2] = (byte)((readStartAddr >> 16) & 0xff);
                Commands.CmdReadCode.Dat[3] = (byte)((readStartAddr >> 24) & 0xff);
                Commands.CmdReadCode.Dat[4] = (byte)remain;
                Commands.CmdReadCode.Send(false);
                UsbHID.StartRevData();
                UsbHID.GetRevData();
                UsbHID.MemCopy(buf, pages * 58, UsbHID.ReadBuf, 5, remain*2);
            }
            // Words are rebuilt low byte first, the same order GetDownloadDataCmdList uses to send
            // them.
            ushort[] dat = new ushort[size];
                for (int i = 0; i < size; i++)
                {
                    dat[i] = buf[i * 2];
                    dat[i] |= (ushort)(buf[i * 2 + 1] << 8);
                }
            // Each row starts with the word address and tags every value with its column 0–F. A
            // shorter last row holds the remainder.
            int len =size/16;
            int endLen = size%16;
            sBuilder.AppendLine("\nRom Code:");
            for (int i = 0; i < len; i++)
            {
                int addr = i * 16;
                sBuilder.AppendFormat("{0:x4}:", addr);
                for (int j = 0; j < 16; j++)
                {
                    sBuilder.AppendFormat(" [{1:X1}]{0:x4}", dat[addr + j], j);
                }
                sBuilder.AppendLine();
            }
            if (endLen>0)
            {
                int addr = len * 16;
                sBuilder.AppendFormat("{0:x4}:", addr);
                for (int j = 0; j < endLen; j++)
                {
                    sBuilder.AppendFormat(" [{1:X1}]{0:x4}", dat[addr + j], j);
                }
                sBuilder.AppendLine();
            }
            Console.Write(sBuilder.ToString());
            return sBuilder;
        }

        public void MakeMachCodes(Project prj)
        {
            // Must run after a debugger exists, because the project path and codes are pushed into
            // Debuger's actuator at the end. The console listing shows only whole rows of 16
            // words.
            if (prj == null)
            {
                throw new Exception("当前项目为空");
            }
            uint[] data = null;
            //由于项目中CCS文件是支持修改，编译也会生成新的CCS文件，所以以项目中的为准，而且不删掉项目中的CCS文件
            Tuple<byte[], uint[]> dataTuple = CcsFile.GetCode(Path.ChangeExtension(prj.ProjectPath, ".ccs"), UserRomSize);
            data = dataTuple.Item2;
            Console.WriteLine("Codes:{0} :", UserRomSize);
            for (int j = 0; j < UserRomSize / 16; j++)
            {
                Console.Write("{0:X4}:", (j * 16),UserRomSize);
                for (int i = 0; i < 16; i++)
                {
                    Console.Write("{1:X1}:{0:X4} ", data[j * 16 + i], i);
                }
                Console.WriteLine();
            }
            MachCodes = data;
            // Rebuilding the download packets also refreshes the size and CRC stored in
            // CmdDownload.
            DownloadDataCmdList = GetDownloadDataCmdList();
            Debuger.DebugerActuator.ProjectPath = prj.ProjectPath;
            Debuger.DebugerActuator.MachCodes = MachCodes;
        }

        public virtual uint[] GetConfigWordValues()
        {
            // Builds up to 20 config words starting from zero. Each int item with ConfigIndex in
            // range has its field replaced: an inverted mask of Width ones, shifted by Offset,
            // clears the field, and then CurrentValue shifted by Offset is ORed in. CurrentValue
            // is not trimmed to Width, so it is expected to fit. An unparsable value counts as 0.
            uint[] values = new uint[20];
            ConfigWordItem item = null;

            uint mask = 0;
            for (int i = 0; i < ConfigItemList.Count; i++)
            {
                item = ConfigItemList[i];
                mask = 0;
                if (item.ConfigIndex >= 0 && item.ConfigIndex < values.Length)
                {
                    // Example: Width 3 and Offset 4 give a mask of 0x7, then 0x70, inverted to
                    // 0xFFFFFF8F. A CurrentValue of 5 then sets the field to 0x50.
                    for (int j = 0; j < item.Width; j++)
                    {
                        mask <<= 1;
                        mask |= 0x1;
                    }
                    mask <<= item.Offset;
                    mask = ~mask;
                    if (item.ValueType != null && item.ValueType.ToLower() == "int")
                    {
                        int value = 0;
                        int.TryParse(item.CurrentValue, out value);
                        values[item.ConfigIndex] &= mask;
                        values[item.ConfigIndex] |= (uint)(value << item.Offset);
                    }
                }
                // Every item, in range or not, needs a SelectedValueItem here. Its CCS record goes
                // to CcsRecordMap. When the item is saved to the project, its selected value goes
                // to ProjectRecordMap under RecordID, with the CCS destination and address when a
                // CCS record exists.
                CcsRecordItem ccsRd = item.SelectedValueItem.CcsRd;
                if (ccsRd != null)
                {
                    CcsRecordItem.AddCcsRecordValue(CcsRecordMap, ccsRd.Name, ccsRd.Addr, ccsRd.Value, ccsRd.Destination);
                }
                if (item.SaveTo != null && item.SaveTo.ToLower() == "project")
                {
                    if (ccsRd != null)
                    {
                        ProjectRecordItem.AddProjectRecordValue(ProjectRecordMap, item.RecordID, item.SelectedValueItem.Value, ccsRd.Destination, ccsRd.Addr.ToString());
                    }
                    else
                    {
                        ProjectRecordItem.AddProjectRecordValue(ProjectRecordMap, item.RecordID, item.SelectedValueItem.Value, "", "");
                    }
                }
            }
            ConfigWord word = null;
            // The And/Or pair of the word at list position i is applied to values[i], forcing bits
            // clear and set. The word's own Index is not consulted, and words beyond 20 are
            // reported and skipped.
            for (int i = 0; i < ConfigWordList.Count; i++)
            {
                word = ConfigWordList[i];
                if (i < values.Length)
                {
                    values[i] &= (uint)word.AndValue;
                    values[i] |= (uint)word.OrValue;
                }
                else
                {
                    IDEGlobal.ErrorOutput("GetConfigWordValues : Too many configwords");
                }
            }
            return values;
        }

        public virtual void SetConfigWordValues(uint[] configs)
        {
            // Inverse of GetConfigWordValues. The And/Or masks are applied to the caller's array
            // in place, then each int item's CurrentValue is read back from its bits. Example:
            // Width 3, Offset 4 and a word of 0x5A give (0x5A >> 4) & 0x7 = 5. Items saved to the
            // project then take the value in ProjectRecordMap under their RecordID, when present,
            // over the value just read.
            ConfigWord word = null;
            ConfigWordItem item = null;
            uint mask = 0;
            for (int i = 0; i < ConfigWordList.Count; i++)
            {
                word = ConfigWordList[i];
                if (i < configs.Length)
                {
                    configs[i] &= (uint)word.AndValue;
                    configs[i] |= (uint)word.OrValue;
                }
                else
                {
                    IDEGlobal.ErrorOutput("SetConfigWordValues : Too many configwords");
                }
            }
            for (int i = 0; i < ConfigItemList.Count; i++)
            {
                item = ConfigItemList[i];
                mask = 0;
                if (item.ConfigIndex >= 0 && item.ConfigIndex < configs.Length)
                {
                    for (int j = 0; j < item.Width; j++)
                    {
                        mask <<= 1;
                        mask |= 0x1;
                    }
                    if (item.ValueType != null && item.ValueType.ToLower() == "int")
                    {
                        item.CurrentValue = ((int)((configs[item.ConfigIndex] >> item.Offset) & mask)).ToString();
                    }
                }
                if (item.SaveTo != null && item.SaveTo.ToLower() == "project")
                {
                    if (ProjectRecordMap.ContainsKey(item.RecordID))
                    {
                        item.CurrentValue = ProjectRecordMap[item.RecordID].Value;
                    }
                }
            }
        }

        public virtual void OnProjectWillOpen(Project prj)
        {
        }

        /// <summary>
        /// Copies every saved project record into the chip's ProjectRecordMap. Records whose
        /// destination is "ccs" also become CCS records. Their Address and Value must be numeric
        /// strings, because uint.Parse and int.Parse throw otherwise.
        /// </summary>
        public virtual void OnProjectOpened(Project prj)
        {
            //装载之前保存的
            foreach (KeyValuePair<string,ProjectRecordItem> pair in prj.ProjectRecordMap)
            {
                ProjectRecordItem.AddProjectRecordValue(ProjectRecordMap, pair.Key, pair.Value.Value, pair.Value.Destination, pair.Value.Address);
                if (pair.Value.Destination.ToLower() == "ccs")
                {
                    CcsRecordItem item = new CcsRecordItem();
                    item.Name = pair.Value.Name;
                    item.Addr = uint.Parse(pair.Value.Address);
                    item.Value = int.Parse(pair.Value.Value);
                    item.Destination = pair.Value.Destination;
                    CcsRecordItem.AddCcsRecordValue(CcsRecordMap, item);
                }
                else if (pair.Key.ToLower() == "rcd_ad_adj")
                {
                    // rcd_ad_adj is the one record without a destination that still goes to the
                    // CCS file, at the fixed address 161.
                    if (pair.Value.Destination == null ||pair.Value.Destination.ToLower() == "" ||pair.Value.Destination.Length==0)
                    {
                        CcsRecordItem item = new CcsRecordItem();
                        item.Name = pair.Value.Name;
                        item.Addr = 161;
                        item.Value = int.Parse(pair.Value.Value);
                        item.Destination = "ccs";
                        CcsRecordItem.AddCcsRecordValue(CcsRecordMap, item);
                    }
                }
            }
        }

        public virtual void OnProjectWillSave(Project prj)
        {
            //保存
            foreach (KeyValuePair<string, ProjectRecordItem> pair in ProjectRecordMap)
            {
                // Pushes the chip's records into the project's map so they are saved with the
                // project; this is the reverse of OnProjectOpened.
                ProjectRecordItem.AddProjectRecordValue(prj.ProjectRecordMap, pair.Key, pair.Value.Value, pair.Value.Destination, pair.Value.Address);
            }
        }

        public virtual void OnProjectSaved(Project prj)
        {
        }

        public virtual void OnProjectSetting(Project prj)
        {
        }
        public virtual void OnCompileStart(CompileEventArgs e)
        {
        }
        public virtual void OnCompileFinished(CompileEventArgs e)
        {
            // Records are written into the CCS file only after a successful compile that produced
            // CCS output.
            if (e.CompileResult && e.CompileProject.PrjOutputType == ProjectOutputType.CCS)
            {
                CcsFile.WriteRecordItem(e.CcsPath, CcsRecordMap);
            }
        }

        public virtual void OnDebugStart(AbstractDebuger debuger)
        {
            // Needs CurProject, Debuger and CurRamInfo to be set. The four RAM arrays share
            // CurRamInfo.Length. The address map starts as the identity, so index i maps to
            // address i, and SetRamMask then marks which entries belong to visible RAM.
            MakeMachCodes(CurProject);
            RamValue = new uint[CurRamInfo.Length];
            OldRamValue = new uint[CurRamInfo.Length];
            RamValueMask = new uint[CurRamInfo.Length];
            RamValueAddrMap = new uint[CurRamInfo.Length];
            for (uint i = 0; i < CurRamInfo.Length; i++)
            {
                RamValueAddrMap[i] = i;
            }
            SetRamMask();
        }
        public virtual void OnDebugFinished(AbstractDebuger debuger)
        {
        }

        //计算RAM的MASK
        protected void SetRamMask()
        {
            // An entry gets mask 1 when its index falls in [StartAddr, StartAddr+Size) of any Ram
            // marked Visable, and 0 otherwise. Example: a visible Ram at 0x20 of size 0x10 marks
            // indices 0x20–0x2F.
            List<Ram> rams = CurRamInfo.Rams;
            for (int i = 0; i < RamValueMask.Length; i++)
            {
                RamValueMask[i] = 0;
                for (int j = 0; j < rams.Count; j++)
                {
                    if (i >= rams[j].StartAddr && i < rams[j].StartAddr + rams[j].Size && rams[j].Visable)
                    {
                        RamValueMask[i] = 1;
                        break;
                    }
                }
            }
        }

        private StringBuilder GetDisassemblyCode153()
        {
            // Turns each machine word into text by testing it in a fixed order: exact whole-word
            // values first, then opcode patterns under masks of the upper bits. The order decides
            // overlaps: 0x100 matches the exact clra test before the clrr pattern, and small exact
            // values win over the movar pattern. A word that matches nothing keeps a null text.
            // Only the first UserRomSize entries are listed, each as address, raw word and text.
            uint[] code = MachCodes;
            if (code == null)
            {
                return null;
            }
            uint opcode =0;
            uint opbits = 0;
            uint opK10 = 0;
            uint opK8 =0;
            uint opD = 0;
            string[] sArray = new string[code.Length];
            for (int i = 0; i < code.Length; i++)
            {
                // Operand fields: opcode is bits 0–6, opbits is bits 7–9, opK10 is bits 0–10, opK8
                // is bits 0–7 and opD is bit 7. Example: 0x2C85 matches the 0x2C00 pattern with
                // opcode 05 and opbits 1, giving "bcr 05h,1".
                opcode = code[i] & 0x7f;
                opbits = ((code[i] & 0x380)>>7);
                opK10 = code[i] & 0x7ff;
                opK8 = code[i] & 0xff;
                opD = (code[i] & 0x80)>>7;

                if (code[i]==0)
                {
                    sArray[i] = "nop";
                }
                else if (code[i]==0x2)
                {
                    sArray[i] = "clrdwt";
                }
                else if (code[i] == 0x4)
                {
                    sArray[i] = "option";
                }
                else if (code[i] == 0xa)
                {
                    sArray[i] = "iost 5";
                }
                else if (code[i] == 0xc)
                {
                    sArray[i] = "iost 6";
                }
                else if (code[i] == 0x74)
                {
                    sArray[i] = "int";
                }
                else if (code[i] == 0x78)
                {
                    sArray[i] = "daa";
                }
                else if (code[i] == 0x7a)
                {
                    sArray[i] = "das";
                }
                else if (code[i] == 0x7c)
                {
                    sArray[i] = "return";
                }
                else if (code[i] == 0x7e)
                {
                    sArray[i] = "retfie";
                }
                else if (code[i] == 0x100)
                {
                    sArray[i] = "clra";
                }
                else if ((code[i] & 0xfc00) == 0x2800)
                {
                    sArray[i] = string.Format("bsr {0:x2}h,{1}", opcode, opbits);
                }
                else if ((code[i] & 0xfc00) == 0x2c00)
                {
                    sArray[i] = string.Format("bcr {0:x2}h,{1}", opcode, opbits);
                }
                else if ((code[i] & 0xfc00) == 0x2400)
                {
                    sArray[i] = string.Format("btrsc {0:x2}h,{1}", opcode, opbits);
                }
                else if ((code[i] & 0xfc00) == 0x2000)
                {
                    sArray[i] = string.Format("btrss {0:x2}h,{1}", opcode, opbits);
                }
                else if ((code[i] & 0xf800) == 0x1800)
                {
                    sArray[i] = string.Format("goto {0:x4}h", opK10);
                }
                else if ((code[i] & 0xf800) == 0x1000)
                {
                    sArray[i] = string.Format("call {0:x4}h", opK10);
                }
                else if ((code[i] & 0xff00) == 0x3200)
                {
                    sArray[i] = string.Format("movia {0:x4}h", opK8);
                }
                else if ((code[i] & 0xff00) == 0x3800)
                {
                    sArray[i] = string.Format("addia {0:x4}h", opK8);
                }
                else if ((code[i] & 0xff00) == 0x3400)
                {
                    sArray[i] = string.Format("xoria {0:x4}h", opK8);
                }
                else if ((code[i] & 0xff00) == 0x3600)
                {
                    sArray[i] = string.Format("ioria {0:x4}h", opK8);
                }
                else if ((code[i] & 0xff00) == 0x3e00)
                {
                    sArray[i] = string.Format("subia {0:x4}h", opK8);
                }
                else if ((code[i] & 0xff00) == 0x3a00)
                {
                    sArray[i] = string.Format("andia {0:x4}h", opK8);
                }
                else if ((code[i] & 0xff00) == 0x3c00)
                {
                    sArray[i] = string.Format("retia {0:x4}h", opK8);
                }
                else if ((code[i] & 0xff00) == 0x0000)
                {
                    sArray[i] = string.Format("movar {0:x2}h", opcode);
                }
                else if ((code[i] & 0xff00) == 0x100)
                {
                    sArray[i] = string.Format("clrr {0:x2}h", opcode);
                }
                else if ((code[i] & 0xff00) == 0x0200)
                {
                    sArray[i] = string.Format("comr {0:x2}h,{1}", opcode,opD);
                }
                else if ((code[i] & 0xff00) == 0x0300)
                {
                    sArray[i] = string.Format("movr {0:x2}h,{1}", opcode, opD);
                }
                else if ((code[i] & 0xff00) == 0x0400)
                {
                    sArray[i] = string.Format("andar {0:x2}h,{1}", opcode, opD);
                }
                else if ((code[i] & 0xff00) == 0x0500)
                {
                    sArray[i] = string.Format("addar {0:x2}h,{1}", opcode, opD);
                }
                else if ((code[i] & 0xff00) == 0x0600)
                {
                    sArray[i] = string.Format("decr {0:x2}h,{1}", opcode, opD);
                }
                else if ((code[i] & 0xff00) == 0x0700)
                {
                    sArray[i] = string.Format("decrsz {0:x2}h,{1}", opcode, opD);
                }
                else if ((code[i] & 0xff00) == 0x0800)
                {
                    sArray[i] = string.Format("incr {0:x2}h,{1}", opcode, opD);
                }
                else if ((code[i] & 0xff00) == 0x0900)
                {
                    sArray[i] = string.Format("incrsz {0:x2}h,{1}", opcode, opD);
                }
                else if ((code[i] & 0xff00) == 0x0a00)
                {
                    sArray[i] = string.Format("subar {0:x2}h,{1}", opcode, opD);
                }
                else if ((code[i] & 0xff00) == 0x0b00)
                {
                    sArray[i] = string.Format("xorar {0:x2}h,{1}", opcode, opD);
                }
                else if ((code[i] & 0xff00) == 0x0c00)
                {
                    sArray[i] = string.Format("rlr {0:x2}h,{1}", opcode, opD);
                }
                else if ((code[i] & 0xff00) == 0x0d00)
                {
                    sArray[i] = string.Format("swapr {0:x2}h,{1}", opcode, opD);
                }
                else if ((code[i] & 0xff00) == 0x0e00)
                {
                    sArray[i] = string.Format("rrr {0:x2}h,{1}", opcode, opD);
                }
                else if ((code[i] & 0xff00) == 0x0f00)
                {
                    sArray[i] = string.Format("iorar {0:x2}h,{1}", opcode, opD);
                }
                else if ((code[i] & 0xff00) == 0x3000)
                {
                    sArray[i] = string.Format("adcar {0:x2}h,{1}", opcode, opD);
                }
                else if ((code[i] & 0xff00) == 0x3100)
                {
                    sArray[i] = string.Format("sbcar {0:x2}h,{1}", opcode, opD);
                }
            }

            StringBuilder builder = new StringBuilder();
            for (int i = 0; i < UserRomSize; i++)
            {
                builder.AppendLine(string.Format("{0:x4}    {1:x4}    {2}", i, code[i], sArray[i]));
            }
            return builder;
        }

        private StringBuilder GetDisassemblyCodeSn()
        {
            // Reads the .lst file beside the project and returns every line after the first one
            // containing "begin disassembly code". The inner loop runs to end of file, which also
            // ends the outer loop. A file without the marker gives an empty result.
            StringBuilder builder = new StringBuilder();
            string path = Path.ChangeExtension(CurProject.ProjectPath, ".lst");
            StreamReader reader = new StreamReader(path, Encoding.Default);
            string str = null;
            while ((str=reader.ReadLine())!=null)
            {
                if (str.IndexOf("begin disassembly code")>=0)
                {
                    while ((str = reader.ReadLine()) != null)
                    {
                        builder.AppendLine(str);
                    }
                }
            }
            reader.Close();
            return builder;
        }

        //ProcessorStateEventArgs包含的信息有限，芯片不同，处理方式也不同，可以用switch,case,default　
        //状态包括睡眠，复位
        public void DebugerActuator_OnProcessorState(object sender, ProcessorStateEventArgs e)
        {
            // For stop queries, ReadBuf[5] is read as flags: bit 0 set means stopped, otherwise
            // bit 1 means sleeping, otherwise a zero byte means running. Any other value leaves
            // the state unchanged. For step replies, ReadBuf[8] equal to 1 shows a message and
            // marks the processor stopped and sleeping. Any other command ID throws.
            if (e.Command.CmdID == Commands.CMD_ID_QUERY_STOP)
            {
                if ((e.Command.ReadBuf[5] & 0x01) == 0x01)
                {
                    IDEGlobal.DebugOutput("Machine is stoped");
                    e.State.Tip = "已经停止";
                    e.State.Stop = true;
                }
                else if ((e.Command.ReadBuf[5] & 0x02) == 0x02)
                {
                    IDEGlobal.DebugOutput("Machine is sleeping");
                    e.State.Tip = "睡眠中...";
                    e.State.Stop = false;
                }
                else if (e.Command.ReadBuf[5] == 0x00)
                {
                    IDEGlobal.DebugOutput("Machine is running");
                    e.State.Tip = "运行中...";
                    e.State.Stop = false;
                }
            }
            else if (e.Command.CmdID == Commands.CMD_ID_STEP)
            {
                if (e.Command.ReadBuf[8] == 0x01)
                {
                    IDEGlobal.DebugOutput("Simulator is Sleeping");
                    MessageBox.Show(string.Format("仿真器休眠中", e.Command.ReadBuf[5]), "Info", MessageBoxButtons.OK, MessageBoxIcon.Information);

                    e.State.Tip = "睡眠中...";
                    e.State.Stop = true;
                }
            }
            else
            {
                throw new Exception("未知状态");
            }
        }

        /// <summary>
        /// Maps a register address to the device write address: WriteStartAddr plus the offset
        /// inside the first Ram range that contains it. Example: StartAddr 0x80, Size 0x20 and
        /// WriteStartAddr 0x200 turn 0x85 into 0x205. Returns -1 when no range matches or no RAM
        /// layout is selected.
        /// </summary>
        public int GetRegWriteAddr(int addr)
        {
            if (CurRamInfo!=null)
            {
                for (int i = 0; i < CurRamInfo.Rams.Count; i++)
                {
                    Ram ram = CurRamInfo.Rams[i];
                    if (addr >= ram.StartAddr && addr < ram.StartAddr + ram.Size)
                    {
                        int index = addr - ram.StartAddr;
                        return ram.WriteStartAddr + index;
                    }
                }
            }
                return -1;
        }

        /// <summary>
        /// Same mapping as GetRegWriteAddr, but onto ReadStartAddr, the base that
        /// GetReadDataCmdList also reads from.
        /// </summary>
        public int GetRegReadAddr(int addr)
        {
            if (CurRamInfo != null)
            {
                for (int i = 0; i < CurRamInfo.Rams.Count; i++)
                {
                    Ram ram = CurRamInfo.Rams[i];
                    if (addr >= ram.StartAddr && addr < ram.StartAddr + ram.Size)
                    {
                        int index = addr - ram.StartAddr;
                        return ram.ReadStartAddr + index;
                    }
                }
            }
            return -1;
        }
    }
}
