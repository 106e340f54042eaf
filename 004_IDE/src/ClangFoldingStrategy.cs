/*
 * Produces editor fold regions by pairing lines whose trimmed text begins with an opening brace
 * with later lines that begin with a closing brace.
 */
using System;
using System.Collections.Generic;

using ZGuiDoc.Document;

namespace IDE
{
    /// <summary>
    ///  GENERATE FOLD MARKER
    /// </summary>
    public class ClangFoldingStrategy : IFoldingStrategy
    {
        public List<FoldMarker> GenerateFoldMarkers(IDocument document, string fileName, object parseInformation)
        {
            List<FoldMarker> foldMarkers = new List<FoldMarker>();

            Stack<int> startLines = new Stack<int>();
            for (int lineNumber = 0; lineNumber < document.TotalNumberOfLines; ++lineNumber)
            {
                string text = document.GetText(document.GetLineSegment(lineNumber));
                if (text.Trim().StartsWith("{"))
                {
                    startLines.Push(lineNumber);
                }
                if (text.Trim().StartsWith("}") && (startLines.Count > 0))
                {
                    int startLine = startLines.Pop();
                    foldMarkers.Add(new FoldMarker(document, startLine, document.GetLineSegment(startLine).Length,
                                                   lineNumber, 57, FoldType.TypeBody, "...}"));
                }
            }
            return foldMarkers;
        }
    }

}
