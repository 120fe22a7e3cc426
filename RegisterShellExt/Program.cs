/*
 * A console tool that registers or unregisters an assembly for COM through RegistrationServices,
 * lists the types in it that can be registered, or restarts Explorer. Menu choices "1" to "4" come
 * either from command-line arguments, run in order, or from an interactive menu loop. Both paths
 * go through ProcessInput. The target assembly is the one that contains the ContextMenu type.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;

namespace RegisterShellExt
{
    class Program
    {
        static void Main(string[] args)
        {
            // Each argument is one menu choice, so "1 4" registers and then restarts Explorer. The
            // first argument it does not recognize stops the rest.
            if (args.Length > 0)
            {
                foreach (string cmd in args)
                {
                    if (!ProcessInput(cmd))
                    {
                        break;
                    }
                }
            }
            else
            {
                // The menu is printed again before each read. ReadLine returns null at end of
                // input, which falls to default and ends the loop.
                do
                {
                    Console.WriteLine("1. Register");
                    Console.WriteLine("2. Unregister");
                    Console.WriteLine("3. View registrable types");
                    Console.WriteLine("4. Restart Explorer");
                    Console.WriteLine("0. Exit");
                }
                while (ProcessInput(Console.ReadLine()));
            }
        }

        /// <summary>
        /// Returns true to keep going. Only the exact strings "1" to "4" match, so "0", an empty
        /// line or "1 " all stop the caller.
        /// </summary>
        static bool ProcessInput(string input)
        {
            switch (input)
            {
                case "1":
                    Register(typeof(Telratro.ShellIntegration.ContextMenu).Assembly);
                    return true;
                case "2":
                    Unregister(typeof(Telratro.ShellIntegration.ContextMenu).Assembly);
                    return true;
                case "3":
                    ViewRegistrableTypes(typeof(Telratro.ShellIntegration.ContextMenu).Assembly);
                    return true;
                case "4":
                    RestartExplorer();
                    return true;
                default:
                    return false;
            }
        }

        static void ViewRegistrableTypes(Assembly assembly)
        {
            Console.WriteLine("Registrable types in assembly {0}:", assembly);
            // Only lists the types. Nothing is written to the registry.
            Type[] types = new RegistrationServices().GetRegistrableTypesInAssembly(assembly);
            foreach (Type t in types)
            {
                Console.WriteLine("- {0}", t);
            }
            Console.WriteLine();
        }

        static void RestartExplorer()
        {
            Process[] explorerProcesses = Process.GetProcessesByName("explorer");
            Console.Write("Killing Explorer... ");
            foreach (Process p in explorerProcesses)
            {
                // Waiting for each process to exit means none of them is still shutting down when
                // the check below runs.
                p.Kill();
                p.WaitForExit();
            }
            // The pause gives Windows time to relaunch the shell by itself. Explorer is started by
            // hand only if no process came back, which avoids a second instance.
            Thread.Sleep(2000);
            Console.WriteLine("Done");
            if (Process.GetProcessesByName("explorer").Any())
            {
                Console.WriteLine("Explorer has restarted automatically");
            }
            else
            {
                Console.Write("Starting explorer... ");
                Process.Start("explorer");
                Console.WriteLine("Done");
            }
        }

        static void Register(Assembly assembly)
        {
            Console.WriteLine("Registering assembly {0}", assembly.GetName());
            Console.WriteLine("(Located at {0})", assembly.Location);
            // SetCodeBase writes the assembly's file location into the registry, so COM can load
            // it from where it sits.
            bool success = new RegistrationServices()
                .RegisterAssembly(assembly, AssemblyRegistrationFlags.SetCodeBase);
            if (success)
            {
                Console.WriteLine("DONE");
            }
            else
            {
                Console.WriteLine("FAILED");
            }
            Console.WriteLine();
        }

        static void Unregister(Assembly assembly)
        {
            Console.WriteLine("Unregistering {0}", assembly.GetName());
            Console.WriteLine("(Located at {0})", assembly.Location);
            // A false result can also mean the assembly had no types to unregister.
            bool success = new RegistrationServices().UnregisterAssembly(assembly);
            if (success)
            {
                Console.WriteLine("DONE");
            }
            else
            {
                Console.WriteLine("FAILED");
            }
            Console.WriteLine();
        }
    }
}
