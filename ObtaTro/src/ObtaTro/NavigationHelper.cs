/*
 * Resolves a class name and an optional member name to entries in the C# object browser library,
 * so their source can be opened. getNavigationInfo normalizes the class name with getFineName and
 * searches classes by the short name from getSearchableName. It then takes the first result whose
 * normalized full name equals the normalized input. A member is found by a second prefix search
 * under that class's full name, and both lists go into a NavigationInfo. All library calls must
 * run on the UI thread.
 */
using System;
using System.Text;

using Microsoft.VisualStudio;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Shell.Interop;

namespace ObtaTro {
    internal class NavigationHelper {

        private readonly IVsObjectManager2 myObjectManager;

        public NavigationHelper(IVsObjectManager2 objectManager) {
            myObjectManager = objectManager;
        }

        /// <summary>
        /// Returns null instead of failing when the library rejects the search, so callers treat a
        /// null list as nothing found.
        /// </summary>
        private static IVsObjectList2 getObjectList(IVsLibrary2 library, _LIB_LISTTYPE listType, string searchName) {
            ThreadHelper.ThrowIfNotOnUIThread("getObjectList");

            const uint grfFlags = (uint) _LIB_LISTFLAGS.LLF_USESEARCHFILTER;

            VSOBSEARCHCRITERIA2 criteria = new VSOBSEARCHCRITERIA2();
            // This is a prefix search, so the list can hold every name that starts with searchName
            // and callers still have to filter for the exact item.
            criteria.eSrchType = VSOBSEARCHTYPE.SO_PRESTRING;
            criteria.grfOptions = 0;
            criteria.szName = searchName;

            IVsObjectList2 objectList;
            int res = library.GetList2((uint) listType, grfFlags, new VSOBSEARCHCRITERIA2[] { criteria }, out objectList);
            if (res == VSConstants.S_OK) {
                return objectList;
            }
            return null;
        }

        /// <summary>
        /// Reduces a type name to a comparable shape: spaces and generic arguments are dropped, '/'
        /// becomes '.', and only top-level commas survive. For example,
        /// "Outer/Inner&lt;System.String, Dictionary&lt;int, long&gt;&gt;" becomes
        /// "Outer.Inner&lt;,&gt;".
        /// </summary>
        private static string getFineName(string inputName) {
            StringBuilder result = new StringBuilder();
            int nestingLevel = 0;
            bool isInBrackets = false;
            foreach (char c in inputName) {
                if (c == '>') {
                    nestingLevel--;
                } else if (c == '<') {
                    if (nestingLevel == 0) {
                        result.Append('<');
                    }
                    nestingLevel++;
                } else if (c == '[') {
                    isInBrackets = true;
                } else if (c == ']') {
                    isInBrackets = false;
                }
                if (nestingLevel == 0) {
                    if (c == ' ') {
                        continue;
                    }
                    result.Append(c == '/' ? '.' : c);
                } else if (c == ',' && nestingLevel == 1 && !isInBrackets) {
                    result.Append(',');
                }
            }
            return result.ToString();
        }

        /// <summary>
        /// Takes the part after the last '.' and cuts any generic suffix, so "Outer.Inner&lt;,&gt;"
        /// gives "Inner", which is then used as the search prefix.
        /// </summary>
        private string getSearchableName(string inputName) {
            int delimiter = inputName.LastIndexOf('.') ;
            string lastToken = delimiter == -1 ? inputName : inputName.Substring(delimiter + 1);
            int bracket = lastToken.IndexOf('<');
            if (bracket != -1) {
                return lastToken.Substring(0, bracket);
            }
            return lastToken;
        }

        public NavigationInfo getNavigationInfo(string className, string memberName) {
            ThreadHelper.ThrowIfNotOnUIThread("getNavigationInfo");
            Guid guidLibrary = new Guid(BrowseLibraryGuids80.CSharp);
            IVsLibrary2 library;
            if (myObjectManager.FindLibrary(ref guidLibrary, out library) != VSConstants.S_OK) {
                return null;
            }
            string fineClassName = getFineName(className);
            string searchableName = getSearchableName(fineClassName);
            IVsObjectList2 classList = getObjectList(library, _LIB_LISTTYPE.LLT_CLASSES, searchableName);
            if (classList == null) {
                return null;
            }

            uint itemCount;
            if (classList.GetItemCount(out itemCount) != VSConstants.S_OK || itemCount == 0) {
                return null;
            }

            string fineFoundClassName = null;
            uint foundClassIndex = 0;
            for (uint i = 0; i < itemCount; i++) {
                object oTypeName;
                classList.GetProperty(i, (int) _VSOBJLISTELEMPROPID.VSOBJLISTELEMPROPID_FULLNAME, out oTypeName);
                string typeName = (string) oTypeName;
                // The first full name that normalizes to the same shape wins, which separates
                // same-named types in other namespaces or with a different generic arity.
                if (getFineName(typeName).Equals(fineClassName)) {
                    fineFoundClassName = typeName;
                    foundClassIndex = i;
                    break;
                }
            }
            if (fineFoundClassName == null) {
                return null;
            }

            if (string.IsNullOrEmpty(memberName)) {
                return new NavigationInfo(foundClassIndex, classList, null);
            }

            // ".ctor" is looked up under the class's own short name. For example, found full name
            // "N.Inner<T>" with member ".ctor" gives the search text "N.Inner<T>.Inner".
            string fullMemberName = fineFoundClassName + "." + (".ctor".Equals(memberName) ? searchableName : getSearchableName(memberName));

            // May be null when the search fails; NavigationInfo accepts that and then reports
            // member navigation as unavailable.
            IVsObjectList2 memberList = getObjectList(library, _LIB_LISTTYPE.LLT_MEMBERS, fullMemberName);

            return new NavigationInfo(foundClassIndex, classList, memberList);
        }

    }
}
