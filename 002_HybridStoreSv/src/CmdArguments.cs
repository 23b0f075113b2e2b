using System;
using System.Collections.Generic;
using System.Linq;

namespace HybridStoreSv
{
    /// <summary>
    /// The command line as given (index 0 is the program). Switches match ignoring case, and
    /// "/name=value" counts as "/name value". Reading a switch marks it and its value as used, so
    /// that what no command read can be reported as unknown.
    /// </summary>
    public class CmdArguments
    {
        private readonly bool[] used;

        public CmdArguments(string[] args)
        {
            Arguments = args.SelectMany(a => a.StartsWith("/") && a.Contains('=') ? a.Split('=', 2) : new[] { a }).ToArray();
            used = new bool[Arguments.Length];
        }

        public string[] Arguments { get; }

        public bool HasUnused => GetUnusedList().Any();

        public IEnumerable<string> GetUnusedList() => Enumerable.Range(1, Arguments.Length - 1).Where(i => !used[i]).Select(i => Arguments[i]);

        public void MarkUsed(int index) => used[index] = true;

        /// <summary>
        /// The index of the switch (marked as used), or -1 when it is not given.
        /// </summary>
        public int IndexOf(string name)
        {
            var index = Array.FindIndex(Arguments, 1, a => string.Equals(a, name, StringComparison.OrdinalIgnoreCase));
            if (index > 0)
                used[index] = true;
            return index;
        }

        public bool HasArgument(string name) => IndexOf(name) > 0;

        /// <summary>
        /// Finds the switch and takes the argument after it as its value; an optional value is
        /// not taken from a following switch. The value is null when the switch has none.
        /// </summary>
        private bool TryGetValue(string name, bool optionalValue, out string value)
        {
            value = null;
            var index = IndexOf(name);
            if (index <= 0)
                return false;
            if (index + 1 < Arguments.Length && !(optionalValue && Arguments[index + 1].StartsWith("/")))
            {
                used[index + 1] = true;
                value = Arguments[index + 1];
            }
            return true;
        }

        public string GetArgumentStr(string name, string defaultValue) => GetArgumentStr(name, defaultValue, false);

        public string GetArgumentStr(string name, string defaultValue, bool optionalValue)
        {
            return TryGetValue(name, optionalValue, out var value) && value != null ? value : defaultValue;
        }

        public string GetArgumentMustStr(string name)
        {
            if (!TryGetValue(name, false, out var value) || value == null)
                throw new ArgumentException($"The argument {name} <value> is required!");
            return value;
        }

        public int GetArgumentInt(string name, int defaultValue)
        {
            var value = GetArgumentStr(name, null);
            return value == null ? defaultValue : ParseInt(name, value);
        }

        private static int ParseInt(string name, string value)
        {
            return int.TryParse(value, out var result) ? result : throw new ArgumentException($"The value of {name} must be a number ({value})!");
        }

        /// <summary>
        /// Calls the setter with the switch's value (null when it has none). When the switch is not
        /// given, a new object gets the default value and an update leaves the value as it is.
        /// </summary>
        public void SetValueStr(string name, Action<string?> set, string? defaultValue = null, bool forUpdate = false)
        {
            if (TryGetValue(name, false, out var value))
                set(value);
            else if (!forUpdate)
                set(defaultValue);
        }

        public void SetValueInt(string name, Action<int> set, int defaultValue, bool forUpdate = false)
        {
            SetValueStr(name, x => set(ParseInt(name, x)), defaultValue.ToString(), forUpdate);
        }
    }
}
