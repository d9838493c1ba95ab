/*
 * Holds the result of a browse-library lookup: the class list with the index of the matching
 * class, and an optional list of candidate members. navigateToClassSource opens the class
 * definition. For members, getMethodIndex first picks an index by comparing parameter types, and
 * navigateToMemberSource then opens that item. Parameter types in item text are normalized by
 * expanding C# keyword aliases to System names, so they compare equal to fully written type names.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Microsoft.VisualStudio;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Shell.Interop;

namespace ObtaTro {

    internal class NavigationInfo {

        /// <summary>
        /// Maps C# keyword aliases to full System type names; "Single" is also mapped because it
        /// names System.Single without the namespace.
        /// </summary>
        private static readonly Dictionary<string, string> ourAliasToSystemName;

        static NavigationInfo() {
            ourAliasToSystemName = new Dictionary<string, string>();
            ourAliasToSystemName.Add("string", "System.String");
            ourAliasToSystemName.Add("object", "System.Object");
            ourAliasToSystemName.Add("char", "System.Char");
            ourAliasToSystemName.Add("bool", "System.Boolean");
            ourAliasToSystemName.Add("int", "System.Int32");
            ourAliasToSystemName.Add("uint", "System.UInt32");
            ourAliasToSystemName.Add("short", "System.Int16");
            ourAliasToSystemName.Add("ushort", "System.UInt16");
            ourAliasToSystemName.Add("long", "System.Int64");
            ourAliasToSystemName.Add("ulong", "System.UInt64");
            ourAliasToSystemName.Add("float", "System.Single");
            ourAliasToSystemName.Add("Single", "System.Single");
            ourAliasToSystemName.Add("double", "System.Double");
            ourAliasToSystemName.Add("byte", "System.Byte");
            ourAliasToSystemName.Add("sbyte", "System.SByte");
            ourAliasToSystemName.Add("decimal", "System.Decimal");
        }

        private readonly IVsObjectList2 myClassList;
        private readonly IVsObjectList2 myMemberList;
        private readonly uint myClassIndex;

        /// <summary>
        /// The class list is required, while the member list may be null when the member search
        /// found nothing.
        /// </summary>
        public NavigationInfo(uint classIndex, IVsObjectList2 classList, IVsObjectList2 memberList) {
            Asserts.notNull(classList);
            myClassList = classList;
            myClassIndex = classIndex;
            myMemberList = memberList;
        }

        public bool navigateToClassSource() {
            ThreadHelper.ThrowIfNotOnUIThread("navigateToClassSource");
            int canGoToSource;
            // A zero flag means the library cannot open this item, so GoToSource is not attempted.
            myClassList.CanGoToSource(myClassIndex, VSOBJGOTOSRCTYPE.GS_DEFINITION, out canGoToSource);
            if (canGoToSource == 0) {
                return false;
            }
            int res = myClassList.GoToSource(myClassIndex, VSOBJGOTOSRCTYPE.GS_DEFINITION);
            return res == VSConstants.S_OK;
        }

        /// <summary>
        /// index is expected to come from getMethodIndex on the same object; an empty or missing
        /// member list gives false before the library is asked.
        /// </summary>
        public bool navigateToMemberSource(uint index) {
            ThreadHelper.ThrowIfNotOnUIThread("navigateToMemberSource");
            if (myMemberList == null) {
                return false;
            }
            uint count;
            myMemberList.GetItemCount(out count);
            if (count == 0) {
                return false;
            }
            int canGoToSource;
            myMemberList.CanGoToSource(index, VSOBJGOTOSRCTYPE.GS_DEFINITION, out canGoToSource);
            if (canGoToSource == 0) {
                return false;
            }
            int res = myMemberList.GoToSource(index, VSOBJGOTOSRCTYPE.GS_DEFINITION);
            return res == VSConstants.S_OK;
        }

        /// <summary>
        /// Unknown names, including already qualified ones and the empty string left between
        /// delimiters, are returned unchanged.
        /// </summary>
        private string unAlias(string inputType) {
            if (ourAliasToSystemName.ContainsKey(inputType)) {
                return ourAliasToSystemName[inputType];
            }
            return inputType;
        }

        /// <summary>
        /// Picks the member list item whose parameter types match, with '/' in the given names
        /// turned into '.'. A single item is returned without parsing. An exact match wins;
        /// otherwise the item of the same arity that matches the longest prefix wins, and the
        /// fallback is 0, also when there is no member list.
        /// </summary>
        public uint getMethodIndex(string[] parameterTypesWithSlash) {
            ThreadHelper.ThrowIfNotOnUIThread("getMethodIndex");

            if (myMemberList == null) {
                return 0;
            }
            uint count;
            myMemberList.GetItemCount(out count);
            if (count == 1) {
                return 0;
            }

            List<string> parameterTypes = new List<string>();
            foreach (string parameterType in parameterTypesWithSlash) {
                parameterTypes.Add(parameterType.Replace('/', '.'));
            }

            uint bestMatch = 0;
            int bestMatchSize = 0;
            for (uint i = 0; i < count; i++) {
                string itemText = null;
                myMemberList.GetText(i, VSTREETEXTOPTIONS.TTO_DEFAULT, out itemText);

                // Text without '(' and ')' has no parameter list to compare and is skipped; the
                // last ')' is used so the whole list is kept.
                int argsStart = itemText.IndexOf('(');
                if (argsStart == -1) {
                    continue;
                }
                int argsEnd = itemText.LastIndexOf(')');
                if (argsEnd == -1) {
                    continue;
                }
                string itemArgs = itemText.Substring(argsStart + 1, argsEnd - (argsStart + 1));

                // Each parameter is rebuilt from its tokens: identifier runs collect in
                // parameterType and are unaliased at each delimiter, punctuation goes straight
                // into argument, and spaces are dropped. For the text "(int, List<string>)" this
                // yields "System.Int32" and "List<System.String>".
                List<string> itemParameterTypes = new List<string>();
                StringBuilder argument = new StringBuilder();
                StringBuilder parameterType = new StringBuilder();
                int nestingLevel = 0;
                bool isInBrackets = false;
                foreach (char c in itemArgs) {
                    if (c == '>') {
                        argument.Append(unAlias(parameterType.ToString()));
                        parameterType.Length = 0;
                        nestingLevel--;
                    } else if (c == '<') {
                        argument.Append(unAlias(parameterType.ToString()));
                        parameterType.Length = 0;
                        nestingLevel++;
                    } else if (c == ',') {
                        if (isInBrackets) {
                            argument.Append(',');
                            continue;
                        } else {
                            argument.Append(unAlias(parameterType.ToString()));
                            parameterType.Length = 0;
                            if (nestingLevel == 0) {
                                itemParameterTypes.Add(argument.ToString());
                                argument.Length = 0;
                                continue;
                            } 
                        }
                    } else if (c == '[') {
                        // The element type is flushed before '[' so "int[]" becomes
                        // "System.Int32[]".
                        argument.Append(unAlias(parameterType.ToString()));
                        parameterType.Length = 0;
                        isInBrackets = true;
                    } else if (c == ']') {
                        isInBrackets = false;
                    }

                    if (char.IsLetterOrDigit(c) || c == '.' || c == '_') {
                        parameterType.Append(c);
                    } else if (c == ' ') {
                        string potentialModifier = parameterType.ToString();
                        if ("ref".Equals(potentialModifier) || "out".Equals(potentialModifier) || "params".Equals(potentialModifier)) {
                            parameterType.Length = 0;
                        }
                    } else {
                        argument.Append(c);
                    }
                }
                // The last parameter has no trailing comma, so it is flushed after the loop.
                argument.Append(unAlias(parameterType.ToString()));
                itemParameterTypes.Add(argument.ToString());

                // Only items with the same number of parameters are candidates, exact or partial.
                if (parameterTypes.Count != itemParameterTypes.Count) {
                    continue;
                }
                bool exactMatch = true;
                for (int k = 0; k < parameterTypes.Count; k++) {
                    if (!parameterTypes[k].Equals(itemParameterTypes[k])) {
                        exactMatch = false;
                        // Partial matches rank by the index of the first differing parameter and
                        // must beat the current best strictly. Ties therefore keep the earlier
                        // item, and a mismatch at the first parameter is never recorded. With
                        // requested (A, B, C), an item failing at k = 1 becomes best, and a later
                        // one failing at k = 2 replaces it.
                        if (bestMatchSize >= k) {
                            break;
                        }
                        bestMatchSize = k;
                        bestMatch = i;
                        break;
                    }
                }
                if (exactMatch) {
                    return i;
                }
            }

            return bestMatch;
        }
    }

}
