/*
 * Turns a database script template into a list of engine-specific statements. Placeholders
 * registered through AddReplace are swapped for the SQL Server or the Oracle text, chosen once at
 * construction, and the result is split on that engine's batch separator. The constructor
 * registers %OWNER% before anything else, so the owner token is replaced in every script.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Text;
using Pam.DB;

namespace HybridStore.Server.DB;
internal class ScriptExecution
{
    private bool isMssql = false;
    private List<DbRepl> replace = new List<DbRepl>();
    public ScriptExecution(DatabaseType typeOfDb, string owner)
    {
        // Any engine other than SQL Server takes the Oracle text and the "--SEPARATOR--" split.
        isMssql = typeOfDb.IsMSSQL();
        AddReplace("OWNER", owner, owner);
    }

    public void AddReplace(string textVariable, string oracleText, string mssqlText)
    {
        // Wrapping the name in percent signs makes "OWNER" and "%OWNER%" register the same token;
        // a name "A" becomes "%A%".
        if (!textVariable.StartsWith("%")) textVariable = "%" + textVariable;
        if (!textVariable.EndsWith("%")) textVariable += "%";
        replace.Add(new DbRepl(textVariable, oracleText, mssqlText));
    }

    private string Replace(string script)
    {
        var text = new StringBuilder(script);
        // Replacements run in the order they were registered, so text inserted by one entry can
        // itself be replaced by a later entry.
        foreach (var item in replace)
            item.Replace(ref text, isMssql);
        return text.ToString();
    }

    public string[] CreateScripts(string script)
    {
        if (string.IsNullOrEmpty(script))
            throw new ArgumentNullException("The script is empty!");

        var conScript = Replace(script);

        var separator = isMssql ? "\r\nGO\r\n" : "\r\n--SEPARATOR--\r\n";
        var statements = new List<string>();
        // Separators need CRLF on both sides, so a script with bare LF line endings comes back as
        // a single statement. Whitespace-only pieces left between separators are dropped below.
        var scripts = conScript.Split(new[] { separator }, StringSplitOptions.RemoveEmptyEntries);
        foreach (var item in scripts)
        {
            if (!string.IsNullOrWhiteSpace(item))
                statements.Add(item);
        }
        return statements.ToArray();
    }

    private class DbRepl
    {
        private string mss;
        private string ora;
        private string repl;

        public DbRepl(string repl, string ora, string mss)
        {
            this.repl = repl;
            this.ora = ora;
            this.mss = mss;
        }

        public string Replace(string txt, bool isMssql) => txt.Replace(repl, isMssql ? mss : ora);

        public void Replace(ref StringBuilder txt, bool isMssql) => txt.Replace(repl, isMssql ? mss : ora);
    }
}
