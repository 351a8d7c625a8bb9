/*
 * Loads every FacturacionUsuarios row into a list through NuevoFacturacionUsuarios. Select returns
 * true whenever a reader is obtained, even for an empty table. On an exception it shows the error
 * and returns false, and the list keeps the rows read before the failure.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;

namespace IxviRio.UpdateBIM.Core.Model.Repositories
{
    public class cFacturacionUsuarios
    {
        public const string _SELECT = "SELECT FacturacionUsuarios.Id, FacturacionUsuarios.IdManufacturer, FacturacionUsuarios.Fecha, FacturacionUsuarios.UsersActual, FacturacionUsuarios.IdUsers FROM FacturacionUsuarios";
        public static bool Select(out List<FacturacionUsuarios> lstSistemas)
        {
            bool devolver = false;
            lstSistemas = new List<FacturacionUsuarios>();
            string sSql = _SELECT;
            try
            {
                using (SqlDataReader dr = AppCore.BdMelvilia.EjecutarConsulta(sSql, null, false))
                {
                    if (dr != null)
                    {
                        while (dr.Read())
                        {
                            lstSistemas.Add(NuevoFacturacionUsuarios(dr));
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
        private static FacturacionUsuarios NuevoFacturacionUsuarios(SqlDataReader reader)
        {
            // Each column is read by name and passes through DbNullToNull before its cast, so the
            // names here must match those in _SELECT.
            return new FacturacionUsuarios
            {
                Id = (Guid)Conversion.DbNullToNull(reader["Id"]),
                IdManufacturer = (Guid)Conversion.DbNullToNull(reader["IdManufacturer"]),
                Fecha = (DateTime)Conversion.DbNullToNull(reader["Fecha"]),
                UsersActual = (Int32)Conversion.DbNullToNull(reader["UsersActual"]),
                IdUsers = (Guid)Conversion.DbNullToNull(reader["IdUsers"])
            };
        }
    }
}
