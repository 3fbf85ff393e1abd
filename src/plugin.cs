/*
 * Picks out the members of a structural model whose direction matches a given vector. Main reads a
 * JSON model, wraps it with a vector into a request object, and prints the ids of the matching
 * members. GroupByVector gets each member's unit direction from its node coordinates through
 * getVector. It keeps the member when all components fall within per-axis limits, when the member
 * is parallel within tol degrees, or when the angle folded into 0–90 is within tol. AngleBetween
 * and GetValue treat JSON tokens and doubles alike, and GetColumnOrBeam separately labels a
 * two-point segment as a column or a beam.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;


namespace NorteTec.Util
{
    public class GroupingUtil
    {
        public static void Main(string[] args)
        {
            var json = getJson(@"D:\dev\code_repo\api\nuget\ConsoleApp1\model.json");
            // The model's JSON text is spliced in directly, and JObject.Parse accepts the unquoted
            // keys. No "tol" key is set, so GroupByVector falls back to 1 degree.
            var input = "{\r\n                structure: " + json + ",unfiltered_ids: null,vector: [0,0,1] }";
            JObject obj = JObject.Parse(input);
            GroupByVector(obj).ForEach(m => Console.Write(m));

            Console.ReadLine();  
        }


        /// <summary>
        /// Any read or parse error is printed and turned into a null result.
        /// </summary>
        public static object getJson(string jsonPath)
        {

            try
            {
                using (StreamReader sr = new StreamReader(jsonPath))
                {
                    var json = sr.ReadToEnd();
                    
                    return JsonConvert.DeserializeObject(json);

                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("Exception when parsing json file: " + ex);
                return null;
            }

        }

        public static List<int> GroupByVector(JObject args)
        {
            // This tolerance only replaces vector components that are exactly zero; it is 0.02
            // when the model's length unit is "m".
            var tolerance = 0.001;
            var structure = args["structure"];
            if (structure["settings"]["units"]["length"].Value<string>() == "m")
            {
                tolerance = 0.02;
            }
            var vector = args["vector"];
            // tol is in degrees and is used both for the parallel test and for the folded angle.
            var tol = 1.0;
            if (args["tol"] != null)
            {
                tol = args["tol"].Value<double>();
            }
            var members = structure["members"];
            var ufm = new List<int>();
            // Member keys are parsed as integer ids, so a non-numeric key makes int.Parse throw.
            foreach (var member in members)
            {

                if (member == null)
                {
                    continue;
                }
                ufm.Add(int.Parse(((JProperty)member).Name));
            }
            
            var ids = new List<int>();
            // Each per-axis limit is 1% of the absolute component. For [0,0,1] this gives v1 = v2
            // = tolerance and v3 = 0.01.
            var v1 = Math.Abs(0.01 * vector[0].Value<double>());
            var v2 = Math.Abs(0.01 * vector[1].Value<double>());
            var v3 = Math.Abs(0.01 * vector[2].Value<double>());
            if (v1 == 0)
            {
                v1 = tolerance;
            }
            if (v2 == 0)
            {
                v2 = tolerance;
            }
            if (v3 == 0)
            {
                v3 = tolerance;
            }
            for (int i = 0; i < ufm.Count; i++)
            {
                // getVector reads only "structure" and "unfiltered_members", so a fresh request is
                // built for each member.
                var temp = " {want_unit_vector: true,structure: " + structure + @"     } ";
                JObject obj = JObject.Parse(temp);
                // Members whose JSON object is empty are skipped.
                if (structure["members"][ufm[i].ToString()].Count() != 0)
                {
                    obj["unfiltered_members"] = structure["members"][ufm[i].ToString()];
                    var memberVector = getVector(obj);
                    var value1 = Math.Abs(vector[0].Value<double>() - memberVector.Item1);
                    var value2 = Math.Abs(vector[1].Value<double>() - memberVector.Item2);
                    var value3 = Math.Abs(vector[2].Value<double>() - memberVector.Item3);

                    bool par = areTwoVectorsParallel(vector, new double[] { memberVector.Item1, memberVector.Item2, memberVector.Item3 }, tol);

                    var angle = AngleBetween(vector, new double[] { memberVector.Item1, memberVector.Item2, memberVector.Item3 }, true);
                    // Folding the angle lets antiparallel members count as well, so 170° becomes
                    // 10°.
                    if (angle > 90)
                    {
                        angle = Math.Abs(angle - 180);
                    }

                    // Any one of the three tests is enough. For vector [0,0,1] and member
                    // direction (0,0,-1), value3 = 2 fails the component test, but the 180° angle
                    // passes the parallel test.
                    if ((value1 <= v1 && value2 <= v2 && value3 <= v3) || par || Math.Abs(angle) <= tol)
                    {
                        ids.Add(ufm[i]);
                    }
                }

            }
            return ids;
        }

        /// <summary>
        /// True when the angle is within tol of 0, 180 or 360 degrees.
        /// </summary>
        private static bool areTwoVectorsParallel(dynamic v1, dynamic v2, double tol){
		
		var angle =AngleBetween(v1,v2,true);
		
		if(!(System.Math.Abs(angle)<tol || System.Math.Abs(180-angle)<tol || System.Math.Abs(360-angle)<tol)){
			return false;
		}
		
		return true;
	}
        /// <summary>
        /// Only the first three components are read. A zero-length vector gives 0/0, so Acos
        /// returns NaN, and every comparison against the result is false.
        /// </summary>
        private static Double AngleBetween(dynamic u, dynamic v, bool returndegrees)
        {
            double dotProd = 0;
            for (int i = 0; i < 3; i++)
            {
                dotProd += GetValue(u[i]) * GetValue(v[i]);
            }
            double len1 = 0;
            double len2 = 0;
            for (int i = 0; i < 3; i++)
            {
                len1 += GetValue(u[i]) * GetValue(u[i]);
                len2 += GetValue(v[i]) * GetValue(v[i]);
            }
            double lenProd = 0;

            lenProd = Math.Sqrt(len1 * len2);

            double angle = Math.Acos(dotProd / lenProd);

            if (returndegrees)
            {
                angle *= (180.0 / 3.141592653589793238462643);
            }

            return angle;
        }

        /// <summary>
        /// A JValue or a boxed double becomes a double; null and any other type give 0.
        /// </summary>
        public static double GetValue(dynamic obj)
        {

            double n = 0;
            if (obj == null)
            {
                return 0;
            }
            else if (obj is JValue)
            {
                n = ((JValue)obj).ToObject<double>();
            }
             else if (obj is double)
            {
                n = (double)obj;
            }

            return n;

        }

        /// <summary>
        /// Returns the tuple (unit x, unit y, unit z, length) for the direction from node_A to
        /// node_B, looking nodes up by their id string. Coincident nodes make mag zero, so the
        /// components become NaN.
        /// </summary>
        private static dynamic getVector(JObject args)
        {
            var structure = args["structure"];
            var m = args["unfiltered_members"];
            var member = m;
            if (member != null)
            {
                var node_A = member["node_A"].Value<int>();
                var node_B = member["node_B"].Value<int>();
                var startNode = structure["nodes"][node_A.ToString()];
                var endNode = structure["nodes"][node_B.ToString()];

                var X = endNode["x"].Value<double>() - startNode["x"].Value<double>();
                var Y = endNode["y"].Value<double>() - startNode["y"].Value<double>();
                var Z = endNode["z"].Value<double>() - startNode["z"].Value<double>();
                var mag = Math.Pow(Math.Pow(X, 2) + Math.Pow(Y, 2) + Math.Pow(Z, 2), 0.5);
                return (X / mag, Y / mag, Z / mag, mag);
            }
            return null;
        }

        /// <summary>
        /// Values count as the same when they differ by at most 0.001.
        /// </summary>
        public static bool IsSame(double a, double b)
        {
            if (Math.Abs(a - b) > 0.001)
            {
                return false;
            }
            return true;
        }


        /// <summary>
        /// A segment is a column only when the vertical coordinate alone differs. "Z" makes z
        /// vertical, and any other value makes y vertical. For example, (0,0,0)-(0,0,3) is a column
        /// with "Z" and a beam with "Y".
        /// </summary>
        public static string GetColumnOrBeam( dynamic node_A, dynamic node_B, string vert_axis)
        {
            dynamic x1, y1, z1;
            dynamic x2, y2, z2;
            x1 = node_A[0];
            y1 = node_A[1];
            z1 = node_A[2];
            x2 = node_B[0];
            y2 = node_B[1];
            z2 = node_B[2];
            if (vert_axis == "Z")
            {
                if (IsSame(x1, x2) && IsSame(y1, y2) && !IsSame(z1, z2))
                {
                    return "column";
                }
            }
            else
            {
                if (IsSame(x1, x2) && !IsSame(y1, y2) && IsSame(z1, z2))
                {
                    return "column";
                }
            }
                return "beam";
            
        }
        }
}
