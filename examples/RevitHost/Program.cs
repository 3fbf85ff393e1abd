// The host's part of Revit, on the Revit stand-in: starts the add-in (RevitApp.OnStartup), prints its
// ribbon panel, then runs the commands named on the command line, in order, in one session.
//   RevitHost.exe [Command [key=value ...]] ...
// A command is a button's name on the panel (run as Revit runs it, with the key=value pairs that
// follow it as its journal data), or the full name of an add-in class with a static Main.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Autodesk.Revit.UI;

namespace RevitHost
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            var uiApplication = Start();
            if (uiApplication == null)
            {
                Console.WriteLine("The add-in did not start.");
                return 1;
            }
            foreach (var panel in uiApplication.GetRibbonPanels())
            {
                Console.WriteLine($"Ribbon panel \"{panel.Name}\"");
                foreach (var item in panel.GetItems())
                    Console.WriteLine($"  button {item.Name}: \"{item.ItemText}\" ({(item as PushButton)?.ClassName}){(item.Enabled ? "" : " disabled")}");
            }

            int failed = 0;
            for (int i = 0; i < args.Length; i++)
            {
                var name = args[i];
                var journal = new Dictionary<string, string>();
                while (i + 1 < args.Length && args[i + 1].Contains("="))
                {
                    var pair = args[++i].Split(new[] { '=' }, 2);
                    journal[pair[0]] = pair[1];
                }
                if (!Run(uiApplication, name, journal)) failed++;
            }
            return failed == 0 ? 0 : 1;
        }

        /// <summary>Starts a Revit session and the add-in in it; null when the add-in fails to start.</summary>
        public static UIApplication Start()
        {
            var application = new Autodesk.Revit.ApplicationServices.Application();
            var uiApplication = new UIApplication(application);
            var addIn = new ElleTro.RevitApp();
            return addIn.OnStartup(new UIControlledApplication(application, uiApplication)) == Result.Succeeded ? uiApplication : null;
        }

        public static bool Run(UIApplication uiApplication, string name, Dictionary<string, string> journal)
        {
            var button = uiApplication.GetRibbonPanels().SelectMany(p => p.GetItems()).OfType<PushButton>().FirstOrDefault(b => b.Name == name);
            if (button == null)
            {
                var entry = typeof(ElleTro.RevitApp).Assembly.GetType(name)?.GetMethod("Main", BindingFlags.Public | BindingFlags.Static);
                if (entry == null)
                {
                    Console.WriteLine($"No command named {name}.");
                    return false;
                }
                Console.WriteLine($"== {name}.Main");
                entry.Invoke(null, new object[] { new string[0] });
                Console.WriteLine();
                return true;
            }
            Console.WriteLine($"== {name} {string.Join(" ", journal.Select(kv => kv.Key + "=" + kv.Value))}");
            var command = (IExternalCommand)Assembly.LoadFrom(button.AssemblyName).CreateInstance(button.ClassName);
            var data = new ExternalCommandData { Application = uiApplication, JournalData = journal };
            string message = "";
            var result = command.Execute(data, ref message, new Autodesk.Revit.DB.ElementSet());
            Console.WriteLine($"{name}: {result}{(string.IsNullOrEmpty(message) ? "" : ": " + message)}");
            return result == Result.Succeeded;
        }
    }
}
