/*
 * Plain data classes that the symbol parsers fill in and the lookups return. A Symbol is one named
 * entry with its address text, source file, line, size, storage and bank. A SymbolType describes
 * its type as a chain: pointer and array nodes link through BaseType to the type they point to or
 * hold. FunctionExtra, ArrayExtra and BitExtra carry the extra data for functions, arrays and bit
 * variables, and each stays null unless a parser attaches it.
 */
namespace DebugSymbols
{
	using System.Collections.Generic;

	public class SymbolType
	{
		
		public string Name { get; set; }
		public int Size { get; set; }
		public QualifterType Qualifter { get; set; }
		public bool IsUnsigned { get; set; }
		public bool IsPointer { get; set; }
		public bool IsArray { get; set; }
		public SymbolType BaseType { get; set; }
		public bool IsFunction { get; set; }
		/// <summary>
		/// -1 means no bank; the PICC type parser sets 0x10, 0x20, 0x30 or 0x40 here, which
		/// ParseVariable turns into Symbol.Bank 0 to 3.
		/// </summary>
		public int Bank { get; set; }
		public bool IsConst { get; set; }
		
		public SymbolType()
		{
			this.Name = "";
			this.Size = 0;
			this.Qualifter = QualifterType.NONE;
			this.IsUnsigned = false;
			this.IsPointer = false;
			this.IsArray = false;
			this.IsFunction = false;
			this.IsUnsigned = false;
			this.Bank = -1;
		}
	}
	public class Symbol
	{
		public string Addrress { get; set; }
		public string OwnerFile { get; set; }
		public int LineNum { get; set; }
		public string Name { get; set; }
		public SymbolType SymType { get; set; }
		public int Size { get; set; }
		public string StrType { get; set; }
		public FunctionExtra FuncExtra { get; set; }
		public ArrayExtra ArrayExtra { get; set; }
		public StorageType Storage { get; set; }
		public BitExtra BExtra { get; set; }
		/// <summary>
		/// -1 until a parser or relocation picks bank 0 to 3.
		/// </summary>
		public int Bank { get; set; }

		public Symbol()
		{
			this.Addrress = "";
			this.OwnerFile = "";
			this.LineNum = 0;
			this.Name = "";
			this.SymType = null;
			this.Size = 0;
			this.FuncExtra = null;
			this.Storage = StorageType.E;
			this.ArrayExtra = null;
			this.Bank = -1;
		}
	}
	
	public class FunctionExtra{
		public int LineNumStart { get; set; }
		public int LineNumEnd { get; set; }
		/// <summary>
		/// Created with the object, so a function's local list is empty rather than null when its
		/// body has no entries.
		/// </summary>
		public List<Symbol> LocalVariableList = new List<Symbol>();
		public SymbolType ReturnType { get; set; }
		public bool IsIntIsr { get; set; }
		
		public FunctionExtra()
		{
			this.LineNumStart = 0;
			this.LineNumEnd = 0;
			this.ReturnType = null;
		}
	}
	public class ArrayExtra{
		public int ElementCount { get; set; }
		
		public ArrayExtra(){
			this.ElementCount = 0;
		}
	}
	public class BitExtra{
		public string Bit { get; set; }
		
		public BitExtra()
		{
			this.Bit = "";
		}
	}
}
