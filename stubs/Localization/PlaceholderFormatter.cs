// Part of the Unity Localization stand-in: fills SmartFormat-style placeholders of a text. "{Name}"
// takes the string's variable of that name, else the entry of that key in a dictionary argument,
// else the member of that name of an argument; "{0}" takes the argument at that index. A format
// after a colon is applied when it is a .NET format ("{0:0.00}"); a SmartFormat extension
// ("{Count:plural:...}") gives the plain value. A placeholder that nothing fills stays as written.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Text;
using UnityEngine.Localization.SmartFormat.PersistentVariables;

namespace UnityEngine.Localization
{
    internal static class PlaceholderFormatter
    {
        internal static string Format(string text, List<LocalizedString.NamedVariable> variables, object[] arguments)
        {
            if (string.IsNullOrEmpty(text) || text.IndexOf('{') < 0)
            {
                return text ?? "";
            }
            var result = new StringBuilder(text.Length);
            var i = 0;
            while (i < text.Length)
            {
                var open = text.IndexOf('{', i);
                if (open < 0)
                {
                    result.Append(text, i, text.Length - i);
                    break;
                }
                var close = FindClosingBrace(text, open);
                if (close < 0)
                {
                    result.Append(text, i, text.Length - i);
                    break;
                }
                result.Append(text, i, open - i);
                var placeholder = text.Substring(open + 1, close - open - 1);
                var colon = placeholder.IndexOf(':');
                // A selector with dots, such as {Player.Name}, is looked up here as one whole
                // name, so it usually stays as written. SmartFormat instead follows each dotted
                // part, starting from the value the previous part gave.
                var selector = (colon < 0 ? placeholder : placeholder.Substring(0, colon)).Trim();
                var format = colon < 0 ? null : placeholder.Substring(colon + 1);
                if (TryResolve(selector, variables, arguments, out var value))
                {
                    result.Append(ToText(value, format));
                }
                else
                {
                    result.Append(text, open, close - open + 1);
                }
                i = close + 1;
            }
            return result.ToString();
        }

        private static int FindClosingBrace(string text, int open)
        {
            var depth = 0;
            for (var i = open; i < text.Length; i++)
            {
                if (text[i] == '{')
                {
                    depth++;
                }
                else if (text[i] == '}' && --depth == 0)
                {
                    return i;
                }
            }
            return -1;
        }

        private static bool TryResolve(string selector, List<LocalizedString.NamedVariable> variables, object[] arguments, out object value)
        {
            value = null;
            if (selector.Length == 0)
            {
                return false;
            }
            if (int.TryParse(selector, NumberStyles.None, CultureInfo.InvariantCulture, out var index))
            {
                if (arguments != null && index < arguments.Length)
                {
                    value = arguments[index];
                    return true;
                }
                return false;
            }
            if (variables != null)
            {
                foreach (var named in variables)
                {
                    if (named.name == selector)
                    {
                        value = named.variable?.GetSourceValue();
                        return true;
                    }
                }
            }
            if (arguments == null)
            {
                return false;
            }
            foreach (var argument in arguments)
            {
                if (argument != null && TryGetMember(argument, selector, out value))
                {
                    return true;
                }
            }
            return false;
        }

        private static bool TryGetMember(object source, string name, out object value)
        {
            value = null;
            if (source is IDictionary dictionary)
            {
                if (dictionary.Contains(name))
                {
                    value = dictionary[name];
                    return true;
                }
                return false;
            }
            if (source is IEnumerable<KeyValuePair<string, string>> stringPairs)
            {
                foreach (var pair in stringPairs)
                {
                    if (pair.Key == name)
                    {
                        value = pair.Value;
                        return true;
                    }
                }
                return false;
            }
            if (source is IEnumerable<KeyValuePair<string, object>> objectPairs)
            {
                foreach (var pair in objectPairs)
                {
                    if (pair.Key == name)
                    {
                        value = pair.Value;
                        return true;
                    }
                }
                return false;
            }
            var type = source.GetType();
            var property = type.GetProperty(name, BindingFlags.Public | BindingFlags.Instance);
            if (property != null && property.GetIndexParameters().Length == 0)
            {
                value = property.GetValue(source);
                return true;
            }
            var field = type.GetField(name, BindingFlags.Public | BindingFlags.Instance);
            if (field != null)
            {
                value = field.GetValue(source);
                return true;
            }
            return false;
        }

        private static string ToText(object value, string format)
        {
            if (value is IVariable variable)
            {
                value = variable.GetSourceValue();
            }
            if (value == null)
            {
                return "";
            }
            if (format != null && format.IndexOf(':') < 0 && format.IndexOf('{') < 0 && value is IFormattable formattable)
            {
                try
                {
                    return formattable.ToString(format, CultureInfo.CurrentCulture);
                }
                catch (FormatException)
                {
                }
            }
            return Convert.ToString(value, CultureInfo.CurrentCulture);
        }
    }
}
