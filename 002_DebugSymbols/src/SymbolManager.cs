/*
 * Base class whose members do nothing: StartParse reads no input, both lookups return null and
 * IsSymbolActive reports every name as active; each file format's manager overrides them.
 */
namespace DebugSymbols
{
	using System.CodeDom.Compiler;
	
	public class SymbolManager
	{
		public SymbolManager()
		{
		}
		
		public virtual void StartParse(string inputFile)
		{
		}
		
		public virtual Symbol GetFunctionAtLine(string fileName, int lineNum)
		{
			return null;
		}
		
		public virtual Symbol GetVariableByName(string fileName, int lineNum,string name)
		{
			return null;
		}
		
		public virtual bool IsSymbolActive(string filePath, int lineNum,string name)
		{
			return true;
		}
	}
}
