/*
 * Reads a ".sdb" debug file with a small hand-written tokenizer into symbols, then takes addresses
 * and banks from the matching ".sym" file. StartParse loads the whole text into content and calls
 * DoParse until it is used up. Each call consumes one bracketed record or one quoted line marker.
 * Line markers update curLineNum and curFilePath, which are stamped onto every later symbol.
 * Variable records go to ParseVariable, which calls DoParse again for the entries inside a
 * function's braces, so locals land in that function's own list. The tokenizer methods share
 * index, indexBak and CurTk, so they must run in order on a single thread. RelocateVariable runs
 * last and rewrites the address text that parsing left.
 */
namespace DebugSymbols
{
	using System;
	using System.Text;
	using System.Collections.Generic;
	using System.IO;
	using System.Globalization;

	/// <summary>
	/// Kinds produced by GetNextToken: Colont is ':', Accent is '`' (which comes before a type
	/// string), and DoubleMM is '"' (which starts a line marker).
	/// </summary>
	enum TokenType
	{
		None,
		LBracket,
		RBracket,
		LParen,
		RParen,
		Colont,
		Dot,
		Accent,
		DoubleMM,
		Word,
		Number,
		EndLine,
	}
	public enum QualifterType{
		CONST,
		VOLATILE,
		NONE,
	}
	/// <summary>
	/// Set from the storage word in a variable record; for a function, T sets IsIntIsr, and a T
	/// symbol has no address field.
	/// </summary>
	public enum StorageType{
		E,
		S,
		A,
		P,
		T,
	}
	
	class Token
	{
		TokenType tknType;
		public string str;

		public TokenType TknType {
			get {
				return tknType;
			}
			set {
				tknType = value;
			}
		}
		
		public Token()
		{
			this.TknType = TokenType.None;
			this.str = "";
		}
	}

	public class SymbolManagerPicc : SymbolManager
	{		
		Token CurTk { get;set;}
		int curLineNum = 0;
		string curFilePath = "";
		
		/// <summary>
		/// The cursor into content. indexBak is where the last GetNextToken started, and TokenBack
		/// restores it, so only one token can be pushed back.
		/// </summary>
		int index = 0;
		int indexBak = 0;
		string content = "";
		
		List<Symbol> SymbolList = new List<Symbol>();
		/// <summary>
		/// Rows kept from the ".sym" file: Item1 is the name, Item2 the hex address and Item4 the
		/// section (ABS, COMMON or a name starting with BANK).
		/// </summary>
		List<Tuple<string, string, string, string>> SymbolAddrList = new List<Tuple<string, string, string, string>>();
		
		public SymbolManagerPicc() : base()
		{
		}
		public override void StartParse(string inputFile)
		{
			string sdbFile = Path.ChangeExtension(inputFile, ".sdb");
			string symFile = Path.ChangeExtension(inputFile, ".sym");
			
			StreamReader sr = new StreamReader(sdbFile, System.Text.Encoding.Default);
			
			content = sr.ReadToEnd();
			
			// Lines are normalised to "\n" so the path reader, which stops at CR or LF, ends at
			// one character; the content then ends in exactly one, which the loop below leaves.
			content = content.Replace("\r\n", "\n").TrimEnd() + "\n";
			sr.Close();
			
			// Stops when only the final "\n" is left, because the tokenizer methods would read
			// past the end on it.
			while(index < content.Length - 1){
			    	DoParse(SymbolList);
			    }
			
			RelocateVariable(symFile);
		}
		
		public override Symbol GetFunctionAtLine(string fileName, int lineNum)
		{
			for (int i = 0; i < SymbolList.Count; i++)
			{
				if (SymbolList[i].SymType.IsFunction)
				{
					if(SymbolList[i].OwnerFile == fileName)
					{
						if(lineNum >= SymbolList[i].FuncExtra.LineNumStart && lineNum <= SymbolList[i].FuncExtra.LineNumEnd)
						{
							return SymbolList[i];
						}
					}
				}
			}
			return null;
		}

		/// <summary>
		/// Locals are stored as "function@variable" with no leading character. Function "_main" and
		/// name "_i" therefore search for "main@i" in main's locals. If that finds nothing, or no
		/// function covers the line, the name is matched unchanged against top-level non-function
		/// symbols.
		/// </summary>
		public override Symbol GetVariableByName(string fileName, int lineNum,string name)
		{
			Symbol result = null;
			Symbol func = GetFunctionAtLine(fileName,lineNum);
			if(func != null)
			{
				string funcName = func.Name.Substring(1,func.Name.Length - 1);
				funcName = funcName + "@" +name.Substring(1,name.Length - 1);
				for(int i = 0;i < func.FuncExtra.LocalVariableList.Count;i++)
				{
					Symbol symVar = func.FuncExtra.LocalVariableList[i];
					if(symVar.Name == funcName)
					{
						result = symVar;
						break;
					}
				}
			}
			if(result == null)
			{
				for(int i = 0;i < SymbolList.Count;i++)
				{
					Symbol symVar = SymbolList[i];
					if(symVar.Name == name && symVar.SymType.IsFunction == false)
					{
						result = symVar;
						break;
					}
				}
			}
			return result;
		}
		
		/// <summary>
		/// A name with '@' after its first character is a local: "main@i" is active only while the
		/// given line is inside the function named "_main". Any other name is active if some
		/// top-level symbol, functions included, has exactly that name.
		/// </summary>
		public override bool IsSymbolActive(string filePath, int lineNum,string name)
		{
			int pos = name.IndexOf('@');
			if(pos > 0)
			{
				string funcName = "_" +name.Substring(0,pos);
				
				Symbol func = GetFunctionAtLine(filePath,lineNum);
				if(func != null && funcName == func.Name)
				{
					return true;
				}
			}
			else
			{
				for(int i = 0;i < SymbolList.Count;i++)
				{
					if(SymbolList[i].Name == name)
					{
						return true;
					}
				}
			}
			
			return false;
		}

		/// <summary>
		/// For a function, its locals are printed instead of the function itself.
		/// </summary>
		public void PrintSymbols(){
			for(int j = 0;j < SymbolList.Count;j++)
			{
				Symbol func = SymbolList[j];
				if(func.SymType.IsFunction == true)
				{
					for(int i = 0;i < func.FuncExtra.LocalVariableList.Count;i++)
					{
						Symbol symbol = func.FuncExtra.LocalVariableList[i];
						PrintSymbol(symbol);
					}
				}
				else
				{
					PrintSymbol(func);
				}
			}
		}
		
		public void PrintSymbol(Symbol sym)
		{
			Console.WriteLine(string.Format("Symbol:{0}\t\t\tType:{1}\tStorage:{2}\tAddr:{3}\tLine:{4}\tFile:{5}",sym.Name,sym.SymType.Name,sym.Storage.ToString(),sym.Addrress,sym.LineNum,sym.OwnerFile));
		}
		
		/// <summary>
		/// A stray '}' at top level is consumed silently. Any other unexpected token is reported
		/// and skipped, so parsing goes on.
		/// </summary>
		void DoParse(List<Symbol> list)
		{
			CurTk = GetNextToken();
			if(CurTk.TknType == TokenType.LBracket)
			{
				CurTk = GetNextToken();
				if(CurTk.str == "p")//program or procedure
				{
					GotoRecordEnd();
				}
				else if(CurTk.str == "d")//class defination
				{
					GotoRecordEnd();
				}
				else if(CurTk.str == "e")//expression
				{
					GotoRecordEnd();
				}
				else if(CurTk.str == "s")//struct member
				{
					GotoRecordEnd();
				}
				else if(CurTk.str == "u")//union member
				{
					GotoRecordEnd();
				}
				else if(CurTk.str == "v")//defination
				{
					ParseVariable(list);
				}
				else{
					SMGlobal.ErrorOutput("Error record");
					GotoRecordEnd();
				}
			}
			else if(CurTk.TknType == TokenType.DoubleMM)
			{
				// A line marker is a '"', a line number and, on the same line, an optional file
				// path. The peeked token is pushed back so the path is read from just after the
				// number.
				CurTk = GetNextToken();
				int.TryParse(CurTk.str,out curLineNum);
				CurTk = GetNextToken();
				TokenBack();
				if(CurTk.TknType != TokenType.EndLine)
				{
					string filePath = this.GetFilePath();
					// When the number is followed directly by a line end the path is empty, and
					// the previous file stays current.
					if(filePath.Length > 0)
					{
						curFilePath = filePath.Trim();
					}
				}
			}
			else if(CurTk.TknType == TokenType.RParen)
			{
				return;
			}
			else
			{
				SMGlobal.ErrorOutput(string.Format("Unexpect Symbol:{0}",CurTk.str));
			}
		}
		
		/// <summary>
		/// Skips whitespace and returns the next run of non-space characters plus the one
		/// whitespace character that ends it. For "ui 2" it returns "ui " and leaves index on the
		/// space. GetSymbolType ignores that extra character.
		/// </summary>
		string GetNextString()
		{
			int start = index;
			int end = 0;
			while (char.IsWhiteSpace(content[index]))
			{
				index++;
			}
			start = index;
			while (!char.IsWhiteSpace(content[index]))
			{
				index++;
			}
			end = index;
			return content.Substring(start, end - start + 1);

		}
		

		/// <summary>
		/// Reads up to but not including the next CR or LF. The "\n" that StartParse appends
		/// ensures a line end exists before the text runs out.
		/// </summary>
		string GetFilePath()
		{
			int start = index;
			int end = 0;
			while (content[index] != 0x0d && content[index] != 0x0a)
			{
				index++;
			}
			end = index;
			return content.Substring(start, end - start );
		}
		
		Token GetNextToken()
		{
			Token tk = new Token();
			int start = 0;
			int end = 0;
			this.indexBak = index;
			while (char.IsWhiteSpace(content[index]))
			{
				index++;
			}
			if (char.IsNumber(content[index]))
			{
				start = index;
				while (char.IsNumber(content[index]))
				{
					index++;
				}
				end = index;
				tk.TknType = TokenType.Number;
				tk.str = content.Substring(start, end - start );
			}
			else if (char.IsLetterOrDigit(content[index]) ||content[index] == '@'||content[index] == '_')
			{
				start = index;
				while (char.IsLetterOrDigit(content[index]) ||content[index] == '@'||content[index] == '_')
				{
					index++;
				}
				end = index;
				tk.TknType = TokenType.Word;
				tk.str = content.Substring(start, end - start );
			}
			else if (content[index] == '['){
				tk.TknType = TokenType.LBracket;
				tk.str = "[";
				index ++;
			}
			else if (content[index] == ']'){
				tk.TknType = TokenType.RBracket;
				tk.str = "]";
				index ++;
			}
			else if (content[index] == '{'){
				tk.TknType = TokenType.LParen;
				tk.str = "{";
				index ++;
			}
			else if (content[index] == '}'){
				tk.TknType = TokenType.RParen;
				tk.str = "}";
				index ++;
			}
			else if (content[index] == ':'){
				tk.TknType = TokenType.Colont;
				tk.str = ":";
				index ++;
			}
			else if (content[index] == '.'){
				tk.TknType = TokenType.Dot;
				tk.str = ":";
				index ++;
			}
			else if (content[index] == '`'){
				tk.TknType = TokenType.Accent;
				tk.str = "`";
				index ++;
			}
			else if (content[index] == '"'){
				tk.TknType = TokenType.DoubleMM;
				tk.str = "\"";
				index ++;
			}
			else
			{
				// An unknown character is reported and skipped, and the token is returned with
				// type None.
				SMGlobal.ErrorOutput(string.Format("Unexpect Unknow Char:{0}",content[index]));
				index++;
			}
			return tk;
		}
		

		void TokenBack()
		{
			index = indexBak;
		}
		
		/// <summary>
		/// Skips everything up to and including the next ']', ending an unused record.
		/// </summary>
		void GotoRecordEnd()
		{
			while(content[index] != ']'){ index ++; }
			index ++;
		}
		
		void ExpectEnum()
		{
		}
		void ExpectStruct()
		{
		}
		void ExpectUnion()
		{
		}
	
		
		/// <summary>
		/// Reads "[v" records in the shape: name, '`', type string, a number, a storage word, size,
		/// an address unless the storage is T, and one closing token. The first token of the wrong
		/// kind stops the field reading. The symbol is dropped only if no type string was reached.
		/// </summary>
		void ParseVariable(List<Symbol> symList)
		{
			Symbol symbol = new Symbol();
			symbol.LineNum = curLineNum;
			//[v
			CurTk = GetNextToken();
			if(CurTk.TknType == TokenType.Word)
			{
				symbol.Name = CurTk.str;
				CurTk = GetNextToken();
				if(CurTk.TknType == TokenType.Accent)
				{
					string strType = GetNextString();

					symbol.SymType = GetSymbolType(strType);
					symbol.StrType = strType;
					CurTk = GetNextToken();
					if(CurTk.TknType == TokenType.Number)
					{
						CurTk = GetNextToken();
						if(CurTk.TknType == TokenType.Word)
						{
							if(CurTk.str == "e")
							{
								symbol.Storage = StorageType.E;
							}
							else if(CurTk.str == "s")
							{
								symbol.Storage = StorageType.S;
							}
							else if(CurTk.str == "a")
							{
								symbol.Storage = StorageType.A;
							}
							else if(CurTk.str == "p")
							{
								symbol.Storage = StorageType.P;
							}
							else if(CurTk.str == "t")
							{
								symbol.Storage = StorageType.T;
							}
							CurTk = GetNextToken();
							if(CurTk.TknType == TokenType.Number)
							{
								int size = 0;
								int.TryParse(CurTk.str,out size);
								symbol.Size = size;
								if(symbol.Storage != StorageType.T){
									CurTk = GetNextToken();
									// The address is kept as raw text; DoRelocateVariable later
									// decides whether it is a direct '@' address or a name to look
									// up.
									symbol.Addrress = CurTk.str;
								}
								// Only sized symbols whose type has a bank letter get a bank. For
								// example, type "Xc" sets type bank 0x20, which becomes Bank 1;
								// other values give -1.
								if(symbol.SymType != null && symbol.Size > 0 && symbol.SymType.Bank > 0)
								{
									if(symbol.SymType.Bank == 0x10){
										symbol.Bank = 0;
									}
									else if(symbol.SymType.Bank == 0x20){
										symbol.Bank = 1;
									}
									else if(symbol.SymType.Bank == 0x30){
										symbol.Bank = 2;
									}
									else if(symbol.SymType.Bank == 0x40){
										symbol.Bank = 3;
									}
									else{
										symbol.Bank = -1;
									}
								}
								CurTk = GetNextToken();
							}
						}
					}
				}
			}
			if(symbol.SymType == null)
			{
				return;
			}
			if(symbol.SymType.IsFunction){
				FunctionExtra extra = new FunctionExtra();
				extra.LineNumStart = symbol.LineNum;
				if(symbol.Storage == StorageType.T)
				{
					extra.IsIntIsr = true;
				}
				// A '{' after a function opens its body. Each entry is parsed into the function's
				// locals until '}'. LineNumEnd becomes the line of the last marker seen inside the
				// body. Without '{', the token is pushed back for the next DoParse.
				CurTk = GetNextToken();
				if(CurTk.TknType == TokenType.LParen)
				{
					CurTk = GetNextToken();
					while(CurTk.TknType != TokenType.RParen)
					{
						TokenBack();
						DoParse(extra.LocalVariableList);
						CurTk = GetNextToken();
					}
					extra.LineNumEnd = curLineNum;
					CurTk = GetNextToken();
				}
				else
				{
					TokenBack();
				}
				symbol.FuncExtra = extra;
			}
			// Bit symbols need BitExtra here, because relocation writes the bit number into it.
			if(symbol.SymType.Name == "bit")
			{
				symbol.BExtra = new BitExtra();
			}
			// For a function this is the line current at the closing brace; LineNumStart keeps the
			// line from before the body.
			symbol.LineNum = curLineNum;
			symbol.OwnerFile = curFilePath;
			symList.Add(symbol);
		}
		
		/// <summary>
		/// Walks the type string left to right, changing the current node. '*' and '[' turn the
		/// current node into a pointer or array and step into a new BaseType, so later letters
		/// describe what it points to or holds. For "*uc" the result is a 2-byte pointer whose
		/// BaseType is unsigned, named "char" and 1 byte. Unknown characters are ignored.
		/// </summary>
		SymbolType GetSymbolType(string strType)
		{
			SymbolType result = new SymbolType();
			SymbolType current = result;
			for(int i = 0;i < strType.Length;i++)
			{
				char ch = strType[i];
				switch (ch) {
					case '(':
						current.IsFunction = true;
						break;
					case '*':
						current.Name = "pointer";
						current.Size = 2;
						current.IsPointer = true;
						current.BaseType = new SymbolType();
						current = current.BaseType;
						break;
					case 'u':
						current.IsUnsigned = true;
						current.Name = "int";
						current.Size = 2;
						break;
					case 'c':
						current.Name = "char";
						current.Size = 1;
						break;
					case 'i':
						current.Name = "int";
						current.Size = 2;
						break;
					case 'l':
						current.Name = "long";
						current.Size = 4;
						break;
					case 'f':
						current.Name = "float";
						current.Size = 2;
						break;
					case 'd':
						current.Name = "double";
						current.Size = 4;
						break;
					case 's':
						current.Name = "short";
						current.Size = 2;
						break;
					case 'V':
						current.Qualifter = QualifterType.VOLATILE;
						break;
					case 'C':
						current.IsConst = true;
						break;
					case 'b':
						current.Name = "bit";
						current.Size = 0;
						break;
					case 'v':
						current.Name = "void";
						current.Size = 0;
						break;
					// The digits after '[' are the element count. i stops on the first non-digit,
					// usually ']', which the loop's i++ then skips. "[10]c" gives an Array of Size
					// 10 holding char. A non-digit must follow the digits.
					case '[':
						i++;
						int s = i;
						while(Char.IsDigit(strType[i])){
							i ++;
						}
						string elementCountText = strType.Substring(s,i - s);
						int elementCount = 0;
						int.TryParse(elementCountText,out elementCount);
						current.IsArray = true;
						current.Name = "Array";
						current.Size = elementCount;
						current.BaseType= new SymbolType();
						current = current.BaseType;
						break;
					case 'P':
						current.Bank = 0x10;
						break;
					case 'X':
						current.Bank = 0x20;
						break;
					case 'Y':
						current.Bank = 0x30;
						break;
					case 'Z':
						current.Bank = 0x40;
						break;
					default:
						break;
				}
			}
			return result;
		}
		
		/// <summary>
		/// Lines are split on single spaces, so only lines with exactly four fields and a known
		/// section are kept. Symbols are then relocated starting from the top-level list.
		/// </summary>
		void RelocateVariable(string symFile)
		{
			StreamReader sr = new StreamReader(symFile, System.Text.Encoding.Default);
			string line = null;
			using (sr)
			while ((line = sr.ReadLine()) != null) {
				string[] strArray = line.Split(' ');
				if(strArray.Length == 4)
				{
					if( strArray[3] == "ABS" || strArray[3].StartsWith("BANK") || strArray[3]=="COMMON")
					{
						SymbolAddrList.Add(new Tuple<string, string, string,string>(strArray[0], strArray[1], strArray[2],strArray[3]));
					}
				}
			}
			DoRelocateVariable(SymbolList);
		}
		
		void DoRelocateVariable(List<Symbol> symList)
		{
			for (int i = 0; i < symList.Count; i++)
			{
				Symbol symbol = symList[i];
				if(symbol.Addrress == null || symbol.Addrress.Length < 1){
					continue;
				}
				// A direct address is a decimal number after '@'. Banks are 0x80-wide windows:
				// "@200" (0xC8) gives bank 1. Values of 0x200 or more keep the bank already set.
				if (symbol.Addrress[0] == '@')//direct C address
				{
					string addTemp = symbol.Addrress;
					int len = addTemp.Length;
					int value = 0;
					int.TryParse(addTemp.Substring(1, len - 1),out value);
					if(value >= 0x00 && value < 0x80)
					{
						symbol.Bank = 0;
					}
					else if(value >= 0x80 && value < 0x100)
					{
						symbol.Bank = 1;
					}
					else if(value >= 0x100 && value < 0x180)
					{
						symbol.Bank = 2;
					}
					else if(value >= 0x180 && value < 0x200)
					{
						symbol.Bank = 3;
					}
					symbol.Addrress = value.ToString();
					// For bits the number is a bit address: "@1030" gives byte 128, bit 6 and bank
					// 1, found from the byte address.
					if(symbol.SymType.Name == "bit")
					{
						int byteAddr = value/8;
						int bit = value % 8;
						symbol.Addrress = byteAddr.ToString();
						symbol.BExtra.Bit = bit.ToString();
						if(byteAddr >= 0x00 && byteAddr < 0x80)
						{
							symbol.Bank = 0;
						}
						else if(byteAddr >= 0x80 && byteAddr < 0x100)
						{
							symbol.Bank = 1;
						}
						else if(byteAddr >= 0x100 && byteAddr < 0x180)
						{
							symbol.Bank = 2;
						}
						else if(byteAddr >= 0x180 && byteAddr < 0x200)
						{
							symbol.Bank = 3;
						}
					}
				}
				else if(symbol.SymType.IsFunction)
				{
					// Function locals are relocated by the same rules, using the same ".sym" rows.
					DoRelocateVariable(symbol.FuncExtra.LocalVariableList);
				}
				else
				{
					//PSect format:  All   0   00001c0000   BANK2                 00000001
					Tuple<string, string, string, string> addrLine = GetAddrLine(symbol.Name);
					if(addrLine != null)
					{
						int ivalue = 0;
						int.TryParse(addrLine.Item2,System.Globalization.NumberStyles.HexNumber,CultureInfo.CurrentCulture,out ivalue);
						if(symbol.SymType.Name == "bit")
						{
							int byteAddr = ivalue/8;
							int bit = ivalue % 8;
							symbol.Addrress = byteAddr.ToString();
							symbol.BExtra.Bit = bit.ToString();
						}
						else
						{
							symbol.Addrress = ivalue.ToString();
						}
						if(addrLine.Item4.ToLower() == "bank0")
						{
							symbol.Bank = 0;
						}
						else if(addrLine.Item4.ToLower() == "bank1")
						{
							symbol.Bank = 1;
						}
						else if(addrLine.Item4.ToLower() == "bank2")
						{
							symbol.Bank = 2;
						}
						else if(addrLine.Item4.ToLower() == "bank3")
						{
							symbol.Bank = 3;
						}
					}
				}
			}
		}
		
		/// <summary>
		/// Returns the first row with this exact name, or null when there is none.
		/// </summary>
		Tuple<string, string, string, string> GetAddrLine(string name)
		{
			for(int i = 0;i < SymbolAddrList.Count;i++)
			{
				if(name == SymbolAddrList[i].Item1)
				{
					return SymbolAddrList[i];
				}
			}
			return null;
		}
	}
}
