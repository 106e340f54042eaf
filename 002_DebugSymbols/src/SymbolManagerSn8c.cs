/*
 * Reads the ".map" file next to the input line by line, using a regular expression to capture a
 * hex address, a hex size and the name of Data entries. Each line becomes a Symbol with decimal
 * address text and a size; entries larger than four bytes are treated as byte arrays. The name
 * lookup compares exact names in that list.
 */
namespace DebugSymbols
{
	using System;
	using System.Text;
	using System.Collections.Generic;
	using System.Text.RegularExpressions;
	using System.IO;
	using System.Globalization;


	public class SymbolManagerSn8c : SymbolManager
	{	
		List<Symbol> SymbolList = new List<Symbol>();
		
		public SymbolManagerSn8c() : base()
		{
		}
		
		public override void StartParse(string inputFile)
		{
			StreamReader sr = new StreamReader(Path.ChangeExtension(inputFile, ".map"), System.Text.Encoding.Default);
			string line;
			// Both numbers need an upper-case "0X" prefix and upper-case hex digits; the name may
			// hold word characters, '|' and '@'.
			string patternMapLine = @"^0X([0-9A-F]+)\s+0X([0-9A-F]+)\s+Data\s+([\w|@]+)\s+.+$";
			while ((line = sr.ReadLine()) != null) {
				
				line = line.Replace('\t', ' ');
				Match mDataLine = Regex.Match(line, patternMapLine);
				if(mDataLine.Groups.Count > 3){
					int addr = 0;
					int size = 0;
					string name = null;
					Symbol symbol = new Symbol();
					int.TryParse(mDataLine.Groups[1].ToString(),NumberStyles.HexNumber,CultureInfo.CurrentCulture,out addr);
					int.TryParse(mDataLine.Groups[2].ToString(),NumberStyles.HexNumber,CultureInfo.CurrentCulture,out size);
					symbol.Addrress = addr.ToString();
					symbol.Size = size;
					
					// A name is cut at its first '@' when that is not its first character, so
					// "buf@main" is stored as "buf".
					int pos = mDataLine.Groups[3].ToString().IndexOf("@");
					
					name = mDataLine.Groups[3].ToString();
					
					if(pos > 0){
						
						name = name.Substring(0,pos);
						
					}
					
					symbol.SymType = new SymbolType();
					symbol.SymType.Size = size;
					symbol.Name = name;
					
					// The size in bytes becomes the element count; a size of 0X10 gives an array
					// of 16.
					if(size > 4)
					{
						symbol.SymType.IsArray = true;
						
						symbol.ArrayExtra = new ArrayExtra();
						
						symbol.ArrayExtra.ElementCount = size;
					}
					SymbolList.Add(symbol);
					// Each parsed symbol is also written to the console as address, size and name.
					Console.WriteLine(symbol.Addrress+" "+symbol.Size+" "+symbol.Name);
				}
			}
			sr.Close();
		}

		/// <summary>
		/// Compares the exact name with no prefix handling; the file and line are ignored and the
		/// first match wins.
		/// </summary>
		public override Symbol GetVariableByName(string fileName, int lineNum,string name)
		{
			for(int i = 0;i < SymbolList.Count;i++){
				if(SymbolList[i].Name == name){
					return SymbolList[i];
				}
			}
			return null;
		}
	}
}
