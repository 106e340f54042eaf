/*
 * Evaluates one small function-call expression, such as $StrCat('a','b'), taken from the start of
 * FuncStringSrc for ExpandableParameter. NextToken is a hand-written scanner that moves CurPos
 * forward through the text. GetExpandString reads one token and either returns a quoted string or
 * calls the Do method for the named function. Each Do method reads its comma-separated arguments
 * by calling GetExpandString again, so calls can nest. Afterwards CurPos sits just past the
 * closing parenthesis, and the caller uses it as the length consumed.
 */
using System;
using System.Collections.Generic;

namespace IDE.Src
{
    public class FuncPrameterExpandParser
    {
        public string FuncStringSrc { get; set; }
        public Project CurProject { get; set; }

        /// <summary>
        /// Index of the next unread character. It only moves forward (Reset aside), so it ends up
        /// as the number of characters consumed.
        /// </summary>
        public int CurPos { get; set; }
        private Token CurToken { get; set; }

        public FuncPrameterExpandParser()
        {
            CurToken = null;
            CurPos = 0;
        }

        public void Reset()
        {
            CurToken = null;
            CurPos = 0;
        }

        /// <summary>
        /// Returns a token with type TK_None and value None at the end of input. It returns the
        /// same for any character it does not recognise, after stepping past that character.
        /// </summary>
        public Token NextToken()
        {
            Token token = new Token();

            if (CurPos < FuncStringSrc.Length)
            {
                //跳过空格
                while (CurPos < FuncStringSrc.Length && Char.IsWhiteSpace(FuncStringSrc[CurPos]))
                {
                    CurPos++;
                }
                if (CurPos == FuncStringSrc.Length)
                {
                    return token;
                }

                //数字
                if (Char.IsDigit(FuncStringSrc[CurPos]))
                {
                    // Digits give a TK_ValueToken, but GetExpandString has no case for it, so a
                    // bare number used as an argument expands to an empty string.
                    int start = CurPos;
                    while (CurPos < FuncStringSrc.Length && Char.IsDigit(FuncStringSrc[CurPos]))
                    {
                        CurPos++;
                    }
                    token.Value = FuncStringSrc.Substring(start, CurPos - start);
                    token.Type = TokenType.TK_ValueToken;
                    return token;
                }

                //关键字与标识符
                if (Char.IsLetter(FuncStringSrc[CurPos]))
                {
                    // An identifier starts with a letter and continues through letters and digits,
                    // so an underscore ends it. Keywords must match exactly, including case, and
                    // any other word stays TK_WordSToken and expands to nothing.
                    int start = CurPos;
                    while (CurPos < FuncStringSrc.Length && Char.IsLetterOrDigit(FuncStringSrc[CurPos]))
                    {
                        CurPos++;
                    }
                    token.Value = FuncStringSrc.Substring(start, CurPos - start);
                    token.Type = TokenType.TK_WordSToken;

                    //查询关键字
                    switch (token.Value)
                    {
                        case "AddEndponitStrForeach":
                            token.Type = TokenType.TK_AddEndponitStrForeach;
                            break;
                        case "GetFiles":
                            token.Type = TokenType.TK_GetFiles;
                            break;
                        case "GetFolders":
                            token.Type = TokenType.TK_GetFolders;
                            break;
                        case "StrCat":
                            token.Type = TokenType.TK_StrCat;
                            break;
                        case "StrReplace":
                            token.Type = TokenType.TK_StrReplace;
                            break;
                        case "AddEndponitStr":
                            token.Type = TokenType.TK_AddEndponitStr;
                            break;
                    }
                    return token;
                }

                //字符串
                if (FuncStringSrc[CurPos] == '\'')
                {
                    //跳过"\'"
                    CurPos++;
                    // Quoted text has no escape: the string runs to the next single quote, so a
                    // value cannot contain one. Without a closing quote the scan indexes past the
                    // end and throws.
                    int start = CurPos;
                    while (FuncStringSrc[CurPos] != '\'')
                    {
                        CurPos++;
                    }
                    token.Value = FuncStringSrc.Substring(start, CurPos - start);
                    token.Type = TokenType.TK_StrDataKn;

                    //跳过"\'"
                    CurPos++;
                    return token;
                }


                //单符
                switch (FuncStringSrc[CurPos])
                {
                    // Among these, '$' lets GetExpandString skip a leading dollar sign, and '('
                    // ',' ')' are what MatchToken expects around arguments. No caller accepts the
                    // remaining symbols.
                    case ';':
                        token.Type = TokenType.TK_CommentKn;
                        token.Value = ";";
                        break;
                    case ',':
                        token.Type = TokenType.TK_DouSymTKn;
                        token.Value = ",";
                        break;
                    case '$':
                        token.Type = TokenType.TK_DoorlarsKn;
                        token.Value = "$";
                        break;
                    case '(':
                        token.Type = TokenType.TK_LParen;
                        token.Value = "(";
                        break;
                    case ')':
                        token.Type = TokenType.TK_RParen;
                        token.Value = ")";
                        break;
                    case ':':
                        token.Type = TokenType.TK_ColontKn;
                        token.Value = ":";
                        break;
                    case '=':
                        token.Type = TokenType.TK_AssignTKn;
                        token.Value = "=";
                        break;
                    case '"':
                        token.Type = TokenType.TK_DoubleMMKn;
                        token.Value = "\"";
                        break;
                    default:
                        break;
                }

                // Every single-character branch, the unrecognised default included, advances by
                // one so the scanner cannot stall.
                CurPos++;
            }

            return token;
        }

        /// <summary>
        /// Dispatches on the first token. A quoted string is its own value, a '$' is skipped by
        /// recursing, and a function keyword runs its Do method. Anything else yields an empty
        /// string without failing.
        /// </summary>
        public string GetExpandString()
        {
            String result = "";
            CurToken = NextToken();
            if (CurToken.Type == TokenType.TK_AddEndponitStrForeach)
            {
                result = DoAddEndponitStrForeach();
            }
            else if (CurToken.Type == TokenType.TK_GetFiles)
            {
                result = DoGetFiles();
            }
            else if (CurToken.Type == TokenType.TK_StrDataKn)
            {
                result = CurToken.Value;
            }
            else if (CurToken.Type == TokenType.TK_DoorlarsKn)
            {
                result = GetExpandString();
            }
            else if (CurToken.Type == TokenType.TK_GetFolders)
            {
                result = DoGetFolders();
            }
            else if (CurToken.Type == TokenType.TK_StrCat)
            {
                result = DoStrCat();
            }
            else if (CurToken.Type == TokenType.TK_StrReplace)
            {
                result = DoStrReplace();
            }
            else if (CurToken.Type == TokenType.TK_AddEndponitStr)
            {
                result = DoAddEndponitStr();
            }


            return result;
        }

        /// <summary>
        /// Takes three arguments and joins them as first, third, second, so ('a','b','c') gives
        /// acb.
        /// </summary>
        private string DoAddEndponitStr()
        {
            String result = "";

            MatchToken(TokenType.TK_LParen);
            string srcStr = GetExpandString();

            MatchToken(TokenType.TK_DouSymTKn);
            string filterString = GetExpandString();

            MatchToken(TokenType.TK_DouSymTKn);
            string toStr = GetExpandString();

            MatchToken(TokenType.TK_RParen);

            return result + srcStr + toStr + filterString;
        }

        /// <summary>
        /// The arguments are prefix, suffix, source, separator and tail. The source is split on the
        /// first character of the separator, which must be non-empty, and each non-empty piece
        /// becomes prefix + piece + suffix + tail. With ('-I','','a;b;',';',' ') the result is "-Ia
        /// -Ib ".
        /// </summary>
        private string DoAddEndponitStrForeach()
        {
            String result = "";

            MatchToken(TokenType.TK_LParen);
            string prefixStr = GetExpandString();

            MatchToken(TokenType.TK_DouSymTKn);
            string toStr = GetExpandString();

            MatchToken(TokenType.TK_DouSymTKn);
            string srcStr = GetExpandString();

            MatchToken(TokenType.TK_DouSymTKn);
            string splitStr = GetExpandString();

            MatchToken(TokenType.TK_DouSymTKn);
            string endfixStr = GetExpandString();

            MatchToken(TokenType.TK_RParen);

            string[] srcList = srcStr.Split(splitStr[0]);
            for (int i = 0; i < srcList.Length; i++)
            {
                if (srcList[i].Length > 0)
                {
                    result = result + prefixStr + srcList[i] + toStr + endfixStr;
                }
            }
            return result;
        }

        /// <summary>
        /// Lists the project's documents for the folder named by the first argument and writes each
        /// Path followed by the separator, so a trailing separator remains. With no project the
        /// arguments are still consumed and the result is empty.
        /// </summary>
        private string DoGetFiles()
        {
            String result = "";

            MatchToken(TokenType.TK_LParen);
            string folderStr = GetExpandString();

            MatchToken(TokenType.TK_DouSymTKn);
            string splitStr = GetExpandString();

            MatchToken(TokenType.TK_RParen);

            if (CurProject != null)
            {
                string tempStr = "";
                List<IDEDocument> plist = CurProject.GetFiles(folderStr, null, null);
                for (int i = 0; i < plist.Count; i++)
                {
                    tempStr += (plist[i].Path + splitStr);
                }
                result = tempStr;
            }

            return result;
        }

        /// <summary>
        /// Takes only a separator and writes every directory the project reports, each followed by
        /// that separator. The result is empty when there is no project.
        /// </summary>
        private string DoGetFolders()
        {
            String result = "";

            MatchToken(TokenType.TK_LParen);
            string splitStr = GetExpandString();

            MatchToken(TokenType.TK_RParen);

            if (CurProject != null)
            {
                string tempStr = "";
                List<string> flist = CurProject.GetDirectories(null, null);
                for (int i = 0; i < flist.Count; i++)
                {
                    tempStr += (flist[i] + splitStr);
                }
                result = tempStr;
            }

            return result;
        }

        /// <summary>
        /// Joins its two arguments, and either argument may itself be a nested call.
        /// </summary>
        private string DoStrCat()
        {
            MatchToken(TokenType.TK_LParen);
            string strSrc1 = GetExpandString();
            MatchToken(TokenType.TK_DouSymTKn);
            string strSrc2 = GetExpandString();
            MatchToken(TokenType.TK_RParen);

            return strSrc1 + strSrc2;
        }

        /// <summary>
        /// The arguments are (old, new, text), and each occurrence of old in text becomes new, so
        /// ('.c','.o','main.c') gives main.o. An empty old string makes String.Replace throw.
        /// </summary>
        private string DoStrReplace()
        {
            MatchToken(TokenType.TK_LParen);
            string curStr = GetExpandString();
            MatchToken(TokenType.TK_DouSymTKn);
            string strShow = GetExpandString();
            MatchToken(TokenType.TK_DouSymTKn);
            string strDest = GetExpandString();
            MatchToken(TokenType.TK_RParen);

            strDest = strDest.Replace(curStr, strShow);
            return strDest;
        }

        /// <summary>
        /// Reads the next token and throws if it is not of the expected kind, putting that token's
        /// value in the message. At the end of input the value is None, so an unclosed call fails
        /// with None in the message.
        /// </summary>
        private void MatchToken(TokenType tkType)
        {
            CurToken = NextToken();
            if (CurToken.Type != tkType)
            {
                throw new Exception(string.Format("非预期的命令参数:{0}", CurToken.Value));
            }
        }
    }
}
