/*
 * Holds a debugger's settings as plain settable data: modes, devices, program-counter halves,
 * stack depth, config word address, two file strings, and the action lists for before and after
 * debugging. ToString walks all of it, including each DeviceInfo and IdeAction, into a readable
 * multi-line dump.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace IDE.Src
{
	public class DebugerInfo
	{
		public List<string> Mode{get;set;}
		public List<DeviceInfo> DebugDeviceList{get; private set;}
        public UInt32 PCL { get; set; }
        public UInt32 PCH { get; set; }
        public int StackLevel{get;set;}
        public int ConfigWordAddr { get; set; }

        public string DebugerAsm { get; set; }
        public string DebugerC { get; set; }
        public List<IdeAction> ActionBeforeList { get; private set; }
        public List<IdeAction> ActionAfterList { get; private set; }

        /// <summary>
        /// The four lists start empty so callers can add to them at once. Only Mode has a public
        /// setter and can later be replaced, and ToString needs it to be non-null.
        /// </summary>
        public DebugerInfo()
		{

            Mode = new List<string>();
            DebugDeviceList = new List<DeviceInfo>();
            ActionBeforeList = new List<IdeAction>();
            ActionAfterList = new List<IdeAction>();
        }

        public override string ToString()
        {
            string tempStr = "";
            for (int i = 0; i < Mode.Count; i++)
            {
                tempStr += Mode[i] + " ";
            }

            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            sb.Append("Debuger Info:\n");
            // PCL and PCH print as uppercase hex padded to four digits, so 0x1F prints as 001F.
            // The Mode items are joined with a space after each, so the last one is followed by a
            // trailing space.
            sb.Append(string.Format("Mode:{0} PCL:{1:X4} PCH:{2:X4} StackLevel:{3} ConfigWordAddr:{4} DebugerAsm:{5} DebugerC:{6}\n", tempStr, PCL, PCH, StackLevel, ConfigWordAddr, DebugerAsm, DebugerC));
            sb.Append("DebugDevices:\n");
            for (int i = 0; i < DebugDeviceList.Count; i++)
            {
                sb.Append(DebugDeviceList[i]);
            }
            sb.Append("Action Before Debug:\n");
            for (int i = 0; i < ActionBeforeList.Count; i++)
            {
                sb.Append(ActionBeforeList[i]);
            }

            sb.Append("Action After Debug:\n");
            for (int i = 0; i < ActionAfterList.Count; i++)
            {
                sb.Append(ActionAfterList[i]);
            }

            return sb.ToString();
        }
    }
}
