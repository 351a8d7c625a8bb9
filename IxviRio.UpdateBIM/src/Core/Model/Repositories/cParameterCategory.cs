/*
 * Loads the categories linked to one Parameter_Manufacturer row. SelectCategory completes the
 * open-ended _SELECT text with the quoted guid, runs it, and maps each row through
 * NewParameterCategory. It returns true only when a reader came back. Errors are shown through
 * Mensajes.MostrarError and leave the method returning false.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;

namespace IxviRio.UpdateBIM.Core.Model.Repositories
{
    public class cParameterCategory
    {
        /// <summary>
        /// The text stops at "WHERE Parameter_Manufacturer.Id" with no operator, so a caller must
        /// append the comparison, as SelectCategory does with " = '&lt;guid&gt;'".
        /// </summary>
        public const string _SELECT = "SELECT ParameterCategory.Id, ParameterCategory.Category, ParameterCategory.IdRevitCategory FROM ParameterCategory INNER JOIN ParameterManufacturer_ParameterCategory ON ParameterCategory.Id = ParameterManufacturer_ParameterCategory.IdParameterCategory INNER JOIN Parameter_Manufacturer ON ParameterManufacturer_ParameterCategory.IdParameterManufacturer = Parameter_Manufacturer.Id" +
            " WHERE Parameter_Manufacturer.Id";

        #region Metodos SELECT

        public static Boolean SelectCategory(out List<ParameterCategory> lstParameterCategory, Guid guid)
        {
            var resultado = false;
            lstParameterCategory = new List<ParameterCategory>();
            string consulta = _SELECT;
            consulta = consulta + " = '" + guid.ToString() + "'";
            try
            {
                using (var lector = AppCore.BdMelvilia.EjecutarConsulta(consulta))
                {
                    // A null reader leaves the result false and the list empty.
                    if (lector != null)
                    {
                        while (lector.Read())
                            lstParameterCategory.Add(NewParameterCategory(lector));

                        // True even when zero rows matched, so an empty list with true means "no
                        // categories", not a failure.
                        resultado = true;
                    }
                }
            }
            catch (Exception ex)
            {
                Mensajes.MostrarError(ex);
            }
            return resultado;
        }

        #endregion Metodos SELECT

        #region Metodos Privados

        /// <summary>
        /// Each column goes through DbNullToNull and is then unboxed with an explicit cast. An
        /// exception here escapes to SelectCategory's catch, which keeps the rows already added and
        /// returns false.
        /// </summary>
        private static ParameterCategory NewParameterCategory(SqlDataReader reader)
        {
            return new ParameterCategory
            {
                Id = (Guid)reader["Id"].DbNullToNull(),
                Category = (String)reader["Category"].DbNullToNull(),
                IdRevitCategory = (int)reader["IdRevitCategory"].DbNullToNull(),
            };
        
        }

        #endregion Metodos Privados
    }
}
