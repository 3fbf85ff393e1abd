// Part of the stand-in for the S3D API server (see Program.cs): reads the S3D model it was sent and
// derives result values from it plainly. This is NOT an analysis; every value is traceable by hand:
//
// Loads (per load group, "load_group" or "LG", default "LG"; combinations add groups times factors):
//   point_loads on a node act at the node; point_loads on a member ("m...") and distributed_loads act
//   on the member, shared between its ends by where they sit (a distributed load acts at the middle of
//   its stretch; its total is (mag_A + mag_B)/2 * L * (position_B - position_A)/100);
//   pressures act on the plate (pressure in the model's pressure unit * plate area, "local" axes turned to global);
//   self_weight: (x, y, z) * material density * section area (plate thickness) * length (area) * g.
//   Moments and other load kinds are not read. The model's own units are kept; stresses and the
//   design ratios are worked in N and mm.
// Nodes: F = the load lumped at the node (its own loads, its members' end shares, 1/n of each
//   plate's load); d = straight distance to the nearest supported node (model length units).
//   displacement = F * d (1 displacement unit per force unit * length unit); rotation =
//   r x (displacement / 1000) / d^2 with r from that support to the node (0 at a support).
// Reactions: each support takes -(sum of all F) / number of supports, and its moment
//   -(1/number of supports) * sum over nodes of (node - support) x F.
// Members: displacements and rotations go linearly from node A to node B (at 0, 25, 50, 75, 100 %).
//   T = the member's own loads + the node loads at its ends divided by the number of members there;
//   axial_force = T . x (constant), shear_force_y = T . y * (0.5 - p), bending_moment_z =
//   T . y * L * p * (1 - p) / 2 (z likewise), torsion 0; local x from A to B, local y in the vertical plane.
// Plates: one mesh element per plate (on its first four nodes; node_D null for a triangle). With
//   its load Q in plate axes (x from its 1st to 2nd node, z its normal), b = sqrt(area): force_x = Q.x / b, force_y = Q.y / b, force_xz = force_yz = Q.z / (4 b),
//   moment_x = moment_y = Q.z / 8, force_xy = moment_xy = 0, the same at each node; stresses
//   n / t +- 6 m / t^2 (MPa) and their principal, max shear and von Mises values; displacements
//   are those of its nodes.
// Design check, per member, with N = |T . x|, V_y = |T . y|, V_z = |T . z| at their largest over all
//   load cases and combinations (fy = material yield_strength, else 250 MPa; A, Iy, Iz from the
//   section; r = sqrt(min(Iy, Iz) / A), else sqrt(A / 12); W = A * r):
//   axial = N / (A fy); moment_z = M_z / (W fy) with M_z = V_y L / 8 (moment_y likewise);
//   shear_y = (V_y / 2) / (0.6 fy A) (shear_z likewise); combined = axial + moment_z + moment_y;
//   slender = (L / r) / 200; displacement = d / (L / 250) with d = 5 V L^3 / (384 E I) (V_y with Iz,
//   V_z with Iy; E = material elasticity_modulus, else 200000 MPa). A ratio over 1 fails the member.
// A model without supports is unstable: solve and design check fail with a message.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using Newtonsoft.Json.Linq;

namespace SkyCivServer
{
    struct V
    {
        public double X, Y, Z;
        public V(double x, double y, double z) { X = x; Y = y; Z = z; }
        public static V operator +(V a, V b) => new V(a.X + b.X, a.Y + b.Y, a.Z + b.Z);
        public static V operator -(V a, V b) => new V(a.X - b.X, a.Y - b.Y, a.Z - b.Z);
        public static V operator *(V a, double k) => new V(a.X * k, a.Y * k, a.Z * k);
        public double Dot(V b) => X * b.X + Y * b.Y + Z * b.Z;
        public V Cross(V b) => new V(Y * b.Z - Z * b.Y, Z * b.X - X * b.Z, X * b.Y - Y * b.X);
        public double Len => Math.Sqrt(Dot(this));
        public V Unit => Len > 1e-12 ? this * (1 / Len) : new V();
        public override string ToString() => string.Format(CultureInfo.InvariantCulture, "({0:0.####}, {1:0.####}, {2:0.####})", X, Y, Z);
    }

    class Loads
    {
        public Dictionary<string, V> Node = new Dictionary<string, V>(), Member = new Dictionary<string, V>(),
            MemberToB = new Dictionary<string, V>(), Plate = new Dictionary<string, V>();

        public static void Add(Dictionary<string, V> d, string id, V v) => d[id] = (d.TryGetValue(id, out V old) ? old : new V()) + v;

        public void AddScaled(Loads o, double k)
        {
            foreach (var kv in o.Node) Add(Node, kv.Key, kv.Value * k);
            foreach (var kv in o.Member) Add(Member, kv.Key, kv.Value * k);
            foreach (var kv in o.MemberToB) Add(MemberToB, kv.Key, kv.Value * k);
            foreach (var kv in o.Plate) Add(Plate, kv.Key, kv.Value * k);
        }
    }

    class PlainModel
    {
        public class MemberInfo { public string Id, A, B, Section; public double L; public V X, Y, Z; }
        public class PlateInfo { public string Id, MeshId; public List<string> NodeIds; public double Thickness, Area; public string Material; public V Ex, Ey, Ez; }
        class Case { public string Name, Type; public Loads Loads; }
        class Calc { public Dictionary<string, V> F = new Dictionary<string, V>(), U = new Dictionary<string, V>(), Rot = new Dictionary<string, V>(), T = new Dictionary<string, V>(); public Dictionary<string, double> D = new Dictionary<string, double>(); public Dictionary<string, string> Nearest = new Dictionary<string, string>(); }

        static readonly CultureInfo Inv = CultureInfo.InvariantCulture;
        static readonly string[] Stations = { "0.0", "25.0", "50.0", "75.0", "100.0" };
        const double G = 9.80665;

        readonly JObject model;
        public Dictionary<string, V> Nodes = new Dictionary<string, V>();
        public List<MemberInfo> Members = new List<MemberInfo>();
        public List<PlateInfo> Plates = new List<PlateInfo>();
        public List<string> Supports = new List<string>();
        readonly double lengthMm, sectionMm, forceN, strengthMPa, densityKgM3, pressureMPa;
        readonly List<Case> cases = new List<Case>();

        public PlainModel(JObject model)
        {
            this.model = model;
            JToken units = model["settings"]?["units"];
            bool imperial = units != null && units.Type == JTokenType.String && ((string)units).ToLowerInvariant() == "imperial";
            string Unit(string key, string metric, string imp) => (units is JObject u ? (string)u[key] : null) ?? (imperial ? imp : metric);
            lengthMm = Factor("length", Unit("length", "m", "ft"), new Dictionary<string, double> { ["m"] = 1000, ["mm"] = 1, ["cm"] = 10, ["ft"] = 304.8, ["in"] = 25.4 });
            sectionMm = Factor("section_length", Unit("section_length", "mm", "in"), new Dictionary<string, double> { ["m"] = 1000, ["mm"] = 1, ["cm"] = 10, ["ft"] = 304.8, ["in"] = 25.4 });
            forceN = Factor("force", Unit("force", "kN", "kip"), new Dictionary<string, double> { ["n"] = 1, ["kn"] = 1000, ["kip"] = 4448.222, ["lb"] = 4.448222, ["lbf"] = 4.448222 });
            strengthMPa = Factor("material_strength", Unit("material_strength", "MPa", "ksi"), new Dictionary<string, double> { ["mpa"] = 1, ["kpa"] = 0.001, ["gpa"] = 1000, ["ksi"] = 6.894757, ["psi"] = 0.006894757 });
            pressureMPa = Factor("pressure", Unit("pressure", "kPa", "ksf"), new Dictionary<string, double> { ["mpa"] = 1, ["kpa"] = 0.001, ["pa"] = 1e-6, ["ksf"] = 0.04788026, ["psf"] = 4.788026e-5, ["ksi"] = 6.894757, ["psi"] = 0.006894757 });
            densityKgM3 = Factor("density", Unit("density", "kg/m3", "lb/ft3"), new Dictionary<string, double> { ["kg/m3"] = 1, ["lb/ft3"] = 16.01846, ["kn/m3"] = 1000 / G });
            string vertical = ((string)model["settings"]?["vertical_axis"] ?? "Y").ToUpperInvariant();
            V up = vertical == "Z" ? new V(0, 0, 1) : vertical == "X" ? new V(1, 0, 0) : new V(0, 1, 0);

            foreach (var p in Props("nodes"))
                Nodes[p.Name] = new V(Num(p.Value["x"]), Num(p.Value["y"]), Num(p.Value["z"]));
            foreach (var p in Props("members"))
            {
                var m = new MemberInfo { Id = p.Name, A = NodeKey(p.Value["node_A"], "member " + p.Name), B = NodeKey(p.Value["node_B"], "member " + p.Name), Section = Key(p.Value["section_id"]) };
                V ab = Nodes[m.B] - Nodes[m.A];
                m.L = ab.Len;
                m.X = ab.Unit;
                V z = m.X.Cross(up);
                if (z.Len < 1e-9) z = m.X.Cross(new V(1, 0, 0));
                if (z.Len < 1e-9) z = m.X.Cross(new V(0, 1, 0));
                m.Z = z.Unit;
                m.Y = m.Z.Cross(m.X);
                Members.Add(m);
            }
            foreach (var p in Props("plates"))
            {
                JToken nodes = p.Value["nodes"];
                var ids = (nodes is JArray a ? a.Select(Key) : ((string)nodes ?? "").Split(',').Select(s => s.Trim()))
                    .Select(s => NodeKey(s, "plate " + p.Name)).ToList();
                if (ids.Count < 3) throw new FormatException("plate " + p.Name + " has fewer than 3 nodes");
                var pl = new PlateInfo { Id = p.Name, NodeIds = ids, Thickness = Num(p.Value["thickness"]), Material = Key(p.Value["material_id"]) };
                V n = new V();
                for (int i = 0; i < ids.Count; i++) n = n + Nodes[ids[i]].Cross(Nodes[ids[(i + 1) % ids.Count]]);
                pl.Area = n.Len / 2;
                pl.Ez = n.Unit;
                pl.Ex = (Nodes[ids[1]] - Nodes[ids[0]]).Unit;
                pl.Ey = pl.Ez.Cross(pl.Ex);
                pl.MeshId = (Plates.Count + 1).ToString(Inv);
                Plates.Add(pl);
            }
            foreach (var p in Props("supports"))
            {
                string node = Key(p.Value["node"]);
                if (node != null && Nodes.ContainsKey(node) && !Supports.Contains(node)) Supports.Add(node);
            }
            if (model["plates"] == null) model["plates"] = new JObject();
            if (model["meshed_plates"] == null) model["meshed_plates"] = new JObject();
            ReadLoads();
        }

        static double Factor(string what, string unit, Dictionary<string, double> table)
        {
            if (table.TryGetValue(unit.ToLowerInvariant(), out double f)) return f;
            throw new FormatException("unknown " + what + " unit '" + unit + "'");
        }

        IEnumerable<JProperty> Props(string key) => (model[key] as JObject)?.Properties() ?? Enumerable.Empty<JProperty>();
        IEnumerable<JProperty> Props(JToken t) => (t as JObject)?.Properties() ?? Enumerable.Empty<JProperty>();

        static double Num(JToken t, double fallback = 0)
        {
            if (t == null || t.Type == JTokenType.Null || (t.Type == JTokenType.String && (string)t == "")) return fallback;
            return t.Type == JTokenType.String ? double.Parse((string)t, Inv) : (double)t;
        }

        static string Key(JToken t)
        {
            if (t == null || t.Type == JTokenType.Null) return null;
            return t.Type == JTokenType.Float || t.Type == JTokenType.Integer ? ((double)t).ToString(Inv) : ((string)t).Trim();
        }

        string NodeKey(JToken t, string owner)
        {
            string k = Key(t);
            if (k == null || !Nodes.ContainsKey(k)) throw new FormatException(owner + " names node '" + k + "' that is not in the model");
            return k;
        }

        MemberInfo MemberById(string id) => Members.FirstOrDefault(m => m.Id == id);
        PlateInfo PlateById(string id) => Plates.FirstOrDefault(p => p.Id == id);
        JToken Section(MemberInfo m) => m.Section == null ? null : model["sections"]?[m.Section];
        JToken Material(string id) => id == null ? null : model["materials"]?[id];

        void ReadLoads()
        {
            var groups = new Dictionary<string, Loads>();
            var order = new List<string>();
            Loads Group(JToken load)
            {
                string g = (string)(load["load_group"] ?? load["LG"]);
                if (string.IsNullOrEmpty(g)) g = "LG";
                if (!groups.ContainsKey(g)) { groups[g] = new Loads(); order.Add(g); }
                return groups[g];
            }
            V Mag(JToken l, string suffix = "") => new V(Num(l["x_mag" + suffix]), Num(l["y_mag" + suffix]), Num(l["z_mag" + suffix]));
            void OnMember(Loads to, string memberId, V total, double atB)
            {
                if (MemberById(memberId) == null) return;
                Loads.Add(to.Member, memberId, total);
                Loads.Add(to.MemberToB, memberId, total * atB);
            }

            foreach (var p in Props("point_loads"))
            {
                Loads to = Group(p.Value);
                string type = ((string)p.Value["type"] ?? "n").ToLowerInvariant();
                if (type.StartsWith("m"))
                    OnMember(to, Key(p.Value["member"]), Mag(p.Value), Num(p.Value["position"] ?? p.Value["pos"], 50) / 100);
                else if (Key(p.Value["node"]) is string n && Nodes.ContainsKey(n))
                    Loads.Add(to.Node, n, Mag(p.Value));
            }
            foreach (var p in Props("distributed_loads"))
            {
                Loads to = Group(p.Value);
                MemberInfo m = MemberById(Key(p.Value["member"]));
                if (m == null) continue;
                double a = Num(p.Value["position_A"], 0) / 100, b = Num(p.Value["position_B"], 100) / 100;
                OnMember(to, m.Id, (Mag(p.Value, "_A") + Mag(p.Value, "_B")) * (0.5 * m.L * (b - a)), (a + b) / 2);
            }
            foreach (var p in Props("pressures"))
            {
                Loads to = Group(p.Value);
                PlateInfo pl = PlateById(Key(p.Value["plate_id"] ?? p.Value["plate"]));
                if (pl == null) continue;
                V q = Mag(p.Value);
                if (((string)p.Value["axes"] ?? "global").ToLowerInvariant() == "local") q = pl.Ex * q.X + pl.Ey * q.Y + pl.Ez * q.Z;
                Loads.Add(to.Plate, pl.Id, q * (pl.Area * pressureMPa * lengthMm * lengthMm / forceN));
            }
            foreach (var p in Props("self_weight"))
            {
                Loads to = Group(p.Value);
                V dir = new V(Num(p.Value["x"]), Num(p.Value["y"]), Num(p.Value["z"]));
                foreach (MemberInfo m in Members)
                {
                    JToken s = Section(m);
                    double rho = Num(Material(Key(s?["material_id"]))?["density"]) * densityKgM3;
                    double weightN = rho * Area(s) * Math.Pow(sectionMm / 1000, 2) * m.L * lengthMm / 1000 * G;
                    OnMember(to, m.Id, dir * (weightN / forceN), 0.5);
                }
                foreach (PlateInfo pl in Plates)
                {
                    double rho = Num(Material(pl.Material)?["density"]) * densityKgM3;
                    double weightN = rho * pl.Thickness * sectionMm / 1000 * pl.Area * Math.Pow(lengthMm / 1000, 2) * G;
                    Loads.Add(to.Plate, pl.Id, dir * (weightN / forceN));
                }
            }

            foreach (string g in order) cases.Add(new Case { Name = g, Type = "load_case", Loads = groups[g] });
            foreach (var p in Props("load_combinations"))
            {
                var combined = new Loads();
                foreach (JProperty f in Props(p.Value))
                    if ((f.Value.Type == JTokenType.Float || f.Value.Type == JTokenType.Integer) && groups.TryGetValue(f.Name, out Loads g))
                        combined.AddScaled(g, (double)f.Value);
                cases.Add(new Case { Name = (string)p.Value["name"] ?? "LC" + p.Name, Type = "load_combination", Loads = combined });
            }
            if (cases.Count == 0) cases.Add(new Case { Name = "LG", Type = "load_case", Loads = new Loads() });
        }

        static double Area(JToken section) => Num(section?["area"] ?? section?["A"] ?? section?["Area"]);

        /// <summary>
        /// Only a model with no supports at all counts as unstable here. A finite element solve
        /// such as S3D's also reports supported models that still form a mechanism.
        /// </summary>
        public string Unstable()
        {
            if (Supports.Count == 0)
                return "The model is unstable: it has no supports, so nothing holds it. Add a support to at least one node.";
            return null;
        }

        /// <summary>
        /// Each plate becomes a single mesh element on its first four nodes. S3D's meshing
        /// subdivides a plate into a grid of smaller elements.
        /// </summary>
        public void Mesh()
        {
            var meshed = new JObject();
            foreach (PlateInfo pl in Plates)
                meshed[pl.MeshId] = new JObject
                {
                    ["node_A"] = Int(pl.NodeIds[0]), ["node_B"] = Int(pl.NodeIds[1]), ["node_C"] = Int(pl.NodeIds[2]),
                    ["node_D"] = pl.NodeIds.Count > 3 ? Int(pl.NodeIds[3]) : JValue.CreateNull(),
                    ["parent_plate"] = Int(pl.Id)
                };
            model["meshed_plates"] = meshed;
        }

        static JToken Int(string id) => int.TryParse(id, NumberStyles.Integer, Inv, out int i) ? (JToken)i : id;

        Calc Compute(Loads loads)
        {
            var c = new Calc();
            foreach (string n in Nodes.Keys) c.F[n] = loads.Node.TryGetValue(n, out V v) ? v : new V();
            foreach (MemberInfo m in Members)
                if (loads.Member.TryGetValue(m.Id, out V total))
                {
                    V toB = loads.MemberToB.TryGetValue(m.Id, out V b) ? b : new V();
                    c.F[m.A] = c.F[m.A] + (total - toB);
                    c.F[m.B] = c.F[m.B] + toB;
                }
            foreach (PlateInfo pl in Plates)
                if (loads.Plate.TryGetValue(pl.Id, out V q))
                    foreach (string n in pl.NodeIds) c.F[n] = c.F[n] + q * (1.0 / pl.NodeIds.Count);
            foreach (var kv in Nodes)
            {
                string near = Supports.OrderBy(s => (Nodes[s] - kv.Value).Len).First();
                V r = kv.Value - Nodes[near];
                double d = r.Len;
                c.Nearest[kv.Key] = near;
                c.D[kv.Key] = d;
                c.U[kv.Key] = c.F[kv.Key] * d;
                c.Rot[kv.Key] = d > 1e-12 ? r.Cross(c.U[kv.Key] * 0.001) * (1 / (d * d)) : new V();
            }
            foreach (MemberInfo m in Members)
            {
                V t = loads.Member.TryGetValue(m.Id, out V own) ? own : new V();
                foreach (string end in new[] { m.A, m.B })
                    if (loads.Node.TryGetValue(end, out V atEnd))
                        t = t + atEnd * (1.0 / Members.Count(o => o.A == end || o.B == end));
                c.T[m.Id] = t;
            }
            return c;
        }

        static double R(double v) => Math.Round(v, 6);
        static JObject Stations5(Func<double, double> at)
        {
            var o = new JObject();
            foreach (string s in Stations) o[s] = R(at(double.Parse(s, Inv) / 100));
            return o;
        }

        /// <summary>
        /// Every value here comes from lumped loads and distances to the nearest support, with
        /// reactions split equally among supports. S3D's solve instead runs a finite element
        /// analysis, where results depend on member stiffness and geometry.
        /// </summary>
        public JObject Solve(out string report)
        {
            var data = new JObject();
            var sb = new StringBuilder("S3D API stand-in: analysis report. NO analysis was run; values are derived plainly (see the stand-in's PlainModel.cs).\n");
            sb.Append("displacement = F * d, F = load lumped at the node, d = distance to the nearest support.\n");
            for (int i = 0; i < cases.Count; i++)
            {
                Case cs = cases[i];
                Calc c = Compute(cs.Loads);
                sb.Append("\n").Append(cs.Type).Append(" ").Append(cs.Name).Append("\n");
                foreach (string n in Nodes.Keys)
                    sb.Append("  node ").Append(n).Append(": F = ").Append(c.F[n]).Append(", d = ").Append(R(c.D[n]).ToString(Inv))
                      .Append(" (support node ").Append(c.Nearest[n]).Append("), displacement = ").Append(c.U[n]).Append("\n");

                var result = new JObject { ["name"] = cs.Name, ["type"] = cs.Type };
                V total = c.F.Values.Aggregate(new V(), (a, b) => a + b);
                var reactions = new[] { "Fx", "Fy", "Fz", "Mx", "My", "Mz" }.ToDictionary(k => k, k => new JObject());
                foreach (string s in Supports)
                {
                    V f = total * (-1.0 / Supports.Count);
                    V mo = Nodes.Keys.Aggregate(new V(), (a, n) => a + (Nodes[n] - Nodes[s]).Cross(c.F[n])) * (-1.0 / Supports.Count);
                    reactions["Fx"][s] = R(f.X); reactions["Fy"][s] = R(f.Y); reactions["Fz"][s] = R(f.Z);
                    reactions["Mx"][s] = R(mo.X); reactions["My"][s] = R(mo.Y); reactions["Mz"][s] = R(mo.Z);
                    sb.Append("  reaction at support node ").Append(s).Append(": F = ").Append(f).Append(", M = ").Append(mo).Append("\n");
                }
                result["reactions"] = new JObject(reactions.Select(kv => new JProperty(kv.Key, kv.Value)));

                var md = new JObject();
                foreach (var (key, pick, rot) in new (string, Func<V, double>, bool)[] {
                    ("displacement_x", v => v.X, false), ("displacement_y", v => v.Y, false), ("displacement_z", v => v.Z, false),
                    ("rotation_x", v => v.X, true), ("rotation_y", v => v.Y, true), ("rotation_z", v => v.Z, true) })
                {
                    var byMember = new JObject();
                    foreach (MemberInfo m in Members)
                    {
                        var src = rot ? c.Rot : c.U;
                        double a = pick(src[m.A]), b = pick(src[m.B]);
                        byMember[m.Id] = Stations5(p => a + (b - a) * p);
                    }
                    md[key] = byMember;
                }
                result["member_displacements"] = md;

                var mf = new JObject();
                // Torsion is 0 at every station whatever the loads, and the model's moments never
                // reach these forces. S3D reports torsion from its analysis.
                foreach (var (key, at) in new (string, Func<MemberInfo, V, double, double>)[] {
                    ("axial_force", (m, t, p) => t.Dot(m.X)),
                    ("shear_force_y", (m, t, p) => t.Dot(m.Y) * (0.5 - p)), ("shear_force_z", (m, t, p) => t.Dot(m.Z) * (0.5 - p)),
                    ("torsion", (m, t, p) => 0),
                    ("bending_moment_y", (m, t, p) => t.Dot(m.Z) * m.L * p * (1 - p) / 2), ("bending_moment_z", (m, t, p) => t.Dot(m.Y) * m.L * p * (1 - p) / 2) })
                {
                    var byMember = new JObject();
                    foreach (MemberInfo m in Members) byMember[m.Id] = Stations5(p => at(m, c.T[m.Id], p));
                    mf[key] = byMember;
                }
                result["member_forces"] = mf;
                foreach (MemberInfo m in Members)
                    sb.Append("  member ").Append(m.Id).Append(" (nodes ").Append(m.A).Append("-").Append(m.B).Append(", L = ").Append(R(m.L).ToString(Inv))
                      .Append("): load carried T = ").Append(c.T[m.Id]).Append(", axial = ").Append(R(c.T[m.Id].Dot(m.X)).ToString(Inv)).Append("\n");

                PlateResults(cs, c, result, sb);
                data[i.ToString(Inv)] = result;
            }
            report = sb.ToString();
            return data;
        }

        static readonly string[] ForceKeys = { "force_x", "force_y", "force_xy", "force_xz", "force_yz", "moment_x", "moment_y", "moment_xy" };
        static readonly string[] StressKeys = { "stress_xx_top", "stress_xx_btm", "stress_yy_top", "stress_yy_btm", "stress_xy_top", "stress_xy_btm",
            "stress_max_shear_top", "stress_max_shear_btm", "stress_von_mises_top", "stress_von_mises_btm",
            "stress_major_principal_top", "stress_major_principal_btm", "stress_minor_principal_top", "stress_minor_principal_btm" };

        // per-node values of a mesh element: node_A..node_D, null for a triangle's missing node_D
        static JArray Four(IEnumerable<double> values) => new JArray(values.Select(v => (JToken)v).Concat(Enumerable.Repeat(JValue.CreateNull(), 4)).Take(4));

        void PlateResults(Case cs, Calc c, JObject result, StringBuilder sb)
        {
            JObject Group(IEnumerable<string> keys) => new JObject(keys.Select(k => new JProperty(k, new JObject())));
            JObject disp = Group(new[] { "displacement_x", "displacement_y", "displacement_z", "displacement_sum" });
            JObject forces = Group(ForceKeys), stresses = Group(StressKeys);
            JObject mins = Group(ForceKeys.Concat(StressKeys)), maxs = Group(ForceKeys.Concat(StressKeys));
            foreach (PlateInfo pl in Plates)
            {
                V[] u = pl.NodeIds.Select(n => c.U[n]).ToArray();
                disp["displacement_x"][pl.MeshId] = Four(u.Select(v => R(v.X)));
                disp["displacement_y"][pl.MeshId] = Four(u.Select(v => R(v.Y)));
                disp["displacement_z"][pl.MeshId] = Four(u.Select(v => R(v.Z)));
                disp["displacement_sum"][pl.MeshId] = Four(u.Select(v => R(v.Len)));

                V q = cs.Loads.Plate.TryGetValue(pl.Id, out V load) ? load : new V();
                double b = Math.Sqrt(pl.Area), qx = q.Dot(pl.Ex), qy = q.Dot(pl.Ey), qz = q.Dot(pl.Ez);
                var f = new Dictionary<string, double>
                {
                    ["force_x"] = b > 0 ? qx / b : 0, ["force_y"] = b > 0 ? qy / b : 0, ["force_xy"] = 0,
                    ["force_xz"] = b > 0 ? qz / (4 * b) : 0, ["force_yz"] = b > 0 ? qz / (4 * b) : 0,
                    ["moment_x"] = qz / 8, ["moment_y"] = qz / 8, ["moment_xy"] = 0
                };
                double t = pl.Thickness * sectionMm, toNmm = forceN / lengthMm;
                double Sig(string n, string m, int side) => t > 0 ? f[n] * toNmm / t + side * 6 * f[m] * forceN / (t * t) : 0;
                var st = new Dictionary<string, double>();
                foreach (var (suffix, side) in new[] { ("top", 1), ("btm", -1) })
                {
                    double sx = Sig("force_x", "moment_x", side), sy = Sig("force_y", "moment_y", side), txy = Sig("force_xy", "moment_xy", side);
                    double mid = (sx + sy) / 2, rad = Math.Sqrt(Math.Pow((sx - sy) / 2, 2) + txy * txy);
                    st["stress_xx_" + suffix] = sx; st["stress_yy_" + suffix] = sy; st["stress_xy_" + suffix] = txy;
                    st["stress_max_shear_" + suffix] = rad;
                    st["stress_von_mises_" + suffix] = Math.Sqrt(sx * sx - sx * sy + sy * sy + 3 * txy * txy);
                    st["stress_major_principal_" + suffix] = mid + rad; st["stress_minor_principal_" + suffix] = mid - rad;
                }
                foreach (var kv in f.Concat(st))
                {
                    ((JObject)(forces[kv.Key] ?? stresses[kv.Key]))[pl.MeshId] = Four(pl.NodeIds.Select(_ => R(kv.Value)));
                    mins[kv.Key][pl.MeshId] = R(kv.Value);
                    maxs[kv.Key][pl.MeshId] = R(kv.Value);
                }
                sb.Append("  plate ").Append(pl.Id).Append(" (mesh element ").Append(pl.MeshId).Append(", area ").Append(R(pl.Area).ToString(Inv))
                  .Append("): load Q = ").Append(q).Append(", in plate axes (").Append(R(qx).ToString(Inv)).Append(", ").Append(R(qy).ToString(Inv))
                  .Append(", ").Append(R(qz).ToString(Inv)).Append("), von Mises top = ").Append(R(st["stress_von_mises_top"]).ToString(Inv)).Append(" MPa\n");
            }
            result["plate_displacements"] = disp;
            result["plate_forces"] = forces;
            result["plate_stresses"] = stresses;
            result["plate_minimums"] = mins;
            result["plate_maximums"] = maxs;
        }

        /// <summary>
        /// The code argument only labels the returned summary, the message and the reports, and the
        /// same fixed ratio formulas apply whatever it says. S3D's member design check applies the
        /// chosen design code's own checks.
        /// </summary>
        public JObject Design(string code, string linkBase, Dictionary<string, string> reports, out string msg)
        {
            if (Members.Count == 0) { msg = "The model has no members to check."; return null; }
            var calcs = cases.Select(cs => Compute(cs.Loads)).ToList();
            string[] names = { "axial", "moment_z", "moment_y", "shear_z", "shear_y", "combined", "slender", "displacement" };
            var summary = new JObject(names.Select(n => new JProperty(n, new JObject())));
            var failed = new JArray();
            var passed = new JArray();
            var maxRatio = new JObject();
            var links = new JObject();
            foreach (MemberInfo m in Members)
            {
                JToken s = Section(m);
                double A = Area(s) * sectionMm * sectionMm;
                if (A <= 0) { msg = "Member " + m.Id + ": its section " + (m.Section ?? "(none)") + " has no area, so it cannot be checked."; return null; }
                double iy = Num(s["Iy"]), iz = Num(s["Iz"]), s4 = Math.Pow(sectionMm, 4);
                double r = iy > 0 && iz > 0 ? Math.Sqrt(Math.Min(iy, iz) * s4 / A) : Math.Sqrt(A / 12);
                double W = A * r, Lmm = m.L * lengthMm;
                JToken mat = Material(Key(s["material_id"]));
                double fy = Num(mat?["yield_strength"]) * strengthMPa, E = Num(mat?["elasticity_modulus"]) * strengthMPa;
                if (fy <= 0) fy = 250;
                if (E <= 0) E = 200000;
                double Iz = iz > 0 ? iz * s4 : A * A / 12, Iy = iy > 0 ? iy * s4 : A * A / 12;
                double N = calcs.Max(c => Math.Abs(c.T[m.Id].Dot(m.X))) * forceN;
                double Vy = calcs.Max(c => Math.Abs(c.T[m.Id].Dot(m.Y))) * forceN;
                double Vz = calcs.Max(c => Math.Abs(c.T[m.Id].Dot(m.Z))) * forceN;
                double u = Math.Max(5 * Vy * Math.Pow(Lmm, 3) / (384 * E * Iz), 5 * Vz * Math.Pow(Lmm, 3) / (384 * E * Iy));
                var ratio = new Dictionary<string, double>
                {
                    ["axial"] = N / (A * fy),
                    ["moment_z"] = Vy * Lmm / 8 / (W * fy),
                    ["moment_y"] = Vz * Lmm / 8 / (W * fy),
                    ["shear_z"] = Vz / 2 / (0.6 * fy * A),
                    ["shear_y"] = Vy / 2 / (0.6 * fy * A),
                    ["slender"] = Lmm / r / 200,
                    ["displacement"] = Lmm > 0 ? u / (Lmm / 250) : 0
                };
                ratio["combined"] = ratio["axial"] + ratio["moment_z"] + ratio["moment_y"];
                foreach (string n in names) summary[n][m.Id] = Math.Round(ratio[n], 3);
                double max = names.Max(n => Math.Round(ratio[n], 3));
                (max > 1 ? failed : passed).Add(m.Id);
                maxRatio[m.Id] = max;
                links[m.Id] = new JObject { ["pdf_download_link"] = linkBase + Uri.EscapeDataString(m.Id) };
                reports["design/" + m.Id] = string.Format(Inv,
                    "S3D API stand-in: member design check of member {0} ({1}). NO design code was applied; ratios are derived plainly.\n" +
                    "L = {2:0.###} mm, A = {3:0.###} mm2, r = {4:0.###} mm, W = A*r = {5:0.###} mm3, fy = {6:0.###} MPa, E = {20:0.###} MPa, Iy = {21:0.###} mm4, Iz = {22:0.###} mm4\n" +
                    "over all load cases: N = {7:0.###} N, V_y = {8:0.###} N, V_z = {9:0.###} N, d = 5 V L^3/(384 E I) = {10:0.###} mm\n" +
                    "axial = N/(A fy) = {11:0.###}\nmoment_z = (V_y L/8)/(W fy) = {12:0.###}\nmoment_y = (V_z L/8)/(W fy) = {13:0.###}\n" +
                    "shear_y = (V_y/2)/(0.6 fy A) = {14:0.###}\nshear_z = (V_z/2)/(0.6 fy A) = {15:0.###}\ncombined = axial + moment_z + moment_y = {16:0.###}\n" +
                    "slender = (L/r)/200 = {17:0.###}\ndisplacement = d/(L/250) = {18:0.###}\nstatus: {19}\n",
                    m.Id, code, Lmm, A, r, W, fy, N, Vy, Vz, u, ratio["axial"], ratio["moment_z"], ratio["moment_y"], ratio["shear_y"], ratio["shear_z"],
                    ratio["combined"], ratio["slender"], ratio["displacement"], max > 1 ? "Fail" : "Pass", E, Iy, Iz);
            }
            msg = "Member design check (stand-in, " + (code == "" ? "no code given" : code) + "): " + Members.Count + " member(s), "
                + passed.Count + " pass, " + failed.Count + " fail.";
            return new JObject
            {
                ["design_code"] = code,
                ["summary"] = summary,
                ["failed_members"] = failed,
                ["passed_members"] = passed,
                ["max_ratios"] = maxRatio,
                ["reports"] = links
            };
        }
    }
}
