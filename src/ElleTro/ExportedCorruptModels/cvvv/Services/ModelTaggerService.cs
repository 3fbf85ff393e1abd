/*
 * Reads a structural model from JSON and mirrors parts of it in the active Revit view as plate
 * shapes and text notes, driven by the names in VisibilitySettings.VisibilityList. The JSON
 * overload of TagPoints gathers node, member and plate coordinates through NodeUtil and
 * PlateDisplayUtil, redraws plates as tessellated DirectShapes, then adds or removes node and
 * member labels. Ids of drawn plate shapes are kept in the static
 * VisibilitySettings.MeshElementIdList so that UnMeshPlates can delete them on a later call.
 * TagMembers writes rounded member values at member positions using two named note types, and the
 * UnTag methods remove notes by exact position and/or type-name prefix. Each method that changes
 * the document starts its own transactions, so they are called with no transaction open.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using System.Linq;
using NorteTec.Util;
using System.Drawing;
using System.Windows.Forms;
using ElleTro.Models;
using System;

namespace NorteTec.Services
{
    public class ModelTaggerService
    {
        public ElementId meshElementId { get; set; }
        public ElementId unmeshElementId { get; set; }
        /// <summary>
        /// Runs in a fixed order: collect the coordinate maps, update plate shapes, fold parent
        /// plate nodes into the node map, tag or untag nodes, tag or untag members, then refresh
        /// the view. The returned string comes from the member step, which overwrites the node
        /// step's result.
        /// </summary>
        public string TagPoints(Document doc, UIDocument uiDoc, JObject inputJsonModelObj)
        {
            List<string> visibilityList = VisibilitySettings.VisibilityList;

            // Get all modified nodes
            Dictionary<string, XYZ> modifiedNodeDict = NodeUtil.GetModifiedNodes(inputJsonModelObj);

            // Get all Member centre position
            Dictionary<string, XYZ> memberNode = NodeUtil.GetMemberCenterCoordMapping(inputJsonModelObj);

            // Get all parent plate nodes
            Dictionary<string, XYZ> parentPlateNodes = PlateDisplayUtil.GetParentPlateNodes(inputJsonModelObj, modifiedNodeDict);

            // Get all meshed plates
            Dictionary<string, List<XYZ>> meshedPlateNodes = PlateDisplayUtil.GetMeshedPlates(inputJsonModelObj, modifiedNodeDict, null);

            // Meshed plates are drawn only when some exist and 'Meshed Plates' is visible.
            // Otherwise, if parent plates exist, the earlier shapes are replaced by the parent
            // plates; with neither, plates are left as they are.
            if (meshedPlateNodes.Count > 0 && visibilityList.Contains("Meshed Plates"))
            {
                MeshPlates(doc, meshedPlateNodes, new ElementId(BuiltInCategory.OST_Materials));
            }
            else if (parentPlateNodes.Count > 0)
            {
                // Maps each property of the 'plates' object to the coordinates of its
                // comma-separated 'nodes' string, so 'N1,N2,N3' becomes the three points stored
                // under N1, N2 and N3. Ids are not trimmed, and each must be a key of
                // modifiedNodeDict or the lookup throws.
                Dictionary<string, List<XYZ>> parentPlates = inputJsonModelObj["plates"].Children<JProperty>()
                    .ToDictionary(plate => plate.Name, plate => plate.Value["nodes"].ToString().Split(',').Select(node => modifiedNodeDict[node]).ToList());
                UnMeshPlates(doc, meshedPlateNodes, parentPlates, new ElementId(BuiltInCategory.OST_Materials));
            }

            List<string> meshedPlateNodeId = PlateDisplayUtil.GetMeshedPlateNodes(inputJsonModelObj, modifiedNodeDict);

            // Parent plate nodes are added to the node map so they are labelled or unlabelled
            // along with the other nodes; a key already present keeps its modified-node value.
            foreach (KeyValuePair<string, XYZ> parentNode in parentPlateNodes)
            {
                if (!modifiedNodeDict.ContainsKey(parentNode.Key))
                {
                    modifiedNodeDict.Add(parentNode.Key, parentNode.Value);
                }
            }

            // Blue (0,0,255) packs to 255 << 16 = 16711680 for the note type's LINE_COLOR.
            System.Drawing.Color textColor = System.Drawing.Color.FromArgb(0, 0, 255);
            int color = GetRevitTextColorFromSystemColor(textColor);
            String textNoteElementId = null;

            // With 'Nodes' visible each entry gets a note; otherwise notes sitting exactly on
            // those positions are deleted.
            if (visibilityList.Contains("Nodes"))
            {
                textNoteElementId = TagPoints(doc, uiDoc, modifiedNodeDict, color);
            }
            else
            {
                // Un tagging the Nodes coordinate
                textNoteElementId = UnTagPoints(doc, uiDoc, modifiedNodeDict, color);
            }

            System.Drawing.Color textColorMember = System.Drawing.Color.FromArgb(0, 0, 255);
            int colorMember = GetRevitTextColorFromSystemColor(textColorMember);

            if (visibilityList.Contains("Members"))
            {
                textNoteElementId = TagPoints(doc, uiDoc, memberNode, colorMember);
            }
            else
            {
                // Un tagging the Members center
                textNoteElementId = UnTagPoints(doc, uiDoc, memberNode, colorMember);
            }

            // Redraws the active view so the created and deleted notes and shapes show at once.
            uiDoc.RefreshActiveView();
            return textNoteElementId;
        }

        /// <summary>
        /// Packs red into the low byte, green into the next and blue into the third: (1,2,3) gives
        /// 1 + 512 + 196608 = 197121. Components are expected in 0–255; larger ones spill into the
        /// next byte.
        /// </summary>
        public static int ToColorParameterValue(int red, int green, int blue)
        {
            return red + (green << 8) + (blue << 16);
        }

        public static int GetRevitTextColorFromSystemColor(System.Drawing.Color color)
        {
            return ToColorParameterValue(color.R, color.G, color.B);
        }

        /// <summary>
        /// Adds every plate with at least three points as one face of a single connected face set
        /// and builds it before the transaction, since the builder does not touch the document. It
        /// then creates one DirectShape from the result and records its id for later deletion by
        /// UnMeshPlates.
        /// </summary>
        private void MeshPlates(Document doc, Dictionary<string, List<XYZ>> meshedPlateDict, ElementId materialId)
        {
            // Create Tessellated shape
            TessellatedShapeBuilder tsb = new TessellatedShapeBuilder();
            tsb.OpenConnectedFaceSet(true);

            foreach (var keyValue in meshedPlateDict)
            {
                // A face needs three or more vertices, so plates with fewer points are skipped.
                if (keyValue.Value.Count >= 3)
                {
                    TessellatedFace te = new TessellatedFace(keyValue.Value, materialId); // XYZ - Node Coordinates
                    tsb.AddFace(te);
                }
            }
            tsb.CloseConnectedFaceSet();
            tsb.Build();
            TessellatedShapeBuilderResult result = tsb.GetBuildResult();
            using (Transaction tran = new Transaction(doc, "Create tessellated direct shape"))
            {
                tran.Start();

                DirectShape ds = DirectShape.CreateElement(doc, new ElementId(BuiltInCategory.OST_GenericModel));
                ds.ApplicationId = "Application id";
                ds.ApplicationDataId = "Geometry object id";

                // The cyan line colour is applied as an override of this element in the active
                // view only.
                Autodesk.Revit.DB.Color newColor = new Autodesk.Revit.DB.Color(0, 255, 255);
                OverrideGraphicSettings ogs = new OverrideGraphicSettings();
                ogs.SetProjectionLineColor(newColor);

                ds.SetShape(result.GetGeometricalObjects());
                // Recorded in the static list shared with UnMeshPlates; MeshPlates does not clear
                // it, so shapes from successive calls accumulate there.
                VisibilitySettings.MeshElementIdList.Add(ds.Id);
                doc.ActiveView.SetElementOverrides(ds.Id, ogs);
                tran.Commit();
            }
        }

        /// <summary>
        /// In one transaction, deletes every shape whose id was recorded in MeshElementIdList and
        /// empties the list. When parent plates exist, it then draws each as a face of one new
        /// DirectShape whose id becomes the list's only entry. When the list is null, the
        /// transaction commits with no changes.
        /// </summary>
        private void UnMeshPlates(Document doc, Dictionary<string, List<XYZ>> meshedPlateDict, Dictionary<string, List<XYZ>> parentPlateDict, ElementId materialId)
        {
            using (Transaction tran = new Transaction(doc, "Create tessellated direct shape"))
            {
                tran.Start();
                if (VisibilitySettings.MeshElementIdList != null)
                {
                    foreach (ElementId elementId in VisibilitySettings.MeshElementIdList)
                    {
                        var element = doc.GetElement(elementId);
                        // GetElement returns null for ids whose elements are already gone, so
                        // those are passed over rather than deleted again.
                        if (element != null)
                        {
                            doc.Delete(elementId);
                        }
                    }
                    VisibilitySettings.MeshElementIdList.Clear();

                    // Create Tessellated shape
                    TessellatedShapeBuilder tsb = new TessellatedShapeBuilder();
                    tsb.OpenConnectedFaceSet(true);

                    if (parentPlateDict.Count > 0)
                    {
                        foreach (List<XYZ> xyzList in parentPlateDict.Values)
                        {
                            TessellatedFace te = new TessellatedFace(xyzList, materialId); // XYZ - Node Coordinates
                            tsb.AddFace(te);
                        }

                        tsb.CloseConnectedFaceSet();
                        tsb.Build();
                        TessellatedShapeBuilderResult result = tsb.GetBuildResult();

                        DirectShape ds = DirectShape.CreateElement(doc, new ElementId(BuiltInCategory.OST_GenericModel));
                        ds.ApplicationId = "Application id";
                        ds.ApplicationDataId = "Geometry object id";

                        Autodesk.Revit.DB.Color newColor = new Autodesk.Revit.DB.Color(0, 255, 255);
                        OverrideGraphicSettings ogs = new OverrideGraphicSettings();
                        ogs.SetProjectionLineColor(newColor);

                        ds.SetShape(result.GetGeometricalObjects());
                        VisibilitySettings.MeshElementIdList.Add(ds.Id);
                        doc.ActiveView.SetElementOverrides(ds.Id, ogs);
                    }
                }
                tran.Commit();
            }
        }

        /// <summary>
        /// Creates one text note per entry, each in its own transaction, placed at the entry's
        /// point in the active view with the key as its text and using the document's default text
        /// note type.
        /// </summary>
        public string TagPoints(Document doc, UIDocument uiDoc, Dictionary<string, XYZ> modifiedNodeDict, int color)
        {
            SketchPlane sketchPlane = findSketchPlane(doc, XYZ.BasisZ);


            System.Drawing.Font drawFont = new System.Drawing.Font("Arial", 3, System.Drawing.FontStyle.Bold);
            foreach (KeyValuePair<string, XYZ> modifiedNode in modifiedNodeDict)
            {
                using (Transaction tran = new Transaction(doc, "Creating a Text note"))
                {
                    Size textSize = TextRenderer.MeasureText(modifiedNode.Key, drawFont);

                    // The measured pixel width is divided by 86 and by 12, so 172 pixels gives 172
                    // / 86 / 12 ≈ 0.167.
                    double textWidth = textSize.Width / 86d / 12d;

                    TextNoteOptions textOptions = new TextNoteOptions();
                    textOptions.TypeId = doc.GetDefaultElementTypeId(ElementTypeGroup.TextNoteType);

                    tran.Start();
                    TextNote textnote = TextNote.Create(doc, uiDoc.ActiveView.Id, modifiedNode.Value, textWidth, modifiedNode.Key, textOptions);
                    // These parameters belong to the note's type, so every note of the default
                    // text type in the document takes the colour, size, pen and style set here.
                    textnote.TextNoteType.get_Parameter(BuiltInParameter.LINE_COLOR).Set(color);
                    textnote.TextNoteType.get_Parameter(BuiltInParameter.TEXT_SIZE).Set(0.00328084);
                    textnote.TextNoteType.get_Parameter(BuiltInParameter.LINE_PEN).Set(0.0328084);
                    textnote.TextNoteType.get_Parameter(BuiltInParameter.TEXT_STYLE_TABS).Set("Bold");
                    string lineStar = textnote.Coord.X.ToString() + "/" + textnote.Coord.Y.ToString() + textnote.Coord.Z.ToString();
                    tran.Commit();
                }
            }
            return "Success";
        }

        /// <summary>
        /// Scans every text note in the document, in any view, and deletes those whose Coord equals
        /// one of the given points. The comparison is exact on each coordinate, so a note moved
        /// even slightly is kept.
        /// </summary>
        public string UnTagPoints(Document doc, UIDocument uiDoc, Dictionary<string, XYZ> modifiedNodeDict, int color)
        {
            using (Transaction tran = new Transaction(doc, "Creating a Text note"))
            {
                tran.Start();
                var listOfPosition = modifiedNodeDict.Values.ToList();
                FilteredElementCollector collecteddd = new FilteredElementCollector(doc);
                ICollection<ElementId> collectedElems = collecteddd.OfClass(typeof(TextNote)).ToElementIds();
                foreach (ElementId elementId in collectedElems)
                {
                    TextNote collectedElem = doc.GetElement(elementId) as TextNote;

                    XYZ position = collectedElem.Coord;

                    var locationElement = listOfPosition.Any(posiValu => posiValu.X == position.X && posiValu.Y == position.Y && posiValu.Z == position.Z);
                    if (locationElement)
                    {
                        doc.Delete(elementId);
                    }
                }
                tran.Commit();
            }

            return "Success";
        }

        /// <summary>
        /// Returns the first sketch plane in collector order whose normal is almost equal to the
        /// given vector, or null when none matches.
        /// </summary>
        public static SketchPlane findSketchPlane(Document doc, XYZ normal)
        {
            SketchPlane sketchPlane = null;
            FilteredElementCollector fec = new FilteredElementCollector(doc).OfClass(typeof(SketchPlane));
            foreach (var sp in fec.Cast<SketchPlane>())
            {
                if (sp.GetPlane().Normal.IsAlmostEqualTo(normal))
                {
                    sketchPlane = sp;
                    break;
                }
            }
            return sketchPlane;
        }

        /// <summary>
        /// Tag the Members value in the Revit
        /// </summary>
        /// <param name="doc">Document of the Revit</param>
        /// <param name="uiDoc">UIDcoument of the revit</param>
        /// <param name="inputJsonModelObj">JonObject of the SeldeZa model</param>
        /// <param name="memberPropertyDict">Member value to be tagged</param>
        /// <returns></returns>
        public string TagMembers(Document doc, UIDocument uiDoc, JObject inputJsonModelObj, Dictionary<string, double> memberPropertyDict)
        {
            // Member label positions come from NodeUtil with 50 as the percentage; UnTagMembers
            // asks for the same value to find these notes again.
            Dictionary<string, XYZ> memberNode = NodeUtil.GetMemberCoordPercentageMapping(inputJsonModelObj, 50);

            System.Drawing.Color redTextColor = System.Drawing.Color.FromArgb(255, 0, 0);
            int redcolor = GetRevitTextColorFromSystemColor(redTextColor);
            System.Drawing.Color blueTextColor = System.Drawing.Color.FromArgb(0, 0, 255);
            int bluecolor = GetRevitTextColorFromSystemColor(blueTextColor);

            SketchPlane sketchPlane = findSketchPlane(doc, XYZ.BasisZ);
            double memberValue = 0;

            System.Drawing.Font drawFont = new System.Drawing.Font("Arial", 3, System.Drawing.FontStyle.Bold);
            foreach (KeyValuePair<string, XYZ> member in memberNode)
            {
                // When a member has no value, TryGetValue sets memberValue to 0, so the label
                // reads '0' and uses the blue type.
                memberPropertyDict.TryGetValue(member.Key, out memberValue);
                using (Transaction tran = new Transaction(doc, "Creating a Text note"))
                {
                    Size textSize = TextRenderer.MeasureText(member.Key, drawFont);

                    // Here the pixel width is divided by 70 and by 10, so 140 pixels gives 0.2.
                    double textWidth = textSize.Width / 70d / 10d;

                    TextNoteOptions textOptions = new TextNoteOptions();
                    textOptions.TypeId = doc.GetDefaultElementTypeId(ElementTypeGroup.TextNoteType);

                    tran.Start();
                    // Values of 1 or more use the red type and smaller ones the blue type. 1.23456
                    // is shown as '1.235' in red and 0.5 as '0.5' in blue; Math.Round rounds
                    // halves to even.
                    string noteTypeName = memberValue >= 1 ? "SeldeZaDesignNote Red" : "SeldeZaDesignNote Blue";
                    // Reuses a text note type with exactly that name, or duplicates the default
                    // type under that name inside the open transaction, so each name is created
                    // once per document.
                    Element noteType = new FilteredElementCollector(doc).OfClass(typeof(TextNoteType)).FirstOrDefault(type => type.Name == noteTypeName)
                        ?? ((TextNoteType)doc.GetElement(textOptions.TypeId)).Duplicate(noteTypeName);
                    textOptions.TypeId = noteType.Id;
                    TextNote textnote = TextNote.Create(doc, uiDoc.ActiveView.Id, member.Value, textWidth, Math.Round(memberValue, 3).ToString(), textOptions);
                    // The colour is written to the named type on every note, so all notes of that
                    // type share it.
                    if (memberValue >= 1)
                    {
                        textnote.TextNoteType.get_Parameter(BuiltInParameter.LINE_COLOR).Set(redcolor);
                    }
                    else
                    {
                        textnote.TextNoteType.get_Parameter(BuiltInParameter.LINE_COLOR).Set(bluecolor);
                    }
                    textnote.TextNoteType.get_Parameter(BuiltInParameter.TEXT_SIZE).Set(0.00328084);
                    textnote.TextNoteType.get_Parameter(BuiltInParameter.LINE_PEN).Set(0.0328084);
                    textnote.TextNoteType.get_Parameter(BuiltInParameter.TEXT_STYLE_TABS).Set("Bold");
                    string lineStar = textnote.Coord.X.ToString() + "/" + textnote.Coord.Y.ToString() + textnote.Coord.Z.ToString();
                    tran.Commit();
                }
            }
            return "Success";
        }

        /// <summary>
        /// Remove the existing text note from the nodes created by SeldeZa
        /// </summary>
        /// <param name="doc">Revit document</param>
        /// <param name="uiDoc">UIDocument of the revit</param>
        /// <param name="inputJsonModelObj">JonObject of the SeldeZa model</param>
        /// <param name="memberPropertyDict">Member value tp be tagged</param>
        /// <returns></returns>
        public string UnTagMembers(Document doc, UIDocument uiDoc, JObject inputJsonModelObj, Dictionary<string, double> memberPropertyDict)
        {
            Dictionary<string, XYZ> memberNode = NodeUtil.GetMemberCoordPercentageMapping(inputJsonModelObj, 50);
            using (Transaction tran = new Transaction(doc, "Deleting a Text note for Member"))
            {
                tran.Start();
                var listOfPosition = memberNode.Values.ToList();
                FilteredElementCollector collecteddd = new FilteredElementCollector(doc);
                ICollection<ElementId> collectedElems = collecteddd.OfClass(typeof(TextNote)).ToElementIds();
                foreach (ElementId elementId in collectedElems)
                {
                    TextNote collectedElem = doc.GetElement(elementId) as TextNote;
                    // Only notes whose type name starts with the prefix of the two types
                    // TagMembers creates are candidates, and their positions must then match a
                    // member point exactly.
                    if (collectedElem.TextNoteType.Name != null
                        && collectedElem.TextNoteType.Name.StartsWith("SeldeZaDesignNote"))
                    {
                        XYZ position = collectedElem.Coord;
                        var locationElement = listOfPosition.Any(posiValu => posiValu.X == position.X && posiValu.Y == position.Y && posiValu.Z == position.Z);
                        if (locationElement)
                        {
                            doc.Delete(elementId);
                        }
                    }
                }
                tran.Commit();
            }
            return "Success";
        }

        /// <summary>
        /// Remove the existing text note from the nodes created by SeldeZa
        /// </summary>
        /// <param name="doc">Revit document</param>
        /// <returns></returns>
        public string UnTagMembers(Document doc)
        {
            using (Transaction tran = new Transaction(doc, "Deleting a Text note for SeldeZa Member"))
            {
                tran.Start();
                FilteredElementCollector collecteddd = new FilteredElementCollector(doc);
                ICollection<ElementId> collectedElems = collecteddd.OfClass(typeof(TextNote)).ToElementIds();
                foreach (ElementId elementId in collectedElems)
                {
                    TextNote collectedElem = doc.GetElement(elementId) as TextNote;
                    if (collectedElem.TextNoteType.Name != null
                        && collectedElem.TextNoteType.Name.StartsWith("SeldeZaDesignNote"))
                    {
                        doc.Delete(elementId);
                    }
                }
                tran.Commit();
            }
            return "Success";
        }
    }
}
