/*
 * Reads a map file found from the given project path, takes the deepest stack level of functions
 * whose names end in "isr" and the deepest of all other functions, and checks their sum against a
 * limit from the second argument. Main returns 0 when the sum is within the limit and -1 when
 * arguments are missing or the limit is exceeded.
 */
using System;
using System.IO;
using System.Text.RegularExpressions;

namespace StackLevelCheckSn8c
{
    class Program
    {
        static int Main(string[] args)
        {
            if (args.Length < 2)
            {
                Console.WriteLine("StackLevelCheckSn8c.exe:too few parameter to run this program");
                return -1;
            }

            int iMaxStackLevel = 0;
            // If the second argument is not an integer, the limit stays 0, so any positive stack
            // level fails.
            int.TryParse(args[1], out iMaxStackLevel);

            int iStackLevel = GetStackLevel(args[0]);

            bool LeavingSuccessfully = true;
            // A level equal to the limit passes; limit 8 with level 8 returns 0.
            if (iStackLevel > iMaxStackLevel)
            {
                Console.WriteLine("Error:Stack Level Overflow,Max Stack Level:{0}, Current Stack Level:{1}"
                                , iMaxStackLevel
                                , iStackLevel);
                LeavingSuccessfully = false;
            }

            return LeavingSuccessfully ? 0 : -1;
        }

        #region Private Method

        private static int GetStackLevel(string prjPath)
        {
            int MainStackLevel = 0;
            int ISRStackLevel = 0;

            // The map file path comes from replacing the project path's extension, so "a.prj"
            // becomes "a.map".
            StreamReader sr = new StreamReader(Path.ChangeExtension(prjPath, ".map"));
            string szLine = "";
            // Matches lines such as "3: foo", where group 1 is the level and group 2 is the rest
            // of the line, read as the function name.
            string szPattern = "^(\\d+):\\s*(.+)";

            while ((szLine = sr.ReadLine()) != null)
            {
                Match mLevelInfo = Regex.Match(szLine, szPattern);
                if (mLevelInfo.Success)
                {
                    int iLevel = 0;
                    int.TryParse(mLevelInfo.Groups[1].Value, out iLevel);
                    string szFuncName = mLevelInfo.Groups[2].Value;

                    //ISR issue:compile精靈把ISR相關的function的stacklevel計算再一起，造成Main中的大量stack也被ISR function算入，需再過濾
                    if (szFuncName.Length >= 3 && szFuncName.Substring(szFuncName.Length - 3).ToLower() == "isr")
                    {
                        // Only the largest level seen in each group is kept.
                        if (iLevel > ISRStackLevel)
                        {
                            ISRStackLevel = iLevel;
                        }
                    }
                    else
                    {
                        if (iLevel > MainStackLevel)
                        {
                            MainStackLevel = iLevel;
                        }
                    }
                }
            }
            sr.Close();

            // The two maxima are added, so main 5 and ISR 2 give 7.
            return MainStackLevel + ISRStackLevel;
        }
        #endregion
    }
}
