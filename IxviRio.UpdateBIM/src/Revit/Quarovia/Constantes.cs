using System;

namespace IxviRio.UpdateBIM.Revit.Quarovia
{
    /// <summary>
    /// Holds fixed values shared by the Quarovia parameter checks.
    /// </summary>
    internal static class Constantes
    {
        // ID de la empresa que fabrica los objetos. Se necesita en las comprobaciones de los 
        // parámetros Quarovia y Parámetros compartidos.
        internal static Guid idManufacturer = new Guid("ed6e9beb-f0e6-45a9-b394-812094b23dd2");
    }
}
