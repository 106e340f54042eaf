/*
 * Describes one debug device by type and version, with the simulators it carries and a
 * back-reference to its owning DebugerInfo. ToString leaves out Owner, so printing from
 * DebugerInfo never loops back.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace IDE.Src
{
    public class DeviceInfo
    {
        public int Type{get;set;}
        public int Version{get;set;}
        public DebugerInfo Owner { get; set; }
        public int FirmewareID { get; set; }

        public List<SimulatorInfo> SimulatorList{get;}

	    public DeviceInfo()
	    {
            SimulatorList = new List<SimulatorInfo>();
        }

        public override string ToString()
        {
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            sb.Append(string.Format("Device Info:Type:{0} Version:{1}\n", Type, Version));
            for (int i = 0; i < SimulatorList.Count; i++)
            {
                sb.Append(SimulatorList[i]);
            }
            return sb.ToString();

        }
    }
}
