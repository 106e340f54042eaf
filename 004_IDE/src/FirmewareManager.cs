/*
 * Answers firmware-update questions from update_config.xml in the firmware folder beside the
 * application. It gives the version, minimum version, load address or id for a chip and file type,
 * the chip an id names, the RBF version that matches a checksum, and the full list of chips. Every
 * lookup loads and parses the file again, so edits take effect on the next call, and a missing or
 * malformed file throws from doc.Load. Entries are found by chip-name and type or by id and type,
 * and only the first matching file element counts. GetFirmwareCode reads a named file from the
 * same folder as raw bytes.
 */
using System.IO;
using System.Xml;
using System.Globalization;
using System;
using System.Collections.Generic;

namespace IDE.Src
{
	/// <summary>
	/// Description of FirmewareManager.
	/// </summary>
	public class FirmewareManager
	{
		public FirmewareManager()
		{
		}

        public string GetVersionString(string chipName, string type, string checkSum)
        {
            string path = System.Windows.Forms.Application.StartupPath + "\\firmware\\update_config.xml";
            XmlDocument doc = new XmlDocument();
            // Setting XmlResolver to null stops the loader from fetching any external DTD or
            // entity that the file refers to.
            doc.XmlResolver = null;
            doc.Load(path);

            // The values are placed inside single quotes in the XPath. A chip name or type that
            // contains an apostrophe therefore makes the expression invalid, and SelectSingleNode
            // throws.
            string xpath = string.Format("/configs/file[@chip-name='{0}' and @type='{1}']", chipName, type);
            XmlNode node = doc.SelectSingleNode(xpath);
            if (node != null)
            {
                // A matched entry without a version attribute throws a NullReferenceException here
                // instead of returning an empty string.
                return node.Attributes["version"].Value.Trim();
            }

            // An empty string means that no entry has both this chip name and this type.
            return "";

        }

        /// <summary>
        /// Same lookup as above, keyed by id in the two-digit hex form GetID reads and GetNameByID
        /// writes, so 16 matches id='10'.
        /// </summary>
        public string GetVersionString(int id, string type, string checkSum)
        {
            string path = System.Windows.Forms.Application.StartupPath + "\\firmware\\update_config.xml";
            XmlDocument doc = new XmlDocument();
            doc.XmlResolver = null;
            doc.Load(path);

            // The x2 format writes lowercase hex of at least two digits, so id 10 looks for
            // id='0a', and an attribute written as 0A does not match.
            string xpath = string.Format("/configs/file[@id='{0:x2}' and @type='{1}']", id, type);
            XmlNode node = doc.SelectSingleNode(xpath);
            if (node != null)
            {
                return node.Attributes["version"].Value.Trim();
            }

            return "";

        }

        //人工设定的版本号，只用于软件RBF版本号
        public string GetMinVersionString(string chipName, string type, string checkSum)
        {
            string path = System.Windows.Forms.Application.StartupPath + "\\firmware\\update_config.xml";
            XmlDocument doc = new XmlDocument();
            doc.XmlResolver = null;
            doc.Load(path);

            string xpath = string.Format("/configs/file[@chip-name='{0}' and @type='{1}']", chipName, type);
            XmlNode node = doc.SelectSingleNode(xpath);
            if (node != null)
            {
                // This reads min-version instead of version, and the matched entry must carry that
                // attribute or the call throws.
                return node.Attributes["min-version"].Value.Trim();
            }

            return "";

        }

        //人工设定的版本号，只用于软件RBF版本号
        public string GetMinVersionString(int id, string type, string checkSum)
        {
            string path = System.Windows.Forms.Application.StartupPath + "\\firmware\\update_config.xml";
            XmlDocument doc = new XmlDocument();
            doc.XmlResolver = null;
            doc.Load(path);

            string xpath = string.Format("/configs/file[@id='{0:x2}' and @type='{1}']", id, type);
            XmlNode node = doc.SelectSingleNode(xpath);
            if (node != null)
            {
                return node.Attributes["min-version"].Value.Trim();
            }

            return "";

        }

        /// <summary>
        /// Finds the rbf entry for the chip and scans its children in document order. It returns
        /// the version of the first child whose checksum equals the given one, ignoring case, so
        /// ab12 matches AB12, and an empty string if none match.
        /// </summary>
        public string FindRbfVersionByChecksum(string chipName, string checkSum)
        {
            string path = System.Windows.Forms.Application.StartupPath + "\\firmware\\update_config.xml";
            XmlDocument doc = new XmlDocument();
            doc.XmlResolver = null;
            doc.Load(path);

            // The type is fixed to rbf, and the checksums sit on the children of that entry rather
            // than on the entry itself.
            string xpath = string.Format("/configs/file[@chip-name='{0}' and @type='{1}']", chipName, "rbf");
            XmlNode node = doc.SelectSingleNode(xpath);
            if (node!=null)
            {
                for (int i = 0; i < node.ChildNodes.Count; i++)
                {
                    XmlNode childNode = node.ChildNodes[i];
                    // Each element child must have a checksum attribute; a child without one
                    // throws here. Non-element children such as comments are passed over.
                    if (childNode.Attributes != null && childNode.Attributes["checksum"].Value.ToLower() == checkSum.ToLower())
                    {
                        return childNode.Attributes["version"].Value.Trim();
                    }
                }
            }

            return "";
        }

        public string FindRbfVersionByChecksum(int id, string checkSum)
        {
            string path = System.Windows.Forms.Application.StartupPath + "\\firmware\\update_config.xml";
            XmlDocument doc = new XmlDocument();
            doc.XmlResolver = null;
            doc.Load(path);

            string xpath = string.Format("/configs/file[@id='{0:x2}' and @type='{1}']", id, "rbf");
            XmlNode node = doc.SelectSingleNode(xpath);
            if (node != null)
            {
                for (int i = 0; i < node.ChildNodes.Count; i++)
                {
                    XmlNode childNode = node.ChildNodes[i];
                    // This is the same case-insensitive scan as in the chip-name overload; only
                    // the way the entry is found differs.
                    if (childNode.Attributes != null && childNode.Attributes["checksum"].Value.ToLower() == checkSum.ToLower())
                    {
                        return childNode.Attributes["version"].Value.Trim();
                    }
                }
            }

            return "";
        }

        /// <summary>
        /// Returns the addr attribute read as hex, so "8000" gives 0x8000. Returns uint.MaxValue
        /// when no entry matches or its addr is not hex.
        /// </summary>
        public uint GetAddr(string chipName, string type)
        {
            string path = System.Windows.Forms.Application.StartupPath + "\\firmware\\update_config.xml";
            XmlDocument doc = new XmlDocument();
            doc.XmlResolver = null;
            doc.Load(path);

            string xpath = string.Format("/configs/file[@chip-name='{0}' and @type='{1}']", chipName, type);
            XmlNode node = doc.SelectSingleNode(xpath);
            uint result = uint.MaxValue;
            if (node != null)
            {
                // HexNumber accepts bare hex digits only, so an addr written with a 0x prefix
                // fails and gives uint.MaxValue. A matched entry that lacks an addr attribute
                // throws instead.
                if (!uint.TryParse(node.Attributes["addr"].Value, NumberStyles.HexNumber, CultureInfo.CurrentCulture, out result))
                {
                    result = uint.MaxValue;
                }
            }

            return result;
        }

        /// <summary>
        /// Works like the chip-name overload, with the entry chosen by its id in two-digit
        /// lowercase hex.
        /// </summary>
        public uint GetAddr(int id, string type)
        {
            string path = System.Windows.Forms.Application.StartupPath + "\\firmware\\update_config.xml";
            XmlDocument doc = new XmlDocument();
            doc.XmlResolver = null;
            doc.Load(path);

            string xpath = string.Format("/configs/file[@id='{0:x2}' and @type='{1}']", id, type);
            XmlNode node = doc.SelectSingleNode(xpath);
            uint result = uint.MaxValue;
            if (node != null)
            {
                if (!uint.TryParse(node.Attributes["addr"].Value, NumberStyles.HexNumber, CultureInfo.CurrentCulture, out result))
                {
                    result = uint.MaxValue;
                }
            }

            return result;
        }


        /// <summary>
        /// The id attribute is read as hex here, as the int overloads format id.
        /// </summary>
        public uint GetID(string chipName, string type)
        {
            string path = System.Windows.Forms.Application.StartupPath + "\\firmware\\update_config.xml";
            XmlDocument doc = new XmlDocument();
            doc.XmlResolver = null;
            doc.Load(path);

            string xpath = string.Format("/configs/file[@chip-name='{0}' and @type='{1}']", chipName, type);
            XmlNode node = doc.SelectSingleNode(xpath);
            uint result = uint.MaxValue;
            if (node != null)
            {
                // The TryParse result is not checked, and on failure TryParse sets result to 0. A
                // non-hex id therefore returns 0, while a missing entry keeps uint.MaxValue.
                uint.TryParse(node.Attributes["id"].Value, NumberStyles.HexNumber, CultureInfo.CurrentCulture, out result);
            }

            return result;
        }

        public string GetNameByID(int id, string type)
        {
            string path = System.Windows.Forms.Application.StartupPath + "\\firmware\\update_config.xml";
            XmlDocument doc = new XmlDocument();
            doc.XmlResolver = null;
            doc.Load(path);

            string xpath = string.Format("/configs/file[@id='{0:x2}' and @type='{1}']", id, type);
            XmlNode node = doc.SelectSingleNode(xpath);
            if (node != null)
            {
                // The chip-name is returned without trimming, unlike the version lookups.
                return node.Attributes["chip-name"].Value;
            }

            return "";
        }

        /// <summary>
        /// Reads the whole named file from the firmware folder into an array sized to the file
        /// length. FileMode.Open throws if the file does not exist.
        /// </summary>
        public byte[] GetFirmwareCode(string filename)
        {
            string path = System.Windows.Forms.Application.StartupPath + "\\firmware\\" + filename;

            byte[] data = null;

            FileStream fs = new FileStream(path, System.IO.FileMode.Open);
            BinaryReader r = new BinaryReader(fs);

            data = new byte[fs.Length];
            r.Read(data, 0, data.Length);

            // The reader and the stream are closed before returning, so the file is not held open
            // after a successful read.
            r.Close();
            fs.Close();

            return data;
        }

        public List<string> GetAllNames()
        {
            string path = System.Windows.Forms.Application.StartupPath + "\\firmware\\update_config.xml";
            XmlDocument doc = new XmlDocument();
            doc.XmlResolver = null;
            doc.Load(path);

            // Adds one name per file element in document order, so a chip listed under two types
            // appears twice. An element without chip-name throws.
            XmlNodeList nodes = doc.SelectNodes("/configs/file");
            List<string> chipNames = new List<string>();
            for (int i = 0; i < nodes.Count; i++)
            {
                chipNames.Add(nodes[i].Attributes["chip-name"].Value);
            }

            return chipNames;
        }
    }
}
