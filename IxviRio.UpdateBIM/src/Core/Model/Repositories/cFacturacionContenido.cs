/*
 * Loads FacturacionContenido rows into FacturacionContenido objects. Select runs the fixed _SELECT
 * over the whole table, while SelectManufacturerMes runs whatever SQL the caller passes. Both map
 * each row through NuevoFacturacionContenido and return true whenever a reader is obtained, even
 * with no rows. On an exception they show the error and return false, keeping the rows read so
 * far.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;

namespace IxviRio.UpdateBIM.Core.Model.Repositories
{
    public class cFacturacionContenido
    {
        public const string _SELECT = "SELECT FacturacionContenido.Id, FacturacionContenido.IdManufacturer, FacturacionContenido.Fecha, FacturacionContenido.MBActual, FacturacionContenido.IdUsers FROM FacturacionContenido";
        public static bool Select(out List<FacturacionContenido> lstSistemas)
        {
            bool devolver = false;
            lstSistemas = new List<FacturacionContenido>();
            string sSql = _SELECT;
            try
            {
                using (SqlDataReader dr = AppCore.BdMelvilia.EjecutarConsulta(sSql, null, false))
                {
                    if (dr != null)
                    {
                        while (dr.Read())
                        {
                            lstSistemas.Add(NuevoFacturacionContenido(dr));
                        }
                        devolver = true;
                    }
                }
            }
            catch (Exception ex)
            {
                Mensajes.MostrarError(ex);
            }
            return devolver;
        }
        /// <summary>
        /// sSql runs unchanged, so it must return the columns Id, IdManufacturer, Fecha, MBActual
        /// and IdUsers that NuevoFacturacionContenido reads by name.
        /// </summary>
        public static bool SelectManufacturerMes(out List<FacturacionContenido> lstSistemas, string sSql, string manufacturerId, string fechainiciomes)
        {
            bool devolver = false;
            lstSistemas = new List<FacturacionContenido>();

            try
            {
                using (SqlDataReader dr = AppCore.BdMelvilia.EjecutarConsulta(sSql, null, false))
                {
                    if (dr != null)
                    {
                        while (dr.Read())
                        {
                            lstSistemas.Add(NuevoFacturacionContenido(dr));
                        }
                        devolver = true;
                    }
                }
            }
            catch (Exception ex)
            {
                Mensajes.MostrarError(ex);
            }
            return devolver;
        }
        private static FacturacionContenido NuevoFacturacionContenido(SqlDataReader reader)
        {
            // Fecha is cast without DbNullToNull, so every row needs a date there; a DBNull value
            // makes the cast throw, and the calling method's catch ends the read.
            return new FacturacionContenido
            {
                Id = (Guid)Conversion.DbNullToNull(reader["Id"]),
                IdManufacturer = (Guid)Conversion.DbNullToNull(reader["IdManufacturer"]),
                Fecha = (DateTime)reader["Fecha"],
                MBActual = (Int32)Conversion.DbNullToNull(reader["MBActual"]),
                IdUsers =(Guid)Conversion.DbNullToNull(reader["IdUsers"])
            };
        }
    }
}
