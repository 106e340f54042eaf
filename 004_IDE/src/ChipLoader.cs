/*
 * Builds a Chip description from a per-chip XML file in the application's configuration\chips
 * folder, and reads or writes single top-level elements of that same file. LoadChip parses the
 * file in fixed sections and fills one property or list of the returned Chip from each. The
 * sections are scalar properties, RAM regions, configuration words and items, special function
 * registers, call and return instruction patterns, compilers, debuggers, editor highlighting names
 * and the EEPROM layout. GetProperty and SetProperty load the file from disk on every call and
 * keep no state between calls. The remaining classes are plain data holders that LoadChip fills
 * for the compiler and configuration-word sections.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows.Forms;
using System.IO;
using System.Xml;
using DebugService;

using System.ComponentModel;


namespace IDE.Src
{
    /// <summary>
    /// All members except the empty constructor are static, so instances carry nothing and no
    /// parsed chip is cached between calls.
    /// </summary>
    public class ChipLoader
    {
        public ChipLoader()
        { 
        }

        /// <summary>
        /// 按照芯片型号进行芯片功能装载
        /// </summary>
        public static Chip LoadChip(string chipName)
        {
            // The result is built up step by step. A required node or attribute that is missing is
            // dereferenced through InnerText or Value and throws a NullReferenceException, which
            // abandons the partly filled chip. The caller therefore gets either a fully parsed
            // chip or an exception.
            Chip chip = new Chip(); 

            // The path is the startup folder plus a fixed relative part. For example, chipName
            // "xy1" gives <startup>\configuration\chips\xy1.chip. The name is inserted as given,
            // with no case change.
            string ChipPath = Application.StartupPath + string.Format("\\configuration\\chips\\{0}.chip", chipName);

            // This check runs before XmlDocument.Load, so an unknown chip name produces this
            // message rather than a FileNotFoundException. GetProperty and SetProperty make no
            // such check.
            if (!File.Exists(ChipPath))
            {
                throw (new Exception(string.Format("该版本不支持芯片[{0}]", chipName)));
            }

            XmlDocument doc = new XmlDocument();
            doc.Load(ChipPath);

            string str = null;
            // i is reused as the out target of every TryParse below. TryParse sets it to 0 when
            // the text does not parse, so malformed or empty numeric text is stored as 0 instead
            // of raising an error.
            int   i = 0;
            #region 读取基本属性
			// chip-name is required and must match the requested name ignoring case, so a file
			// renamed without editing its content fails here. The stored Name is upper-cased: a
			// request for "xy1" with content "Xy1" passes and stores "XY1".
			str = doc.SelectSingleNode("/chip/chip-name").InnerText;
			if (chipName.ToLower() != str.ToLower())
			{
				throw (new Exception(string.Format("芯片{0}的配置项错误:ERROR:{1}", chipName, "chip-name")));
			}
            chip.Name = str.ToUpper();

            str = doc.SelectSingleNode("/chip/chip-id").InnerText;
            // This is parsed as hexadecimal with no 0x prefix allowed. "1A2B" gives 6699, while
            // "0x1A2B" fails and leaves 0.
            Int32.TryParse(str, System.Globalization.NumberStyles.HexNumber, System.Globalization.CultureInfo.InvariantCulture, out i);
            chip.ChipID = i;

			// The element is optional. DebugChipID stays 0 when chip-id-debug is absent, and also
			// when it is present but not valid hex.
			chip.DebugChipID = 0;
			XmlNode debugChipIdNode = doc.SelectSingleNode("/chip/chip-id-debug");
			if (debugChipIdNode != null)
			{
				str = debugChipIdNode.InnerText;
				Int32.TryParse(str, System.Globalization.NumberStyles.HexNumber, System.Globalization.CultureInfo.InvariantCulture, out i);
				chip.DebugChipID = i;
			}

            // The elements from chip-ver through clang-inc are all required, because
            // SelectSingleNode returns null for a missing one and the InnerText access then
            // throws. The version, size and count fields are decimal, so hex text such as "1F"
            // fails and becomes 0.
            str = doc.SelectSingleNode("/chip/chip-ver").InnerText;
            Int32.TryParse(str, out i);
            chip.ChipVer = i;

            str = doc.SelectSingleNode("/chip/ccs-file-ver").InnerText;
            Int32.TryParse(str, out i);
            chip.CCSFileVer = i;
            
            str = doc.SelectSingleNode("/chip/ram-size").InnerText;
            Int32.TryParse(str,out i);
            chip.RamSize = i;

            str = doc.SelectSingleNode("/chip/otp-body-size").InnerText;
            Int32.TryParse(str, out i);
            chip.OtpBodySize = i;

            str = doc.SelectSingleNode("/chip/user-rom-size").InnerText;
            Int32.TryParse(str, out i);
            chip.UserRomSize = i;


            // The hex text is parsed into a signed int and then cast to uint. "FFFFFFFF" parses as
            // -1 and the cast turns it back into 0xFFFFFFFF, so the full 32-bit range round-trips.
            str = doc.SelectSingleNode("/chip/reset-addr").InnerText;
            Int32.TryParse(str, System.Globalization.NumberStyles.HexNumber, System.Globalization.CultureInfo.InvariantCulture, out i);
            chip.ResetAddr = (uint)i;

			// The value is stored as written and is not compared with the number of config-word
			// elements parsed further down.
			str = doc.SelectSingleNode("/chip/config-word-count").InnerText;
			Int32.TryParse(str, out i);
			chip.ConfigCountInChip = i;

            str = doc.SelectSingleNode("/chip/stack-level").InnerText;
            Int32.TryParse(str, out i);
            chip.StackLevel = i;

            str = doc.SelectSingleNode("/chip/max-breakpoint").InnerText;
            Int32.TryParse(str, out i);
            chip.MaxBreakPoint = i;

            str = doc.SelectSingleNode("/chip/description").InnerText;
            chip.Description = str;

            str = doc.SelectSingleNode("/chip/asm-inc").InnerText;
            chip.AsmInc = str;

            str = doc.SelectSingleNode("/chip/clang-inc").InnerText;
            chip.CLangInc = str;
            #endregion
            
            #region 读取芯片Ram区配置项
            // The rams section is optional. Every child of rams is taken as a RAM region whatever
            // its element name, and needs start-addr (hex) and length (decimal) attributes. Inside
            // a region, only children named ram-segment become Ram entries; other children are
            // skipped.
            XmlNode ramsNode = doc.SelectSingleNode("/chip/rams");
            if (ramsNode != null)
            {
                for (int j = 0; j < ramsNode.ChildNodes.Count; j++)
                {
                    XmlNode xr = ramsNode.ChildNodes[j]; 
                    RamInfo radd = new RamInfo();
                    var att = xr.Attributes["mode"];
                    if (att != null)
                    {
                        // Modes are split on commas and lower-cased but not trimmed, so mode="ASM,
                        // C" stores "asm" and " c". The SFR, compiler and debugger sections split
                        // modes the same way.
                        string[] modelist = att.Value.Split(',');
                        for (int mm = 0; mm < modelist.Length; mm++)
                        {
                            radd.Mode.Add(modelist[mm].ToLower());
                        }
                    }
                    str = xr.Attributes["start-addr"].Value;
                    Int32.TryParse(str, System.Globalization.NumberStyles.HexNumber, System.Globalization.CultureInfo.InvariantCulture, out i);
                    radd.StartAddr = (UInt32)i;

                    str = xr.Attributes["length"].Value;
                    Int32.TryParse(str, out i);
                    // Length is decimal while the start address is hex. start-addr="100"
                    // length="256" therefore describes a region of length 256 starting at 0x100.
                    radd.Length = (UInt32)i;
                    for (int k = 0; k < xr.ChildNodes.Count; k++)
                    {
                        XmlNode xrr = xr.ChildNodes[k];
                        att = null;
                        if (xrr.Name.ToLower() == "ram-segment")
                        {
                            Ram r = new Ram();

                            str = xrr.Attributes["start-addr"].Value;
                            Int32.TryParse(str, System.Globalization.NumberStyles.HexNumber, System.Globalization.CultureInfo.InvariantCulture, out i);
                            r.StartAddr = i;
                            
                            str = xrr.Attributes["size"].Value;
                            Int32.TryParse(str, out i);
                            r.Size = i;

                            // The address fallbacks chain differently. read-addr defaults to
                            // start-addr, write-addr defaults to the already resolved read
                            // address, and value-addr falls back to start-addr. With
                            // start-addr="20" and only read-addr="A0", read and write become 0xA0
                            // while value stays 0x20.
                            att = xrr.Attributes["read-addr"];
                            if (att != null)
                            {
                                str = att.Value;
                                Int32.TryParse(str, System.Globalization.NumberStyles.HexNumber, System.Globalization.CultureInfo.InvariantCulture, out i);
                                r.ReadStartAddr = i;
                            }
                            else
                            {
                                r.ReadStartAddr = r.StartAddr;
                            }
                            att = xrr.Attributes["write-addr"];
                            if (att != null)
                            {
                                str = att.Value;
                                Int32.TryParse(str, System.Globalization.NumberStyles.HexNumber, System.Globalization.CultureInfo.InvariantCulture, out i);
                                r.WriteStartAddr = i;
                            }
                            else
                            {
                                r.WriteStartAddr = r.ReadStartAddr;
                            }
                            att = xrr.Attributes["value-addr"];
                            if (att != null)
                            {
                                str = att.Value;
                                Int32.TryParse(str, System.Globalization.NumberStyles.HexNumber, System.Globalization.CultureInfo.InvariantCulture, out i);
                                r.ValueAddr = i;
                            }
                            else
                            {
                                r.ValueAddr = r.StartAddr;
                            }
                            // For visiable, only the text "true" in any case keeps the segment
                            // visible; any other text hides it. When the attribute is absent the
                            // segment is visible.
                            att = xrr.Attributes["visiable"];
                            if (att != null)
                            {
                                str = att.Value;
                                r.Visable =  (str.ToLower() == "true" ? true : false);
                            }
                            else
                            {
                                r.Visable = true;
                            }

							// bank is decimal. It is 0 when absent, and also when the text does
							// not parse.
							att = xrr.Attributes["bank"];
							if (att != null)
							{
								str = att.Value;
								Int32.TryParse(str, out i);
								r.Bank = i;
							}
							else
							{
								r.Bank = 0;
							}


                            radd.Rams.Add(r);
                        }
                    }
                    chip.RamInfoList.Add(radd);
                }
            }            
            #endregion

            #region 读取芯片配置项
            // Children are read in document order, and that order matters. index remembers the
            // index of the latest config-word seen, and a config-item without its own config-index
            // is bound to it. A config-word with index="1" followed by two config-items without
            // config-index gives both items ConfigIndex 1. An item placed before any config-word
            // gets 0.
            XmlNode configsNode = doc.SelectSingleNode("/chip/configs");
            if(configsNode != null)
            {
				int index = 0;
				for (int k = 0; k < configsNode.ChildNodes.Count; k++)
                {
                    XmlNode xc = configsNode.ChildNodes[k];

					if (xc.Name.ToLower() == "config-word")
					{
						ConfigWord cw = new ConfigWord();

						// index, or-value, and-value and mapto are all required. or-value and
						// and-value are hex; index and mapto are decimal. A value that fails to
						// parse is stored as 0, not as the ConfigWord constructor defaults.
						str = xc.Attributes["index"].Value;
						Int32.TryParse(str, out i);
						cw.Index = i;
						index = i;

						str = xc.Attributes["or-value"].Value;
						Int32.TryParse(str, System.Globalization.NumberStyles.HexNumber, System.Globalization.CultureInfo.InvariantCulture, out i);
						cw.OrValue = i;

						str = xc.Attributes["and-value"].Value;
						Int32.TryParse(str, System.Globalization.NumberStyles.HexNumber, System.Globalization.CultureInfo.InvariantCulture, out i);
						cw.AndValue = i;

						str = xc.Attributes["mapto"].Value;
						Int32.TryParse(str, out i);
						cw.MapTo = i;
						chip.ConfigWordList.Add(cw);
					}

					if (xc.Name.ToLower() == "config-item")
					{
						// name, width, offset, default-value and enable are required. The default
						// text is copied unchanged into CurrentValue, so a freshly loaded item
						// starts at its default. enable is true only for the text "true" in any
						// case.
						XmlAttribute att = null;
						ConfigWordItem cf = new ConfigWordItem();
						cf.Name = xc.Attributes["name"].Value;
						str = xc.Attributes["width"].Value;
						Int32.TryParse(str, out i);
						cf.Width = i;
						str = xc.Attributes["offset"].Value;
						Int32.TryParse(str, out i);
						cf.Offset = i;
						str = xc.Attributes["default-value"].Value;
						cf.defaultValue = str;
						cf.CurrentValue = str;
						str = xc.Attributes["enable"].Value;
						cf.Enable = (str.ToLower() == "true" ? true : false);

						att = xc.Attributes["config-index"];
						if (att != null)
						{
							str = att.Value;
							Int32.TryParse(str, out i);
							cf.ConfigIndex = i;
						}
						else
						{
							cf.ConfigIndex = index;
						}

						att = xc.Attributes["save-to"];
						if (att != null)
						{
							cf.SaveTo = att.Value;
						}

						// value-type defaults to "int" and record-id defaults to the item's name.
						// RecordID is then copied into each CCS record built below, so the records
						// of items that share a record-id carry the same Name.
						att = xc.Attributes["value-type"];
						if (att != null)
						{
							cf.ValueType = att.Value;
						}
						else
						{
							cf.ValueType = "int";
						}

						att = xc.Attributes["record-id"];
						if (att != null)
						{
							cf.RecordID = att.Value;
						}
						else
						{
							cf.RecordID = cf.Name;
						}


						for (int j = 0; j < xc.ChildNodes.Count; j++)
						{
							XmlNode xcc = xc.ChildNodes[j];
							if (xcc.Name.ToLower() == "config-item-value")
							{
								ConfigWordItemValue cp = new ConfigWordItemValue();
								cp.Name = xcc.Attributes["name"].Value;
								str = xcc.Attributes["value"].Value;
								cp.Value = str;

								// Selection is an exact, case-sensitive string match against the
								// default text, so default-value="01" does not select a value
								// written "1". With no match SelectedValueItem stays null; with
								// duplicate matches the last one wins.
								if (cf.CurrentValue == cp.Value)
								{
									cf.SelectedValueItem = cp;
								}

								cp.Notice = xcc.InnerText;

								// Unlike most addresses in this file, ccs-addr is parsed as
								// decimal, and once it is present ccs-value becomes required (also
								// decimal). Each record takes the item's RecordID as its Name and
								// "ccs" as its destination.
								att = xcc.Attributes["ccs-addr"];
								if (att != null)
								{
									str = att.Value;
									Int32.TryParse(str, out i);
									cp.CcsRd = new CcsRecordItem();
									cp.CcsRd.Addr = (uint)i;
									cp.CcsRd.Name = cf.RecordID;
									cp.CcsRd.Destination = "ccs";

									Int32.TryParse(xcc.Attributes["ccs-value"].Value, out i);
									cp.CcsRd.Value = i;
								}
								cf.ConfigValueList.Add(cp);
							}
							else if (xcc.Name.ToLower() == "description")
							{
								cf.Description = xcc.InnerText;
							}

						}
						chip.ConfigItemList.Add(cf);
					}
                }
            }
            #endregion
            
            #region 读取芯片SFR
            // The data has three levels. Each child of sfrs is a register group with optional
            // modes, each of its children is a register, and each register's children are bit
            // entries. No level checks element names.
            XmlNode sfrsNode = doc.SelectSingleNode("/chip/sfrs");
            if (sfrsNode != null)
            {
                for (int k = 0; k < sfrsNode.ChildNodes.Count;k++)
                {
                    XmlNode xs = sfrsNode.ChildNodes[k];
                    SfrInfo sReg = new SfrInfo();
                    XmlAttribute att = xs.Attributes["mode"];
                    if (att != null)
                    {
                        string[] modelist = att.Value.Split(',');
                        for (int mm = 0; mm < modelist.Length; mm++)
                        {
                            sReg.Mode.Add(modelist[mm].ToLower());
                        }
                    }
                    for (int j = 0; j < xs.ChildNodes.Count; j++)
                    {
                        XmlNode xss = xs.ChildNodes[j];
                        att = null;
                        Sfr s = new Sfr();
                        // name and addr are required, and addr is hex. The read, write and value
                        // fallbacks follow the same chain as RAM segments: read from addr, write
                        // from read, value from addr.
                        s.Name = xss.Attributes["name"].Value;
                        str = xss.Attributes["addr"].Value;
                        Int32.TryParse(str, System.Globalization.NumberStyles.HexNumber, System.Globalization.CultureInfo.InvariantCulture, out i);
                        s.Addr = i;
                        
                        
                        att = xss.Attributes["read-addr"];
                        if (att != null)
                        {
                            str = att.Value;
                            Int32.TryParse(str, System.Globalization.NumberStyles.HexNumber, System.Globalization.CultureInfo.InvariantCulture, out i);
                            s.ReadAddr = i;
                        }
                        else
                        {
                            s.ReadAddr = s.Addr;
                        }
                        
                        att = xss.Attributes["write-addr"];
                        if (att != null)
                        {
                            str = att.Value;
                            Int32.TryParse(str, System.Globalization.NumberStyles.HexNumber, System.Globalization.CultureInfo.InvariantCulture, out i);
                            s.WriteAddr = i;
                        }
                        else
                        {
                            s.WriteAddr = s.ReadAddr;
                        }
                        
                        att = xss.Attributes["value-addr"];
                        if (att != null)
                        {
                            str = att.Value;
                            Int32.TryParse(str, System.Globalization.NumberStyles.HexNumber, System.Globalization.CultureInfo.InvariantCulture, out i);
                            s.ValueAddr = i;
                        } 
                        else
                        {
                            s.ValueAddr = s.Addr;
                        }

                        // For addr-visiable, only "true" in any case shows the address; any other
                        // text hides it, and an absent attribute means it is shown.
                        att = xss.Attributes["addr-visiable"];
                        if (att != null)
                        {
                            s.AddrVisable = (att.Value.ToLower() == "true" ? true : false);
                        }
                        else
                        {
                            s.AddrVisable = true;
                        }


						att = xss.Attributes["bank"];
						if (att != null)
						{
							str = att.Value;
							Int32.TryParse(str, out i);
							s.Bank = i;
						}
						else
						{
							s.Bank = 0;
						}

                        
                        // Bit entries reuse the Sfr type, with Addr holding the bit's offset
                        // rather than an address. Without an offset attribute, the bit's position
                        // among the register's children is used, so bits listed without offsets
                        // count up from 0 in document order. Each bit copies the register's
                        // resolved addresses and bank, so those must be set before this loop runs.
                        for (int jj = 0; jj < xss.ChildNodes.Count; jj++)
                        {
                            Sfr ss = new Sfr();
                            XmlNode xb = xss.ChildNodes[jj];
                            ss.Name = xb.Attributes["name"].Value;
                            att = xb.Attributes["offset"];
                            if (att != null)
                            {
                                str = att.Value;
                                Int32.TryParse(str, out i);
                                ss.Addr = i;
                            }
                            else
                            {
                                ss.Addr = jj;
                            }
                            ss.ReadAddr = s.ReadAddr;
                            ss.WriteAddr = s.WriteAddr;
                            ss.ValueAddr = s.ValueAddr;
                            ss.ValueVisable = s.ValueVisable;
							ss.Bank = s.Bank;
                            s.Bits.Add(ss);
                        }
                        sReg.Sfrs.Add(s);
                    }

                    chip.SfrInfoList.Add(sReg);
                }
            }
            #endregion


            #region 读取inst
            // Only inst elements named call or return (any case) are kept; others are ignored.
            // value and mask-value are both required and hex: value="2000" mask-value="F800"
            // stores 8192 and 63488.
            XmlNode instsNode = doc.SelectSingleNode("/chip/insts");
            if (instsNode != null)
            {
                for (int k = 0; k < instsNode.ChildNodes.Count; k++)
                {
                    XmlNode xi = instsNode.ChildNodes[k];
                    if (xi.Name.ToLower() == "inst")
                    {
                        string type = xi.Attributes["name"].Value;

                        if (type.ToLower() == "call")
                        {
                            InstItem item = new InstItem();
                            str = xi.Attributes["value"].Value;
                            Int32.TryParse(str, System.Globalization.NumberStyles.HexNumber, System.Globalization.CultureInfo.InvariantCulture, out i);
                            item.Value = i;
                            str = xi.Attributes["mask-value"].Value;
                            Int32.TryParse(str, System.Globalization.NumberStyles.HexNumber, System.Globalization.CultureInfo.InvariantCulture, out i);
                            item.MaskValue = i;
                            chip.CallInsts.Add(item);
                        }
                        else if (type.ToLower() == "return")
                        {
                            InstItem item = new InstItem();
                            str = xi.Attributes["value"].Value;
                            Int32.TryParse(str, System.Globalization.NumberStyles.HexNumber, System.Globalization.CultureInfo.InvariantCulture, out i);
                            item.Value = i;
                            str = xi.Attributes["mask-value"].Value;
                            Int32.TryParse(str, System.Globalization.NumberStyles.HexNumber, System.Globalization.CultureInfo.InvariantCulture, out i);
                            item.MaskValue = i;
                            chip.ReturnInsts.Add(item);
                        }
                    }

                }
            }
            #endregion

            // Every child of compilers yields a CompilerInfo with its modes. compiler-item entries
            // are read only when the child is named compiler, so a child with another name still
            // adds an entry whose item list is empty.
            XmlNode compilersNode = doc.SelectSingleNode("/chip/compilers");
            if (compilersNode != null)
            {
                for (int k = 0; k < compilersNode.ChildNodes.Count; k++)
                {
                    XmlNode xc = compilersNode.ChildNodes[k];

                    CompilerInfo ca = new CompilerInfo();
                    XmlAttribute att = null;
                    att = xc.Attributes["mode"];
                    if (att != null)
                    {
                        string[] modelist = att.Value.Split(',');
                        for (int mm = 0; mm < modelist.Length; mm++)
                        {
                            ca.Mode.Add(modelist[mm].ToLower());
                        }
                    }

                    if (xc.Name.ToLower() == "compiler")
                    {
                        for (int j = 0; j < xc.ChildNodes.Count; j++)
                        {
                            XmlNode xcc = xc.ChildNodes[j];
                            if (xcc.Name.ToLower() == "compiler-item")
                            {
                                CompilerItemInfo item = new CompilerItemInfo();
                                // type, name and command-path are required. out-type defaults to
                                // "ccs", matching the CompilerItemInfo constructor. If several
                                // option elements appear, the text of the last one is kept.
                                item.Type = xcc.Attributes["type"].Value;
                                item.Name = xcc.Attributes["name"].Value;
                                item.CommandPath = xcc.Attributes["command-path"].Value;
                                att = xcc.Attributes["out-type"];
                                if (att != null)
                                {
                                    item.OutType = att.Value;
                                }
                                else
                                {
                                    item.OutType = "ccs";
                                }
                                for (int jj = 0; jj < xcc.ChildNodes.Count; jj++)
                                {
                                    XmlNode xb = xcc.ChildNodes[jj];
                                    if (xb.Name.ToLower() == "option")
                                    {
                                        item.Option = xb.InnerText;
                                    }
                                    else if (xb.Name.ToLower() == "action-before-compile")
                                    {
                                        // Pre-compile and post-compile actions are read the same
                                        // way. name and command-path are required, the element's
                                        // text becomes the option string, and IgnoreErr is set
                                        // only when ignore-error is present; otherwise it keeps
                                        // the IdeAction default.
                                        for (int m = 0; m < xb.ChildNodes.Count; m++)
                                        {
                                            XmlNode xbb = xb.ChildNodes[m];
                                            if (xbb.Name.ToLower() == "action-item")
                                            {
                                                IdeAction ia = new IdeAction();
                                                ia.Name = xbb.Attributes["name"].Value;
                                                ia.CommandPath = xbb.Attributes["command-path"].Value;

                                                att = xbb.Attributes["ignore-error"];
                                                if (att != null)
                                                {
                                                    ia.IgnoreErr = (att.Value.ToLower() == "true" ? true : false);
                                                }
                                                ia.Option = xbb.InnerText;
                                                item.ActionBeforeList.Add(ia);
                                            }
                                        }

                                    }
                                    else if (xb.Name.ToLower() == "action-after-compile")
                                    {
                                        for (int m = 0; m < xb.ChildNodes.Count; m++)
                                        {
                                            XmlNode xbb = xb.ChildNodes[m];
                                            if (xbb.Name.ToLower() == "action-item")
                                            {
                                                IdeAction ia = new IdeAction();
                                                ia.Name = xbb.Attributes["name"].Value;
                                                ia.CommandPath = xbb.Attributes["command-path"].Value;

                                                att = xbb.Attributes["ignore-error"];
                                                if (att != null)
                                                {
                                                    ia.IgnoreErr = (att.Value.ToLower() == "true" ? true : false);
                                                }
                                                ia.Option = xbb.InnerText;
                                                item.ActionAfterList.Add(ia);
                                            }
                                        }
                                    }
                                }
                                ca.CompilerItemInfoList.Add(item);
                            }
                        }
                    }
                    
                    chip.CompilerInfoList.Add(ca);
                }
            }

            #region 调试器部分
            // Unlike compilers, a DebugerInfo is added to the chip only when the child is named
            // debuger, although its modes are parsed before that name check.
            XmlNode debugersNode = doc.SelectSingleNode("/chip/debugers");
            if (debugersNode != null)
            {
                for (int k = 0; k < debugersNode.ChildNodes.Count; k++)
                {
                    XmlNode xc = debugersNode.ChildNodes[k];

                    DebugerInfo da = new DebugerInfo(); 
                    XmlAttribute att = null;

                    att = xc.Attributes["mode"];
                    if (att != null)
                    {
                        string[] modelist = att.Value.Split(',');
                        for (int mm = 0; mm < modelist.Length; mm++)
                        {
                            da.Mode.Add(modelist[mm].ToLower());
                        }
                    }

                    if (xc.Name.ToLower() == "debuger")
                    {
                        for (int j = 0; j < xc.ChildNodes.Count; j++)
                        {
                            XmlNode xcc = xc.ChildNodes[j];
                            if (xcc.Name.ToLower() == "pc-addr")
                            {
                                // Once pc-addr is present, both pcl and pch are required hex
                                // attributes.
                                str = xcc.Attributes["pcl"].Value;
                                Int32.TryParse(str, System.Globalization.NumberStyles.HexNumber, System.Globalization.CultureInfo.InvariantCulture, out i);
                                da.PCL = (uint)i;
                                str = xcc.Attributes["pch"].Value;
                                Int32.TryParse(str, System.Globalization.NumberStyles.HexNumber, System.Globalization.CultureInfo.InvariantCulture, out i);
                                da.PCH = (uint)i;
                            }
                            else if (xcc.Name.ToLower() == "device")
                            {
                                // Each device keeps a reference back to its DebugerInfo through
                                // Owner. type and version are required decimal values.
                                // firmeware-id is hex, with -1 marking it absent, and this parse
                                // uses the current culture instead of the invariant one used
                                // elsewhere.
                                DeviceInfo di = new DeviceInfo(); 
                                di.Owner = da;
                                str = xcc.Attributes["type"].Value;
                                Int32.TryParse(str, out i);
                                di.Type = i;
                                str = xcc.Attributes["version"].Value;
                                Int32.TryParse(str, out i);
                                di.Version = i;

                                att = xcc.Attributes["firmeware-id"];
                                if (att != null)
                                {
                                    str = att.Value;
                                    Int32.TryParse(str, System.Globalization.NumberStyles.HexNumber, System.Globalization.CultureInfo.CurrentCulture, out i);
                                    di.FirmewareID = i;
                                }
                                else
                                {
                                    di.FirmewareID = -1;
                                }



                                for (int jj = 0; jj < xcc.ChildNodes.Count; jj++)
                                {
                                    XmlNode xb = xcc.ChildNodes[jj];
                                    if (xb.Name.ToLower() == "simulator")
                                    {
                                        // Only simulator children are read. type, version,
                                        // code-first, config-item and config-item-id are all
                                        // required. code-first and config-item are true only for
                                        // the text "true" in any case.
                                        SimulatorInfo si = new SimulatorInfo();
                                        str = xb.Attributes["type"].Value;
                                        Int32.TryParse(str, out i);
                                        si.Type = i;
                                        str = xb.Attributes["version"].Value;
                                        Int32.TryParse(str, out i);
                                        si.Version = i;
                                        str = xb.Attributes["code-first"].Value;
                                        si.CodeFirst = (str.ToLower() == "true" ? true : false);
                                        str = xb.Attributes["config-item"].Value;
                                        si.ConfigItem = (str.ToLower() == "true" ? true : false);
                                        str = xb.Attributes["config-item-id"].Value;
                                        Int32.TryParse(str, out i);
                                        si.ConfigItemId = i;


                                        // The simulator's firmeware-id is taken from the enclosing
                                        // device element, not from the simulator element. Every
                                        // simulator under one device therefore gets the device's
                                        // id, or -1.
                                        att = xcc.Attributes["firmeware-id"];
                                        if (att != null)
                                        {
                                            str = att.Value;
                                            Int32.TryParse(str, System.Globalization.NumberStyles.HexNumber, System.Globalization.CultureInfo.CurrentCulture, out i);
                                            si.FirmewareID = i;
                                        }
                                        else
                                        {
                                            si.FirmewareID = -1;
                                        }




                                        di.SimulatorList.Add(si);

                                        
                                    }
                                }
                                da.DebugDeviceList.Add(di);




    
                            }
                            else if (xcc.Name.ToLower() == "config-word-addr")
                            {
                                // The text of config-word-addr is parsed as hex; unparsable text
                                // gives 0.
                                str = xcc.InnerText;
                                Int32.TryParse(str, System.Globalization.NumberStyles.HexNumber, System.Globalization.CultureInfo.InvariantCulture, out i);
                                da.ConfigWordAddr = i;
                            }
                            else if (xcc.Name.ToLower() == "debuger-asm")
                            {
                                da.DebugerAsm = xcc.InnerText;
                            }
                            else if (xcc.Name.ToLower() == "debuger-c")
                            {
                                da.DebugerC = xcc.InnerText;
                            }
                            else if (xcc.Name.ToLower() == "action-before-debug-start")
                            {
                                // Actions before and after debug start are parsed the same way as
                                // compile actions, but are added to the DebugerInfo's own lists.
                                for (int m = 0; m < xcc.ChildNodes.Count; m++)
                                {
                                    XmlNode xbb = xcc.ChildNodes[m];
                                    if (xbb.Name.ToLower() == "action-item")
                                    {
                                        IdeAction ia = new IdeAction();
                                        ia.Name = xbb.Attributes["name"].Value;
                                        ia.CommandPath = xbb.Attributes["command-path"].Value;
                                        att = xbb.Attributes["ignore-error"];
                                        if (att != null)
                                        {
                                            ia.IgnoreErr = (att.Value.ToLower() == "true" ? true : false);
                                        }
                                        ia.Option = xbb.InnerText;
                                        da.ActionBeforeList.Add(ia);
                                    }
                                }
                            }
                            else if (xcc.Name.ToLower() == "action-after-debug-start")
                            {
                                for (int m = 0; m < xcc.ChildNodes.Count; m++)
                                {
                                    XmlNode xbb = xcc.ChildNodes[m];
                                    if (xbb.Name.ToLower() == "action-item")
                                    {
                                        IdeAction ia = new IdeAction();
                                        ia.Name = xbb.Attributes["name"].Value;
                                        ia.CommandPath = xbb.Attributes["command-path"].Value;
                                        att = xbb.Attributes["ignore-error"];
                                        if (att != null)
                                        {
                                            ia.IgnoreErr = (att.Value.ToLower() == "true" ? true : false);
                                        }
                                        ia.Option = xbb.InnerText;
                                        da.ActionAfterList.Add(ia);
                                    }
                                }
                            }
                        }
                        chip.DebugerInfoList.Add(da);
                    }
                }
                
                
            }



            #endregion

            #region 语言编辑器配置
            // Both c-lang and asm-lang, each with a name attribute, are required. There is no null
            // check here, so a chip file without them fails to load at this point.
            XmlNode cLangNode = doc.SelectSingleNode("/chip/editor-language/c-lang");
            chip.CHighLightName = cLangNode.Attributes["name"].Value;
            XmlNode asmLangNode = doc.SelectSingleNode("/chip/editor-language/asm-lang");
            chip.AsmHighLightName = asmLangNode.Attributes["name"].Value;


            #endregion
            // 读芯片EEPROM布局配置信息
            // 设置EEPROM 布局
            XmlNode eepromNode = doc.SelectSingleNode("/chip/eeprom");
            // EEPROM data is optional and is assigned to the chip only when the eeprom element
            // exists. size is decimal, while addr and update-addr are hex. A missing child leaves
            // that field at its EEPROMInfo default, and a repeated child overwrites the earlier
            // value.
            if (eepromNode != null)
            {
                EEPROMInfo eepInfo = new EEPROMInfo();
                for (int i1 = 0; i1 < eepromNode.ChildNodes.Count; ++i1)
                {
                    XmlNode xn = eepromNode.ChildNodes[i1];
                    if (xn.Name.ToLower() == "size")
                    {
                        str =xn.InnerText; 
                        Int32.TryParse(str, out i);
                        eepInfo.Size = i;
                    }
                    else if (xn.Name.ToLower() == "addr")
                    {
                        str = xn.InnerText;
                        Int32.TryParse(str, System.Globalization.NumberStyles.HexNumber, System.Globalization.CultureInfo.InvariantCulture, out i);
                        eepInfo.StartAddr = i;
                    }
                    else if(xn.Name.ToLower() == "update-addr")
                    {
                        str = xn.InnerText;
                        Int32.TryParse(str, System.Globalization.NumberStyles.HexNumber, System.Globalization.CultureInfo.InvariantCulture, out i);
                        eepInfo.ValueAddr = i;
                    }
                }
                chip.EEPROM = eepInfo;
            }
            // Sections absent from the file leave the matching Chip lists or properties as the
            // Chip constructor set them.
            return chip;
        }


        /// <summary>
        /// Returns the text of the first node matched by /chip/ followed by propertyName, so the
        /// name acts as an XPath step. When there is no match it returns "", which callers cannot
        /// tell apart from an element with empty text. A missing chip file surfaces as the
        /// exception from XmlDocument.Load.
        /// </summary>
        public static string GetProperty(string chipName, string propertyName)
        {
            string ChipPath = Application.StartupPath +  string.Format("\\configuration\\chips\\{0}.chip",chipName); 
            XmlDocument doc = new XmlDocument();
            doc.Load(ChipPath);

            XmlNode pn = doc.SelectSingleNode(string.Format("/chip/{0}", propertyName));
            if (pn != null)
            {
                IDEGlobal.DebugOutput(string.Format("chip_settings : Get Node [{0}] Value [{1}]", propertyName, pn.InnerText));
                return pn.InnerText;
            }
            else
            {
                IDEGlobal.DebugOutput(string.Format("chip_settings : Node [{0}] is null", propertyName));
                return "";
            }
            
        }
        /// <summary>
        /// Writes the text of the named root child and saves the whole document back to the chip
        /// file, creating the element as the root's last child if it does not exist. propertyName
        /// is used both as an XPath step and as a new element name, so creation works only for a
        /// plain element name. Later LoadChip or GetProperty calls see the change because both
        /// reload the file.
        /// </summary>
        public static void SetProperty(string chipName, string propertyName, string propertyValue)
        {
            string ChipPath = Application.StartupPath + string.Format("\\configuration\\chips\\{0}.chip", chipName);
            XmlDocument doc = new XmlDocument();
            doc.Load(ChipPath);
            
            XmlNode xn = doc.SelectSingleNode(string.Format("/chip/{0}", propertyName));
            if (xn == null)
            {
                XmlNode pdNode = doc.CreateElement(string.Format("{0}", propertyName));

                // "chip" is evaluated relative to the document node, so it selects the root
                // element itself.
                XmlNode cNode = doc.SelectSingleNode("chip");
                cNode.InsertAfter(pdNode, cNode.LastChild);
                xn = pdNode;
            }

            xn.InnerText = propertyValue;
            doc.Save(ChipPath);
            IDEGlobal.DebugOutput(string.Format("chip_settings : Set Node [{0}] Value [{1}]", propertyName, propertyValue));
        }


    }


    /// <summary>
    /// Groups the compiler-item entries parsed from one child of compilers together with that
    /// child's lower-cased mode list.
    /// </summary>
    public class CompilerInfo
    {
        public List<string> Mode { get; set; }
        /// <summary>
        /// The setter is private, so the list cannot be replaced from outside; LoadChip fills it
        /// with Add.
        /// </summary>
        public List<CompilerItemInfo> CompilerItemInfoList { get; private set; }

        public CompilerInfo()
        {
            Mode = new List<string>();
            CompilerItemInfoList = new List<CompilerItemInfo>();
        }

        /// <summary>
        /// Each mode is followed by a space, so ["asm","c"] gives "Mode:asm c ". Each item then
        /// appends its own multi-line text.
        /// </summary>
        public override string ToString()
        {
            string smode = "";
            for (int i = 0; i < Mode.Count; i++)
            {
                smode += Mode[i] + " ";
            }
            StringBuilder sb = new StringBuilder();
            sb.Append(string.Format("Mode:{0}\n", smode));
            sb.Append("Compilers Info:\n");
            for (int i = 0; i < CompilerItemInfoList.Count; i++)
            {
                sb.Append(CompilerItemInfoList[i]);
            }

            return sb.ToString();
        }

    }

    public class CompilerItemInfo
    {
        public string Type { get; set; }
        public string Name { get; set; }
        public string OutType { get; set; }
        public string CommandPath { get; set; }
        public string Option { get; set; }
        public List<IdeAction> ActionBeforeList { get; private set; }
        public List<IdeAction> ActionAfterList { get; private set; }

        public CompilerItemInfo()
        {
            // OutType starts as "ccs", so items built outside the loader get the same default the
            // loader applies.
            OutType = "ccs";
            ActionBeforeList = new List<IdeAction>();
            ActionAfterList = new List<IdeAction>();
        }

        /// <summary>
        /// Prints type, name, command path and option, then each action through the action type's
        /// own ToString. OutType is not printed.
        /// </summary>
        public override string ToString()
        {

            StringBuilder sb = new StringBuilder();
            sb.Append("Compiler Item Info:\n");
            sb.Append(string.Format("Type:{0} Name:{1} CommandPath:{2} Option:{3}\n", Type, Name, CommandPath, Option));
            sb.Append("Action Before Compile:\n");
            for (int i = 0; i < ActionBeforeList.Count; i++)
            {
                sb.Append(ActionBeforeList[i]);
            }
            sb.Append("Action After Compile:\n");
            for (int i = 0; i < ActionAfterList.Count; i++)
            {
                sb.Append(ActionAfterList[i]);
            }
            

            return sb.ToString();
        }

    }




    /// <summary>
    /// 配置字信息
    /// </summary>

    public class ConfigWord
    {
        public int Index { get; set; }
        public int OrValue { get; set; }
        public int AndValue { get; set; }
        public int MapTo { get; set; }

        /// <summary>
        /// These defaults apply only to words built directly. LoadChip overwrites all four fields
        /// from required attributes and stores 0 when a value fails to parse.
        /// </summary>
        public ConfigWord()
        {
            Index = 0;
            OrValue = 0;
            AndValue = 0xffff;
            MapTo = -1;
        }
    }

    /// <summary>
    /// 配置字界面数据
    /// </summary>
    public class ConfigWordItem
    {
        public string Name { get; set; }
        public int Width { get; set; }
        public int Offset { get; set; }
        /// <summary>
        /// The default held as text. During loading it is compared with each value's Value to pick
        /// SelectedValueItem.
        /// </summary>
        public string defaultValue { get; set; }
        public bool Enable { get; set; }


        /// <summary>
        /// LoadChip sets this to the default text, so a freshly loaded item's current value equals
        /// its default.
        /// </summary>
        public string CurrentValue { get; set; }
        public int ConfigIndex { get; set; } // 配置字索引

        public string Description { get; set; }
        #region ccs compiler set
        public string SaveTo { get; set; } // ccs only
        #endregion
        #region value type
        public string ValueType { get; set; }
        #endregion
        /// <summary>
        /// Defaults to Name when record-id is absent, and is copied into each value's CCS record as
        /// its Name.
        /// </summary>
        public string RecordID { get; set; }

        private List<ConfigWordItemValue> _configValueList = new List<ConfigWordItemValue>();
        
        /// <summary>
        /// A read-only property over a list created with the item. It is never null, and callers
        /// add to it in place.
        /// </summary>
        public List<ConfigWordItemValue> ConfigValueList
        {
            get {return _configValueList; }
        
        }

        /// <summary>
        /// Null when no value's text exactly equals the item's default text.
        /// </summary>
        public ConfigWordItemValue SelectedValueItem { get; set;}

        public ConfigWordItem()
        { 
        }
    }

    /// <summary>
    /// 配置字界面数据值项
    /// </summary>
    public class ConfigWordItemValue
    {
        public string Name { get; set; }
        public string Value { get; set; }
        public string Notice { get; set; }
        #region CCS 编译器选项，记录配置字
        /// <summary>
        /// Stays null unless the value element carries a ccs-addr attribute.
        /// </summary>
        public CcsRecordItem CcsRd { get; set; }
        #endregion
        public ConfigWordItemValue()
        { 
        }
        /// <summary>
        /// Convenience constructor. Notice and CcsRd stay null until set.
        /// </summary>
        public ConfigWordItemValue(string n, string v)
        {
            Name = n;
            Value = v;
        }

    }




}
