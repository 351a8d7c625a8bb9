/*
 * Data shapes that describe a Revit family type as plain values. GenerarJson carries the family
 * and type names, three dimensions, insertion offsets, placement type, rotation axis and a list of
 * connectors.
 */
using Autodesk.Revit.DB;
using System.Collections.Generic;

namespace IxviRio.UpdateBIM.Core.Model
{
    public class GenerarJson
    {
        public string FamiliaNombre { get; set; }
        public string TipoNombre { get; set; }
        public double DimensionX { get; set; }
        public double DimensionY { get; set; }
        public double DimensionZ { get; set; }
        public double DesplazamientoInsercionX { get; set; }
        public double DesplazamientoInsercionY { get; set; }
        public double DesplazamientoInsercionZ { get; set; }
        public string PlacementType { get; set; }
        public string EjeRotacion { get; set; }
        public List<Conectores> Conectores { get; set; }
    }

    /// <summary>
    /// One connector: its angle, domain, direction, type and system types, its shape and size as a
    /// radius or a width and height, offsets along X, Y and Z, and its orientation as three Revit
    /// XYZ basis vectors.
    /// </summary>
    public class Conectores
    {
        public int Id { get; set; }
        public double Angulo { get; set; }
        public string Descripcion { get; set; }
        public string Domain { get; set; }
        public string Direction { get; set; }
        public string ConectorType { get; set; }
        public string DuctSystemType { get; set; }
        public string PipeSystemType { get; set; }
        public string Shape { get; set; }
        public double Radius { get; set; }
        public double Width { get; set; }
        public double Height { get; set; }
        /// <summary>
        /// Flow is nullable, so a missing flow value stays distinct from a flow of zero.
        /// </summary>
        public double? Flow { get; set; }
        public double DesplazamientoX { get; set; }
        public double DesplazamientoY { get; set; }
        public double DesplazamientoZ { get; set; }
        public XYZ BasisX { get; set; }
        public XYZ BasisY { get; set; }
        public XYZ BasisZ { get; set; }
    }
}
