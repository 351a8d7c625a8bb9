//Gestiona datos de parámetro mostrado en el explorador de parámetros

using System;

namespace IxviRio.UpdateBIM.Revit
{
    /// <summary>
    /// A parameter row, keyed by Guid. Its value is kept as text.
    /// </summary>
    public class DatosParametro
    {
        public Guid Id { get; set; }
        public string Nombre { get; set; }
        public string Valor { get; set; }
    }
}
