/*
 * Read-only lookups against the catalog database through AppCore.BdMelvilia.EjecutarConsulta with
 * named parameters, plus one check against the open Revit document. Several methods take a version
 * string of the form manufacturer_item_MD5 and use its middle segment as the FamilyItem id. Every
 * database method catches all exceptions inside its try block, so a failed query yields false or
 * an empty collection rather than an error.
 */
using IxviRio.UpdateBIM.Core;
using Autodesk.Revit.DB;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using static IxviRio.UpdateBIM.Core.AppCore;

namespace IxviRio.UpdateBIM.Revit.ContentManager
{
    internal class QueryDB
    {
        /// <summary>
        /// True only when a FamilyItem with this id exists and has Usetxt = 1; any row at all is
        /// enough.
        /// </summary>
        internal static bool ExisteTxt(Guid idItem)
        {
            bool existeTxtenItem = false;
            string sqlText = @"SELECT Id FROM FamilyItem WHERE Usetxt = 1 AND Id = @idItem";

            var parameters = new Dictionary<string, object>
            {
                { "@idItem", idItem }
            };

            try
            {
                using (var dr = AppCore.BdMelvilia.EjecutarConsulta(sqlText, parameters, false))
                {
                    if (dr != null && dr.HasRows)
                    {
                        existeTxtenItem = true;
                    }
                }
            }
            catch (Exception) { }
            return existeTxtenItem;
        }

        /// <summary>
        /// True when any family item of this type has Usetxt = 1 and a non-empty TxtFile; a NULL
        /// column reads as an empty string.
        /// </summary>
        internal static bool ExisteTxtenTipo(Guid? idTipo)
        {
            bool existeEnTipo = false;
            string sqlText = @"
        SELECT FamilyItem.TxtFile 
        FROM FamilyItem 
        INNER JOIN FamilyItem_Tipos ON FamilyItem.Id = FamilyItem_Tipos.IdFamilyItem 
        INNER JOIN Tipos ON FamilyItem_Tipos.IdTipos = Tipos.Id 
        WHERE FamilyItem.Usetxt = 1 AND FamilyItem_Tipos.IdTipos = @idTipo";

            var parameters = new Dictionary<string, object>
        {
            { "@idTipo", idTipo.ToString() }
        };

            try
            {
                using (var dr = AppCore.BdMelvilia.EjecutarConsulta(sqlText, parameters, false))
                {
                    if (dr != null && dr.HasRows)
                    {
                        while (dr.Read())
                        {
                            if (!string.IsNullOrEmpty(dr["TxtFile"].ToString()))
                            {
                                existeEnTipo = true;
                                break;
                            }
                        }
                    }
                }
            }
            catch (Exception) { }

            return existeEnTipo;
        }

        internal static bool ExisteTxtenFamily(Guid? idFamilyItem)
        {
            bool existeenFamily = false;
            string sqlText = @"SELECT FamilyItem.TxtFile FROM FamilyItem WHERE FamilyItem.Id = @idFamilyItem";

            var parameters = new Dictionary<string, object>
        {
            { "@idFamilyItem", idFamilyItem.ToString() }
        };

            try
            {
                using (var dr = AppCore.BdMelvilia.EjecutarConsulta(sqlText, parameters, false))
                {
                    if (dr != null && dr.HasRows)
                    {
                        while (dr.Read())
                        {
                            if (!string.IsNullOrEmpty(dr["TxtFile"].ToString()))
                            {
                                existeenFamily = true;
                                break;
                            }
                        }
                    }
                }
            }
            catch (Exception) { }
            return existeenFamily;
        }

        /// <summary>
        /// For version "m_i_h" the id looked up is "i". The split runs before the try, so a version
        /// without '_' throws IndexOutOfRangeException to the caller. No matching row returns
        /// false; only a stored name different from nombreFamilia returns true.
        /// </summary>
        internal static bool CompruebaSiNombreFamiliaEsDiferente(string nombreFamilia, string version)
        {
            bool existediferencia = false;
            string[] parts = version.Split('_');

            string sqlText = @"SELECT FamilyItem.Name FROM FamilyItem WHERE FamilyItem.Id = @idFamilyItem";

            var parameters = new Dictionary<string, object>
            {
                { "@idFamilyItem", parts[1] }
            };
            try
            {
                using (var dr = AppCore.BdMelvilia.EjecutarConsulta(sqlText, parameters, false))
                {
                    if (dr != null && dr.HasRows)
                    {
                        while (dr.Read())
                        {
                            if (dr["Name"].ToString() != nombreFamilia)
                            {
                                existediferencia = true;
                                break;
                            }
                        }
                    }
                }
            }
            catch (Exception) { }
            return existediferencia;
        }

        /// <summary>
        /// Returns the UniqueId of every type linked to the version's family item; a null or empty
        /// version gives an empty list.
        /// </summary>
        internal static List<string> ObtenerTiposAdicionales(string version)
        {
            List<string> idTipos = new List<string>();

            if (!string.IsNullOrEmpty(version))
            {
                string[] parts = version.Split('_');

                string sqlText = @"
            SELECT Tipos.UniqueId 
            FROM Tipos 
            INNER JOIN FamilyItem_Tipos fit ON Tipos.Id = fit.IdTipos 
            INNER JOIN FamilyItem fi ON fit.IdFamilyItem = fi.Id 
            WHERE fi.Id = @IdFamilyItem";

                var parameters = new Dictionary<string, object>
            {
                { "@IdFamilyItem", parts[1] }
            };

                try
                {
                    using (var dr = AppCore.BdMelvilia.EjecutarConsulta(sqlText, parameters, false))
                    {
                        if (dr != null && dr.HasRows)
                        {
                            while (dr.Read())
                            {
                                idTipos.Add(dr["UniqueId"].ToString());
                            }
                        }
                    }
                }
                catch (Exception) { }
            }

            return idTipos;
        }

        /// <summary>
        /// Maps type name to UniqueId for the item; Guid.Empty gives an empty dictionary. Two types
        /// with the same name make Add throw, the exception is caught, and the rows read before it
        /// are kept.
        /// </summary>
        internal static Dictionary<string, string> ObtenerNombreTiposAdicionales(Guid idItem)
        {
            Dictionary<string, string> tipos = new Dictionary<string, string>();
            if (idItem != Guid.Empty)
            {
                string sqlText = @"
            SELECT Tipos.Name, Tipos.UniqueId 
            FROM Tipos 
            INNER JOIN FamilyItem_Tipos fit ON Tipos.Id = fit.IdTipos 
            INNER JOIN FamilyItem fi ON fit.IdFamilyItem = fi.Id 
            WHERE fi.Id = @IdFamilyItem";

                var parameters = new Dictionary<string, object>
            {
                { "@IdFamilyItem", idItem }
            };

                try
                {
                    using (var dr = AppCore.BdMelvilia.EjecutarConsulta(sqlText, parameters, false))
                    {
                        if (dr != null && dr.HasRows)
                        {
                            while (dr.Read())
                            {
                                tipos.Add(dr["Name"].ToString(), dr["UniqueId"].ToString());
                            }
                        }
                    }
                }
                catch (Exception) { }

            }

            return tipos;
        }

        /// <summary>
        /// Matches any element type in the document, of any category or family, ignoring case.
        /// </summary>
        public static bool TypeExist(Document doc, string typeName)
        {
            if (doc == null || string.IsNullOrEmpty(typeName))
            {
                return false;
            }

            FilteredElementCollector collector = new FilteredElementCollector(doc);
            collector.OfClass(typeof(ElementType));

            return collector.Cast<ElementType>().Any(e => e.Name.Equals(typeName, StringComparison.OrdinalIgnoreCase));
        }

    }
}
