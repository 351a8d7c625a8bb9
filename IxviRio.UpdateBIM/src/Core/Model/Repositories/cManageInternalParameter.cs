/*
 * Reads the ManageInternalParameter rows whose Id matches a given value and maps each one through
 * NewParameter.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;

namespace IxviRio.UpdateBIM.Core.Model.Repositories
{
    public class cManageInternalParameter
    {
        //Columns
        public const string _SELECT = "SELECT Id, IdCodigo, IdName, IdValue FROM ManageInternalParameter";

        /// <summary>
        /// Get list of ManageInternalParameter
        /// </summary>
        /// <param name="lstManageInternalParameter">List returned type ManageInternalParameter</param>
        /// <param name="Id">Id</param>
        /// <returns>List of ManageInternalParameter</returns>

        public static bool SelectParameter(out List<ManageInternalParameter> lstManageInternalParameter, Guid Id)
        {
            // True whenever a reader is obtained, even with no matching row; on an exception the
            // error is shown and the method returns false.
            bool devolver = false;
            lstManageInternalParameter = new List<ManageInternalParameter>();

            string sSql = _SELECT + " WHERE Id = @Id";
            Dictionary<string, object> parametros = new Dictionary<string, object> { { "@Id", Id } };
            try
            {
                using (SqlDataReader dr = AppCore.BdMelvilia.EjecutarConsulta(sSql, parametros, false))
                {
                    if (dr != null)
                    {
                        while (dr.Read())
                        {
                            lstManageInternalParameter.Add(NewParameter(dr));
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

        private static ManageInternalParameter NewParameter(SqlDataReader reader)
        {
            // Unboxing casts need the exact type, so IdCodigo must come back as a 64-bit integer
            // (SQL bigint); a boxed int would make the (long) cast throw. IdName and IdValue must
            // be strings.
            return new ManageInternalParameter
            {
                Id = (Guid)Conversion.DbNullToNull(reader["Id"]),
                IdCodigo = (long)Conversion.DbNullToNull(reader["IdCodigo"]),
                IdName = (String)Conversion.DbNullToNull(reader["IdName"]),
                IdValue = (String)Conversion.DbNullToNull(reader["IdValue"])
            };
        }
    }
}
