// Stand-in for Autodesk Revit's API: the tests build input documents through the stand-in's own calls.
[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("SeldeZa.Tests")]
