/*
 * Finds a board driver class by its full name and returns a new instance of it as a BoardBase. The
 * running assembly is searched first, and only if the class is not there are the given C# files
 * compiled in memory and searched. The log records where the class came from. Compile errors, a
 * class that is not found, and a class that does not derive from BoardBase each raise an
 * exception. The instance's Version is taken from a VersionAttribute on the class, or defaults to
 * "0.0.0".
 */
using System;
using System.CodeDom.Compiler;
using System.Linq;
using System.Reflection;

namespace NorraTia
{
    class BoardPlugin
    {
        public static BoardBase Create(string[] filenames, string classname, ILogger log)
        {
            // A null logger is replaced by the shared do-nothing logger, so the WriteLine calls
            // below need no null checks.
            if (log == null)
            {
                log = DummyLogger.Instance;
            }

            // Built-in classes take precedence: the files are compiled only when the running
            // assembly has no type with this exact full name, namespace included.
            Type type = Assembly.GetExecutingAssembly().GetType(classname);

            string src;

            if (type == null)
            {
                // Create the compiler object for C#.
                using (Microsoft.CSharp.CSharpCodeProvider p = new Microsoft.CSharp.CSharpCodeProvider())
                {
                    // Create the parameter object used to pass parameters to the compiler.
                    CompilerParameters compilerParameters = new CompilerParameters();

                    // Add the required references.
                    compilerParameters.ReferencedAssemblies.Add("system.dll");
                    // Referencing the running assembly lets the compiled source derive from
                    // BoardBase and use the other types of this program.
                    compilerParameters.ReferencedAssemblies.Add(Assembly.GetExecutingAssembly().Location);

                    // Instruct the compiler to return an assembly.
                    compilerParameters.GenerateInMemory = true;
                    compilerParameters.GenerateExecutable = false;
                    compilerParameters.IncludeDebugInformation = false; // Include pdb information;
                                                                        // Perform the compilation.
                    CompilerResults cres = p.CompileAssemblyFromFile(compilerParameters, filenames);
                    // Only the first entry of the error collection is logged and put in the
                    // exception message, so a file with several errors shows just one per attempt.
                    if (cres.Errors.Count > 0)
                    {
                        log.WriteLine(string.Empty);
                        log.WriteLine("Compile error");
                        log.WriteLine(cres.Errors[0].FileName);
                        log.WriteLine("At line " + cres.Errors[0].Line.ToString());
                        log.WriteLine(cres.Errors[0].ErrorText);
                        log.WriteLine(string.Empty);
                        throw new Exception("Plugin compile error " + cres.Errors[0].ErrorText);
                    }
                    // GetType returns null when the compiled files do not define this class, and
                    // that case is caught by the null check below.
                    type = cres.CompiledAssembly.GetType(classname);
                    // src is used only in the log line, to name the files the class was compiled
                    // from.
                    src = string.Join(", ", filenames);
                }
            }
            else
            {
                src = "[" + Assembly.GetExecutingAssembly().FullName + "]";
            }
            if (type == null)
            {
                throw new Exception("Type '" + classname + "' not found");
            }
            // Inherited attributes are included, so a VersionAttribute on a base class also
            // counts; when several are found, the first one is used.
            var versionAttr = type.GetCustomAttributes(typeof(VersionAttribute), true).Cast<VersionAttribute>().FirstOrDefault();

            // Activator.CreateInstance needs a public parameterless constructor; the "as" cast
            // yields null instead of throwing, and that null becomes the "not derived" error
            // below.
            BoardBase d = Activator.CreateInstance(type) as BoardBase;
            if (d != null)
            {
                log.WriteLine("Using class '" + classname + "' from " + src);
            }
            else
            {
                throw new Exception("'" + classname + "' is not derived from 'BoardBase'");
            }

            d.Version = versionAttr != null ? versionAttr.Version : "0.0.0";

            return d;
        }
    }
}
