// Part of the Oracle stand-in: the one place where Oracle syntax that PostgreSQL lacks is rewritten, one
// small rule per construct that a job's SQL really uses. Every rule sees the text with its string literals
// and comments masked, so nothing inside a literal is ever changed.
using System;
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;

namespace Oracle.ManagedDataAccess.Client
{
    internal static class OracleSql
    {
        internal static string ToPostgres(string tcSql)
        {
            string lcSql = tcSql;
            lcSql = AliasDerivedTables(lcSql);
            lcSql = CallBlocks(lcSql);
            return lcSql;
        }

        // FROM (SELECT ...) with no alias: Oracle allows it, PostgreSQL 15 wants one.
        private static string AliasDerivedTables(string tcSql)
        {
            string lcMask = Mask(tcSql);
            StringBuilder loSql = new StringBuilder(tcSql);
            MatchCollection laMatches = Regex.Matches(lcMask, @"(\bfrom|\bjoin|,)\s*\(\s*select\b", RegexOptions.IgnoreCase);
            for (int i = laMatches.Count - 1; i >= 0; i--)
            {
                int lnClose = Closing(lcMask, lcMask.IndexOf('(', laMatches[i].Index));
                if (lnClose >= 0 && Regex.IsMatch(lcMask.Substring(lnClose + 1), @"^\s*((where|group|order|union|minus|intersect|except|join|left|right|inner|full|cross|on|having|connect|start)\b|\)|,|;|$)", RegexOptions.IgnoreCase))
                {
                    loSql.Insert(lnClose + 1, " oracle_dt" + i);
                }
            }
            return loSql.ToString();
        }

        // begin proc(args); end; (a block that only calls a procedure): PostgreSQL runs it as CALL proc(args).
        private static string CallBlocks(string tcSql)
        {
            Match loMatch = Regex.Match(Mask(tcSql), @"^\s*begin\s+([\w.$#]+\s*\(.*\))\s*;\s*end\s*;?\s*$", RegexOptions.IgnoreCase | RegexOptions.Singleline);
            return loMatch.Success ? "CALL " + tcSql.Substring(loMatch.Groups[1].Index, loMatch.Groups[1].Length) : tcSql;
        }

        internal static bool IsBlock(string tcSql)
        {
            return Regex.IsMatch(tcSql ?? "", @"^\s*(begin|declare)\b", RegexOptions.IgnoreCase);
        }

        // Replaces each bind placeholder (:name, or ? by position) outside literals with what toBind gives.
        internal static string ReplaceBinds(string tcSql, Func<string, string> toBind)
        {
            string lcMask = Mask(tcSql);
            StringBuilder loSql = new StringBuilder();
            int lnLast = 0;
            foreach (Match loMatch in Regex.Matches(lcMask, @"(?<![:\w]):([A-Za-z_][\w$#]*)|\?"))
            {
                loSql.Append(tcSql, lnLast, loMatch.Index - lnLast);
                loSql.Append(toBind(loMatch.Groups[1].Success ? loMatch.Groups[1].Value : null));
                lnLast = loMatch.Index + loMatch.Length;
            }
            loSql.Append(tcSql, lnLast, tcSql.Length - lnLast);
            return loSql.ToString();
        }

        // A value written as an SQL literal, for blocks, which PostgreSQL runs without bind parameters.
        internal static string Literal(object toValue)
        {
            if (toValue == null || toValue is DBNull)
            {
                return "NULL";
            }
            if (toValue is DateTime ldValue)
            {
                return "TIMESTAMP '" + ldValue.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture) + "'";
            }
            if (toValue is string || toValue is char)
            {
                return "'" + toValue.ToString().Replace("'", "''") + "'";
            }
            return Convert.ToString(toValue, CultureInfo.InvariantCulture);
        }

        // The text with the contents of string literals, quoted names and comments blanked out (same length).
        internal static string Mask(string tcSql)
        {
            char[] laChars = tcSql.ToCharArray();
            int i = 0;
            while (i < laChars.Length)
            {
                if (laChars[i] == '\'' || laChars[i] == '"')
                {
                    char lcQuote = laChars[i];
                    i++;
                    while (i < laChars.Length && !(laChars[i] == lcQuote && (i + 1 >= laChars.Length || laChars[i + 1] != lcQuote)))
                    {
                        laChars[i] = '_';
                        if (tcSql[i] == lcQuote)
                        {
                            laChars[++i] = '_';
                        }
                        i++;
                    }
                    i++;
                }
                else if (laChars[i] == '-' && i + 1 < laChars.Length && laChars[i + 1] == '-')
                {
                    while (i < laChars.Length && laChars[i] != '\n')
                    {
                        laChars[i++] = ' ';
                    }
                }
                else if (laChars[i] == '/' && i + 1 < laChars.Length && laChars[i + 1] == '*')
                {
                    int lnEnd = tcSql.IndexOf("*/", i + 2, StringComparison.Ordinal);
                    lnEnd = lnEnd < 0 ? laChars.Length : lnEnd + 2;
                    while (i < lnEnd)
                    {
                        laChars[i++] = ' ';
                    }
                }
                else
                {
                    i++;
                }
            }
            return new string(laChars);
        }

        // The position of the parenthesis that closes the one at tnOpen, or -1.
        private static int Closing(string tcMask, int tnOpen)
        {
            int lnDepth = 0;
            for (int i = tnOpen; i < tcMask.Length; i++)
            {
                if (tcMask[i] == '(')
                {
                    lnDepth++;
                }
                else if (tcMask[i] == ')' && --lnDepth == 0)
                {
                    return i;
                }
            }
            return -1;
        }
    }
}
