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
            lcSql = DeleteWithoutFrom(lcSql);
            lcSql = BulkCollect(lcSql);
            lcSql = ProcedureCalls(lcSql);
            lcSql = AnonymousBlock(lcSql);
            lcSql = AliasDerivedTables(lcSql);
            lcSql = RownumLimit(lcSql);
            lcSql = SequenceNextval(lcSql);
            lcSql = MergeSetTargets(lcSql);
            return lcSql;
        }

        // A closing "and rownum <= n" (< n, = 1) keeps the first rows: LIMIT n (rownum = n > 1 matches none).
        private static string RownumLimit(string tcSql)
        {
            Match loMatch = Regex.Match(Mask(tcSql), @"\band\s+rownum\s*(<=|<|=)\s*(\d+)\s*;?\s*$", RegexOptions.IgnoreCase);
            if (!loMatch.Success)
            {
                return tcSql;
            }
            int lnLimit = int.Parse(loMatch.Groups[2].Value);
            lnLimit = loMatch.Groups[1].Value == "<" ? lnLimit - 1 : loMatch.Groups[1].Value == "=" ? (lnLimit == 1 ? 1 : 0) : lnLimit;
            return tcSql.Substring(0, loMatch.Index) + " LIMIT " + lnLimit;
        }

        // seq.NEXTVAL becomes nextval('seq').
        private static string SequenceNextval(string tcSql)
        {
            return Rewrite(tcSql, @"\b([A-Za-z_][\w$#]*(?:\.[A-Za-z_][\w$#]*)?)\.nextval\b", m => "nextval('" + m.Groups[1].Value + "')");
        }

        // MERGE ... UPDATE SET a.col = ...: PostgreSQL wants the target columns unqualified.
        private static string MergeSetTargets(string tcSql)
        {
            Match loMerge = Regex.Match(Mask(tcSql), @"^\s*merge\s+into\s+[\w.$#]+\s+(?!using\b)(\w+)", RegexOptions.IgnoreCase);
            return loMerge.Success ? Rewrite(tcSql, @"(?<=(?:\bupdate\s+set|,)\s*)" + loMerge.Groups[1].Value + @"\.(?=\w+\s*=)", m => "") : tcSql;
        }

        // Replaces each match of tcPattern found on the masked text with what toReplace gives.
        private static string Rewrite(string tcSql, string tcPattern, Func<Match, string> toReplace)
        {
            StringBuilder loSql = new StringBuilder(tcSql);
            MatchCollection laMatches = Regex.Matches(Mask(tcSql), tcPattern, RegexOptions.IgnoreCase);
            for (int i = laMatches.Count - 1; i >= 0; i--)
            {
                loSql.Remove(laMatches[i].Index, laMatches[i].Length).Insert(laMatches[i].Index, toReplace(laMatches[i]));
            }
            return loSql.ToString();
        }

        // In a block, SELECT <column> BULK COLLECT INTO <collection> FROM ...; becomes <collection> := ARRAY(SELECT <column> FROM ...);
        private static string BulkCollect(string tcSql)
        {
            StringBuilder loSql = new StringBuilder(tcSql);
            MatchCollection laMatches = Regex.Matches(Mask(tcSql), @"\bselect\b([^;]*?)\bbulk\s+collect\s+into\s+([\w$#]+)\s+(from\b[^;]*)", RegexOptions.IgnoreCase);
            for (int i = laMatches.Count - 1; i >= 0; i--)
            {
                Match loMatch = laMatches[i];
                string lcColumn = tcSql.Substring(loMatch.Groups[1].Index, loMatch.Groups[1].Length);
                string lcFrom = tcSql.Substring(loMatch.Groups[3].Index, loMatch.Groups[3].Length);
                loSql.Remove(loMatch.Index, loMatch.Length).Insert(loMatch.Index, loMatch.Groups[2].Value + " := ARRAY(SELECT" + lcColumn + lcFrom + ")");
            }
            return loSql.ToString();
        }

        // In a block's body, a statement that is a bare procedure call (name(...);) gets PostgreSQL's CALL.
        private static string ProcedureCalls(string tcSql)
        {
            if (!IsBlock(tcSql))
            {
                return tcSql;
            }
            string lcMask = Mask(tcSql);
            Match loBegin = Regex.Match(lcMask, @"\bbegin\b", RegexOptions.IgnoreCase);
            StringBuilder loSql = new StringBuilder(tcSql);
            MatchCollection laMatches = new Regex(@"(?<=(\bbegin\b|;)\s*)(?!(select|insert|update|delete|if|while|return|call)\b)[A-Za-z_][\w$#.]*\s*\(", RegexOptions.IgnoreCase).Matches(lcMask, loBegin.Index);
            for (int i = laMatches.Count - 1; i >= 0; i--)
            {
                loSql.Insert(laMatches[i].Index, "CALL ");
            }
            return loSql.ToString();
        }

        // An anonymous PL/SQL block (DECLARE/BEGIN ... END;) runs as PostgreSQL's DO block.
        private static string AnonymousBlock(string tcSql)
        {
            return IsBlock(tcSql) ? "DO $oracle$ " + tcSql + " $oracle$" : tcSql;
        }

        // delete <table> without FROM: Oracle allows it, PostgreSQL wants DELETE FROM.
        private static string DeleteWithoutFrom(string tcSql)
        {
            Match loMatch = Regex.Match(Mask(tcSql), @"^\s*delete\s+(?!from\b)", RegexOptions.IgnoreCase);
            return loMatch.Success ? "DELETE FROM " + tcSql.Substring(loMatch.Length) : tcSql;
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
