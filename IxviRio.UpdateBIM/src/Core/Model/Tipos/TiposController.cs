/*
 * Both queries join Tipos to FamilyItem_Tipos, so a type name matches only within the given family
 * item. GetTipeFromName reads the first matching row into a Tipo through ReadTipo, while
 * IsTypeInFamily only tests whether such a row exists. Both return false when nothing matches or
 * when an exception occurs, and show no message.
 */
using IxviRio.UpdateBIM.Core;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Windows;

namespace IxviRio.UpdateBIM.Core.Model.Tipos
{
    /// <summary>
    /// Looks up family types by name and by family item through parameterised queries on
    /// AppCore.BdMelvilia.
    /// </summary>
    public class TiposController
    {
        /// <summary>
        /// When nothing matches, type is still a new empty Tipo rather than null. With several
        /// matching rows, only the first returned is read, and the query sets no order.
        /// </summary>
        public static bool GetTipeFromName(out Tipo type, string name, Guid idFamilyItem)
        {
            type = new Tipo();
            bool bRet = false;
            string sSql = "SELECT t.Id, t.Name, t.IdImageDocument, t.UniqueId, t.OriginalName, t.IdImageBumpDocument, t.Description FROM Tipos t " +
                            "INNER JOIN FamilyItem_Tipos fit ON t.Id = fit.IdTipos WHERE fit.IdFamilyItem = @IdFamilyItem AND t.Name = @Name";
            var parametros = new Dictionary<string, object>
            {
                { "@IdFamilyItem", idFamilyItem },
                { "@Name", name }
            };
            try
            {
                using (SqlDataReader oReader = AppCore.BdMelvilia.EjecutarConsulta(sSql, parametros, false))
                {
                    if (oReader != null && oReader.HasRows)
                    {
                        if (oReader.Read())
                        {
                            type = ReadTipo(oReader);
                            bRet = true;
                        }
                    }
                }
            }
            catch (Exception)
            {
                return bRet;
            }
            return bRet;
        }

        internal static bool IsTypeInFamily(string name, Guid idItem)
        {
            bool bRet = false;
            string sSql = "SELECT t.Name FROM Tipos t " +
                "INNER JOIN FamilyItem_Tipos fit ON t.Id = fit.IdTipos WHERE name = @Name AND fit.IdFamilyItem = @IdItem";
            var parametros = new Dictionary<string, object>
            {
                { "@IdItem", idItem },
                { "@Name", name }
            };
            try
            {
                using (SqlDataReader oReader = AppCore.BdMelvilia.EjecutarConsulta(sSql, parametros, false))
                {
                    if (oReader != null && oReader.HasRows)
                    {
                        if (oReader.Read())
                        {
                            bRet = true;
                        }
                    }
                }
            }
            catch (Exception)
            {
                return bRet;
            }
            return bRet;
        }

        /// <summary>
        /// Id is cast directly, so it must not be DBNull. For the text columns the indexer returns
        /// DBNull.Value rather than null for SQL NULL, and DBNull.ToString() gives "", so those
        /// properties become empty strings either way.
        /// </summary>
        private static Tipo ReadTipo(SqlDataReader reader)
        {
            Tipo tipo = new Tipo
            {
                Id = (Guid)reader["Id"],
                Name = reader["Name"]?.ToString() ?? string.Empty,
                IdImageDocument = (Guid?)Conversion.DbNullToNull(reader["IdImageDocument"]),
                UniqueId = reader["UniqueId"]?.ToString() ?? string.Empty,
                OriginalName = reader["OriginalName"]?.ToString() ?? string.Empty,
                IdImageBumpDocument = (Guid?)Conversion.DbNullToNull(reader["IdImageBumpDocument"])
            };

            return tipo;
        }
    }
}
