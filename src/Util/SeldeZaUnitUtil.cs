/*
 * Gets the meters in one Revit internal length unit by compiling a small class against
 * RevitAPI.dll at run time. It loads that class and calls its static method through a delegate,
 * then prints the result to the console and returns it.
 */
using Autodesk.Revit.DB;
using System;
using System.CodeDom.Compiler;
using System.Reflection;
using Microsoft.CSharp;

namespace NorteTec.Util
{
    class SeldeZaUnitUtil
    {

        /// <summary>
        /// Matches the compiled method's signature: one string argument and a double result.
        /// </summary>
        public delegate double D1(string s);

        public static void Main(string[] args)
        {
            GetUnitFactor();
        }
        public static double GetUnitFactor()
        {
            string load_code = @"
                using System;
                using Autodesk.Revit;
                using Autodesk.Revit.DB;
               
            
                namespace SeldeZa
                {                
                    public class DynamicUnitUtil
                    {                
                        public static double GetUnitFactor(string units)
                        {
                            return UnitUtils.ConvertFromInternalUnits(1, UnitTypeId.Meters);
                        }
                    }
                }
            ";

            CSharpCodeProvider provider = new CSharpCodeProvider();
            CompilerParameters parameters = new CompilerParameters();
            parameters.ReferencedAssemblies.Add("RevitAPI.dll");
            // The type and method are then looked up by the exact names written in the source
            // string above.
            CompilerResults results = provider.CompileAssemblyFromSource(parameters, load_code);
            Type binaryFunction = results.CompiledAssembly.GetType("SeldeZa.DynamicUnitUtil");
            MethodInfo method = binaryFunction.GetMethod("GetUnitFactor");
            // A null target binds the delegate to the static method.
            D1 func = (D1)Delegate.CreateDelegate(typeof(D1), null, method);
            double res = func("Meters");
            Console.WriteLine(res);
            return res;
        }
    }
}
