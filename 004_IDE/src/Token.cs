/*
 * One scanner result, holding its kind and its text; it starts as TK_None with the text None.
 */
using System;

namespace IDE.Src
{
    public class Token
    {
        public TokenType Type { get; set; }
        public string Value { get; set; }

        public Token()
        {
            Type = TokenType.TK_None;
            Value = "None";
        }
    }
}
