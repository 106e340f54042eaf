/*
 * Moves a ProjectFile to and from disk. LoadHsprj2File parses the XML project format,
 * LoadHsprjFile reads the INI-style format through GetPrivateProfileString, and UnLoad writes the
 * XML format back. The ProjectFile keeps absolute paths, while the XML stores them relative to the
 * project directory. Both directions take that directory from ProjectFile.ProjectPath, so
 * ProjectPath must be set before loading or saving. LoadFiles and UnLoadFiles walk the folder tree
 * recursively as mirror images of each other. GetProperty and SetProperty read or write a single
 * child of the root element.
 */
using IDE.Properties;
using IDE.Src;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Windows.Forms;
using System.Xml;
namespace IDE
{
	public class ProjectFileLoader
	{
		/// <summary>
		/// This is the single target that every load method fills and that UnLoad reads.
		/// </summary>
		private ProjectFile _projectFile;
		public ProjectFileLoader(ProjectFile p)
		{
			this._projectFile = p;
		}
		/// <summary>
		/// The chip, ver, config-values and its count, type, output-dir and folder nodes are
		/// required: if one is missing, SelectSingleNode returns null and reading InnerText throws
		/// NullReferenceException. The ide-ver, clean-ram, OPT, record and compile-config nodes are
		/// optional. The file is read from path, but relative paths are resolved against the
		/// directory of ProjectPath.
		/// </summary>
		public void LoadHsprj2File(string path)
		{
			XmlDocument xmlDocument = new XmlDocument();
			xmlDocument.Load(path);
			this._projectFile.ChipName = xmlDocument.SelectSingleNode("/project/chip").InnerText;
			this._projectFile.FileVersion = xmlDocument.SelectSingleNode("/project/ver").InnerText;
			XmlNode ideVerNode = xmlDocument.SelectSingleNode("/project/ide-ver");
			if (ideVerNode != null)
			{
				this._projectFile.IDEVersion = ideVerNode.InnerText;
			}
			// A count that does not parse leaves configCount at 0, so every config value stays 0.
			string countText = xmlDocument.SelectSingleNode("/project/config-values/@count").InnerText;
			int configCount = 0;
			int.TryParse(countText, out configCount);
			string configText = xmlDocument.SelectSingleNode("/project/config-values").InnerText;
			// Always 20 slots: the count is clamped to 20 below, and unread slots stay 0. If count
			// exceeds the number of space-separated tokens, configTokens[i] throws
			// IndexOutOfRangeException.
			uint[] configValues = new uint[20];
			string[] configTokens = configText.Split(new char[]
			{
				' '
			});
			configCount = Math.Min(20, configCount);
			for (int i = 0; i < configCount; i++)
			{
				uint configValue = 0u;
				// Each token is parsed as hex, so "00ff" becomes 255. A token that fails to parse
				// stores 0. The trailing space that UnLoad writes yields an empty last token,
				// which the count keeps from being read.
				uint.TryParse(configTokens[i], NumberStyles.HexNumber, CultureInfo.InvariantCulture, out configValue);
				configValues[i] = configValue;
			}
			this._projectFile.ConfigValues = configValues;
			// Only the exact text "lib" selects LIB; any other type text stays CCS.
			this._projectFile.PrjOutputType = ProjectOutputType.CCS;
			if (xmlDocument.SelectSingleNode("/project/type").InnerText == "lib")
			{
				this._projectFile.PrjOutputType = ProjectOutputType.LIB;
			}
			XmlNode cleanRamNode = xmlDocument.SelectSingleNode("/project/clean-ram");
			// This only ever sets the flag to true. A true value already on the same ProjectFile
			// survives a file that says "false" or has no clean-ram node.
			if (cleanRamNode != null && cleanRamNode.InnerText == "true")
			{
				this._projectFile.Properties.IsCleanRam = true;
			}
			// "debug" is used when there is no OPT node.
			this._projectFile.OptLevel = "debug";
			XmlNode optNode = xmlDocument.SelectSingleNode("/project/OPT");
			if (optNode != null)
			{
				this._projectFile.OptLevel = optNode.InnerText;
			}
			string directoryName = Path.GetDirectoryName(this._projectFile.ProjectPath);
			// The stored text is appended with no separator, so it is expected to begin with one.
			// For example, directory C:\p plus "\out" gives C:\p\out, which is the form UnLoad's
			// Substring produces.
			this._projectFile.OutputDir = directoryName + xmlDocument.SelectSingleNode("/project/output-dir").InnerText;
			XmlNode folderNode = xmlDocument.SelectSingleNode("/project/folder");
			// The root folder's path becomes the project directory, and subfolders and files are
			// filled from the nested folder elements.
			this.LoadFiles(folderNode, this._projectFile.HsprjFileFolder, directoryName);
			XmlNode recordNode = xmlDocument.SelectSingleNode("/project/record");
			if (recordNode != null)
			{
				for (int j = 0; j < recordNode.ChildNodes.Count; j++)
				{
					XmlNode recordItemNode = recordNode.ChildNodes[j];
					ProjectRecordItem projectRecordItem = new ProjectRecordItem();
					// The name attribute is required, and a missing one throws. A missing addr or
					// dest attribute becomes an empty string.
					projectRecordItem.Name = recordItemNode.Attributes["name"].Value;
					projectRecordItem.Value = recordItemNode.InnerText;
					XmlAttribute addrAttribute = recordItemNode.Attributes["addr"];
					if (addrAttribute != null)
					{
						projectRecordItem.Address = addrAttribute.Value;
					}
					else
					{
						projectRecordItem.Address = "";
					}
					XmlAttribute destAttribute = recordItemNode.Attributes["dest"];
					if (destAttribute != null)
					{
						projectRecordItem.Destination = destAttribute.Value;
					}
					else
					{
						projectRecordItem.Destination = "";
					}
					ProjectRecordItem.AddProjectRecordValue(this._projectFile.ProjectRecordMap, projectRecordItem);
				}
			}
			XmlNode compileConfigNode = xmlDocument.SelectSingleNode("/project/compile-config");
			if (compileConfigNode != null)
			{
				this._projectFile.Configuration = compileConfigNode.InnerText;
			}
		}
		/// <summary>
		/// This always creates exactly two subfolders, src and inc, under the project directory. It
		/// reads keys Key0 through Key99 from the Src and Inc sections, so each folder holds at
		/// most 100 files, and missing keys in between are skipped. Each value is limited to the
		/// 256-character buffer.
		/// </summary>
		public void LoadHsprjFile(string path)
		{
			string projectDir = Path.GetDirectoryName(path);
			ProjectFolder srcFolder = new ProjectFolder();
			srcFolder.FolderPath = projectDir + "\\src";
			this._projectFile.HsprjFileFolder.SubFolderList.Add(srcFolder);
			ProjectFolder incFolder = new ProjectFolder();
			incFolder.FolderPath = projectDir + "\\inc";
			this._projectFile.HsprjFileFolder.SubFolderList.Add(incFolder);
			StringBuilder prjName = new StringBuilder(256);
			Win32API.GetPrivateProfileString("Name", "PrjName", "", prjName, 256, path);
			StringBuilder chipType = new StringBuilder(256);
			Win32API.GetPrivateProfileString("Name", "ChipType", "", chipType, 256, path);
			this._projectFile.ChipName = chipType.ToString();
			StringBuilder compileType = new StringBuilder(256);
			Win32API.GetPrivateProfileString("Name", "CompileType", "", compileType, 256, path);
			StringBuilder libFileType = new StringBuilder(256);
			Win32API.GetPrivateProfileString("Name", "KuFileType", "", libFileType, 256, path);
			// Only the exact value "False" selects CCS. A missing KuFileType key returns the empty
			// default and therefore selects LIB.
			if (libFileType.ToString() == "False")
			{
				this._projectFile.PrjOutputType = ProjectOutputType.CCS;
			}
			else
			{
				this._projectFile.PrjOutputType = ProjectOutputType.LIB;
			}
			StringBuilder fileName = new StringBuilder(256);
			string keyName = null;
			// One buffer is reused for every key. GetPrivateProfileString copies the "" default
			// into it when a key is absent, so an earlier name does not carry over.
			for (int i = 0; i < 100; i++)
			{
				keyName = string.Format("Key{0}", i);
				Win32API.GetPrivateProfileString("Src", keyName, "", fileName, 256, path);
				if (fileName.ToString() != "")
				{
					// For example, Key0=main.c becomes projectDir\src\main.c.
					srcFolder.FileList.Add(projectDir + "\\src\\" + fileName);
				}
			}
			for (int j = 0; j < 100; j++)
			{
				keyName = string.Format("Key{0}", j);
				Win32API.GetPrivateProfileString("Inc", keyName, "", fileName, 256, path);
				if (fileName.ToString() != "")
				{
					incFolder.FileList.Add(projectDir + "\\inc\\" + fileName);
				}
			}
		}
		/// <summary>
		/// Builds a complete new document in the element order LoadHsprj2File reads and overwrites
		/// the file at path. Every value is written from the ProjectFile, so IDEVersion, OptLevel
		/// and Configuration should be set beforehand.
		/// </summary>
		public void UnLoad(string path)
		{
			XmlDocument xmlDocument = new XmlDocument();
			XmlDeclaration declaration = xmlDocument.CreateXmlDeclaration("1.0", "utf-8", null);
			xmlDocument.AppendChild(declaration);
			XmlNode projectNode = xmlDocument.CreateElement("project");
			xmlDocument.AppendChild(projectNode);
			XmlNode chipNode = xmlDocument.CreateElement("chip");
			chipNode.InnerText = string.Format("{0}", this._projectFile.ChipName);
			projectNode.AppendChild(chipNode);
			XmlNode verNode = xmlDocument.CreateElement("ver");
			verNode.InnerText = this._projectFile.FileVersion;
			projectNode.AppendChild(verNode);
			XmlNode ideVerNode = xmlDocument.CreateElement("ide-ver");
			ideVerNode.InnerText = this._projectFile.IDEVersion;
			projectNode.AppendChild(ideVerNode);
			string configText = "";
			for (int i = 0; i < this._projectFile.ConfigValues.Length; i++)
			{
				// Each value is written as at least four lowercase hex digits followed by a space,
				// so 255 becomes "00ff ". The loader's hex parse reads this back.
				configText += string.Format("{0:x4} ", this._projectFile.ConfigValues[i]);
			}
			XmlNode configValuesNode = xmlDocument.CreateElement("config-values");
			XmlAttribute countAttribute = xmlDocument.CreateAttribute("count");
			// The count is the array length. The loader clamps it to 20 when reading.
			countAttribute.Value = string.Format("{0}", this._projectFile.ConfigValues.Length);
			configValuesNode.Attributes.Append(countAttribute);
			configValuesNode.InnerText = configText;
			projectNode.AppendChild(configValuesNode);
			string typeText = "ccs";
			if (this._projectFile.PrjOutputType == ProjectOutputType.LIB)
			{
				typeText = "lib";
			}
			XmlNode typeNode = xmlDocument.CreateElement("type");
			typeNode.InnerText = typeText;
			projectNode.AppendChild(typeNode);
			XmlNode cleanRamNode = xmlDocument.CreateElement("clean-ram");
			cleanRamNode.InnerText = (this._projectFile.Properties.IsCleanRam ? "true" : "false");
			projectNode.AppendChild(cleanRamNode);
			XmlNode optNode = xmlDocument.CreateElement("OPT");
			optNode.InnerText = this._projectFile.OptLevel;
			projectNode.AppendChild(optNode);
			// OutputDir must begin with the project directory. Removing that many characters
			// leaves, for example, "\out" from C:\p\out. If OutputDir is shorter than the
			// directory, Substring throws ArgumentOutOfRangeException.
			int projectDirLength = Path.GetDirectoryName(this._projectFile.ProjectPath).Length;
			XmlNode outputDirNode = xmlDocument.CreateElement("output-dir");
			outputDirNode.InnerText = this._projectFile.OutputDir.Substring(projectDirLength);
			projectNode.AppendChild(outputDirNode);
			XmlNode folderNode = xmlDocument.CreateElement("folder");
			projectNode.AppendChild(folderNode);
			this.UnLoadFiles(xmlDocument, folderNode, this._projectFile.HsprjFileFolder);
			// This element is written empty, and LoadHsprj2File does not read it.
			XmlNode propertiesNode = xmlDocument.CreateElement("properies");
			projectNode.AppendChild(propertiesNode);
			XmlNode recordNode = xmlDocument.CreateElement("record");
			// The map key becomes the name attribute. The addr and dest attributes are always
			// written, even when empty, and the loader reads them back the same way.
			foreach (KeyValuePair<string, ProjectRecordItem> record in this._projectFile.ProjectRecordMap)
			{
				XmlNode recordItemNode = xmlDocument.CreateElement("record-item");
				XmlAttribute nameAttribute = xmlDocument.CreateAttribute("name");
				nameAttribute.Value = record.Key;
				recordItemNode.Attributes.Append(nameAttribute);
				XmlAttribute addrAttribute = xmlDocument.CreateAttribute("addr");
				addrAttribute.Value = record.Value.Address;
				recordItemNode.Attributes.Append(addrAttribute);
				XmlAttribute destAttribute = xmlDocument.CreateAttribute("dest");
				destAttribute.Value = record.Value.Destination;
				recordItemNode.Attributes.Append(destAttribute);
				recordItemNode.InnerText = record.Value.Value;
				recordNode.AppendChild(recordItemNode);
			}
			projectNode.AppendChild(recordNode);
			XmlNode compileConfigNode = xmlDocument.CreateElement("compile-config");
			compileConfigNode.InnerText = this._projectFile.Configuration;
			projectNode.AppendChild(compileConfigNode);
			xmlDocument.Save(path);
		}
		/// <summary>
		/// Child elements named "folder" recurse with dir + "\" + name. Any other child is taken as
		/// a file whose text is appended to dir with no separator. For example, a folder named src
		/// holding the file text "\a.c" under C:\p gives C:\p\src\a.c.
		/// </summary>
		private void LoadFiles(XmlNode folderNode, ProjectFolder folder, string dir)
		{
			folder.FolderPath = dir;
			for (int i = 0; i < folderNode.ChildNodes.Count; i++)
			{
				if (folderNode.ChildNodes[i].Name == "folder")
				{
					string folderName = folderNode.ChildNodes[i].Attributes["name"].Value;
					ProjectFolder projectFolder = new ProjectFolder();
					folder.SubFolderList.Add(projectFolder);
					this.LoadFiles(folderNode.ChildNodes[i], projectFolder, dir + "\\" + folderName);
				}
				else
				{
					folder.FileList.Add(dir + folderNode.ChildNodes[i].InnerText);
				}
			}
		}
		/// <summary>
		/// Each file path loses its first FolderPath.Length characters, so files must sit under
		/// their folder's path. Files are written before subfolders. A subfolder's name is the last
		/// segment of its path, so a round trip through LoadFiles needs subfolder paths of the form
		/// parent + "\" + name.
		/// </summary>
		private void UnLoadFiles(XmlDocument dom, XmlNode folderNode, ProjectFolder folder)
		{
			int count = folder.FileList.Count;
			int length = folder.FolderPath.Length;
			for (int i = 0; i < count; i++)
			{
				XmlNode fileNode = dom.CreateElement("file");
				fileNode.InnerText = folder.FileList[i].Substring(length);
				folderNode.AppendChild(fileNode);
			}
			for (int i = 0; i < folder.SubFolderList.Count; i++)
			{
				XmlNode subFolderNode = dom.CreateElement("folder");
				XmlAttribute nameAttribute = dom.CreateAttribute("name");
				nameAttribute.Value = Path.GetFileName(folder.SubFolderList[i].FolderPath);
				subFolderNode.Attributes.Append(nameAttribute);
				folderNode.AppendChild(subFolderNode);
				this.UnLoadFiles(dom, subFolderNode, folder.SubFolderList[i]);
			}
		}
		/// <summary>
		/// propertyName is inserted into the XPath /project/{name}. A missing node returns an empty
		/// string and logs a debug message.
		/// </summary>
		public static string GetProperty(string path, string propertyName)
		{
			XmlDocument xmlDocument = new XmlDocument();
			xmlDocument.Load(path);
			XmlNode xmlNode = xmlDocument.SelectSingleNode(string.Format("/project/{0}", propertyName));
			if (xmlNode != null)
			{
				IDEGlobal.DebugOutput(string.Format("{2} : Get Node [{0}] Value [{1}]", propertyName, xmlNode.InnerText, path));
				return xmlNode.InnerText;
			}
			IDEGlobal.DebugOutput(string.Format("app_settings : Node [{0}] is null", propertyName));
			return "";
		}
		/// <summary>
		/// This loads and saves the whole file on every call. A missing element is created as the
		/// root's new last child before its text is set.
		/// </summary>
		public static void SetProperty(string path, string propertyName, string propertyValue)
		{
			XmlDocument xmlDocument = new XmlDocument();
			xmlDocument.Load(path);
			XmlNode xmlNode = xmlDocument.SelectSingleNode(string.Format("/project/{0}", propertyName));
			if (xmlNode == null)
			{
				XmlNode newNode = xmlDocument.CreateElement(string.Format("{0}", propertyName));
				// Selecting "project" relative to the document node returns the root element.
				XmlNode projectNode = xmlDocument.SelectSingleNode("project");
				projectNode.InsertAfter(newNode, projectNode.LastChild);
				xmlNode = newNode;
			}
			xmlNode.InnerText = propertyValue;
			xmlDocument.Save(path);
			IDEGlobal.DebugOutput(string.Format("{2} : Set Node [{0}] Value [{1}]", propertyName, propertyValue, path));
		}
	}
}
