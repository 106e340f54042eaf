/*
 * Reads the comma-separated ".d" file next to the input into a flat list of symbols and finds them
 * by name. Each line's first field picks the kind: "three" gives a one-byte variable, "four" a bit
 * variable and "five" a byte array; lines with any other first field are skipped.
 */
namespace DebugSymbols
{
	using System;
	using System.Text;
	using System.Collections.Generic;
	using System.IO;
	using System.Globalization;

	public class SymbolManagerAsm : SymbolManager
	{
		List<Symbol> SymbolList = new List<Symbol>();
		
		public SymbolManagerAsm() : base()
		{
		}
		
		public override void StartParse(string inputFile)
		{
			// Only the extension of the given path is replaced, so the ".d" file must sit beside
			// the input with the same base name.
			StreamReader sr = new StreamReader(Path.ChangeExtension(inputFile, ".d"), System.Text.Encoding.Default);
			string line;
			using (sr)
			while ((line = sr.ReadLine()) != null) {
				
				string[] strArray = line.Split(',');
				if(strArray[0] == "three")
				{
					Symbol symbol = new Symbol();
					symbol.Name = strArray[1];
					symbol.Size = 1;
					// The last character of the address field is dropped and the rest is read as
					// hex: a field "3FX" gives "3F", which parses to 63 and is stored as "63". A
					// failed parse leaves 0.
					string addTemp = strArray[2].Substring(0,strArray[2].Length - 1);
					uint addr = 0;
					uint.TryParse(addTemp,NumberStyles.HexNumber,CultureInfo.CurrentCulture,out addr);
					symbol.Addrress = addr.ToString();
					symbol.SymType = new SymbolType();
					symbol.SymType.Size = 1;
					SymbolList.Add(symbol);
				}
				else if(strArray[0] == "four")
				{
					Symbol symbol = new Symbol();
					symbol.Name = strArray[1];
					symbol.Size = 1;
					string addTemp = strArray[2].Substring(0,strArray[2].Length - 1);
					uint addr = 0;
					uint.TryParse(addTemp,NumberStyles.HexNumber,System.Globalization.CultureInfo.CurrentCulture,out addr);
					symbol.Addrress = addr.ToString();
					symbol.SymType = new SymbolType();
					symbol.SymType.Name = "bit";
					symbol.SymType.Size = 1;
					symbol.BExtra = new BitExtra();
					uint bit = 0;
					// The bit number in the fourth field is read as decimal, and 0 is kept if it
					// does not parse.
					uint.TryParse(strArray[3],out bit);
					symbol.BExtra.Bit = bit.ToString();
					SymbolList.Add(symbol);
				}
				else if(strArray[0] == "five")
				{
					Symbol symbol = new Symbol();
					symbol.Name = strArray[1];
					string addTemp = strArray[2].Substring(0,strArray[2].Length - 1);
					uint addr = 0;
					uint.TryParse(addTemp,NumberStyles.HexNumber,CultureInfo.CurrentCulture,out addr);
					symbol.Addrress = addr.ToString();
					symbol.SymType = new SymbolType();
					symbol.SymType.Name = "Array";
					symbol.SymType.IsArray = true;
					symbol.SymType.BaseType = new SymbolType();
					symbol.SymType.BaseType.Size = 1;
					symbol.SymType.BaseType.Name = "";
					
					symbol.ArrayExtra = new ArrayExtra();
					int elementCount = 0;
					// The element count becomes both sizes, since each element's base type is one
					// byte; for example "10" gives Size 10.
					int.TryParse(strArray[3],NumberStyles.Integer,CultureInfo.CurrentCulture,out elementCount);
					symbol.ArrayExtra.ElementCount =elementCount;
					symbol.SymType.Size = elementCount;
					symbol.Size = elementCount;
					SymbolList.Add(symbol);
				}
			}
		}

		public override Symbol GetVariableByName(string fileName, int lineNum,string name)
		{
			// The first character of the requested name is dropped before comparing, so "_count"
			// finds a symbol stored as "count"; the name must not be empty. The file and line are
			// ignored and the first match wins.
			string tempName = name.Substring(1,name.Length - 1);
			for(int i = 0;i < SymbolList.Count;i++){
				if(SymbolList[i].Name == tempName){
					return SymbolList[i];
				}
			}
			return null;
		}
	}
}
