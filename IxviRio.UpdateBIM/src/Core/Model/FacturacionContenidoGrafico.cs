/*
 * A chart point for content usage, built by NewRow from a date and a megabyte count, with the date
 * cut to its two-digit day, so 5 March becomes "05".
 */
using System;

namespace IxviRio.UpdateBIM.Core.Model
{
    public class FacturacionContenidoGrafico
    {
        public object Rows;
        public string Fecha { get; set; }

        public int MB { get; set; }
        public static FacturacionContenidoGrafico NewRow(DateTime Fecha, int mbactual)
        {
            return new FacturacionContenidoGrafico
            {
                Fecha = ((DateTime)Conversion.DbNullToNull(Fecha)).ToString("dd"),
                MB = (int)Conversion.DbNullToNull(mbactual)
            };
        }
    }
}
