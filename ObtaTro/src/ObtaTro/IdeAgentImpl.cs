/*
 * Runs a TCP server on the loopback address inside the IDE so a profiler UI can ask it to open
 * source locations. The constructor starts the listener on a port the OS chooses, stores that port
 * on the plugin and creates a marker file whose name ends in the port. Each accepted connection
 * carries one request, which is either a probe or a navigate request, and all output is flushed at
 * the end. Navigation runs on the UI thread. The class name is parsed into a ClassNameToShow, and
 * the type is looked up in the EnvDTE code model of the solution's projects. Members are matched
 * by name, generic count and parameter types, the editor caret is moved to the best hit, and the
 * object manager is the fallback when the code model fails.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using EnvDTE;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Threading;
using TordaZa.Profiler.Api;
using TordaZa.Tools.Interop;
using Thread = System.Threading.Thread;
using ThreadStart = System.Threading.ThreadStart;
using Type = System.Type;

namespace ObtaTro
{
    internal class IdeAgentImpl
    {
        /// <summary>
        /// Plugin host that supplies the DTE application object and the object manager; its
        /// myIdePort field receives the listening port.
        /// </summary>
        private readonly VSPlugin myPlugin;

        /// <summary>
        /// Map from metadata operator names to the text the code model shows, built on first use by
        /// convertOperatorMethodName and then reused.
        /// </summary>
        private static Dictionary<string, string> ourOperatorNames = null;

        /// <summary>
        /// The new instance is not stored anywhere; it is referenced only by the accept callback
        /// delegate it registers. Any failure while setting up is logged, not thrown.
        /// </summary>
        public static void init(VSPlugin plugin)
        {
            try {
                new IdeAgentImpl(plugin);
            } catch (Exception e) {
                Logger.log(e);
            }
        }

        private IdeAgentImpl(VSPlugin plugin)
        {
            Asserts.notNull(plugin);
            myPlugin = plugin;
            // runServer returns 0 when the listener could not start; in that case neither the
            // plugin port nor the marker file is set.
            int port = runServer();
            if (port == 0) return;
            Logger.log("using port " + port);
            myPlugin.myIdePort = port;

            try{
                // The marker file name ends in the port number, and the file content is the
                // plugin's identifying string.
                MarkerFiles.createMarker(MarkerFiles.IDE_PLUGIN_PREFIX, port).write("TordaZa.VSPlugin.2025.3.151.0");
            } catch (Exception e){
                Logger.log(e);
            }
        }

        /// <summary>
        /// Blocks the socket callback thread until the async navigation finishes, then returns its
        /// true or false result.
        /// </summary>
        private bool processNavigate(string fullQualifiedClassName, string fieldName, string methodName, string[] parameterTypes)
        {
            // VS14: this now must be called on UI thread otherwise it fails
            return ThreadHelper.JoinableTaskFactory.Run(() => processNavigateAsync(fullQualifiedClassName, fieldName, methodName, parameterTypes));
        }

        private async Task<bool> processNavigateAsync(string fullQualifiedClassName, string fieldName, string methodName, string[] parameterTypes)
        {
            // VS14: switching to main thread fixes navigation problems
            await ThreadHelper.JoinableTaskFactory.SwitchToMainThreadAsync();

            // A name containing '/<>c__DisplayClass' is cut back to the part before it; for
            // example 'N.C/<>c__DisplayClass0_0' becomes 'N.C'.
            int separatorPos = fullQualifiedClassName.IndexOf("/<>c__DisplayClass", StringComparison.Ordinal);
            if (separatorPos != -1)
            {
                // lambda in generic type
                fullQualifiedClassName = fullQualifiedClassName.Substring(0, separatorPos);
            }

            if (methodName != null && methodName.StartsWith("<"))
            {
                // Keeps only the text between the leading '<' and the first '>', so '<Run>b__0'
                // becomes 'Run'; with no '>' the match fails and the name becomes empty.
                methodName = Regex.Match(methodName, "(?<=^<)[^>]*(?=>)").Value;
            }

            // With no method name this is a class or field request. Each branch tries the code
            // model first and uses the object manager only if that returns false.
            if (methodName == null)
            {
                return navigateToClass(fullQualifiedClassName, fieldName) || navigateToClassByObjectManager(fullQualifiedClassName, fieldName);
            }
            else
            {
                return navigateToMethod(fullQualifiedClassName, methodName, parameterTypes) ||
                       navigateToMethodByObjectManager(fullQualifiedClassName, methodName, parameterTypes);
            }
        }

        /// <summary>
        /// Listens on loopback only. Port 0 asks the OS for a free port, which is read back from
        /// LocalEndpoint after Start. Any failure returns 0.
        /// </summary>
        private int runServer()
        {
            try
            {
                Logger.log("Starting server...");
                TcpListener serverSocket = new TcpListener(IPAddress.Loopback, 0);
                serverSocket.Start();
                // no threads
                serverSocket.BeginAcceptTcpClient(clientAcceptCallback, serverSocket);
                return ((IPEndPoint) serverSocket.LocalEndpoint).Port;
            }
            catch (Exception e)
            {
                Logger.log("Unable to start request server: " + e.Message);
                return 0;
            }
        }

        private void clientAcceptCallback(IAsyncResult res)
        {
            // Each accept handles exactly one request; the client and stream are disposed
            // afterward, and the next accept is already queued before this one is served.
            TcpListener serverSocket = (TcpListener) res.AsyncState;
            // let another acceptor run
            serverSocket.BeginAcceptTcpClient(clientAcceptCallback, serverSocket);

            try
            {
                using (TcpClient client = serverSocket.EndAcceptTcpClient(res))
                using (NetworkStream stream = client.GetStream())
                {
                    try
                    {
                        dispatchRequest(stream);
                    }
                    catch (Exception e)
                    {
                        // Exceptions from dispatch are sent back to the client as an error packet
                        // as well as logged. If writing the error also fails, the outer catch logs
                        // it.
                        Packet.writeError(stream, e.Message);
                        Logger.log(e.ToString());
                    }
                }
            }
            catch (Exception e)
            {
                Logger.log("Warning: " + e.Message);
            }
        }

        private void dispatchRequest(NetworkStream stream)
        {
            // Reads the packet type that selects the branch. Whichever branch runs, including the
            // unknown-type error, its output is flushed once at the end.
            int type = Packet.readHeader(stream, Protocol.INCOMPATIBLE_IDE_PLUGIN_MESSAGE);
            switch (type)
            {
            // A probe is answered with PACKET_IDE_PROBE_RESP and a navigate request with
            // PACKET_IDE_NAVIGATE_RESP; the profiler relies on these exact values.
            case Protocol.PACKET_IDE_PROBE_REQ:
                processProbe(stream);
                break;

            case Protocol.PACKET_IDE_NAVIGATE_EXT_REQ:
                processNavigate(stream);
                break;

            default:
                Packet.writeError(stream, "Unknown packet type: " + type + ". Reason: plugin and profiler UI version mismatch");
                break;
            }
            Packet.flush(stream);
        }

        private static void processProbe(NetworkStream stream)
        {
            // Reply on probe
            Packet.writeHeader(stream, Protocol.PACKET_IDE_PROBE_RESP);
        }

        /// <summary>
        /// Fields are read in wire order: class, field and method names; then one string and one
        /// int that are read and discarded; then a parameter count followed by that many type
        /// strings.
        /// </summary>
        private void processNavigate(NetworkStream stream)
        {
            String fullQualifiedClassName = Packet.readString(stream);
            String fieldName = Packet.readString(stream);
            String methodName = Packet.readString(stream);
            Packet.readString(stream);
            Packet.readInt(stream);
            int count = Packet.readInt(stream);
            String[] parameterTypes = new String[count];
            for (int i = 0; i < count; i++)
            {
                parameterTypes[i] = Packet.readStringNotNull(stream);
            }
            // A null class name gets an error packet instead of a navigate response.
            if (fullQualifiedClassName == null)
            {
                Packet.writeError(stream, "className is null");
                return;
            }
            if (count < 0)
            {
                Packet.writeError(stream, "parameterCount: " + count);
                return;
            }

            // The reply is the navigate response header followed by 1 when something was shown, or
            // 0 when nothing could be shown.
            bool result = processNavigate(fullQualifiedClassName, fieldName, methodName, parameterTypes);
            Packet.writeHeader(stream, Protocol.PACKET_IDE_NAVIGATE_RESP);
            Packet.writeInt(stream, result ? 1 : 0);
        }

        /// <summary>
        /// Every type name except the six listed is collapsed to 'System.Object' for loose
        /// matching. For example, 'System.String' and 'MyNs.Foo' both become 'System.Object' and so
        /// compare equal.
        /// </summary>
        private string convertNonPrimitiveTypeToObject(String type)
        {
            switch (type)
            {
            case "System.Boolean":
            case "System.Byte":
            case "System.Double":
            case "System.Int32":
            case "System.Int64":
            case "System.IntPtr":
                return type;
            default:
                return "System.Object";
            }
        }

        /// <summary>
        /// Strict mode compares full type names exactly. Loose mode only tells the six kept types
        /// apart from everything else.
        /// </summary>
        private bool isTypeEqual(String type1, String type2, bool strict)
        {
            if (strict) return type1 == type2;
            return convertNonPrimitiveTypeToObject(type1) == convertNonPrimitiveTypeToObject(type2);
        }

        /// <summary>
        /// Returns true as soon as any element is shown. If none is, it tries the last name match
        /// and then the type declaration. It returns false only when the type is not found or
        /// nothing could be shown.
        /// </summary>
        private bool navigateToMethod(String fullQualifiedClassName, String methodName, String[] parameterTypes)
        {
            // These checks throw IOException, which the socket handler reports to the client as an
            // error packet.
            if (fullQualifiedClassName == null)
            {
                throw new IOException("fullQualifiedClassName cannot be null");
            }

            if (methodName == null)
            {
                throw new IOException("methodName cannot be null");
            }

            if (parameterTypes == null)
            {
                throw new IOException("parameterTypes cannot be null");
            }

            for (int i = parameterTypes.Length - 1; i >= 0; i--)
            {
                if (parameterTypes[i] == null)
                {
                    throw new IOException("parameter type is null at " + i);
                }
            }

            // create may overwrite methodName from an angle-bracketed segment of the class path;
            // for example 'N.C/<Foo>' sets methodName to 'Foo'.
            ClassNameToShow className = ClassNameToShow.create(fullQualifiedClassName, ref methodName);
            CodeType codeType = findClassCodeType(className);
            if (codeType == null) return false;

            bool isStaticConstructor = false;
            // '.ctor' and '.cctor' are matched against members by the innermost type's simple
            // name; '.cctor' also requires a static function below.
            if (methodName == ".ctor")
            {
                methodName = className.ConstructorName;
            }
            else if (methodName == ".cctor")
            {
                isStaticConstructor = true;
                methodName = className.ConstructorName;
            }

            String propertyName = null;
            // Accessor names map to their property, so 'get_Count' gives 'Count'; a property with
            // that name becomes a fallback target.
            if (methodName.StartsWith("get_") || methodName.StartsWith("set_"))
            {
                propertyName = methodName.Substring(4);
            }

            int genericTypeParameters;
            // A generic method name counts its type parameters by commas, so 'Map<T,U>' gives 2
            // and is trimmed to 'Map'.
            int separatorPos = methodName.IndexOf('<');
            if (separatorPos == -1)
            {
                genericTypeParameters = 0;
            }
            else
            {
                genericTypeParameters = methodName.Split(new char[]{','}).Length;
                methodName = methodName.Substring(0, separatorPos);
            }

            String operatorName = null;
            // Code model objects may only be used on the UI thread; this throws if called from any
            // other thread.
            ThreadHelper.ThrowIfNotOnUIThread("navigateToMethod");
            CodeElement fallbackElement = null;

            // Runs two passes over the members. The first pass compares the member's full name
            // without the type prefix and requires exact parameter types. The second pass compares
            // the short name and matches parameter types loosely.
            for (int k = 0; k < 2; k++)
            {
                bool strict = k == 0;
                foreach (CodeElement element in codeType.Members)
                {
                    // Properties count only when the method name was an accessor; the last
                    // property with a matching name becomes the fallback.
                    if (propertyName != null && element.Kind == vsCMElement.vsCMElementProperty)
                    {
                        if (element.Name == propertyName)
                        {
                            fallbackElement = element;
                        }
                    }
                    else if (element.Kind == vsCMElement.vsCMElementFunction)
                    {
                        CodeFunction function = (CodeFunction) element;
                        // Operator members are matched by the prefix of their name in both passes,
                        // for example 'op_Addition' becomes 'operator +', so they skip the strict
                        // and loose name checks below.
                        if ((function.FunctionKind & vsCMFunction.vsCMFunctionOperator) != 0)
                        {
                            if (operatorName == null)
                            {
                                operatorName = convertOperatorMethodName(methodName);
                            }
                            if (cutPrefix(element.FullName, codeType.FullName + ".").StartsWith(operatorName))
                            {
                                // is good method or maybe not
                            }
                            else
                            {
                                continue;
                            }
                        }
                        else if (strict)
                        {
                            if (methodName != cutPrefix(element.FullName, codeType.FullName + "."))
                            {
                                continue;
                            }
                        }
                        else
                        {
                            if (element.Name != methodName) continue;
                        }

                        // When the requested name had type parameters, the member's name must have
                        // the same comma count; so 'Map<T,U>' matches only members with two type
                        // parameters.
                        if (genericTypeParameters > 0)
                        {
                            if (genericTypeParameters != cutPrefix(element.FullName, codeType.FullName + ".").Split(new char[]{','}).Length)
                            {
                                continue;
                            }
                        }

                        // A static constructor request accepts only shared functions, which
                        // excludes instance constructors that have the same name.
                        if (isStaticConstructor && (function.FunctionKind & vsCMFunction.vsCMFunctionShared) == 0) continue;

                        // Any name match is kept even if its parameters differ, so an overload
                        // with the right name can still be shown; later matches replace earlier
                        // ones.
                        fallbackElement = element; // can be false positive

                        // Parameter lists must be the same length before the types are compared
                        // position by position.
                        if (function.Parameters.Count == parameterTypes.Length)
                        {
                            int index = 0;
                            bool match = true;

                            foreach (CodeParameter parameter in function.Parameters)
                            {
                                if (!isTypeEqual(parameter.Type.AsFullName, parameterTypes[index++], strict))
                                {
                                    match = false;
                                    break;
                                }
                            }

                            if (!match) continue;

                            // If showing fails, the search continues with the later members and
                            // then the next pass.
                            if (tryToShow(element)) return true;
                        }
                    }
                }
            }
            if (fallbackElement != null && tryToShow(fallbackElement)) return true;
            return tryToShow((CodeElement) codeType);
        }

        /// <summary>
        /// Shows a field or auto-property of the type if one is found, otherwise the type itself.
        /// It returns false only when the type is missing or nothing could be shown. Any
        /// angle-bracketed segment in the class path is parsed into a name that is then ignored.
        /// </summary>
        private bool navigateToClass(String fullQualifiedClassName, String fieldName)
        {
            ThreadHelper.ThrowIfNotOnUIThread("navigateToClass");
            String opMethodName = null;
            CodeType codeType = findClassCodeType(ClassNameToShow.create(fullQualifiedClassName, ref opMethodName));

            if (codeType == null) return false;

            if (fieldName == null)
            {
                return tryToShow((CodeElement) codeType);
            }
            else
            {
                // Only the part before the first dot is kept, so 'count.x' becomes 'count'.
                int dot = fieldName.IndexOf('.');
                if (dot != -1)
                {
                    fieldName = fieldName.Remove(dot);
                }
                String propertyName = null;
                // A backing field named '<Name>k__BackingField' is mapped to the property 'Name'.
                if (fieldName.StartsWith("<") && fieldName.EndsWith(">k__BackingField"))
                {
                    propertyName = fieldName.Substring(1, fieldName.IndexOf(">", StringComparison.Ordinal) - 1);
                }

                CodeElement foundField = null;
                // The first hit wins: either a property with that name (backing-field case) or a
                // variable whose name equals the field name exactly.
                foreach (CodeElement element in codeType.Members)
                {
                    if (propertyName != null && element.Kind == vsCMElement.vsCMElementProperty && propertyName == element.Name)
                    {
                        foundField = element;
                        break;
                    }
                    else if (element.Kind == vsCMElement.vsCMElementVariable && element.Name.Equals(fieldName))
                    {
                        foundField = element;
                        break;
                    }
                }

                if (foundField == null)
                {
                    Logger.log("No field code type: " + fieldName);
                }
                else
                {
                    if (tryToShow(foundField)) return true;
                }
                return tryToShow((CodeElement) codeType);
            }
        }

        /// <summary>
        /// Searches the projects of the open solution with a fresh visited map, so each project is
        /// examined at most once per lookup.
        /// </summary>
        private CodeType findClassCodeType(ClassNameToShow className)
        {
            ThreadHelper.ThrowIfNotOnUIThread("findClassCodeType");
            var visited = new Dictionary<Project, bool>();
            return findCodeType(myPlugin.getApplicationObject().Solution.Projects, visited, className);
        }

        /// <summary>
        /// Names that have generic parts are found by walking the code elements; other names are
        /// looked up by their dotted name. Any exception yields null.
        /// </summary>
        private static CodeType codeTypeFromFullName(CodeModel codeModel, ClassNameToShow className)
        {
            ThreadHelper.ThrowIfNotOnUIThread("codeTypeFromFullName");
            try
            {
                return className.withGenerics
                    ? tryFindTypeInCodeElements(codeModel.CodeElements, className)
                    : codeModel.CodeTypeFromFullName(className.getFullNameWithoutGenerics());
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Searches depth first: the project's own code model, then the sub-projects of its items,
        /// then the collection the project belongs to. Only types located in project source are
        /// accepted. The visited map stops the collection step from looping back to projects
        /// already searched.
        /// </summary>
        private CodeType findInProject(Project project, Dictionary<Project, bool> visited, ClassNameToShow className)
        {
            ThreadHelper.ThrowIfNotOnUIThread("findInProject");
            if (project == null) return null;
            if (visited.ContainsKey(project)) return null;
            visited.Add(project, true);
            CodeModel codeModel = project.CodeModel;
            if (codeModel != null)
            {
                // Code model errors are ignored so the search continues with the project items.
                try
                {
                    CodeType type = codeTypeFromFullName(codeModel, className);
                    if (type != null && type.InfoLocation == vsCMInfoLocation.vsCMInfoLocationProject)
                    {
                        return type;
                    }
                }
                catch
                {
                }
            }
            foreach (ProjectItem item in project.ProjectItems)
            {
                if (item != null)
                {
                    CodeType type = findInProject(item.SubProject, visited, className);
                    if (type != null && type.InfoLocation == vsCMInfoLocation.vsCMInfoLocationProject)
                    {
                        return type;
                    }
                }
            }
            return findCodeType(project.Collection, visited, className);
        }

        /// <summary>
        /// Returns the first type found in the collection; if one project throws, the exception is
        /// logged and the next project is tried.
        /// </summary>
        private CodeType findCodeType(Projects projects, Dictionary<Project, bool> visited, ClassNameToShow className)
        {
            ThreadHelper.ThrowIfNotOnUIThread("findCodeType");
            if (projects == null) return null;

            foreach (Project project in projects)
            {
                try
                {
                    CodeType type = findInProject(project, visited, className);
                    if (type != null) return type;
                }
                catch (Exception e)
                {
                    Logger.log(e);
                }
            }

            return null;
        }

        /// <summary>
        /// Walks the class name part by part. At index 0 the part is a namespace, matched either
        /// exactly, which advances to the next part, or as a dotted prefix, which descends into a
        /// nested namespace. At later indices the part is a type name whose generic count must also
        /// match. Returns null if no branch leads to a type.
        /// </summary>
        private static CodeType tryFindTypeInCodeElements(CodeElements codeElements, ClassNameToShow className)
        {
            ThreadHelper.ThrowIfNotOnUIThread("tryFindTypeInCodeElements");
            if (className == null || codeElements == null) return null;

            foreach (CodeElement element in codeElements)
            {
                if (element == null) continue;

                if (className.myCurrentIndex == 0)
                {
                    CodeNamespace codeNamespace = element as CodeNamespace;
                    if (codeNamespace == null) continue;

                    if (className.CurrentPart == codeNamespace.FullName)
                    {
                        var type = tryFindTypeInCodeElements(codeNamespace.Members, className.advance());

                        if (type == null)
                        {
                            continue;
                        }

                        return type;
                    }

                    // Adding a trailing dot to both sides stops 'Ab' from matching 'Abc.D', while
                    // 'A' still matches 'A.B', so namespace A is entered without advancing.
                    if ((className.CurrentPart + ".").StartsWith(codeNamespace.FullName + "."))
                    {
                        var type = tryFindTypeInCodeElements(codeNamespace.Members, className);

                        if (type == null)
                        {
                            continue;
                        }

                        return type;
                    }
                }
                else
                {
                    var codeType = element as CodeType;
                    // Only types located in project source whose simple name equals the current
                    // part are considered.
                    if (codeType != null && element.InfoLocation == vsCMInfoLocation.vsCMInfoLocationProject && className.CurrentPart == codeType.Name)
                    {
                        CodeElement parentElement = codeType.Parent as CodeElement;
                        String parentName = parentElement == null ? "" : parentElement.FullName;
                        // The generic count comes from the name after the parent's full name is
                        // removed. If '<' is present it is the number of commas plus one, so
                        // 'Pair<K,V>' gives 2.
                        String typeName = cutPrefix(codeType.FullName, parentName);

                        int ngenerics;
                        if (typeName.Contains("<")) {
                            ngenerics = typeName.Split(new char[]{','}).Length;
                        } else {
                            ngenerics = 0;
                        }
                        if (ngenerics == className.CurrentGenericCount)
                        {
                            ClassNameToShow next = className.advance();
                            // The last part returns this type; otherwise the search goes into its
                            // members to find the nested type.
                            return next == null ? codeType : tryFindTypeInCodeElements(codeType.Members, next);
                        }
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// For example, ('N.C.Foo', 'N.C.') gives 'Foo', and a string that lacks the prefix is
        /// returned unchanged.
        /// </summary>
        private static String cutPrefix(String str, String prefix)
        {
            if (str.StartsWith(prefix))
            {
                return str.Substring(prefix.Length);
            }
            else
            {
                return str;
            }
        }

        /// <summary>
        /// Fallback that uses the object manager. For a field, a failed member jump falls back to
        /// the class. Success focuses the main window; any exception is logged and returns false.
        /// </summary>
        private bool navigateToClassByObjectManager(String fullQualifiedClassName, String fieldName)
        {
            try
            {
                NavigationHelper helper = new NavigationHelper(myPlugin.getObjectManager());
                NavigationInfo info = helper.getNavigationInfo(fullQualifiedClassName, fieldName);

                if (info == null)
                {
                    return false;
                }
                if (fieldName == null)
                {
                    if (!info.navigateToClassSource())
                    {
                        return false;
                    }
                }
                else
                {
                    if (!info.navigateToMemberSource(0) && !info.navigateToClassSource())
                    {
                        return false;
                    }
                }
                ThreadHelper.ThrowIfNotOnUIThread("navigateToClassByObjectManager");
                myPlugin.getApplicationObject().MainWindow.SetFocus();
                return true;
            }
            catch (Exception e)
            {
                Logger.log(e);
                return false;
            }
        }

        /// <summary>
        /// Works like the class variant, but chooses the overload index from the parameter types
        /// before jumping.
        /// </summary>
        private bool navigateToMethodByObjectManager(String fullQualifiedClassName, String methodName, String[] parameterTypes)
        {
            try
            {
                NavigationHelper helper = new NavigationHelper(myPlugin.getObjectManager());
                NavigationInfo info = helper.getNavigationInfo(fullQualifiedClassName, methodName);

                if (info == null)
                {
                    return false;
                }
                uint index = info.getMethodIndex(parameterTypes);
                if (!info.navigateToMemberSource(index) && !info.navigateToClassSource())
                {
                    return false;
                }
                ThreadHelper.ThrowIfNotOnUIThread("navigateToMethodByObjectManager");
                myPlugin.getApplicationObject().MainWindow.SetFocus();
                return true;
            }
            catch (Exception e)
            {
                Logger.log(e);
                return false;
            }
        }

        /// <summary>
        /// Opens the element's file in code view and moves the caret to the element's start, with
        /// that line shown at the top of the pane, then focuses and activates the IDE window.
        /// Outlining is stopped before the move and restarted after it; if either command fails,
        /// the failure is logged and the jump still proceeds. Any other failure is logged and
        /// returns false.
        /// </summary>
        public bool tryToShow(CodeElement codeElement)
        {
            ThreadHelper.ThrowIfNotOnUIThread("tryToShow");
            DTE applicationObject = myPlugin.getApplicationObject();
            try
            {
                // VS17: ItemOperations.OpenFile() moved into Window
                codeElement.ProjectItem.Open(EnvDTE.Constants.vsViewKindCode).Activate();
                try
                {
                    applicationObject.ExecuteCommand("Edit.StopOutlining", "");
                }
                catch (Exception e)
                {
                    Logger.log(e);
                }
                TextPoint textPoint = codeElement.StartPoint;
                textPoint.TryToShow(vsPaneShowHow.vsPaneShowTop, 0);
                ((TextSelection) applicationObject.ActiveDocument.Selection).MoveToPoint(textPoint, false);
                applicationObject.MainWindow.SetFocus();
                applicationObject.MainWindow.Activate();
                try
                {
                    applicationObject.ExecuteCommand("Edit.StartAutomaticOutlining", "");
                }
                catch (Exception e)
                {
                    Logger.log(e);
                }
                return true;
            }
            catch (Exception e)
            {
                // VS17: TextSelection selection was opened but failed to show source
                // so we always get an error here, but no problem as result source is shown
                Logger.log(e);
            }
            return false;
        }

        /// <summary>
        /// Converts a metadata operator name into the code model's prefix text, so 'op_Addition'
        /// gives 'operator +' and 'op_Implicit' gives 'implicit operator '. A name without 'op_' or
        /// without a known suffix is logged and returned unchanged.
        /// </summary>
        private static string convertOperatorMethodName(string methodName)
        {
            if (!methodName.Contains("op_"))
            {
                Logger.log("Failed to convert operator (1): " + methodName);
                return methodName;
            }
            if (ourOperatorNames == null)
            {
                ourOperatorNames = new Dictionary<string, string>
                                       {
                                           {"op_Implicit", "implicit operator "},
                                           {"op_Explicit", "explicit operator "},
                                           {"op_Addition", "operator +"},
                                           {"op_Subtraction", "operator -"},
                                           {"op_Multiply", "operator *"},
                                           {"op_Division", "operator /"},
                                           {"op_Modulus", "operator %"},
                                           {"op_ExclusiveOr", "operator ^"},
                                           {"op_BitwiseAnd", "operator &"},
                                           {"op_BitwiseOr", "operator |"},
                                           {"op_LogicalAnd", "operator &&"},
                                           {"op_LogicalOr", "operator ||"},
                                           {"op_Assign", "operator ="},
                                           {"op_LeftShift", "operator <<"}, // vs12 shows "<" instead of "&lt;"
                                           {"op_RightShift", "operator >>"}, // vs12 shows ">" instead of "&gt;"
                                           {"op_Equality", "operator =="},
                                           {"op_GreaterThan", "operator >"},
                                           {"op_LessThan", "operator <"},
                                           {"op_Inequality", "operator !="},
                                           {"op_GreaterThanOrEqual", "operator >="},
                                           {"op_LessThanOrEqual", "operator <="},
                                           {"op_MultiplicationAssignment", "operator *="},
                                           {"op_SubtractionAssignment", "operator -="},
                                           {"op_ExclusiveOrAssignment", "operator ^="},
                                           {"op_LeftShiftAssignment", "operator <<="},
                                           {"op_ModulusAssignment", "operator %="},
                                           {"op_AdditionAssignment", "operator +="},
                                           {"op_BitwiseAndAssignment", "operator &="},
                                           {"op_BitwiseOrAssignment", "operator |="},
                                           {"op_Comma", "operator ,"},
                                           {"op_DivisionAssignment", "operator /="},
                                           {"op_Decrement", "operator --"},
                                           {"op_Increment", "operator ++"},
                                           {"op_UnaryNegation", "operator -"},
                                           {"op_UnaryPlus", "operator +"},
                                           {"op_OnesComplement", "operator ~"}
                                       };
            }
            foreach (KeyValuePair<string, string> pair in ourOperatorNames)
            {
                // Using EndsWith means 'op_AdditionAssignment' does not match the key
                // 'op_Addition'. Replace swaps only the key, so any text before it is kept.
                if (methodName.EndsWith(pair.Key)) // underscore prevents FP
                {
                    return methodName.Replace(pair.Key, pair.Value);
                }
            }
            Logger.log("Failed to convert operator (2): " + methodName);
            return methodName;
        }

        /// <summary>
        /// Parsed form of a metadata class name. Part 0 is the namespace, which is empty if there
        /// is none, and each later part is a type nested with '/', each with its generic parameter
        /// count. Instances share both lists and differ only in the current index.
        /// </summary>
        private class ClassNameToShow
        {
            private readonly List<String> myClassNamesParts;
            private readonly List<int> myNumberOfGenerics;
            public readonly int myCurrentIndex;

            public string CurrentPart
            {
                get { return myClassNamesParts[myCurrentIndex]; }
            }

            public string ConstructorName
            {
                get { return myClassNamesParts[myClassNamesParts.Count - 1]; }
            }

            public int CurrentGenericCount
            {
                get { return myNumberOfGenerics[myCurrentIndex]; }
            }

            /// <summary>
            /// True when any part has generic parameters; it is set once, in the constructor.
            /// </summary>
            public bool withGenerics = false;

            /// <summary>
            /// Joins the parts with dots; an empty namespace adds no leading dot, so parts '',
            /// 'Outer', 'Inner' give 'Outer.Inner'.
            /// </summary>
            public String getFullNameWithoutGenerics()
            {
                StringBuilder res = new StringBuilder();

                for(int i = 0; i < myClassNamesParts.Count; i++)
                {
                    String element = myClassNamesParts[i];
                    if(res.Length > 0) res.Append(".");
                    res.Append(element);
                }

                return res.ToString();
            }

            /// <summary>
            /// For example, 'N.S.Outer/Inner&lt;T,U&gt;' gives the namespace 'N.S' and the parts
            /// 'Outer' (0 generics) and 'Inner' (2). A part that starts with '&lt;' ends parsing,
            /// and its text up to '&gt;' becomes opMethodName if it is not empty. With no
            /// namespace, the start index is 1 so the empty part is skipped.
            /// </summary>
            public static ClassNameToShow create(String fullQualifiedClassName, ref String opMethodName)
            {
                if (fullQualifiedClassName == null)
                {
                    throw new IOException("fullQualifiedClassName cannot be null");
                }

                Logger.log("ClassNameToShow: " + fullQualifiedClassName);

                List<String> classNamesParts = new List<String>();
                List<int> numberOfGenerics = new List<int>();

                String firstPart, otherParts;

                int position = fullQualifiedClassName.LastIndexOf('.');
                if (position == -1)
                {
                    firstPart = "";
                    otherParts = fullQualifiedClassName;
                }
                else
                {
                    firstPart = fullQualifiedClassName.Substring(0, position);
                    otherParts = fullQualifiedClassName.Substring(position + 1);
                }

                classNamesParts.Add(firstPart);
                numberOfGenerics.Add(0);

                foreach (String part in otherParts.Split(new char[]{'/'}))
                {
                    String name;
                    int genericParamCount;

                    int angleBracketPos = part.IndexOf('<');
                    if (angleBracketPos == -1)
                    {
                        name = part;
                        genericParamCount = 0;
                    }
                    else
                    {
                        name = part.Substring(0, angleBracketPos);
                        if (name.Length == 0)
                        {
                            int closingBracketPos = part.IndexOf('>');
                            if (closingBracketPos > 0)
                            {
                                string op = part.Substring(1, closingBracketPos - 1);
                                if (op.Length > 0)
                                {
                                    opMethodName = op;
                                    break;
                                }
                            }
                            break;
                        }

                        genericParamCount = part.Split(new char[]{','}).Length;
                    }
                    classNamesParts.Add(name);
                    numberOfGenerics.Add(genericParamCount);
                }

                return new ClassNameToShow(classNamesParts, numberOfGenerics, firstPart.Length == 0 ? 1 : 0);
            }

            private ClassNameToShow(List<String> classNamesParts, List<int> numberOfGenerics, int currentIndex)
            {
                myClassNamesParts = classNamesParts;
                myNumberOfGenerics = numberOfGenerics;
                myCurrentIndex = currentIndex;

                foreach (int count in numberOfGenerics)
                {
                    if (count > 0)
                    {
                        withGenerics = true;
                        break;
                    }
                }
            }

            /// <summary>
            /// Returns null after the last part, which callers treat as the end of the name.
            /// </summary>
            public ClassNameToShow advance()
            {
                return myCurrentIndex + 1 == myClassNamesParts.Count
                    ? null
                    : new ClassNameToShow(myClassNamesParts, myNumberOfGenerics, myCurrentIndex + 1);
            }
        }
    }
}
