/*
 * One content-usage record: a manufacturer's current megabytes on a date, a user id and a day
 * label.
 */
using System;

namespace IxviRio.UpdateBIM.Core.Model
{
    public class FacturacionContenido
    {
        public Guid Id { get; set; }
        public Guid IdManufacturer { get; set; }
        public DateTime Fecha { get; set; }
        public int MBActual { get; set; }
        public Guid IdUsers { get; set; }
        public string Diatexto { get; set; }
    }
}
