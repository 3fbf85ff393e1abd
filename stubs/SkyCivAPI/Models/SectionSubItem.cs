// Stand-in for SkyCiv's SDK (replacement of the maker's SDK): the "aux" part of an S3D section.
// Given the shape and its dimensions, it writes the S3D polygon: the dimensions as { name: { value } },
// the outline as "points_centroid_shifted" ([x, y, "regular"] about the area centroid) and "centroid_point",
// which is what the import reads back to draw the section.
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace SkyCivAPI.Models
{
    public class SectionSubItem
    {
        // library selection: family_code, family_name, section_name, name
        [JsonProperty("selection")]
        public Dictionary<string, string> selection { get; set; } = new Dictionary<string, string>();
        [JsonIgnore]
        public Dictionary<string, double> Dimensions { get; set; } = new Dictionary<string, double>();
        [JsonIgnore]
        public string Shape { get; set; }

        [JsonProperty("polygons")]
        public JArray Polygons
        {
            get
            {
                var dims = new JObject();
                if (Dimensions != null)
                {
                    foreach (var d in Dimensions)
                        dims[d.Key] = new JObject { ["value"] = d.Value };
                }
                var points = new JArray();
                foreach (var p in CentroidShiftedOutline())
                    points.Add(new JArray(p[0], p[1], "regular"));
                return new JArray(new JObject
                {
                    ["shape"] = Shape,
                    ["dimensions"] = dims,
                    ["points_centroid_shifted"] = points
                });
            }
        }

        [JsonProperty("centroid_point")]
        public JObject CentroidPoint
        {
            get
            {
                var c = Centroid(Outline());
                return new JObject { ["x"] = c[0], ["y"] = c[1] };
            }
        }

        private double? Dim(params string[] keys)
        {
            if (Dimensions == null) return null;
            foreach (string key in keys)
            {
                if (Dimensions.TryGetValue(key, out double v)) return v;
            }
            return null;
        }

        // The section's outline, counter-clockwise; empty for circles (drawn as arcs from D and t) and unknown shapes.
        private List<double[]> Outline()
        {
            var pts = new List<double[]>();
            switch ((Shape ?? "").ToLower())
            {
                case "rectangle":
                case "hollow rectangle": // the outer outline
                    {
                        double? w = Dim("width", "b"), d = Dim("depth", "h", "d");
                        if (w == null || d == null) break;
                        pts.Add(new[] { 0, 0.0 }); pts.Add(new[] { w.Value, 0 });
                        pts.Add(new[] { w.Value, d.Value }); pts.Add(new[] { 0, d.Value });
                        break;
                    }
                case "ibeam":
                    {
                        double? tw = Dim("TFw"), tt = Dim("TFt"), wt = Dim("Wt"), h = Dim("h", "depth");
                        if (tw == null || tt == null || wt == null || h == null) break;
                        double bw = Dim("BFw") ?? tw.Value, bt = Dim("BFt") ?? tt.Value;
                        double T = tw.Value / 2, B = bw / 2, W = wt.Value / 2, H = h.Value, top = H - tt.Value;
                        pts.AddRange(new[] {
                            new[] { -B, 0 }, new[] { B, 0 }, new[] { B, bt }, new[] { W, bt }, new[] { W, top }, new[] { T, top },
                            new[] { T, H }, new[] { -T, H }, new[] { -T, top }, new[] { -W, top }, new[] { -W, bt }, new[] { -B, bt } });
                        break;
                    }
                case "channel":
                case "lipped channel":
                    {
                        double? tw = Dim("TFw"), tt = Dim("TFt"), wt = Dim("Wt"), h = Dim("h", "depth");
                        if (tw == null || tt == null || wt == null || h == null) break;
                        double bw = Dim("BFw") ?? tw.Value, bt = Dim("BFt") ?? tt.Value, H = h.Value, top = H - tt.Value;
                        pts.AddRange(new[] {
                            new[] { 0, 0.0 }, new[] { bw, 0 }, new[] { bw, bt }, new[] { wt.Value, bt }, new[] { wt.Value, top },
                            new[] { tw.Value, top }, new[] { tw.Value, H }, new[] { 0, H } });
                        break;
                    }
                case "angle":
                case "lipped angle":
                    {
                        double? bw = Dim("BFw", "b"), bt = Dim("BFt", "t"), lt = Dim("LFt", "t"), h = Dim("h", "depth");
                        if (bw == null || bt == null || lt == null || h == null) break;
                        pts.AddRange(new[] {
                            new[] { 0, 0.0 }, new[] { bw.Value, 0 }, new[] { bw.Value, bt.Value }, new[] { lt.Value, bt.Value },
                            new[] { lt.Value, h.Value }, new[] { 0, h.Value } });
                        break;
                    }
                case "tbeam":
                    {
                        double? tw = Dim("TFw"), tt = Dim("TFt"), wt = Dim("Wt"), h = Dim("h", "depth");
                        if (tw == null || tt == null || wt == null || h == null) break;
                        double T = tw.Value / 2, W = wt.Value / 2, H = h.Value, top = H - tt.Value;
                        pts.AddRange(new[] {
                            new[] { -W, 0 }, new[] { W, 0 }, new[] { W, top }, new[] { T, top },
                            new[] { T, H }, new[] { -T, H }, new[] { -T, top }, new[] { -W, top } });
                        break;
                    }
            }
            return pts;
        }

        // Area centroid of a polygon (shoelace formula); the origin when there is no outline.
        private static double[] Centroid(List<double[]> pts)
        {
            double a = 0, cx = 0, cy = 0;
            for (int i = 0; i < pts.Count; i++)
            {
                double[] p = pts[i], q = pts[(i + 1) % pts.Count];
                double cross = p[0] * q[1] - q[0] * p[1];
                a += cross;
                cx += (p[0] + q[0]) * cross;
                cy += (p[1] + q[1]) * cross;
            }
            if (Math.Abs(a) < 1e-12) return new[] { 0.0, 0.0 };
            return new[] { cx / (3 * a), cy / (3 * a) };
        }

        private List<double[]> CentroidShiftedOutline()
        {
            var pts = Outline();
            var c = Centroid(pts);
            return pts.Select(p => new[] { p[0] - c[0], p[1] - c[1] }).ToList();
        }
    }
}
