/*
 * Exports one MEP family instance to an indented JSON file in the system temp folder and returns
 * that file's path, or an empty string when anything stops the export. ExportarArchivoJson drives
 * the work. It first requires the instance's type to carry a non-empty IxviRioVersionFile shared
 * parameter. It then chooses between two boxes: one that CalcularBoundingBoxIxviRio builds from
 * symbol geometry, and the instance's model bounding box. From the chosen box it fills a
 * GenerarJson with sizes and insertion offsets in millimetres and one Conectores per connector on
 * the instance. Before serialising, it asks for a rotation axis through FrmIndicarEje. Arcs in the
 * box walk go through ExtremosArco and EncontrarBoundingBox, and ConverToSlug cleans the type name
 * used in the file name.
 */
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB.Structure;
using Autodesk.Revit.DB.Mechanical;
using Autodesk.Revit.UI;
using Autodesk.Revit.ApplicationServices;
using System;
using System.IO;
using Newtonsoft.Json;
using System.Collections.Generic;
using IxviRio.UpdateBIM.Core;
using IxviRio.UpdateBIM.Core.Model;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI.Selection;


namespace IxviRio.UpdateBIM.Revit.Json
{
    [Transaction(TransactionMode.Manual)]
    internal class ExportarJson
    {
        /// <summary>
        /// Per-connector record read from the family document, keyed by ConnectorElement in
        /// ExportarArchivoJson; it holds definition data, while the exported values come from the
        /// instance's live connectors.
        /// </summary>
        private class DatosInternosFamilias
        {
            /// <summary>
            /// Text of the connector's Domain enum value.
            /// </summary>
            public string Domain { get; set; }
            /// <summary>
            /// Integer form of the connector element's category id.
            /// </summary>
            public int CategoryId { get; set; }
            public string SystemClasification { get; set; }
            public string Shape { get; set; }
            /// <summary>
            /// Radius is filled only for Round shapes, Width and Height only for Rectangular ones,
            /// all in Revit internal units with no conversion; any other valid shape sets all three
            /// to zero.
            /// </summary>
            public double Radius { get; set; }
            public double Height { get; set; }
            public double Width { get; set; }
            public string Name { get; set; }
            /// <summary>
            /// Set to false for every entry built here.
            /// </summary>
            public bool Asignado { get; set; }

        }

        /// <summary>
        /// Esta función escribe un archivo Json a partir de los datos obtenidos.
        /// </summary>
        /// <param name="doc"></param>
        /// <param name="elemId"></param>
        /// <returns> Devuelve la ruta donde se genera el fichero Json. </returns> 
        public static string ExportarArchivoJson(Document doc, ElementId elemId)
        {

            // Stays empty on every path that does not reach the file write, so callers can treat
            // an empty result as "nothing exported".
            string sPathFile = string.Empty;
            try
            {
                // The cast yields null when the id is not a FamilyInstance, and then the version
                // check below sends control to the error branch.
                FamilyInstance fi = doc.GetElement(elemId) as FamilyInstance;
                string sVersionApp = string.Empty;
                GenerarJson modeloJson = new GenerarJson();
                List<Conectores> connectorJsons = new List<Conectores>();

                if (fi != null)
                {
                    // Reads the version from the type (Symbol), not from the instance, so all
                    // instances of one type pass or fail together.
                    sVersionApp = IxviRio.UpdateBIM.Core.ParametroCompartido.ObtenerValorComoString(fi.Symbol, IxviRio.UpdateBIM.Core.NombreParametroCompartido.IxviRioVersionFile.ToString());
                }

                // Both a non-family element and a type without a version value end up in the else
                // branch, which shows the "not an UpdateBIM family" message and returns empty.
                if (!string.IsNullOrEmpty(sVersionApp))
                {
                    XYZ ubicacionFamilia = null;

                    // An instance without an MEP model skips all of the filling below. It leaves
                    // connectorJsons empty, so the export ends with an empty string and no
                    // message.
                    if (fi.MEPModel != null)
                    {
                        double dimensionX = 0;
                        double dimensionY = 0;
                        double dimensionZ = 0;

                        FamilySymbol fs = fi.Symbol;
                        if (fs != null)
                        {
                            // The insertion point is needed later as the reference for connector
                            // offsets and for the fallback insertion offsets; without it the
                            // method stops with a dialog.
                            LocationPoint locationPoint = ((Element)fi).Location as LocationPoint;

                            if (locationPoint != null)
                            {
                                ubicacionFamilia = locationPoint.Point;
                            }
                            else
                            {
                                TaskDialog.Show("Error", "El elemento seleccionado no tiene un punto de inserción.");
                                return string.Empty;
                            }

                            // Obtén la caja delimitadora del componente.
                            BoundingBoxXYZ fiBondingBox = ((Element)fi).get_BoundingBox(null);

                            // Copies of the model-space box corners, used whenever the geometry
                            // box below is rejected.
                            XYZ fiBondingBoxMin = new XYZ(fiBondingBox.Min.X, fiBondingBox.Min.Y, fiBondingBox.Min.Z);
                            XYZ fiBondingBoxMax = new XYZ(fiBondingBox.Max.X, fiBondingBox.Max.Y, fiBondingBox.Max.Z);


                            XYZ minimoBB = null;
                            XYZ maximoBB = null;

                            List<XYZ> dosPArraySet = new List<XYZ>();

                            // Box taken from symbol geometry, so its corners are in the family's
                            // own coordinates rather than model coordinates.
                            dosPArraySet = CalcularBoundingBoxIxviRio(fi);
                            // True means the box used is the model-space one, so insertion offsets
                            // must be measured from the instance location instead of from the
                            // family origin.
                            bool changeInsertionPoint = false;
                            // The helper returns the minimum corner at index 0 and the maximum
                            // corner at index 1.
                            if (dosPArraySet.Count == 2)
                            {

                                minimoBB = new XYZ(dosPArraySet[0].X, dosPArraySet[0].Y, dosPArraySet[0].Z);
                                maximoBB = new XYZ(dosPArraySet[1].X, dosPArraySet[1].Y, dosPArraySet[1].Z);

                                if (minimoBB != null && maximoBB != null)
                                {
                                    // An all-zero box is treated as unusable, so the model
                                    // bounding box is used instead.
                                    if (minimoBB.X == 0 && minimoBB.Y == 0 && minimoBB.Z == 0 && maximoBB.X == 0 && maximoBB.Y == 0 && maximoBB.Z == 0)
                                    {
                                        changeInsertionPoint = true;
                                        minimoBB = fiBondingBoxMin;
                                        maximoBB = fiBondingBoxMax;
                                    }
                                    else if ((minimoBB.X == 0 && maximoBB.X == 0) || (minimoBB.Y == 0 && maximoBB.Y == 0) || (minimoBB.Z == 0 && maximoBB.Z == 0))
                                    {
                                        // Reached when min and max are both zero on one axis, so
                                        // the geometry box is flat on that axis; the model box is
                                        // used instead.
                                        changeInsertionPoint = true;
                                        minimoBB = fiBondingBoxMin;
                                        maximoBB = fiBondingBoxMax;
                                    }
                                    else if ((minimoBB.X > 1.79E+100) || (minimoBB.Y > 1.79E+100) || (minimoBB.Z > 1.79E+100) || (maximoBB.X > 1.79E+100) || (maximoBB.Y > 1.79E+100) || (maximoBB.Z > 1.79E+100))
                                    {
                                        // Reached when a corner is above 1.79E+100. No real
                                        // coordinate gets that large, but the double.MaxValue that
                                        // a minimum keeps when no geometry was read does, so an
                                        // empty geometry walk lands here.
                                        changeInsertionPoint = true;
                                        minimoBB = fiBondingBoxMin;
                                        maximoBB = fiBondingBoxMax;
                                    }
                                    else if ((Math.Abs(dosPArraySet[0].X - dosPArraySet[1].X) < 0.005) || (Math.Abs(dosPArraySet[0].Y - dosPArraySet[1].Y) < 0.005) || (Math.Abs(dosPArraySet[0].Z - dosPArraySet[1].Z) < 0.005))
                                    {
                                        // Reached when the box is thinner than 0.005 internal
                                        // units (feet, about 1.5 mm) on any axis. The model box is
                                        // used so a near-flat box is not exported as the family
                                        // size.
                                        changeInsertionPoint = true;
                                        minimoBB = fiBondingBoxMin;
                                        maximoBB = fiBondingBoxMax;
                                    }
                                    else
                                    {
                                        // The geometry box passes every check and is kept in
                                        // symbol coordinates.
                                        changeInsertionPoint = false;
                                    }
                                }

                            }

                            else
                            {
                                changeInsertionPoint = true;
                                minimoBB = fiBondingBoxMin;
                                maximoBB = fiBondingBoxMax;
                            }

                            if (minimoBB != null && maximoBB != null)
                            {
                                // Sizes are the absolute corner differences converted from feet to
                                // millimetres; for example a min X of -0.25 and a max X of 0.75
                                // give 1 ft, which is 304.8 mm.
                                dimensionX = UnitUtils.ConvertFromInternalUnits(Math.Abs(maximoBB.X - minimoBB.X), UnitTypeId.Millimeters);
                                dimensionY = UnitUtils.ConvertFromInternalUnits(Math.Abs(maximoBB.Y - minimoBB.Y), UnitTypeId.Millimeters);
                                dimensionZ = UnitUtils.ConvertFromInternalUnits(Math.Abs(maximoBB.Z - minimoBB.Z), UnitTypeId.Millimeters);
                            }

                            modeloJson.DimensionX = dimensionX;
                            modeloJson.DimensionY = dimensionY;
                            modeloJson.DimensionZ = dimensionZ;

                            // The family and type names come from the type and go into the JSON
                            // unchanged; only the type name is slugged later for the file name.
                            modeloJson.FamiliaNombre = fs.FamilyName;
                            modeloJson.TipoNombre = fs.Name;

                            double desplazamientoX = 0;
                            double desplazamientoY = 0;
                            double desplazamientoZ = 0;



                            // A model-space box is compared with the instance location, while a
                            // symbol-space box is compared with the family origin (0,0,0), so both
                            // give the distance from the insertion point to the minimum corner.
                            if (changeInsertionPoint)
                            {
                                // Math.Abs makes each offset a non-negative distance; for example
                                // a location X of 10.0 ft with min X 9.5 ft gives 0.5 ft, which is
                                // 152.4 mm.
                                desplazamientoX = UnitUtils.ConvertFromInternalUnits(Math.Abs(ubicacionFamilia.X - minimoBB.X), UnitTypeId.Millimeters);
                                desplazamientoY = UnitUtils.ConvertFromInternalUnits(Math.Abs(ubicacionFamilia.Y - minimoBB.Y), UnitTypeId.Millimeters);
                                desplazamientoZ = UnitUtils.ConvertFromInternalUnits(Math.Abs(ubicacionFamilia.Z - minimoBB.Z), UnitTypeId.Millimeters);
                            }
                            else
                            {
                                // Origin case: a min X of -0.5 ft gives an offset of 0.5 ft, which
                                // is 152.4 mm.
                                desplazamientoX = UnitUtils.ConvertFromInternalUnits(Math.Abs(0 - minimoBB.X), UnitTypeId.Millimeters);
                                desplazamientoY = UnitUtils.ConvertFromInternalUnits(Math.Abs(0 - minimoBB.Y), UnitTypeId.Millimeters);
                                desplazamientoZ = UnitUtils.ConvertFromInternalUnits(Math.Abs(0 - minimoBB.Z), UnitTypeId.Millimeters);
                            }

                            modeloJson.DesplazamientoInsercionX = desplazamientoX;
                            modeloJson.DesplazamientoInsercionY = desplazamientoY;
                            modeloJson.DesplazamientoInsercionZ = desplazamientoZ;

                            Element selectedElement = fi;


                            FamilySymbol symbol = fi.Symbol;

                            Dictionary<Element, DatosInternosFamilias> dictConectors = new Dictionary<Element, DatosInternosFamilias>();


                            List<Element> elementsConectors = new List<Element>();

                            if (symbol != null)
                            {
                                // Opens the family definition as a separate document so its
                                // ConnectorElement definitions and placement type can be read.
                                Document docFamiliaSeleccionada = doc.EditFamily(symbol.Family);

                                if (docFamiliaSeleccionada != null)
                                {
                                    FamilyManager familyManager = docFamiliaSeleccionada.FamilyManager;

                                    if (familyManager != null)
                                    {

                                        // The family's placement type is written as its enum name;
                                        // "none" is written when OwnerFamily or its placement type
                                        // is null.
                                        if (docFamiliaSeleccionada.OwnerFamily != null && docFamiliaSeleccionada.OwnerFamily.FamilyPlacementType != null)
                                        {
                                            modeloJson.PlacementType = docFamiliaSeleccionada.OwnerFamily.FamilyPlacementType.ToString();
                                        }
                                        else
                                        {
                                            modeloJson.PlacementType = "none";
                                        }

                                        LocationPoint locationPointFamilia = docFamiliaSeleccionada.OwnerFamily.Location as LocationPoint;


                                        #region Conectores


                                        // Gathers every element in the family document whose
                                        // category is OST_ConnectorElem.
                                        FilteredElementCollector collectorDeCategoriasConectores = new FilteredElementCollector(docFamiliaSeleccionada);
                                        elementsConectors = collectorDeCategoriasConectores.WherePasses
                                        (
                                        new ElementCategoryFilter(BuiltInCategory.OST_ConnectorElem)
                                        )
                                        .ToElements() as List<Element>;

                                        // The foreach casts each collected element to
                                        // ConnectorElement.
                                        foreach (ConnectorElement connEl in elementsConectors)
                                        {
                                            DatosInternosFamilias datosInternosFamilias = new DatosInternosFamilias();

                                            datosInternosFamilias.Domain = connEl.Domain.ToString();
                                            datosInternosFamilias.CategoryId = connEl.Category.Id.IntegerValue;
                                            datosInternosFamilias.SystemClasification = connEl.SystemClassification.ToString();
                                            datosInternosFamilias.Shape = connEl.Shape.ToString();
                                            datosInternosFamilias.Asignado = false;

                                            // Shape is compared as text; an Invalid shape skips
                                            // the size block and leaves the sizes at their
                                            // defaults.
                                            if (connEl.Shape.ToString().ToUpper() != "INVALID")
                                            {
                                                if (connEl.Shape.ToString() == "Round")
                                                {
                                                    datosInternosFamilias.Radius = connEl.Radius;
                                                }
                                                else if (connEl.Shape.ToString() == "Rectangular")
                                                {
                                                    datosInternosFamilias.Width = connEl.Width;
                                                    datosInternosFamilias.Height = connEl.Height;
                                                }
                                                else
                                                {
                                                    datosInternosFamilias.Radius = 0;
                                                    datosInternosFamilias.Width = 0;
                                                    datosInternosFamilias.Height = 0;
                                                }
                                            }

                                            datosInternosFamilias.Name = connEl.Name;

                                            // The dictionary is filled only inside the family
                                            // document branch, one entry per connector element
                                            // found there.
                                            dictConectors.Add(connEl, datosInternosFamilias);
                                        }
                                    }
                                    #endregion
                                }
                            }



                            // For this FamilyInstance, GetConnectorManager returns
                            // MEPModel.ConnectorManager, and MEPModel was already checked as
                            // non-null above.
                            ConnectorManager connMan = GetConnectorManager(selectedElement);


                            if (connMan != null)
                            {

                                // Iterate through the connector set.
                                foreach (Connector connFamilia in connMan.Connectors)
                                {

                                    // A model is created for each item in the connector set and
                                    // added even when the item is null; in that case the model
                                    // keeps whatever defaults Conectores has.
                                    Conectores connectorModel = new Conectores();

                                    if (connFamilia != null)
                                    {
                                        //Propiedades derivadas de las colecciones de connectores
                                        #region ConectoresExportJson

                                        connectorModel.Domain = connFamilia.Domain.ToString();

                                        // The connector's coordinate-system axes are copied into
                                        // new XYZ values in model coordinates, with no unit
                                        // conversion.
                                        connectorModel.BasisX = new XYZ(connFamilia.CoordinateSystem.BasisX.X, connFamilia.CoordinateSystem.BasisX.Y, connFamilia.CoordinateSystem.BasisX.Z);
                                        connectorModel.BasisY = new XYZ(connFamilia.CoordinateSystem.BasisY.X, connFamilia.CoordinateSystem.BasisY.Y, connFamilia.CoordinateSystem.BasisY.Z);
                                        connectorModel.BasisZ = new XYZ(connFamilia.CoordinateSystem.BasisZ.X, connFamilia.CoordinateSystem.BasisZ.Y, connFamilia.CoordinateSystem.BasisZ.Z);


                                        // Angle and Direction are read only for HVAC and piping
                                        // connectors; every other domain gets 0 and an empty
                                        // string.
                                        if (connFamilia.Domain.ToString() == "DomainHvac" || connFamilia.Domain.ToString() == "DomainPiping")
                                        {
                                            connectorModel.Angulo = connFamilia.Angle;
                                            connectorModel.Direction = connFamilia.Direction.ToString();
                                        }
                                        else
                                        {
                                            connectorModel.Angulo = 0;
                                            connectorModel.Direction = "";
                                        }


                                        // The connector type and description are stored as
                                        // returned by Revit.
                                        connectorModel.ConectorType = connFamilia.ConnectorType.ToString();
                                        connectorModel.Descripcion = connFamilia.Description;

                                        // HVAC connectors get their duct system type and their
                                        // flow converted to litres per second, piping connectors
                                        // get their pipe system type, and every other domain gets
                                        // both system types set to empty strings.
                                        if (connFamilia.Domain.ToString() == "DomainHvac")
                                        {
                                            connectorModel.DuctSystemType = connFamilia.DuctSystemType.ToString();
                                            connectorModel.Flow = UnitUtils.ConvertFromInternalUnits(connFamilia.Flow, UnitTypeId.LitersPerSecond);
                                        }
                                        else if (connFamilia.Domain.ToString() == "DomainPiping")
                                        {
                                            connectorModel.PipeSystemType = connFamilia.PipeSystemType.ToString();
                                        }
                                        else
                                        {
                                            connectorModel.DuctSystemType = "";
                                            connectorModel.PipeSystemType = "";
                                        }
                                        // Id is the connector's index within its owner, not a
                                        // document element id.
                                        connectorModel.Id = connFamilia.Id;
                                        connectorModel.Shape = connFamilia.Shape.ToString();


                                        // Sizes are converted to millimetres and rounded to two
                                        // decimals, for example a radius of 0.25 ft becomes 76.2;
                                        // only the fields for the connector's shape are non-zero.
                                        if (connFamilia.Shape.ToString() == "Round")
                                        {
                                            connectorModel.Radius = Math.Round(UnitUtils.ConvertFromInternalUnits(connFamilia.Radius, UnitTypeId.Millimeters), 2);
                                            connectorModel.Width = 0;
                                            connectorModel.Height = 0;
                                        }
                                        else if (connFamilia.Shape.ToString() == "Rectangular")
                                        {
                                            connectorModel.Radius = 0;
                                            connectorModel.Width = Math.Round(UnitUtils.ConvertFromInternalUnits(connFamilia.Width, UnitTypeId.Millimeters), 2);
                                            connectorModel.Height = Math.Round(UnitUtils.ConvertFromInternalUnits(connFamilia.Height, UnitTypeId.Millimeters), 2);
                                        }
                                        else
                                        {
                                            connectorModel.Radius = 0;
                                            connectorModel.Width = 0;
                                            connectorModel.Height = 0;
                                        }
                                        // Unlike the insertion offsets, these keep their sign: the
                                        // connector origin minus the instance location, in model
                                        // coordinates. For example an origin X of 10.5 with a
                                        // location X of 10.0 gives +152.4 mm.
                                        connectorModel.DesplazamientoX = UnitUtils.ConvertFromInternalUnits(connFamilia.Origin.X - ubicacionFamilia.X, UnitTypeId.Millimeters);
                                        connectorModel.DesplazamientoY = UnitUtils.ConvertFromInternalUnits(connFamilia.Origin.Y - ubicacionFamilia.Y, UnitTypeId.Millimeters);
                                        connectorModel.DesplazamientoZ = UnitUtils.ConvertFromInternalUnits(connFamilia.Origin.Z - ubicacionFamilia.Z, UnitTypeId.Millimeters);

                                        #endregion

                                    }
                                    connectorJsons.Add(connectorModel);
                                }
                            }
                        }
                    }
                }
                else
                {
                    IxviRio.UpdateBIM.Core.Mensajes.MostrarError(IxviRio.UpdateBIM.Core.Conversion.Idioma("La familia seleccionada no pertenece a UpdateBIM"));
                    return string.Empty;
                }


                // The JSON is written only when at least one connector was collected; otherwise
                // control reaches the final return and the result is empty.
                modeloJson.Conectores = connectorJsons;
                if (modeloJson.Conectores.Count > 0)
                {
                    try
                    {

                        // "X" is both the value passed to the form and the default axis, which is
                        // kept whenever the dialog is not confirmed with OK.
                        string sIdioma = "X";
                        modeloJson.EjeRotacion = "X";

                        FrmIndicarEje formularioEje = new FrmIndicarEje(sIdioma);

                        // Modal: the export waits here until the user closes the axis form.
                        formularioEje.ShowDialog();

                        if (formularioEje.DialogResult == System.Windows.Forms.DialogResult.OK)
                        {
                            modeloJson.EjeRotacion = formularioEje.eje;
                        }

                        // Indented Newtonsoft serialisation of the whole model, including the XYZ
                        // basis vectors and connector ids.
                        string resultado = JsonConvert.SerializeObject(modeloJson, Formatting.Indented);
                        if (resultado.Length > 0)
                        {
                            string sTempPath = Path.GetTempPath();
                            // The file goes to the user's temp folder as
                            // FamilyName_slug(TypeName).json, and only the type name is slugged.
                            // For example family "Valve" with type "DN 50/65 (A)" gives "Valve_DN
                            // 50-65 A.json".
                            sPathFile = Path.Combine(sTempPath, $"{fi.Symbol.FamilyName}_{ConverToSlug(fi.Symbol.Name)}.json");

                            // WriteAllText replaces any earlier export of the same family and
                            // type.
                            File.WriteAllText(sPathFile, resultado);
                        }
                        else
                        {
                            return string.Empty;
                        }
                        return sPathFile;
                    }

                    catch (Exception)
                    {
                        // Rethrowing hands the exception to the outer catch, which shows the
                        // generic error message and lets the method return empty.
                        throw;
                    }
                }
            }
            catch (Exception)
            {
                // Any exception raised in the export, including those from EditFamily, the
                // connector reads or the file write, is reported here and turned into an empty
                // result.
                IxviRio.UpdateBIM.Core.Mensajes.MostrarError(IxviRio.UpdateBIM.Core.Conversion.Idioma("Se ha producido un error durante el proceso en ejecución."));

            }
            return string.Empty;

        }
        /// <summary>
        /// Builds an axis-aligned box from the curves of the instance's symbol geometry. It always
        /// returns exactly two points: the minimum corner, then the maximum corner. If nothing
        /// contributes, the corners keep their sentinel values, which the caller rejects.
        /// </summary>
        private static List<XYZ> CalcularBoundingBoxIxviRio(FamilyInstance instance)
        {
            List<XYZ> puntosGeometria = new List<XYZ>();

            // Minimums start at double.MaxValue and maximums at double.MinValue, so the first
            // point read replaces both.
            double minX = double.MaxValue;
            double minY = double.MaxValue;
            double minZ = double.MaxValue;

            double maxX = double.MinValue;
            double maxY = double.MinValue;
            double maxZ = double.MinValue;

            // Geometry options come from the application behind App.Document, not from the
            // instance's own document.
            UIApplication app = new UIApplication(App.Document.Application);

            Autodesk.Revit.DB.Options opt = app.Application.Create.NewGeometryOptions();
            opt.DetailLevel = ViewDetailLevel.Fine; // Puedes ajustar el nivel de detalle según tus necesidades.
            opt.ComputeReferences = true;

            // This test is always true whenever it is reached, because a null opt would already
            // have failed on the lines above. The detail level therefore ends as Undefined, not
            // Fine.
            if (opt != null)
            {
                opt.ComputeReferences = true;
                opt.DetailLevel = ViewDetailLevel.Undefined;
            }
            // Obtén la geometría del componente.
            GeometryElement geo = instance.get_Geometry(opt);

            if (geo != null)
            {
                // Recorre la geometría del componente.
                foreach (GeometryObject geoObj in geo)
                {
                    // Only GeometryInstance objects at the top level are walked; any other
                    // top-level object, such as a solid placed directly in the instance geometry,
                    // adds nothing.
                    if (geoObj is GeometryInstance geoInstBase)
                    {
                        // Si el objeto de geometría es una instancia de geometría.
                        if (geoInstBase.SymbolGeometry != null)
                        {
                            // Recorre la geometría de la instancia.
                            foreach (GeometryObject geoObjInst in geoInstBase.SymbolGeometry)
                            {
                                // Si el objeto geométrico es un sólido 3D.
                                if (geoObjInst is Solid geoSolid)
                                {

                                    // Obtén los puntos del sólido y actualiza los valores mínimo y máximo.
                                    FaceArray faces = geoSolid.Faces;
                                    // For solids, the box is built from the edges of every face
                                    // loop, so shared edges are read more than once without
                                    // changing the result.
                                    foreach (Face face in faces)
                                    {
                                        // Obtiene las líneas de la cara.
                                        EdgeArrayArray edgeArrays = face.EdgeLoops;
                                        foreach (EdgeArray edgeArray in edgeArrays)
                                        {
                                            foreach (Edge edge in edgeArray)
                                            {
                                                // Obtiene la línea del borde.
                                                Curve curve = edge.AsCurve();

                                                // Line end points are sorted per axis before the
                                                // running minimum and maximum are updated.
                                                if (curve is Line line)
                                                {
                                                    // Obtiene los puntos inicial y final de la línea.
                                                    XYZ startPoint = line.GetEndPoint(0);
                                                    XYZ endPoint = line.GetEndPoint(1);

                                                    double x1 = Math.Min(startPoint.X, endPoint.X);
                                                    double y1 = Math.Min(startPoint.Y, endPoint.Y);
                                                    double z1 = Math.Min(startPoint.Z, endPoint.Z);

                                                    double x2 = Math.Max(startPoint.X, endPoint.X);
                                                    double y2 = Math.Max(startPoint.Y, endPoint.Y);
                                                    double z2 = Math.Max(startPoint.Z, endPoint.Z);

                                                    if (x1 < minX)
                                                    {
                                                        minX = x1;
                                                    }
                                                    if (y1 < minY)
                                                    {
                                                        minY = y1;
                                                    }
                                                    if (z1 < minZ)
                                                    {
                                                        minZ = z1;
                                                    }

                                                    if (x2 > maxX)
                                                    {
                                                        maxX = x2;
                                                    }
                                                    if (y2 > maxY)
                                                    {
                                                        maxY = y2;
                                                    }
                                                    if (z2 > maxZ)
                                                    {
                                                        maxZ = z2;
                                                    }

                                                }
                                                else if (curve is Arc arc)
                                                {
                                                    XYZ center = arc.Center;
                                                    double radio = arc.Radius;

                                                    // Arc extremes come from tessellated points. The
                                                    // unused centro and radio values play no part in the
                                                    // result.
                                                    System.Drawing.PointF centro = new System.Drawing.PointF((float)center.X, (float)center.Y);

                                                    // Calcular los puntos del arco.
                                                    XYZ[] extremosArco = ExtremosArco(arc);
                                                    // Only X and Y pass through PointF, so they are
                                                    // rounded to float precision, about seven
                                                    // significant digits; Z stays double.
                                                    System.Drawing.PointF[] puntos = { new System.Drawing.PointF((float)extremosArco[0].X, (float)extremosArco[0].Y), new System.Drawing.PointF((float)extremosArco[1].X, (float)extremosArco[1].Y) };

                                                    // Encontrar el Bounding Box 2D.
                                                    System.Drawing.RectangleF boundingBox = EncontrarBoundingBox(puntos);

                                                    // Esquina inferior izquierda del BoundingBox.
                                                    double arcMinX = boundingBox.Location.X;
                                                    double arcMinY = boundingBox.Location.Y;
                                                    // Z is taken straight from the tessellated minimum
                                                    // and maximum corners, not from the 2D rectangle.
                                                    double arcMinZ = extremosArco[0].Z;

                                                    // Esquina superior derecha del BoundingBox.
                                                    double arcMaxX = boundingBox.Location.X + boundingBox.Width;
                                                    // Right and top edges are rebuilt as location plus
                                                    // size, which gives back the float maximum X and Y.
                                                    double arcMaxY = boundingBox.Location.Y + boundingBox.Height;
                                                    double arcMaxZ = extremosArco[1].Z;

                                                    // Verifica y actualiza los valores mínimos.
                                                    if (arcMinX < minX)
                                                    {
                                                        minX = arcMinX;
                                                    }
                                                    if (arcMinY < minY)
                                                    {
                                                        minY = arcMinY;
                                                    }
                                                    if (arcMinZ < minZ)
                                                    {
                                                        minZ = arcMinZ;
                                                    }

                                                    // Verifica y actualiza los valores máximos.
                                                    if (arcMaxX > maxX)
                                                    {
                                                        maxX = arcMaxX;
                                                    }
                                                    if (arcMaxY > maxY)
                                                    {
                                                        maxY = arcMaxY;
                                                    }
                                                    if (arcMaxZ > maxZ)
                                                    {
                                                        maxZ = arcMaxZ;
                                                    }

                                                }
                                                else if (curve is Ellipse ellipse)
                                                {
                                                    // Las elipses no se procesan.
                                                    continue;
                                                }
                                                else if (curve is NurbSpline nurbSpline)
                                                {
                                                    // Los NurbSpline no se procesan.
                                                    continue;
                                                }
                                                else if (curve is HermiteSpline hermiteSpline)
                                                {
                                                    // Procesa un HermiteSpline.
                                                    // Itera sobre los puntos de control y actualiza el bounding box.
                                                    for (int i = 0; i < hermiteSpline.ControlPoints.Count; i++)
                                                    {
                                                        // A HermiteSpline adds only its control points to
                                                        // the box.
                                                        XYZ point = hermiteSpline.ControlPoints[i];
                                                        double x = point.X;
                                                        double y = point.Y;
                                                        double z = point.Z;

                                                        // Verifica y actualiza los valores mínimos.
                                                        if (x < minX)
                                                        {
                                                            minX = x;
                                                        }
                                                        if (y < minY)
                                                        {
                                                            minY = y;
                                                        }
                                                        if (z < minZ)
                                                        {
                                                            minZ = z;
                                                        }

                                                        // Verifica y actualiza los valores máximos.
                                                        if (x > maxX)
                                                        {
                                                            maxX = x;
                                                        }
                                                        if (y > maxY)
                                                        {
                                                            maxY = y;
                                                        }
                                                        if (z > maxZ)
                                                        {
                                                            maxZ = z;
                                                        }
                                                    }
                                                }
                                                else
                                                {
                                                    // No realices ninguna otra acción en este caso.
                                                }
                                            }
                                        }
                                    }
                                }
                                else if (geoObjInst is Line line)
                                {

                                    // Lines found directly in the symbol geometry are handled the
                                    // same way as solid edges.
                                    XYZ startPoint = line.GetEndPoint(0);
                                    XYZ endPoint = line.GetEndPoint(1);

                                    double x1 = Math.Min(startPoint.X, endPoint.X);
                                    double y1 = Math.Min(startPoint.Y, endPoint.Y);
                                    double z1 = Math.Min(startPoint.Z, endPoint.Z);

                                    double x2 = Math.Max(startPoint.X, endPoint.X);
                                    double y2 = Math.Max(startPoint.Y, endPoint.Y);
                                    double z2 = Math.Max(startPoint.Z, endPoint.Z);

                                    if (x1 < minX)
                                    {
                                        minX = x1;
                                    }
                                    if (y1 < minY)
                                    {
                                        minY = y1;
                                    }
                                    if (z1 < minZ)
                                    {
                                        minZ = z1;
                                    }

                                    if (x2 > maxX)
                                    {
                                        maxX = x2;
                                    }
                                    if (y2 > maxY)
                                    {
                                        maxY = y2;
                                    }
                                    if (z2 > maxZ)
                                    {
                                        maxZ = z2;
                                    }



                                }
                                else if (geoObjInst is Arc arc)
                                {
                                    // Loose arcs use the same tessellation and float rectangle as
                                    // arc edges on solids.
                                    XYZ center = arc.Center;
                                    double radio = arc.Radius;

                                    System.Drawing.PointF centro = new System.Drawing.PointF((float)center.X, (float)center.Y);

                                    // Calcular los puntos del arco.
                                    XYZ[] extremosArco = ExtremosArco(arc);
                                    System.Drawing.PointF[] puntos = { new System.Drawing.PointF((float)extremosArco[0].X, (float)extremosArco[0].Y), new System.Drawing.PointF((float)extremosArco[1].X, (float)extremosArco[1].Y) };

                                    // Encontrar el Bounding Box 2D.
                                    System.Drawing.RectangleF boundingBox = EncontrarBoundingBox(puntos);

                                    // Esquina inferior izquierda del BoundingBox.
                                    double arcMinX = boundingBox.Location.X;
                                    double arcMinY = boundingBox.Location.Y;
                                    double arcMinZ = extremosArco[0].Z;

                                    // Esquina superior derecha del BoundingBox.
                                    double arcMaxX = boundingBox.Location.X + boundingBox.Width;
                                    double arcMaxY = boundingBox.Location.Y + boundingBox.Height;
                                    double arcMaxZ = extremosArco[1].Z;


                                    // Verifica y actualiza los valores mínimos.
                                    if (arcMinX < minX)
                                    {
                                        minX = arcMinX;
                                    }
                                    if (arcMinY < minY)
                                    {
                                        minY = arcMinY;
                                    }
                                    if (arcMinZ < minZ)
                                    {
                                        minZ = arcMinZ;
                                    }

                                    // Verifica y actualiza los valores máximos.
                                    if (arcMaxX > maxX)
                                    {
                                        maxX = arcMaxX;
                                    }
                                    if (arcMaxY > maxY)
                                    {
                                        maxY = arcMaxY;
                                    }
                                    if (arcMaxZ > maxZ)
                                    {
                                        maxZ = arcMaxZ;
                                    }


                                }
                            }
                        }
                    }
                }
            }
            // Devuelve los puntos del cuadro delimitador.
            puntosGeometria.Add(new XYZ(minX, minY, minZ));
            // With no contributing geometry this pair is (MaxValue, MaxValue, MaxValue) and
            // (MinValue, MinValue, MinValue).
            puntosGeometria.Add(new XYZ(maxX, maxY, maxZ));
            return puntosGeometria;
        }
        /// <summary>
        /// Returns the per-axis minimum and maximum over the arc's tessellated points. For a
        /// quarter circle of radius 1 centred at the origin, running from (1,0,0) to (0,1,0), it
        /// gives (0,0,0) and (1,1,0).
        /// </summary>
        private static XYZ[] ExtremosArco(Arc arc)
        {
            double minX = double.MaxValue, minY = double.MaxValue, minZ = double.MaxValue;
            double maxX = double.MinValue, maxY = double.MinValue, maxZ = double.MinValue;
            foreach (XYZ p in arc.Tessellate())
            {
                minX = Math.Min(minX, p.X); minY = Math.Min(minY, p.Y); minZ = Math.Min(minZ, p.Z);
                maxX = Math.Max(maxX, p.X); maxY = Math.Max(maxY, p.Y); maxZ = Math.Max(maxZ, p.Z);
            }
            return new XYZ[] { new XYZ(minX, minY, minZ), new XYZ(maxX, maxY, maxZ) };
        }

        /// <summary>
        /// Gives two points on a circle: one at angle 0 and one at longitud degrees measured
        /// counter-clockwise. For centre (0,0), radius 1 and longitud 90 it returns (1,0) and about
        /// (0,1).
        /// </summary>
        public static System.Drawing.PointF[] CalcularPuntosArco(System.Drawing.PointF centro, float radio, float longitud)
        {
            // Convierte la longitud del arco a radianes.
            float aguja = longitud * (float)Math.PI / 180f;

            // Calcula los puntos extremos del arco.
            System.Drawing.PointF puntoInicial = new System.Drawing.PointF(
                centro.X + radio * (float)Math.Cos(0),
                centro.Y + radio * (float)Math.Sin(0)
            );

            System.Drawing.PointF puntoFinal = new System.Drawing.PointF(
                centro.X + radio * (float)Math.Cos(aguja),
                centro.Y + radio * (float)Math.Sin(aguja)
            );

            // Devuelve los puntos del arco.
            return new System.Drawing.PointF[] { puntoInicial, puntoFinal };
        }

        /// <summary>
        /// Reads only the first two points, so it throws on an array with fewer than two. For (3,1)
        /// and (1,4) it returns a rectangle at (1,1) with width 2 and height 3.
        /// </summary>
        public static System.Drawing.RectangleF EncontrarBoundingBox(System.Drawing.PointF[] puntos)
        {
            // Inicializa los valores mínimos y máximos.
            float minX = Math.Min(puntos[0].X, puntos[1].X);
            float minY = Math.Min(puntos[0].Y, puntos[1].Y);

            float maxX = Math.Max(puntos[0].X, puntos[1].X);
            float maxY = Math.Max(puntos[0].Y, puntos[1].Y);

            // Calcula el Bounding Box 2D.
            float width = maxX - minX;
            float height = maxY - minY;

            // Devuelve el Bounding Box.
            return new System.Drawing.RectangleF(minX, minY, width, height);
        }

        /// <summary>
        /// Funcion que convierte nombre del volumen a slug
        /// </summary>
        private static string ConverToSlug(string name)
        {
            // Removes characters that Windows does not allow in file names, plus some punctuation.
            // Forward and back slashes become hyphens; spaces and letters are kept. For example
            // "DN 50/65 (A)" becomes "DN 50-65 A".
            string slugName = name;

            slugName = slugName.Replace("<", "");
            slugName = slugName.Replace(">", "");
            slugName = slugName.Replace(":", "");
            slugName = slugName.Replace("“", "");
            slugName = slugName.Replace("\"", "");
            slugName = slugName.Replace("|", "");
            slugName = slugName.Replace("?", "");
            slugName = slugName.Replace("*", "");
            slugName = slugName.Replace(";", "");



            slugName = slugName.Replace(",", "");
            slugName = slugName.Replace(".", "");
            slugName = slugName.Replace("(", "");
            slugName = slugName.Replace(")", "");
            slugName = slugName.Replace("?", "");
            slugName = slugName.Replace("¿", "");
            slugName = slugName.Replace("¡", "");
            slugName = slugName.Replace("!", "");
            slugName = slugName.Replace("º", "");
            slugName = slugName.Replace("ª", "");
            slugName = slugName.Replace("°", "");
            // Slashes are turned into hyphens rather than removed, so the parts of the name stay
            // apart.
            slugName = slugName.Replace("/", "-");
            slugName = slugName.Replace("\\", "-");


            return slugName;
        }

        // see SDK sample JsonExportDuct 
        public static ConnectorManager GetConnectorManager(Element e)
        {
            // Casting both ways decides the source: an MEPCurve reads its own ConnectorManager,
            // while a FamilyInstance reads the one on its MEPModel.
            MEPCurve curve = e as MEPCurve;                     // For pipe, duct, and electrical conduit
            FamilyInstance inst = e as FamilyInstance;          // For fitting and accessory

            // Any other element type raises ArgumentException; inside ExportarArchivoJson the
            // outer catch turns that into the generic error.
            if (curve == null && inst == null)
            {
                throw new System.ArgumentException("Element is neither an MEP curve nor a fitting.");
            }

            // For a FamilyInstance with a null MEPModel this line throws; ExportarArchivoJson only
            // calls it after checking MEPModel.
            return (curve == null) ? inst.MEPModel.ConnectorManager : curve.ConnectorManager;
        }
    }
}
