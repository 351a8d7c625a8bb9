/*
 * Static lookups against the family catalogue database and the open Revit document. The text-file
 * checks and the family-name check put the Guid text straight into a SQL string, run it through
 * Conexiones.ConsultaSql and look only at the first row. The two type-list methods run a
 * parameterized query through AppCore.BdMelvilia. Any exception there is ignored, and they return
 * whatever they had read so far. Version strings are expected as underscore-separated parts, with
 * the family item Id in the second place.
 */
using Resources;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using IxviRio.UpdateBIM.Core;

using IxviRio.UpdateBIM.Revit.Utils;
using Autodesk.Revit.DB;
using IO = System.IO;

namespace IxviRio.UpdateBIM.Revit.ContentManager
{
    internal class QueryDB
    {
        /// <summary>
        /// Comprueba si la familia usa un fichero de texto
        /// </summary>
        internal static bool ExisteTxt(Guid idItem)
        {
            bool resultado = false;
            // Only items with Usetxt = 1 match, so false means either there is no such item or its
            // text option is off.
            string query = "SELECT Id FROM FamilyItem WHERE Usetxt = 1 AND Id = '" + idItem.ToString() + "'";
            DataTable datos = Conexiones.ConsultaSql(query);

            // A null table from ConsultaSql is treated the same as no rows.
            if (datos != null && datos.Rows.Count > 0)
            {
                resultado = true;
            }
            return resultado;
        }

        /// <summary>
        /// Me comprueba si el texo existe en un tipo especifico
        /// </summary>
        internal static bool ExisteTxtenTipo(Guid? idTipo)
        {
            bool resultado = false;
            // Goes from the type to its family item through FamilyItem_Tipos and keeps only items
            // with Usetxt = 1. A null idTipo becomes empty text in the query.
            string query = "SELECT FamilyItem.TxtFile FROM FamilyItem " +
                "INNER JOIN FamilyItem_Tipos ON FamilyItem.Id = FamilyItem_Tipos.IdFamilyItem " +
                "INNER JOIN Tipos ON FamilyItem_Tipos.IdTipos = Tipos.Id " +
                "WHERE FamilyItem.Usetxt = 1 AND FamilyItem_Tipos.IdTipos = '" + idTipo.ToString() + "'";
            DataTable datos = Conexiones.ConsultaSql(query);

            if (datos != null && datos.Rows.Count > 0)
            {
                // A NULL TxtFile comes back as DBNull, whose ToString is empty, so it counts as
                // having no file.
                if (!string.IsNullOrEmpty(datos.Rows[0].ItemArray[0].ToString()))
                {
                    resultado = true;
                }
            }

            return resultado;
        }

        /// <summary>
        /// Me comprueba si el archivo existe en la familia
        /// </summary>
        internal static bool ExisteTxtenFamily(Guid? idFamilyItem)
        {
            bool resultado = false;
            // Unlike ExisteTxtenTipo, this query does not filter on Usetxt, so it checks only that
            // TxtFile holds a value.
            string query = "SELECT FamilyItem.TxtFile FROM FamilyItem WHERE FamilyItem.Id = '" + idFamilyItem.ToString() + "'";
            DataTable datos = Conexiones.ConsultaSql(query);

            if (datos != null && datos.Rows.Count > 0)
            {
                if (!string.IsNullOrEmpty(datos.Rows[0].ItemArray[0].ToString()))
                {
                    resultado = true;
                }
            }

            return resultado;
        }

        /// <summary>
        /// Compruebo si el nombre de la familia es diferente con el que esta en la version, si es diferente el proyecto esta desactualizado y le activo el UniqueId
        /// </summary>
        internal static bool CompruebaSiNombreFamiliaEsDiferente(string nombreFamilia, string version)
        {
            bool resultado = false;
            // The version needs at least one '_'; without one, array[1] throws. Example:
            // "5_<guid>_abc" gives array[1] = "<guid>".
            string[] array = version.Split('_');
            // A second part that is not a Guid returns false without querying.
            if (!Guid.TryParse(array[1], out Guid idFamilia))
            {
                return resultado;
            }
            string query = "SELECT FamilyItem.Name FROM FamilyItem WHERE FamilyItem.Id = '" + idFamilia.ToString() + "'";
            DataTable datos = Conexiones.ConsultaSql(query);

            if (datos != null && datos.Rows.Count > 0)
            {
                // The names are compared exactly and case-sensitively. An item not found in the
                // database also yields false.
                if (datos.Rows[0].ItemArray[0].ToString() != nombreFamilia)
                {
                    return true;
                }
            }

            return resultado;
        }

        /// <summary>
        /// Obtiene la lista de TiposAdicionales
        /// </summary>
        internal static List<string> ObtenerTiposAdicionales(string version)
        {
            //Todos los del conjunto
            var tiposA = new List<string>();

            if (!string.IsNullOrEmpty(version))
            {
                // array[1] is passed as text without Guid parsing, with the same need for an
                // underscore as above.
                var array = version.Split('_');
                string query = @"SELECT Tipos.UniqueId FROM Tipos INNER JOIN FamilyItem_Tipos fit ON Tipos.Id = fit.IdTipos INNER JOIN FamilyItem fi ON fit.IdFamilyItem = fi.Id WHERE fi.Id = @IdFamilyItem";

                var parametros = new Dictionary<string, object>
                {
                    ["@IdFamilyItem"] = array[1]
                };

                // Any database error is ignored, and the caller gets the types read before it.
                try
                {
                    using (var result = AppCore.BdMelvilia.EjecutarConsulta(query, parametros, false))
                    {
                        if (result is not null && result.HasRows)
                        {
                            while (result.Read())
                            {

                                // A null UniqueId is stored as an empty string, so the list keeps
                                // one entry per row.
                                tiposA.Add(result["UniqueId"]?.ToString() ?? "");
                            }
                        }
                    }
                }
                catch (Exception)
                {
                }
            }

            return tiposA;

        }

        internal static Dictionary<string,string> ObtenerNombreTiposAdicionales(Guid idItem)
        {
            //Todos los del conjunto
            Dictionary<string, string> resultado = new Dictionary<string, string>();

            // Guid.Empty returns an empty dictionary without querying.
            if (idItem != Guid.Empty)
            {
                
                string query = @"SELECT Tipos.Name, Tipos.UniqueId FROM Tipos INNER JOIN FamilyItem_Tipos fit ON Tipos.Id = fit.IdTipos INNER JOIN FamilyItem fi ON fit.IdFamilyItem = fi.Id WHERE fi.Id = @IdFamilyItem";

                var parametros = new Dictionary<string, object>
                {
                    ["@IdFamilyItem"] = idItem
                };

                try
                {
                    using (var result = AppCore.BdMelvilia.EjecutarConsulta(query, parametros, false))
                    {
                        if (result is not null && result.HasRows)
                        {
                            while (result.Read())
                            {

                                // Dictionary.Add throws on a repeated type name. The empty catch
                                // below then stops reading, so the dictionary holds only the rows
                                // before the repeat.
                                resultado.Add(result["Name"]?.ToString() ?? "", result["UniqueId"]?.ToString() ?? "");
                            }
                        }
                    }
                }
                catch (Exception)
                {
                }
            }

            return resultado;
        }

        public static bool TypeExist(Document doc, string typeName)
        {
            // With no document or no name to look for, the answer is false.
            if (doc == null) 
            {
                return false;
            }

            if (string.IsNullOrEmpty(typeName)) 
            {
                return false;
            }

            FilteredElementCollector filteredElementCollector = new FilteredElementCollector(doc);
            // ElementType covers every type in the project, both loaded family types and system
            // types.
            filteredElementCollector.OfClass(typeof(ElementType));

            // The comparison ignores case, so "Tipo A" matches an existing "tipo a".
            bool elementExist = filteredElementCollector.Cast<ElementType>()
            .Any(x => x.Name.Equals(typeName, StringComparison.OrdinalIgnoreCase));

            return elementExist;
        }
    }
}
