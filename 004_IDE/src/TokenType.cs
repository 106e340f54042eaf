/*
 * Defines the token kinds as an enum with no explicit values, so each member's integer is its
 * position counting from zero, from TK_None at 0 to TK_AddEndponitStr at 69. The members cover
 * one- and two-character operators, brackets, comment delimiters, classes of words and values,
 * diagnostic levels and directive keywords.
 */
using System.Windows.Forms;
using Microsoft.Win32;

namespace IDE.Src
{
    /// <summary>
    /// Because the values are implicit, inserting or reordering members shifts the number of every
    /// later member, which matters wherever a value is stored or compared as an integer.
    /// </summary>
    public enum TokenType
    {
        /// <summary>
        /// TK_None is 0, so default(TokenType) and any unassigned field or new array element of
        /// this type read as TK_None.
        /// </summary>
        TK_None,                   // No token has been read.        
        TK_GReaterTKn,              // >  
        TK_LesserTKn,              // <  
        TK_AssignTKn,              // =  
        TK_DouSymTKn,              // ==
        TK_MODTKn,                 // %  
        TK_NOTTKn,                 // !   
        TK_ANDTKn,                 // &  
        TK_ORTKn,                  // |  
        TK_XORTKn,                 // ^  
        TK_SinglePlusTKn,             // +  
        TK_SingleNegTKn,              // -  
        TK_GRtEQUTKn,               // >=
        TK_LessEQUTKn,              // <=
        TK_NotEqualTKn,             // !=   
        TK_DotTKn,                 // .
        TK_HIGHTKn,                // >> 
        TK_LOWTKn,                 // << 
        TK_SHLTKn,                 // shl
        TK_SHRTKn,                 // shr
        TK_NULTKn,                 // NULL     
        /// <summary>
        /// Its comment gives the same ! symbol as TK_NOTTKn, but the two are distinct values, 21
        /// against 6.
        /// </summary>
        TK_Interjectn,             // ! 
        TK_DoubleMMKn,             // ++
        TK_SingleNNKn,             // --
        TK_WellCrossn,             // #
        TK_AlphaToken,             // @
        TK_DoorlarsKn,             // $
        TK_Asterisk,               // *
        TK_Backslash,              // \
        TK_LBracket,               // [       
        TK_RBracket,               // ]       
        TK_LParen,                 // (       
        TK_RParen,                 // )       
        TK_LBrace,                 // {       
        TK_RBrace,                 // }       
        TK_Question,               // ?       
        TK_ColontKn,               // :       
        TK_CommentKn,              // //      
        TK_CommBegin,              // /*      
        TK_CommEnd,                // */      
        TK_txtCATtxt,              //&&
        /// <summary>
        /// From TK_UndefSym at 41 on, members stand for classes of input, such as end of line,
        /// symbols, numbers and instructions, rather than one fixed spelling.
        /// </summary>
        TK_UndefSym,               // Undefined symbol
        TK_EOLineKen,              // End of line.
        TK_SymblToken,             // symbol.       
        TK_WordSToken,             // word in the string.   
        TK_ValueToken,             // --token that indicates a number.      
        TK_ReservInst,             // reserved word instruction.            
        TK_PseudoWord,             // pseudoword.    
        TK_RegisterKn,             // Register.   
        TK_ExpresnKn,              // Expression.            
        TK_OperandKn,              // operand.               
        TK_KnownInst,              // known instruction.           
        TK_ObjcodeKn,              // object code.  
        TK_OPsetInst,              // opset instruction of 6805.
        TK_WordCatKn,              // word catenation
        TK_CharDataKn,             // character data.            
        TK_LongCharn,              // long character.   
        TK_StrDataKn,              // string data.               
        /// <summary>
        /// Three diagnostic levels follow in order: warning is 58, normal error 59 and fatal error
        /// 60.
        /// </summary>
        TK_WarningKn,              // warning.                   
        TK_NormalERR,              // normal error.             
        TK_FatalERRn,              // fatal error.               
        /// <summary>
        /// Directive keywords start here at 61, and every one of them except
        /// TK_AddEndponitStrForeach is commented with a # form.
        /// </summary>
        TK_DefineKn,               // #define
        TK_IncludeKn,              // #include
        TK_BitDeftKn,              // #bitdefine
        TK_AddEndponitStrForeach,  // AddEndponit
        TK_GetFiles,               //#GetFiles
        TK_GetFolders,             //#GetFolders
        TK_StrCat,              //#StrCat
        TK_StrReplace,              //#StrReplace
        TK_AddEndponitStr,              //#AddEndponitStr
    }
}
