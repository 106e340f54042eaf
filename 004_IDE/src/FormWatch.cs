/*
 * A tool window that lists watched variables from a debug target's memory and shows their current
 * values in hex or decimal. AddToWatch resolves a name through the debugger's symbols and builds a
 * VarItem and a row for it, adding a child row per element for arrays. Rows are matched back to
 * their VarItem by name through _allVarList, while _varListLevel0 keeps the top-level watches so
 * ReBind can rebuild everything when a debug session starts. Values are read from the Data array
 * the debugger hands over, combining consecutive elements low byte first, and are refreshed on the
 * debugger's update event. OnNewDebuger has to run before any watch is added, because every lookup
 * goes through the debugger it stores.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using ZGuiLib;
using System.Drawing;
using DebugService;
using DebugSymbols;
using HightLightTree;
using System.Reflection;

namespace IDE
{
    public class FormWatch : System.Windows.Forms.Form
    {
        /// <summary>
        /// Signature used to hand DoUpdateValue back to the UI thread.
        /// </summary>
        delegate void delegateUpdateUI();
        FormMain _mainWindow;       
        private AbstractDebuger Debuger { get; set; }
        public string PositionName  { get;  set; }

        /// <summary>
        /// Taken from the debugger at each debug start and indexed by byte address; the value
        /// readers expect every watched address, plus its size, to lie inside it.
        /// </summary>
        public uint[] Data { get; private set; }
        public uint[] OldData { get; private set; }
        private ZListTreeViewEx treeListView1 = new ZListTreeViewEx();
        private ColumnHeader header0 = new ColumnHeader();
        private ColumnHeader header1 = new ColumnHeader();
        private ColumnHeader header2 = new ColumnHeader();
        private ColumnHeader header3 = new ColumnHeader();
        private ColumnHeader header4 = new ColumnHeader();
        private ColumnHeader header5 = new ColumnHeader();
        /// <summary>
        /// Every watched entry, top-level and array element alike. Names are kept unique because
        /// rows are matched to entries by their text.
        /// </summary>
        public List<IDE.Src.VarItem> _allVarList = new List<IDE.Src.VarItem>();
        /// <summary>
        /// Only the top-level watches, which ReBind re-adds by name, file and line.
        /// </summary>
        public List<IDE.Src.VarItem> _varListLevel0 = new List<IDE.Src.VarItem>();
        private ContextMenuStrip menuContext = new ContextMenuStrip();
        private ToolStripMenuItem itemDec = new ToolStripMenuItem();
        private ToolStripMenuItem itemHex = new ToolStripMenuItem();
        /// <summary>
        /// 0 shows hex and 1 shows decimal; the field starts at 0, which matches itemHex starting
        /// checked.
        /// </summary>
        private int DataDisplayFormat;
        public FormWatch(FormMain p,string title)
        {
            InitializeComponent();
            _mainWindow = p;
            this.Owner = p;
            this.Text = title;
            header0.Text = "名称";
            header0.Width = 80;
            header1.Text = "地址";
            header1.Width = 40;
            header2.Text = "位变量";
            header2.Width = 60;
            header3.Text = "Bank";
            header3.Width = 40;
            header4.Text = "类型";
            header4.Width = 80;
            header5.Text = "数值";
            header5.Width = this.Width - 220;
 
            treeListView1.Parent = this;
            treeListView1.Dock = DockStyle.Fill;
            // Columns are added as name, address, value, type, bit offset, bank. This is the
            // SubItems order written by AddVariableWatchItem and UpdateItemValue, so SubItems[2]
            // is always the value column.
            treeListView1.TreeListView.Columns.Add(header0);
            treeListView1.TreeListView.Columns.Add(header1);
            treeListView1.TreeListView.Columns.Add(header5);
            treeListView1.TreeListView.Columns.Add(header4);
            treeListView1.TreeListView.Columns.Add(header2);
            treeListView1.TreeListView.Columns.Add(header3);
            treeListView1.TreeListView.FullRowSelect = true;
            treeListView1.TreeListView.ShowIntervalLine = true;
            treeListView1.TreeListView.ShowLevelLine = true;
            treeListView1.TreeListView.ContextMenuStrip = menuContext;
            // Edits made in the list reach ValueChanged, which may write them to the target.
            treeListView1.TreeListView.OnValueChanged += new EventHandler<EventArgsValueChanged>(ValueChanged);
            
            menuContext.Items.Add("删除", IDE.Properties.Resources.DeleteHS, new EventHandler(DeleteMenuItemClicked));
            menuContext.Items.Add("-");
            itemDec.Checked = false;
            itemDec.Text = "十进制显示";
            itemDec.Click += new EventHandler(ItemDec_Click);
            menuContext.Items.Add(itemDec);
            itemHex.Checked = true;
            itemHex.Text = "十六进制显示";
            itemHex.Click += new EventHandler(ItemHex_Click);
            menuContext.Items.Add(itemHex);
            // Subscribes to project events so that closing the project clears the watches.
            _mainWindow.PrjManager.OnProjectManagerEvent += PrjManager_OnProjectManagerEvent;
            
        }

        /// <summary>
        /// Only the close of the current project empties both lists and the rows, so a later
        /// ReBind does not re-add that project's variables.
        /// </summary>
        private void PrjManager_OnProjectManagerEvent(object sender, Src.IDEFileActionEventArgs e)
        {
            if(e.Project == _mainWindow.PrjManager.CurProject &&
              e.ActionType == Src.IDEFileActionType.CLOSE_PROJECT)
            {
                _varListLevel0.Clear();
                _allVarList.Clear();
                this.treeListView1.TreeListView.Items.Clear();
            }
        }

        private void ItemDec_Click(object sender, EventArgs e)
        {
            // Clicking the already-checked item only unchecks it, leaving neither item checked
            // while the format stays as it was.
            itemDec.Checked = !itemDec.Checked;
            if(itemDec.Checked)
            {
                itemHex.Checked = false;
                // The format goes both to the list view and to this form, where
                // GetFormatDataString reads it; the refresh then rewrites every value.
                this.treeListView1.TreeListView.DataDisplayFormat = DataDisplayFormat = 1;
                DoUpdateValue();
            }
        }

        private void ItemHex_Click(object sender, EventArgs e)
        {
            itemHex.Checked = !itemHex.Checked;
            if (itemHex.Checked)
            {
                itemDec.Checked = false;
                this.treeListView1.TreeListView.DataDisplayFormat = DataDisplayFormat = 0;
                DoUpdateValue();
            }
        }
        void ValueChanged(Object s,EventArgsValueChanged e)
        {
            try
            {
                // Writing stays off unless the watch-view-write-enable setting is "true" in any
                // letter case. Otherwise the thrown message is reported like any other failure.
                if(AppSettingsLoader.GetProperty("watch-view-write-enable").ToLower() == "true")
                {
                    Console.WriteLine(string.Format("Watch Addr:{0:X4} Value:{1:X2} Size:{2}", e.Addr, e.Value, e.Size));
                    // The chip maps the watched address to the address used for writing. The
                    // command carries that address as two little-endian bytes, then the size as
                    // two bytes, then only the low byte of the value. If the chip maps 0x0123 to
                    // itself, size 1 and value 0x5A give the bytes 23 01 01 00 5A.
                    int realAddr = _mainWindow.PrjManager.CurProject.CurChip.GetRegWriteAddr(e.Addr);
                    Commands.CmdWriteRam.Dat[0] = (byte)realAddr;
                    Commands.CmdWriteRam.Dat[1] = (byte)(realAddr >> 8);
                    Commands.CmdWriteRam.Dat[2] = (byte)(e.Size);
                    Commands.CmdWriteRam.Dat[3] = (byte)(e.Size >> 8);
                    Commands.CmdWriteRam.Dat[4] = (byte)e.Value;
                    Commands.CmdWriteRam.SendForAck();
                }
                else
                {
                    throw new Exception("Watch写功能禁止使用");
                }

            }
            catch (Exception ex)
            {
                // Failures, including the disabled case, are logged with their stack trace and
                // shown in a dialog instead of propagating to the list view.
                IDEGlobal.ErrorOutput(ex.Message + ex.StackTrace);
                MessageBox.Show(ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }
        void DbgManager_OnUpdateValue(object sender, EventArgs e)
        {
            DoUpdateValue();
        }
        void DbgManager_OnDebugStart(object sender, DebugEventArgs e)
        {
            // Takes the new session's arrays before rebinding, since every row value is read from
            // Data. Existing watches are re-resolved against the current symbols only when there
            // are rows.
            this.Data = Debuger.Data;
            this.OldData = Debuger.OldData;
            if (this.treeListView1.TreeListView.Items.Count > 0)
            {
                ReBind();
            }
        }
        /// <summary>
        /// Produces hex text with an H suffix, padded by byte count: size 1 gives two digits, 2
        /// gives four, and any other size gives eight. For example, 0x1A with size 2 gives 001AH.
        /// </summary>
        private string GetHexDataString(Int32 value,Int32 size)
        {
            switch (size)
            {
                case 1:
                    return string.Format("{0:X02}H", value);
                case 2:
                    return string.Format("{0:X04}H", value);
                case 3:
                    return string.Format("{0:X08}H", value);
                case 4:
                    return string.Format("{0:X08}H", value);
                default:
                    return string.Format("{0:X08}H", value);
            }
        }
        /// <summary>
        /// Decimal ignores the size and prints the int built by the caller.
        /// </summary>
        private string GetDecDataString(Int32 value, Int32 size)
        {
            return string.Format("{0}", value);
        }
        private string GetFormatDataString(Int32 value, Int32 size)
        {
            // Any format value other than 0 or 1 yields an empty string.
            switch(DataDisplayFormat)
            {
                case 0:
                    return GetHexDataString(value, size);
                case 1:
                    return GetDecDataString(value, size);
            }
            return "";
        }
        /// <summary>
        /// Adds one row with its VarItem. It returns null, after telling the user, when a watch of
        /// the same name already exists. Level 0 records a top-level watch for ReBind. A null pItem
        /// puts the row at the top of the tree; otherwise the row goes under that parent.
        /// </summary>
        private ZListTreeViewItem AddVariableWatchItem(ZListTreeViewItem pItem,int level, IDE.Src.VarItem variable)
        {
            if(!this.AddToVariableList(this._allVarList, variable))
            {
                MessageBox.Show("变量已经被添加监视", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return null;
            }
            if (level == 0)
            {
                this.AddToVariableList(this._varListLevel0, variable);
            }
            ZListTreeViewItem lt = new ZListTreeViewItem();
            lt.Text = variable.Name;                       
            lt.SubItems.Add(string.Format("{0:X2}H", variable.Addr));           
            lt.Level = level;          
            lt.Size = variable.Size;
            int value = 0;
            if(variable.IsBit)
            {
                int offset = variable.BitOffset;
                // A bit variable reads one bit of the byte at its address: byte 0x24 with offset 2
                // gives 1.
                value = (int)Data[variable.Addr] >> offset & 1;
                variable.Value = value;
                lt.Size = 1;
                lt.SubItems.Add(GetFormatDataString(value, lt.Size));
                lt.SubItems.Add(string.Format("{0}",variable.TypeStr));

                lt.SubItems.Add(string.Format("{0}", offset));
                lt.SubItems.Add(string.Format("{0}", variable.Bank));
            }
            else
            {

                if (variable.Size == 1)
                {
                    value = (int)Data[variable.Addr];
                    lt.SubItems.Add(GetFormatDataString(value, variable.Size));
                }
                else if (variable.Size == 2)
                {
                    // Multi-byte values are little-endian: bytes 34 12 at Addr and Addr+1 give
                    // 0x1234.
                    value = (int)Data[variable.Addr + 1];
                    value <<= 8;
                    value |= (int)Data[variable.Addr];
                    lt.SubItems.Add(GetFormatDataString(value, variable.Size));
                }
                else if (variable.Size == 3)
                {
                    value = (int)Data[variable.Addr + 2];
                    value <<= 8;
                    value |= (int)Data[variable.Addr + 1];
                    value <<= 8;
                    value |= (int)Data[variable.Addr];
                    lt.SubItems.Add(GetFormatDataString(value, variable.Size));
                }
                else if (variable.Size == 4)
                {
                    value = (int)Data[variable.Addr + 3];
                    value <<= 8;
                    value |= (int)Data[variable.Addr + 2];
                    value <<= 8;
                    value |= (int)Data[variable.Addr + 1];
                    value <<= 8;
                    value |= (int)Data[variable.Addr];
                    lt.SubItems.Add(GetFormatDataString(value, variable.Size));
                }
                else
                {
                    // Sizes other than 1 to 4, such as whole arrays, get no value text here.
                    lt.SubItems.Add("");
                }              
                lt.SubItems.Add(string.Format("{0}",variable.TypeStr));

                lt.SubItems.Add("No");

                lt.SubItems.Add(string.Format("{0}", variable.Bank));
                variable.Value = value;
            }
                      
            // Rows whose value is hidden, such as an array's parent row, show an empty value
            // column.
            if(!variable.ValueVisable)
            {
                lt.SubItems[2].Text = "";
            }
            lt.Level = 0;
            if(pItem == null)
            { 
                this.treeListView1.TreeListView.AddItem(lt);
            }
            else
            {
                pItem.AddItem(lt);
            }

            // The out-of-scope text replaces the value column once the row is placed.
            if(!variable.InScope)
            {
                lt.SubItems[2].Text = "not in scopes";
            }
            return lt;
        }
        /// <summary>
        /// Builds the shown type text, for example "volatile unsigned char".
        /// </summary>
        internal string GetTypeString(SymbolType symType)
        {
            string str = "";
            if(symType.Qualifter == QualifterType.VOLATILE)
            {
                str += "volatile ";
            }
            if(symType.IsUnsigned)
            {
                str += "unsigned ";
            }
            str += symType.Name;
            return str;
        }
        public void AddToWatch(string fileName,int lineNum, string varText)
        {
            // Symbols are looked up with a leading underscore added to the name the user sees.
            Symbol variable = Debuger.Symbols.GetVariableByName(fileName, lineNum, "_" + varText);
            if(variable != null)
            {
                IDE.Src.VarItem v = new IDE.Src.VarItem();
                v.Name = varText;              
                v.FilePath = variable.OwnerFile;
                v.Line = variable.LineNum;
                v.Bank = variable.Bank;
                int result = 0;
                // An address that is not a decimal number parses to 0.
                int.TryParse(variable.Addrress, out result);
                v.Addr = result;
                v.Size = variable.SymType.Size;                
                // Scope is judged at the line after the one the current PC maps to.
                int curNum = Debuger.DebugerActuator.GetPCLineNum(Debuger.DebugerActuator.CurrentPC);
                string curFile = Debuger.DebugerActuator.GetPCFile(Debuger.DebugerActuator.CurrentPC);
                if(!Debuger.Symbols.IsSymbolActive(curFile, curNum+1, variable.Name))
                {
                    v.InScope = false;
                }
                v.TypeStr = GetTypeString(variable.SymType);
                if (variable.SymType != null && variable.SymType.IsArray)
                {
                    v.ValueVisable = false;
                    v.IsArray = true;
                    // ElementCount comes from the type's Size field. Each element's size below is
                    // the symbol's Size divided by it, so a symbol of Size 10 with 5 elements
                    // gives 2-byte elements at Addr, Addr+2, and so on.
                    v.ElementCount = variable.SymType.Size;
                }
                if (variable.SymType != null && variable.SymType.Name == "bit")
                {
                    v.IsBit = true;
                    int i = 0;
                    int.TryParse(variable.BExtra.Bit, out i);
                    v.BitOffset = i;
                }
                // Element rows are added only when the parent row was accepted, so a duplicate
                // array adds nothing.
                ZListTreeViewItem item = AddVariableWatchItem(null, 0, v);
                if (item != null && variable.SymType.IsArray)
                {                    
                    int eleSize = variable.Size / v.ElementCount;        
                    for (int i = 0; i< v.ElementCount;i++)
                    {                    
                        IDE.Src.VarItem v1 = new IDE.Src.VarItem();
                        v1.Name = v.Name + string.Format("[{0}]",i);                        
                        v1.FilePath = v.FilePath;
                        v1.Line = v.Line;
                        v1.TypeStr = GetTypeString(variable.SymType.BaseType);
                        v1.Addr = v.Addr + (i * eleSize);
                        v1.Size = eleSize;
                        v1.InScope = v.InScope;
                        v1.IsBit = v.IsBit;
                        v1.ValueVisable = true;
                        v1.IsArrayItem = true;
                        // Each element keeps its parent in Dat, and the refresh copies the
                        // parent's scope from there.
                        v1.Dat = v;
                        v1.Bank = v.Bank;
                        AddVariableWatchItem(item, 1, v1);
                    }
                }       
            }
            else
            {
                // A null symbol means the name was not found for this file and line; nothing is
                // added.
                MessageBox.Show(string.Format("变量[{0}]不在作用域，无法被添加监视", varText), "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }
        private void DoUpdateValue()
        {
            try
            {
                UpdateUI();
            }
            catch(Exception e)
            {
                IDEGlobal.ErrorOutput(e.Message + e.StackTrace);
                MessageBox.Show(e.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }
        private void UpdateItemValue(ZListTreeViewItem lt,IDE.Src.VarItem variable)
        {
            // Rewrites an existing row in the same column layout that AddVariableWatchItem
            // creates, reading Data afresh.
            lt.SubItems[1].Text = string.Format("{0:X2}H", variable.Addr);
            Int32 value = 0;
            if(variable.IsBit)
            {
                int offset = variable.BitOffset;
                value = (Int32)Data[variable.Addr] >> offset & 1;
                variable.Value = value;
                lt.SubItems[2].Text = GetFormatDataString(value, 1);
                lt.SubItems[3].Text = string.Format("{0}", variable.TypeStr);

                lt.SubItems[4].Text = string.Format("{0}", offset);
                lt.SubItems[5].Text = string.Format("{0}", variable.Bank);
            }
            else
            {
                if (variable.Size == 1)
                {
                    value = (Int32)Data[variable.Addr];
                    lt.SubItems[2].Text = GetFormatDataString(value, variable.Size);
                }
                else if (variable.Size == 2)
                {
                    value = (Int32)Data[variable.Addr + 1];
                    value <<= 8;
                    value |= (Int32)Data[variable.Addr];
                    lt.SubItems[2].Text = GetFormatDataString(value, variable.Size);
                }
                else if (variable.Size == 3)
                {
                    value = (Int32)Data[variable.Addr + 2];
                    value <<= 8;
                    value |= (Int32)Data[variable.Addr + 1];
                    value <<= 8;
                    value |= (Int32)Data[variable.Addr];
                    lt.SubItems[2].Text = GetFormatDataString(value, variable.Size);
                }
                else if (variable.Size == 4)
                {
                    value = (int)Data[variable.Addr + 3];
                    value <<= 8;
                    value |= (int)Data[variable.Addr + 2];
                    value <<= 8;
                    value |= (int)Data[variable.Addr + 1];
                    value <<= 8;
                    value |= (int)Data[variable.Addr];
                    lt.SubItems[2].Text = GetFormatDataString(value, variable.Size);
                }
                else
                {
                    // Unlike a new row, a size outside 1 to 4 shows the first byte formatted at
                    // eight digits; the ValueVisable check below blanks it again for array
                    // parents.
                    value = (int)Data[variable.Addr];
                    lt.SubItems[2].Text = GetFormatDataString(value, 4);
                }

                lt.SubItems[3].Text = string.Format("{0}", variable.TypeStr);

                lt.SubItems[4].Text = "No";

                lt.SubItems[5].Text = string.Format("{0}", variable.Bank);
                variable.Value = value;
            }
            
            if (!variable.ValueVisable)
            {
                lt.SubItems[2].Text = "";
            }
            // The scope check runs last, so its text overrides both the value and the hidden case.
            if(!variable.InScope)
            {
                lt.SubItems[2].Text = "not in scopes";
            }
        }
        /// <summary>
        /// When called off the UI thread (the value reader's), it reruns DoUpdateValue there through
        /// BeginInvoke: the reader must not wait for a UI thread that may be waiting for it to end.
        /// </summary>
        private void UpdateUI()
        {
            if (this.InvokeRequired)
            {
                delegateUpdateUI run = new delegateUpdateUI(DoUpdateValue);                
                this.BeginInvoke(run);
            }
            else
            {
                // Each row's VarItem is found through the row text. Top-level watches get their
                // scope recomputed from the current PC, while elements copy whatever scope their
                // parent VarItem holds at that moment.
                for (int i = 0; i < treeListView1.TreeListView.Items.Count; i++)
                {
                    ZListTreeViewItem lt = treeListView1.TreeListView.Items[i] as ZListTreeViewItem;
                    IDE.Src.VarItem var = FindVariable(_allVarList, lt.Text);
                    // Scope is reset on each refresh, so a variable that comes back into scope
                    // shows its value again.
                    var.InScope = true;
                    if (var.IsArrayItem)
                    {
                        var.InScope = ((var.Dat as IDE.Src.VarItem).InScope);
                    }
                    else
                    {                       
                        Symbol variable = Debuger.Symbols.GetVariableByName(var.FilePath, var.Line, "_" + var.Name);
                        int curNum = Debuger.DebugerActuator.GetPCLineNum(Debuger.DebugerActuator.CurrentPC);
                        string curFile = Debuger.DebugerActuator.GetPCFile(Debuger.DebugerActuator.CurrentPC);
                        if (!Debuger.Symbols.IsSymbolActive(curFile, curNum + 1, variable.Name))
                        {
                            var.InScope = false;
                        }                    
                    }
                    UpdateItemValue(lt, var);
                }
            }
            
        }
        /// <summary>
        /// Returns false without adding when an entry with exactly the same name is present.
        /// </summary>
        private bool AddToVariableList(List<IDE.Src.VarItem> varLst,IDE.Src.VarItem v)
        {
            for (int i = 0; i < varLst.Count;i++)
            {
                if (varLst[i].Name == v.Name)
                {
                    return false;
                }
            }
            varLst.Add(v);
            return true;
        }
        /// <summary>
        /// Linear search by exact name; returns null when the name is absent.
        /// </summary>
        private IDE.Src.VarItem FindVariable(List<IDE.Src.VarItem> lst,string name)
        {
            for (int i = 0; i < lst.Count; i++)
            {
                if (lst[i].Name == name)
                {
                    return lst[i];
                }
            }
            return null;
        }
        private void DeleteMenuItemClicked(object sender, EventArgs e)
        {
            // Takes the first selected row on each pass, so the loop relies on each removal
            // shrinking SelectedItems.
            while(this.treeListView1.TreeListView.SelectedItems.Count > 0)
            {
                ZListTreeViewItem lt = this.treeListView1.TreeListView.SelectedItems[0] as ZListTreeViewItem;
                if (lt != null)
                {
                    IDE.Src.VarItem var = FindVariable(_allVarList, lt.Text);
                    // The row is removed before the list entries; its Text is still read
                    // afterwards to find them.
                    lt.Remove();
                    if (var != null)
                    {
                        _allVarList.Remove(var);
                        IDE.Src.VarItem var0 = FindVariable(_varListLevel0, lt.Text);
                        if (var0 != null)
                        {
                            _varListLevel0.Remove(var0);
                        }
                        // An array's element entries are removed by their generated names, for
                        // example "buf[0]" through "buf[n-1]", whether or not it was expanded.
                        if (var.IsArray)
                        {
                            IDE.Src.VarItem var1 = null;                            
                            for (int i = 0; i < var.ElementCount; i++)
                            {                                
                                var1 = FindVariable(_allVarList, lt.Text + string.Format("[{0}]", i));
                                if (var1 != null)
                                {
                                    _allVarList.Remove(var1);
                                }
                            }
                            
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Stores the debugger and subscribes to its session-start and value-update events;
        /// AddToWatch and the refresh read symbols and the PC through it.
        /// </summary>
        public void OnNewDebuger(AbstractDebuger debuger)
        {
            this.Debuger = debuger;
            this.Debuger.OnDebugStart += new EventHandler<DebugEventArgs>(DbgManager_OnDebugStart);
            this.Debuger.OnUpdateValue += new EventHandler<EventArgs>(DbgManager_OnUpdateValue);
        }
        public void ReBind()
        {
            // Keeps only the name, file and line of each top-level watch, so addresses, types,
            // scope and array elements all come freshly from AddToWatch.
            List<IDE.Src.VarItem> varTmp = new List<IDE.Src.VarItem>();
            for (int i = 0; i < _varListLevel0.Count;i++)
            {
                IDE.Src.VarItem v = new IDE.Src.VarItem();
                v.FilePath = _varListLevel0[i].FilePath;
                v.Name = _varListLevel0[i].Name;
                v.Line = _varListLevel0[i].Line;
                varTmp.Add(v);
            }
            // Everything is cleared before re-adding; otherwise each name would be rejected as a
            // duplicate.
            this.treeListView1.TreeListView.Items.Clear();
            _varListLevel0.Clear();
            _allVarList.Clear();
            for (int i = 0; i < varTmp.Count; i++)
            {
                AddToWatch(varTmp[i].FilePath,varTmp[i].Line, varTmp[i].Name);
            }
        }
        private System.ComponentModel.IContainer components;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Sets up only the bare form; the list, columns and menu are built in the constructor.
        /// </summary>
        private void InitializeComponent()
        {
            this.SuspendLayout();
            // 
            // FormWatch
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.ClientSize = new System.Drawing.Size(355, 326);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.SizableToolWindow;
            this.Margin = new System.Windows.Forms.Padding(4, 4, 4, 4);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "FormWatch";
            this.Text = "Watch";
            this.ResumeLayout(false);

        }
    }
}
