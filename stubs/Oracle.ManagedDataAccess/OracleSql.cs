// Part of the Oracle stand-in: the one place where Oracle syntax that PostgreSQL lacks is rewritten, one
// small rule per construct that a job's SQL really uses. Every rule sees the text with its string literals
// and comments masked, so nothing inside a literal is ever changed.
using System;
using System.Collections.Generic;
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
            lcSql = AliasDerivedTables(lcSql);
            lcSql = DbLinks(lcSql);
            lcSql = SequenceNextval(lcSql);
            lcSql = RownumLimit(lcSql);
            lcSql = ListaggWithinGroup(lcSql);
            lcSql = MergeSetTargets(lcSql);
            lcSql = EmptyStrings(lcSql);
            if (IsBlock(lcSql))
            {
                lcSql = GroupByConstants(lcSql);
                lcSql = BulkCollect(lcSql);
                lcSql = ProcedureCalls(lcSql);
                lcSql = PlsqlBlock(lcSql);
            }
            return lcSql;
        }

        // Replaces each match of tcPattern in the masked text (so never inside a literal) with what toNew gives.
        private static string Rewrite(string tcSql, string tcPattern, Func<Match, string> toNew)
        {
            string lcMask = Mask(tcSql);
            StringBuilder loSql = new StringBuilder(tcSql);
            MatchCollection laMatches = Regex.Matches(lcMask, tcPattern, RegexOptions.IgnoreCase);
            for (int i = laMatches.Count - 1; i >= 0; i--)
            {
                loSql.Remove(laMatches[i].Index, laMatches[i].Length).Insert(laMatches[i].Index, toNew(laMatches[i]));
            }
            return loSql.ToString();
        }

        // '': Oracle takes it for NULL, whatever type its place has.
        private static string EmptyStrings(string tcSql)
        {
            return Rewrite(tcSql, @"(?<!')''(?!')", m => "NULL");
        }

        // table@dblink: every link leads to this one database.
        private static string DbLinks(string tcSql)
        {
            return Rewrite(tcSql, @"(?<=\w)@[a-z_]\w*", m => "");
        }

        // seq.NEXTVAL becomes nextval('seq').
        private static string SequenceNextval(string tcSql)
        {
            return Rewrite(tcSql, @"\b([A-Za-z_][\w$#]*(?:\.[A-Za-z_][\w$#]*)?)\.nextval\b", m => "nextval('" + m.Groups[1].Value + "')");
        }

        // ... AND rownum <= n (< n, = 1): the first rows, as LIMIT n at the end of that sub-query or statement
        // (rownum = n > 1 matches none).
        private static string RownumLimit(string tcSql)
        {
            Match loMatch;
            string lcMask;
            while ((loMatch = Regex.Match(lcMask = Mask(tcSql), @"\s+and\s+rownum\s*(<=|<|=)\s*(\d+)\b", RegexOptions.IgnoreCase)).Success)
            {
                int lnLimit = int.Parse(loMatch.Groups[2].Value);
                lnLimit = loMatch.Groups[1].Value == "<" ? lnLimit - 1 : loMatch.Groups[1].Value == "=" ? (lnLimit == 1 ? 1 : 0) : lnLimit;
                int lnOpen = Opening(lcMask, loMatch.Index);
                int lnEnd = lnOpen < 0 ? lcMask.TrimEnd().TrimEnd(';').TrimEnd().Length : Closing(lcMask, lnOpen);
                tcSql = tcSql.Insert(lnEnd, " LIMIT " + lnLimit).Remove(loMatch.Index, loMatch.Length);
            }
            return tcSql;
        }

        // LISTAGG(x, sep) WITHIN GROUP (ORDER BY ...): orafce's listagg with the ORDER BY among its arguments.
        private static string ListaggWithinGroup(string tcSql)
        {
            string lcMask = Mask(tcSql);
            StringBuilder loSql = new StringBuilder(tcSql);
            MatchCollection laMatches = Regex.Matches(lcMask, @"\blistagg\s*\(", RegexOptions.IgnoreCase);
            for (int i = laMatches.Count - 1; i >= 0; i--)
            {
                int lnClose = Closing(lcMask, laMatches[i].Index + laMatches[i].Length - 1);
                Match loWithin = Regex.Match(lcMask.Substring(lnClose + 1), @"^\s*within\s+group\s*\(\s*(order\s+by\b)", RegexOptions.IgnoreCase);
                if (loWithin.Success)
                {
                    int lnOrder = lnClose + 1 + loWithin.Groups[1].Index;
                    int lnEnd = Closing(lcMask, lcMask.LastIndexOf('(', lnOrder));
                    string lcOrder = tcSql.Substring(lnOrder, lnEnd - lnOrder);
                    loSql.Remove(lnClose, lnEnd + 1 - lnClose).Insert(lnClose, " " + lcOrder + ")");
                }
            }
            return loSql.ToString();
        }

        // GROUP BY items that are constants: Oracle ignores them, PostgreSQL takes a number for a position.
        private static string GroupByConstants(string tcSql)
        {
            string lcMask = Mask(tcSql);
            StringBuilder loSql = new StringBuilder(tcSql);
            MatchCollection laMatches = Regex.Matches(lcMask, @"\bgroup\s+by\b", RegexOptions.IgnoreCase);
            Regex loStop = new Regex(@"\G\b(having|order|union|window)\b", RegexOptions.IgnoreCase);
            for (int i = laMatches.Count - 1; i >= 0; i--)
            {
                int lnStart = laMatches[i].Index + laMatches[i].Length, lnDepth = 0, lnEnd = lnStart;
                List<int> laCommas = new List<int> { lnStart - 1 };
                for (; lnEnd < lcMask.Length; lnEnd++)
                {
                    char lcChar = lcMask[lnEnd];
                    if (lnDepth == 0 && (lcChar == ')' || lcChar == ';' || loStop.Match(lcMask, lnEnd).Success))
                    {
                        break;
                    }
                    lnDepth += lcChar == '(' ? 1 : lcChar == ')' ? -1 : 0;
                    if (lnDepth == 0 && lcChar == ',')
                    {
                        laCommas.Add(lnEnd);
                    }
                }
                laCommas.Add(lnEnd);
                List<string> laItems = new List<string>();
                for (int j = 0; j + 1 < laCommas.Count; j++)
                {
                    string lcItem = lcMask.Substring(laCommas[j] + 1, laCommas[j + 1] - laCommas[j] - 1);
                    if (!Regex.IsMatch(lcItem, @"^\s*('[^']*'|[\d.]+|null)\s*$", RegexOptions.IgnoreCase))
                    {
                        laItems.Add(tcSql.Substring(laCommas[j] + 1, laCommas[j + 1] - laCommas[j] - 1));
                    }
                }
                loSql.Remove(lnStart, lnEnd - lnStart).Insert(lnStart, string.Join(",", laItems) + " ");
            }
            return loSql.ToString();
        }

        // MERGE ... UPDATE SET a.col = ...: PostgreSQL wants the target columns unqualified.
        private static string MergeSetTargets(string tcSql)
        {
            Match loMerge = Regex.Match(Mask(tcSql), @"^\s*merge\s+into\s+[\w.$#]+\s+(?!using\b)(\w+)", RegexOptions.IgnoreCase);
            return loMerge.Success ? Rewrite(tcSql, @"(?<=(?:\bupdate\s+set|,)\s*)" + loMerge.Groups[1].Value + @"\.(?=\w+\s*=)", m => "") : tcSql;
        }

        // In a block, SELECT <column> BULK COLLECT INTO <collection> FROM ...; becomes <collection> := ARRAY(SELECT <column> FROM ...);
        private static string BulkCollect(string tcSql)
        {
            return Rewrite(tcSql, @"\bselect\b([^;]*?)\bbulk\s+collect\s+into\s+([\w$#]+)\s+(from\b[^;]*)", m =>
                m.Groups[2].Value + " := ARRAY(SELECT" + tcSql.Substring(m.Groups[1].Index, m.Groups[1].Length) + tcSql.Substring(m.Groups[3].Index, m.Groups[3].Length) + ")");
        }

        // In a block's body, a statement that is a bare procedure call (name(...);) gets PostgreSQL's CALL.
        private static string ProcedureCalls(string tcSql)
        {
            string lcMask = Mask(tcSql);
            Match loBegin = Regex.Match(lcMask, @"\bbegin\b", RegexOptions.IgnoreCase);
            StringBuilder loSql = new StringBuilder(tcSql);
            MatchCollection laMatches = new Regex(@"(?<=(\bbegin\b|;)\s*)(?!((select|insert|update|delete|if|while|return|call|raise_application_error)\b|dbms_sql\.))[A-Za-z_][\w$#.]*\s*\(", RegexOptions.IgnoreCase).Matches(lcMask, loBegin.Index);
            for (int i = laMatches.Count - 1; i >= 0; i--)
            {
                loSql.Insert(laMatches[i].Index, "CALL ");
            }
            return loSql.ToString();
        }

        // delete <table> without FROM: Oracle allows it, PostgreSQL wants DELETE FROM.
        private static string DeleteWithoutFrom(string tcSql)
        {
            Match loMatch = Regex.Match(Mask(tcSql), @"^\s*delete\s+(?!from\b)", RegexOptions.IgnoreCase);
            return loMatch.Success ? "DELETE FROM " + tcSql.Substring(loMatch.Length) : tcSql;
        }

        // An anonymous PL/SQL block, run as a DO block of PL/pgSQL: cursor declarations, PL/SQL's types,
        // RAISE_APPLICATION_ERROR, SQLCODE and the backtrace are written PL/pgSQL's way; COMMIT and ROLLBACK
        // inside go (the block runs as one statement, undone whole when it raises). A SYS_REFCURSOR handed to
        // DBMS_SQL.RETURN_RESULT is opened as a portal of its own name and fetched after the block, so its rows
        // come back as the command's result, as ODP.NET returns implicit results.
        private static string PlsqlBlock(string tcSql)
        {
            string lcSql = Rewrite(tcSql, @"\bcursor\s+(\w+)\s*(\([^()]*\))?\s*is\b", m => m.Groups[1].Value + " CURSOR " + m.Groups[2].Value + " FOR");
            lcSql = Rewrite(lcSql, @"\bnumber\b", m => "numeric");
            lcSql = Rewrite(lcSql, @"\bvarchar2\b", m => "varchar");
            lcSql = Rewrite(lcSql, @"\b(\w+)\s+sys_refcursor\b", m => m.Groups[1].Value + " refcursor := '" + m.Groups[1].Value.ToLowerInvariant() + "'");
            lcSql = Rewrite(lcSql, @"\b(commit|rollback)\s*;", m => "NULL;");
            lcSql = Rewrite(lcSql, @"\bsqlcode\b", m => "SQLSTATE");
            lcSql = Rewrite(lcSql, @"\bdbms_utility\.format_error_backtrace\b", m => "dbms_utility.format_call_stack()");
            lcSql = Rewrite(lcSql, @"\braise_application_error\s*\(\s*(-?\d+)\s*,", m => "RAISE EXCEPTION USING MESSAGE = 'ORA" + m.Groups[1].Value + ": ' || (");
            StringBuilder loFetch = new StringBuilder();
            lcSql = Rewrite(lcSql, @"\bdbms_sql\.return_result\s*\(\s*(\w+)\s*\)", m =>
            {
                loFetch.Insert(0, "; FETCH ALL FROM " + m.Groups[1].Value + "; CLOSE " + m.Groups[1].Value);
                return "NULL";
            });
            lcSql = Regex.Replace(lcSql.TrimEnd(), @";\s*/?$", "");
            return "DO $oracle$ " + lcSql + " $oracle$" + loFetch;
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
                if (lnClose >= 0 && (laMatches[i].Value[0] != ',' || InFromList(lcMask, laMatches[i].Index)) && Regex.IsMatch(lcMask.Substring(lnClose + 1), @"^\s*((where|group|order|union|minus|intersect|except|join|left|right|inner|full|cross|on|having|connect|start)\b|\)|,|;|$)", RegexOptions.IgnoreCase))
                {
                    loSql.Insert(lnClose + 1, " oracle_dt" + i);
                }
            }
            return loSql.ToString();
        }

        // Whether position tnAt lies in a FROM list (not in a select or VALUES list): the nearest clause word
        // before it at its own depth is FROM.
        private static bool InFromList(string tcMask, int tnAt)
        {
            Regex loWord = new Regex(@"\G\b(from|select|where|values|set|by|on|having|into)\b", RegexOptions.IgnoreCase);
            int lnDepth = 0;
            for (int i = tnAt - 1; i >= 0 && lnDepth >= 0; i--)
            {
                lnDepth += tcMask[i] == ')' ? 1 : tcMask[i] == '(' ? -1 : 0;
                Match loMatch = lnDepth == 0 ? loWord.Match(tcMask, i) : Match.Empty;
                if (loMatch.Success)
                {
                    return loMatch.Groups[1].Value.Equals("from", StringComparison.OrdinalIgnoreCase);
                }
            }
            return false;
        }

        internal static bool IsBlock(string tcSql)
        {
            return Regex.IsMatch(tcSql ?? "", @"^\s*(begin|declare)\b", RegexOptions.IgnoreCase);
        }

        // Replaces each bind placeholder (:name or :n) outside literals with what toBind gives.
        internal static string ReplaceBinds(string tcSql, Func<string, string> toBind)
        {
            string lcMask = Mask(tcSql);
            StringBuilder loSql = new StringBuilder();
            int lnLast = 0;
            foreach (Match loMatch in Regex.Matches(lcMask, @"(?<![:\w]):([A-Za-z_][\w$#]*|\d+)"))
            {
                loSql.Append(tcSql, lnLast, loMatch.Index - lnLast);
                loSql.Append(toBind(loMatch.Groups[1].Value));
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

        // The position of the parenthesis that encloses position tnAt, or -1.
        private static int Opening(string tcMask, int tnAt)
        {
            int lnDepth = 0;
            for (int i = tnAt - 1; i >= 0; i--)
            {
                if (tcMask[i] == ')')
                {
                    lnDepth++;
                }
                else if (tcMask[i] == '(' && lnDepth-- == 0)
                {
                    return i;
                }
            }
            return -1;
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
