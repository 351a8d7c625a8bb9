/*
 * A chart point for user counts, built by NewRow from a date and a user count, with the date cut
 * to its two-digit day, so 5 March becomes "05".
 */
using System;

namespace IxviRio.UpdateBIM.Core.Model
{
    public class FacturacionUsuariosGrafico
    {
        public object Rows;
        public string Fecha { get; set; }

        public int Users { get; set; }

        public static FacturacionUsuariosGrafico NewRow(DateTime Fecha, int usersActual)
        {
            return new FacturacionUsuariosGrafico
            {
                Fecha = ((DateTime)Conversion.DbNullToNull(Fecha)).ToString("dd"),
                Users = (int)Conversion.DbNullToNull(usersActual)
            };
        }
    }
}
