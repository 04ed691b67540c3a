namespace Subassembly
{
    using System;
    using System.CodeDom.Compiler;
    using System.Reflection;
    using System.Windows.Forms;
    using System.IO;
    using Microsoft.CSharp;

    /// <summary>
    /// Proxy class for subassembly implemented in AMXML file
    /// </summary>
    internal class CH_DE_Graben_unverbaut_gemaess_EN1610_V2020
    {
        /// <summary>
        /// Instance of the actual subassembly
        /// </summary>
        private static object _subassemblyProxy;

        /// <summary>
        /// MethodInfo object for the subassembly 'Draw' method
        /// </summary>
        private static MethodInfo _DrawMethod;

        /// <summary>
        /// MethodInfo object for the subassembly 'GetLogicalNames' method
        /// </summary>
        private static MethodInfo _GetLogicalNamesMethod;

        /// <summary>
        /// MethodInfo object for the subassembly 'GetInputParameters' method
        /// </summary>
        private static MethodInfo _GetInputParametersMethod;

        /// <summary>
        /// MethodInfo object for the subassembly 'GetOutputParameters' method
        /// </summary>
        private static MethodInfo _GetOutputParametersMethod;

        /// <summary>
        /// Import subassembly definition from AMXML file
        /// </summary>
        static CH_DE_Graben_unverbaut_gemaess_EN1610_V2020()
        {
            // Initialize proxy objects
            _subassemblyProxy = null;
            _DrawMethod = null;
            _GetLogicalNamesMethod = null;
            _GetInputParametersMethod = null;
            _GetOutputParametersMethod = null;

            // Compiling proxy DLL when DLL 588c0ec4a6db4cc38ca980d63af68026_Proxy.dll doesn't exist,
            // or ProxyDllTemplate.tpl file has been modified
            string currentAssemblyFolder = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            // The library sits beside this assembly, while the template is looked up beside the
            // host executable; the two folders can differ.
            string proxyDLLFile = Path.Combine(currentAssemblyFolder, "588c0ec4a6db4cc38ca980d63af68026_Proxy.dll");

            string executableFolder = Path.GetDirectoryName(Application.ExecutablePath);
            string templateFile = Path.Combine(executableFolder, "ProxyDllTemplate.tpl");
            bool needRecreate = false;
            // Only a missing library or a template newer than the library triggers a rebuild.
            if (!File.Exists(proxyDLLFile))
            {
                needRecreate = true;
            }
            else
            {
                if (File.Exists(templateFile))
                {
                    DateTime lastDateTimeProxyDLL = File.GetLastWriteTime(proxyDLLFile);
                    DateTime lastDateTimeTplFile = File.GetLastWriteTime(templateFile);
                    // The library is rebuilt only when the template was written after it; equal
                    // timestamps keep the existing library.
                    if (lastDateTimeProxyDLL < lastDateTimeTplFile)
                        needRecreate = true;
                }
                // Don't need to recreate Proxy DLL when template tpl file is missed.
            }

            // Below code will regenerate Proxy DLL if ProxyDLLFile doesn't exist, or Template file has been modified
            if (needRecreate)
            {
                // This line is reached when the library is missing, even if the template is
                // missing too; ReadAllText then throws, and the type fails to initialize.
                string allCodes = File.ReadAllText(templateFile);
                // These placeholders must appear in the template exactly as written; unmatched
                // ones stay in the source and reach the compiler unchanged.
                allCodes = allCodes.Replace("%SubassemblyClassName_Proxy%", "CH_DE_Graben_unverbaut_gemaess_EN1610_V2020");
                allCodes = allCodes.Replace("%XamlFileName_Proxy%", "588c0ec4a6db4cc38ca980d63af68026");
                allCodes = allCodes.Replace("%Version_Proxy%", "13.0.613.0");

                // Bare file names are resolved by the compiler against the framework directories.
                string[] assemblies = {
                        "System.Windows.Forms.dll",
                        "Microsoft.CSharp.dll",
                        "System.dll"
                    };
                // The old library is removed before compiling. If compilation then fails, no
                // library is left, and the next run tries to build it again.
                if (File.Exists(proxyDLLFile))
                    File.Delete(proxyDLLFile);
                CompileCodes(allCodes, assemblies, proxyDLLFile);
            }

            // Load 588c0ec4a6db4cc38ca980d63af68026_Proxy.dll now.
            InitializeMethods(proxyDLLFile);
        }

        /// <summary>
        /// Initialize proxy objects and MethodInfo objects by loading the proxy DLL
        /// </summary>
        /// <param name="dllFile"></param>
        static private void InitializeMethods(string dllFile)
        {
            // A load, lookup or construction failure is thrown on with its cause; a method that is
            // merely absent leaves its field null, and only that proxy method then throws.
            try
            {
                // LoadFrom keeps the file locked for the life of the process, so a later rebuild
                // in the same process could not replace it.
                Assembly proxy = Assembly.LoadFrom(dllFile);

                // Subassembly object type
                Type subassemblyType = proxy.GetType("Autodesk.SubassemblyComposer.CivilRuntime.CH_DE_Graben_unverbaut_gemaess_EN1610_V2020", true);

                // Subassembly is instance object
                // Get proxy objects     
                _DrawMethod = subassemblyType.GetMethod("Draw");

                // GetMethod returns null when the name is absent or overloaded ambiguously;
                // ambiguity throws and is caught below.
                _GetLogicalNamesMethod = subassemblyType.GetMethod("GetLogicalNames");

                _GetInputParametersMethod = subassemblyType.GetMethod("GetInputParameters");

                _GetOutputParametersMethod = subassemblyType.GetMethod("GetOutputParameters");

                // Create a new instance of the subassembly
                _subassemblyProxy = Activator.CreateInstance(subassemblyType);

            }
            catch (System.Exception e)
            {
                throw new System.ApplicationException("Failed to load proxy DLL " + dllFile, e);
            }
        }

        /// <summary>
        /// Compile source codes and generate the proxy DLL
        /// </summary>
        /// <param name="sourceCodes"></param>
        /// <param name="assembliesReferenced"></param>
        /// <param name="outputDLLPath"></param>
        static private void CompileCodes(string sourceCodes, string[] assembliesReferenced, string outputDLLPath)
        {
            // Compile the proxy DLL by using the CodeDomProvider from .Net Framework
            // This compiler can support C#, VB, etc. language. This runtime code is in C#.
            CompilerParameters cp = new CompilerParameters(assembliesReferenced, outputDLLPath, true);
            // The third constructor argument already requests debug information; this makes sure a
            // library is produced rather than an executable.
            cp.GenerateExecutable = false;

            using (CodeDomProvider codeProvider = new Microsoft.CSharp.CSharpCodeProvider())
            {
                CompilerResults newAssemblyResult = codeProvider.CompileAssemblyFromSource(cp, sourceCodes);
                if (newAssemblyResult.Errors.HasErrors)
                {
                    string errors = "";
                    foreach (CompilerError error in newAssemblyResult.Errors)
                        errors += Environment.NewLine + error.ToString();
                    throw new System.ApplicationException("Failed to compile assembly from source!" + errors);
                }
            }

        }

        /// <summary>
        /// Method of Draw proxy
        /// </summary>
        public void Draw()
        {
            // Null arguments match only a parameterless Draw; the return value, if any, is
            // discarded.
            _DrawMethod.Invoke(_subassemblyProxy, null);
        }

        /// <summary>
        /// Method of GetLogicalNames proxy
        /// </summary>
        public void GetLogicalNames()
        {
            _GetLogicalNamesMethod.Invoke(_subassemblyProxy, null);
        }

        /// <summary>
        /// Method of GetOutputParameters proxy
        /// </summary>
        public void GetOutputParameters()
        {
            _GetOutputParametersMethod.Invoke(_subassemblyProxy, null);
        }

        /// <summary>
        /// Method of GetInputParameters proxy
        /// </summary>
        public void GetInputParameters()
        {
            _GetInputParametersMethod.Invoke(_subassemblyProxy, null);
        }

    }
}
