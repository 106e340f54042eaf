/*
 * Holds find and replace options in SearchParam and runs regex searches with them in Searcher. The
 * search methods match against ContentString, which the caller must set to the file's text first;
 * filePath only labels the results. Each hit goes to the given handler as SearcherEventArgs, with
 * a 1-based line number and 0-based start and end-exclusive columns. ItemList records files with
 * sequential IDs, and CurItemID is a cursor over them that wraps around. MatchedCount accumulates
 * across calls and is never reset here.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;
using System.IO;
using ZGuiDoc;
namespace IDE
{
	public class SearchParam
	{
		public string FindWhatString
		{
			get;
			set;
		}
		public string ReplaceString
		{
			get;
			set;
		}
		public bool MatchCase
		{
			get;
			set;
		}
		public bool SearchUp
		{
			get;
			set;
		}
		public bool MatchWholeWord
		{
			get;
			set;
		}
		public string FindType
		{
			get;
			set;
		}
		public string LookIn
		{
			get;
			set;
		}
	}
	public class SearcherEventArgs : EventArgs
	{
		public int LineNum
		{
			get;
			set;
		}
		public int StartPos
		{
			get;
			set;
		}
		public int EndPos
		{
			get;
			set;
		}
		public string LineString
		{
			get;
			set;
		}
		public string FilePath
		{
			get;
			set;
		}
		public SearchParam Param
		{
			get;
			set;
		}
		public SearcherEventArgs()
		{
		}
		public SearcherEventArgs(int line, int spos, int epos, string filePath, string lineStr, SearchParam param)
		{
			this.LineNum = line;
			this.StartPos = spos;
			this.EndPos = epos;
			this.LineString = lineStr;
			this.FilePath = filePath;
			this.Param = param;
		}
	}
	public class SearchItem
	{
		public int CurRow
		{
			get;
			set;
		}
		public int CurCol
		{
			get;
			set;
		}
		public string FilePath
		{
			get;
			set;
		}
		public int ID
		{
			get;
			set;
		}
	}
	public class Searcher
	{
		public List<SearchItem> ItemList
		{
			get;
			private set;
		}
		public int CurItemID
		{
			get;
			private set;
		}
		public string ContentString
		{
			get;
			set;
		}
		public int MatchedCount
		{
			get;
			set;
		}
		public int MaxItem
		{
			get;
			set;
		}
		public Searcher()
		{
			this.MatchedCount = 0;
			this.ItemList = new List<SearchItem>();
		}
		public void SearchNextItem()
		{
			// With three items, an ID of 2 wraps to 0. With an empty list, the cursor stays at 0.
			this.CurItemID++;
			if (this.CurItemID >= this.ItemList.Count)
			{
				this.CurItemID = 0;
			}
		}
		public SearchItem FindItem(int id)
		{
			for (int i = 0; i < this.ItemList.Count; i++)
			{
				if (this.ItemList[i].ID == id)
				{
					return this.ItemList[i];
				}
			}
			return null;
		}
		/// <summary>
		/// The comparison is case-insensitive and returns the first match. A null fileName throws.
		/// </summary>
		public SearchItem FindItem(string fileName)
		{
			for (int i = 0; i < this.ItemList.Count; i++)
			{
				if (this.ItemList[i].FilePath.ToLower() == fileName.ToLower())
				{
					return this.ItemList[i];
				}
			}
			return null;
		}
		public SearchItem GetCurItem()
		{
			return this.FindItem(this.CurItemID);
		}
		/// <summary>
		/// An unknown name leaves the cursor where it was.
		/// </summary>
		public void SetCurItem(string fileName)
		{
			SearchItem searchItem = this.FindItem(fileName);
			if (searchItem != null)
			{
				this.CurItemID = searchItem.ID;
			}
		}
		public void AddSearchItem(string path)
		{
			SearchItem searchItem = new SearchItem();
			// IDs equal the insertion index: 0, 1, 2 and so on. Paths are not checked for
			// duplicates.
			searchItem.ID = this.ItemList.Count;
			searchItem.FilePath = path;
			this.ItemList.Add(searchItem);
		}
		public void SearchAllInFile(string filePath, SearchParam param, EventHandler<SearcherEventArgs> eventHandler)
		{
			if (param == null || filePath == null || filePath == "" || param.FindWhatString == null || param.FindWhatString == "")
			{
				return;
			}
			// The text is split on '\n' only, so with CRLF text each LineString keeps its trailing
			// '\r'.
			string[] lines = this.ContentString.Split(new char[]
			{
				'\n'
			});
			// FindWhatString is used as a regex pattern without escaping, so characters such as
			// "." or "(" act as regex syntax.
			string pattern = param.FindWhatString;
			if (param.MatchWholeWord)
			{
				// \b requires a word boundary on both sides, so "a" matches in "a+b" but not in
				// "ab".
				pattern = string.Format("\\b{0}\\b", pattern);
			}
			RegexOptions regexOptions = RegexOptions.None;
			if (!param.MatchCase)
			{
                regexOptions |= RegexOptions.IgnoreCase;
			}
			for (int i = 0; i < lines.Length; i++)
			{
				// Matches do not overlap. For example, "int a;\nint b;" searched for "int" reports
				// (1,0,3) and (2,0,3).
				MatchCollection matches = Regex.Matches(lines[i], pattern, regexOptions);
				for (int j = 0; j < matches.Count; j++)
				{
					int index = matches[j].Index;
					this.MatchedCount++;
					if (eventHandler != null)
					{
						eventHandler(null, new SearcherEventArgs(i + 1, index, index + matches[j].Length, filePath, lines[i], param));
					}
				}
			}
		}
		/// <summary>
		/// row and col are 0-based. The method stops at the first hit, reports it and returns true;
		/// it returns false when nothing is found before the start or end of the text. A col beyond
		/// the line's length makes Substring throw.
		/// </summary>
		public bool SearchNextInFile(string filePath, SearchParam param, int row, int col, EventHandler<SearcherEventArgs> eventHandler)
		{
			if (param == null || filePath == null || filePath == "" || param.FindWhatString == null || param.FindWhatString == "")
			{
				return false;
			}
			if (row < 0 || col < 0)
			{
				return false;
			}
			string[] lines = this.ContentString.Split(new char[]
			{
				'\n'
			});
			if (row >= lines.Length)
			{
				return false;
			}
			int lineIndex = row;
			int searchCol = col;
			string pattern = param.FindWhatString;
			if (param.MatchWholeWord)
			{
				pattern = string.Format("\\b{0}\\b", pattern);
			}
			RegexOptions regexOptions = RegexOptions.None;
			if (!param.MatchCase)
			{
                regexOptions |= RegexOptions.IgnoreCase;
            }
            while (true)
			{
				if (param.SearchUp)
				{
					// Only text before col is searched, and the last match is taken, so the hit
					// nearest the cursor going up wins.
					MatchCollection matches = Regex.Matches(lines[lineIndex].Substring(0, searchCol), pattern, regexOptions);
					if (matches.Count > 0)
					{
						int index = matches[matches.Count - 1].Index;
						if (eventHandler != null)
						{
							eventHandler(null, new SearcherEventArgs(lineIndex + 1, index, index + matches[matches.Count - 1].Length, filePath, lines[lineIndex], param));
						}
						searchCol = index;
						this.MatchedCount++;
						return true;
					}
					lineIndex--;
					if (lineIndex < 0)
					{
						break;
					}
					// Each earlier line is searched over its full length.
					searchCol = lines[lineIndex].Length;
					col = searchCol;
				}
				else
				{
					// Searching down past the last line ends the search with false.
					if (lineIndex > lines.Length - 1)
					{
						break;
					}
					MatchCollection matches = Regex.Matches(lines[lineIndex].Substring(searchCol), pattern, regexOptions);
					if (matches.Count > 0)
					{
						// The match index is relative to the substring, so col is added back. For
						// example, in line "a = a;" with col 1, the substring " = a;" matches "a"
						// at 3, which reports column 4.
						int index = matches[0].Index + col;
						if (eventHandler != null)
						{
							eventHandler(null, new SearcherEventArgs(lineIndex + 1, index, index + matches[0].Length, filePath, lines[lineIndex], param));
						}
						// searchCol is a local, so this advance is lost on return; the caller passes
						// the next position in.
						searchCol += param.FindWhatString.Length;
						this.MatchedCount++;
						return true;
					}
					lineIndex++;
					// Each following line is searched from column 0.
					searchCol = 0;
					col = 0;
				}
			}
			return false;
		}
		public bool HasString(string filePath, SearchParam param)
		{
			string text = null;
			// The whole file is read using Encoding.Default, the system's ANSI code page. A
			// missing file throws.
			FileStream fileStream = new FileStream(filePath, FileMode.Open, FileAccess.Read);
			StreamReader streamReader = new StreamReader(fileStream, Encoding.Default);
			text = streamReader.ReadToEnd();
			streamReader.Close();
			fileStream.Close();
			string pattern = param.FindWhatString;
			if (param.MatchWholeWord)
			{
				pattern = string.Format("\\b{0}\\b", pattern);
			}
			RegexOptions regexOptions = RegexOptions.None;
			if (!param.MatchCase)
			{
                regexOptions |= RegexOptions.IgnoreCase;
            }
            return Regex.Matches(text, pattern, regexOptions).Count > 0;
		}
		public bool HasString(StringBuilder sb, SearchParam param)
		{
			// The same pattern rules apply to the builder's text.
			string input = sb.ToString();
			string pattern = param.FindWhatString;
			if (param.MatchWholeWord)
			{
				pattern = string.Format("\\b{0}\\b", pattern);
			}
			RegexOptions regexOptions = RegexOptions.None;
			if (!param.MatchCase)
			{
                regexOptions |= RegexOptions.IgnoreCase;
            }
            return Regex.Matches(input, pattern, regexOptions).Count > 0;
		}
	}
}
