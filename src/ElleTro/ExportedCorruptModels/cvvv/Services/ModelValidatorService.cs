/*
 * Declares ModelValidatorService, a class with no members.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Newtonsoft.Json.Linq;
using NorteTec.Util;

namespace NorteTec.Services
{
    public class ModelValidatorService
    {
    }
}
