/*
 * Checks the signature of each file named on the command line, then of the assembly defining
 * Tracer. It prints one result line per check, all inside a Tracer scope whose trace lines reach
 * the console.
 */
using System;
using System.Diagnostics;
using System.Security;
using CrtImplementationDetails;
using Keysight.Ccl.Licensing;

namespace Security.Example
{
    static class Program
    {
        static void Main(string[] args)
        {
            ModuleUninitializer._ModuleUninitializer.AddHandler((sender, e) => Console.WriteLine("First handler runs at exit"));
            // The handlers run at process exit in reverse order of addition, so the second message
            // prints before the first.
            ModuleUninitializer._ModuleUninitializer.AddHandler((sender, e) => Console.WriteLine("Second handler runs at exit"));
            // Without this listener, Tracer's trace lines would not appear on the console.
            Trace.Listeners.Add(new ConsoleTraceListener());

            using (new Tracer("checking {0} file(s) and the Security assembly", args.Length))
            {
                foreach (var path in args)
                {
                    Check(path, () => ValidateSignatureMCXX.ValidateBinary(path));
                }
                var assembly = typeof(Tracer).Assembly;
                Check(assembly.GetName().Name, () => ValidateSignatureMCXX.ValidateAssembly(assembly, ValidateSignatureMCXX.ValidationType.self));
            }
        }

        static void Check(string name, Action validate)
        {
            try
            {
                validate();
                Console.WriteLine(name + ": valid");
            }
            catch (SecurityException ex)
            {
                // The inner message, when present, is appended in parentheses; any exception type
                // other than SecurityException escapes Check.
                var inner = ex.InnerException == null ? "" : " (" + ex.InnerException.Message + ")";
                Console.WriteLine(name + ": " + ex.Message + inner);
            }
        }
    }
}
