/*
 * Loads the parameter categories linked to one Parameter_Manufacturer row. SelectCategory
 * completes the shared SQL prefix with the given id and runs it through AppCore.BdMelvilia. It
 * then builds one ParameterCategory per row with NewParameterCategory. Errors are shown through
 * Mensajes and reported as a false return.
 */
using System;
using System.Collections.Generic;

namespace IxviRio.UpdateBIM.Core.Model.Repositories
{
    public class cParameterCategory
    {
        /// <summary>
        /// Ends at the WHERE column, so callers must append the comparison, as SelectCategory does
        /// with " = '&lt;guid&gt;'".
        /// </summary>
        public const String _SELECT = "SELECT ParameterCategory.Id, ParameterCategory.Category, ParameterCategory.IdRevitCategory FROM ParameterCategory INNER JOIN ParameterManufacturer_ParameterCategory ON ParameterCategory.Id = ParameterManufacturer_ParameterCategory.IdParameterCategory INNER JOIN Parameter_Manufacturer ON ParameterManufacturer_ParameterCategory.IdParameterManufacturer = Parameter_Manufacturer.Id WHERE Parameter_Manufacturer.Id";

        public static bool SelectCategory(out List<ParameterCategory> lstParameterCategory, Guid guid)
        {
            bool r = false;
            lstParameterCategory = new List<ParameterCategory>();
            string strQuery = _SELECT;
            // Guid.ToString yields the default 36-character hyphenated form.
            strQuery += " = '" + guid.ToString() + "'";
            try
            {
                using (var reader = AppCore.BdMelvilia.EjecutarConsulta(strQuery, null, false))
                {
                    if (reader != null)
                    {
                        while (reader.Read())
                        {
                            lstParameterCategory.Add(NewParameterCategory(reader));
                        }

                        // True whenever a reader came back, even with no matching rows; the caller
                        // then gets an empty list.
                        r = true;
                    }
                }
            }
            catch (Exception ex)
            {
                // On error the list keeps any rows read before the failure, and false is returned.
                Mensajes.MostrarError(ex);
            }

            return r;
        }

        private static ParameterCategory NewParameterCategory(System.Data.SqlClient.SqlDataReader reader)
        {
            return new ParameterCategory()
            {
                Id = (Guid)Conversion.DbNullToNull(reader["Id"]),
                Category = (string)Conversion.DbNullToNull(reader["Category"]),
                IdRevitCategory = (int)Conversion.DbNullToNull(reader["IdRevitCategory"])
            };
        }
    }
}
