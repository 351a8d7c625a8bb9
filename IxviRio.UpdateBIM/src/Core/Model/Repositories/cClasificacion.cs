/*
 * Writes a document's classification back to the Document table and replaces its subcategory rows
 * with the ones held by the ManageFamilyItem. InsertClasificacionDocument first confirms that the
 * document exists as exactly one row. It then updates the classification columns, deletes any
 * existing DocumentSubcategory rows and inserts the current set in a single parameterised batch.
 * Texto turns every value into text before it reaches a parameter.
 */
using IxviRio.UpdateBIM.Manage.Model;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;

namespace IxviRio.UpdateBIM.Core.Model.Repositories

{
    public class cClasificacion
    {
        /// <summary>
        /// Column list for reading Document rows; InsertClasificacionDocument uses only the first
        /// column, Id, from the result.
        /// </summary>
        internal const string _SELECT_document = "SELECT Id, Name, MD5, IdData, VersionRevit, IsInsertable, File_Extension, Revit_Category, Host, Element_Type, Placement_Type FROM Document";

        /// <summary>
        /// Inserta la clasificación del documento asociado al targetItem del administrador 
        /// </summary>
        /// <param name="manageFamilyItem">get of document</param>
        /// <returns>bool</returns>
        public static bool InsertClasificacionDocument(ManageFamilyItem manageFamilyItem)
        {
            // Stays false when Clasifica is null, when the document lookup does not return exactly
            // one row, or when any step throws; it becomes true only after the subcategory step
            // finishes.
            bool devolver = false;

            if (manageFamilyItem.Clasifica != null)
            {
                //Obtengo valores para insert de sistema
                string sIdDocument = manageFamilyItem.IdDocument.ToString();
                string sSQL;

                sSQL = _SELECT_document;
                sSQL += " WHERE Id = '" + sIdDocument + "'";
                try
                {
                    DataTable dtDocument = new DataTable();
                    dtDocument = Conexiones.ConsultaSql(sSQL);
                    // Zero rows and duplicate Ids both skip every write, so the method returns
                    // false.
                    if (dtDocument != null && dtDocument.Rows.Count == 1)
                    {
                        string sId = dtDocument.Rows[0].ItemArray[0].ToString();
                        sSQL = "UPDATE DOCUMENT SET VersionRevit = @VersionRevit, " +
                            "File_Extension = @File_Extension, " +
                            "Revit_Category = @Revit_Category, " +
                            "Host = @Host, " +
                            "Element_Type = @Element_Type, " +
                            "Placement_Type = @Placement_Type " +
                            "WHERE Id = @Id";
                        var parametros = new Dictionary<string, object>
                        {
                            { "@VersionRevit", Texto(manageFamilyItem.VersionRevit) },
                            { "@File_Extension", Texto(manageFamilyItem.Clasifica.File_Extension) },
                            { "@Revit_Category", Texto(manageFamilyItem.Clasifica.Revit_Category) },
                            { "@Host", Texto(manageFamilyItem.Clasifica.Host) },
                            { "@Element_Type", Texto(manageFamilyItem.Clasifica.Element_Type) },
                            { "@Placement_Type", Texto(manageFamilyItem.Clasifica.Placement_Type) },
                            { "@Id", sId }
                        };
                        // The reader is opened only to execute the UPDATE and is disposed at once;
                        // nothing is read from it.
                        using (SqlDataReader dr = AppCore.BdMelvilia.EjecutarConsulta(sSQL, parametros, false))
                        {
                        }
                        //INSERT subCategorias del documento
                        if (manageFamilyItem.Clasifica != null)
                        {
                            sSQL = "SELECT Id from DocumentSubcategory WHERE IdDocument = '" + sId + "'";
                            try
                            {
                                dtDocument = Conexiones.ConsultaSql(sSQL);
                            }
                            catch (Exception)
                            {
                                throw;
                            }
                            if (dtDocument != null && dtDocument.Rows.Count > 0)
                            {
                                // Old subcategory rows are removed before the inserts so the
                                // document ends up with only the current set; without this step
                                // the previous rows would remain alongside the new ones.
                                sSQL = "DELETE DocumentSubcategory WHERE IdDocument = '" + sId + "'";
                                try
                                {
                                    Conexiones.ConsultaSql(sSQL);
                                }
                                catch (Exception)
                                {
                                    throw;
                                }
                            }
                            sSQL = string.Empty;
                            var parametrosSub = new Dictionary<string, object>
                            {
                                { "@IdDocument", sId }
                            };
                            // Suffix that keeps parameter names unique within the batch: with two
                            // subcategories the SQL uses @Type0, @Subcategory0 and @Value0, then
                            // @Type1, @Subcategory1 and @Value1, all sharing the single
                            // @IdDocument.
                            int indice = 0;
                            // A null SubCategoryFamily is treated as empty, so sSQL stays empty
                            // and no insert runs.
                            foreach (ManageSubCategoryFamily document in manageFamilyItem.Clasifica.SubCategoryFamily ?? Enumerable.Empty<ManageSubCategoryFamily>())
                            {
                                sSQL = sSQL + "INSERT INTO DocumentSubcategory (IdDocument, Type, Subcategory, Value) "
                                    + "VALUES (@IdDocument, @Type" + indice + ", @Subcategory" + indice + ", @Value" + indice + ") ";
                                parametrosSub.Add("@Type" + indice, Texto(document.Type));
                                parametrosSub.Add("@Subcategory" + indice, Texto(document.Parameter));
                                parametrosSub.Add("@Value" + indice, Texto(document.Value));
                                indice++;
                            }
                            if (!String.IsNullOrEmpty(sSQL))
                            {
                                try
                                {
                                    using (SqlDataReader dr = AppCore.BdMelvilia.EjecutarConsulta(sSQL, parametrosSub, false))
                                    {
                                    }
                                    devolver = true;
                                }
                                catch (Exception)
                                {
                                    throw;
                                }
                            }
                            else
                            {
                                // An empty subcategory list still counts as success, since the old
                                // rows have already been cleared.
                                devolver = true;
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Exceptions rethrown by the inner blocks land here; the error is shown to the
                    // user and the method returns false.
                    Mensajes.MostrarError(ex);
                }
            }

            return devolver;
        }

        /// <summary>
        /// Converts a value to its string form, or to an empty string when it is null, so a missing
        /// classification property is written as "" instead of null.
        /// </summary>
        private static object Texto(object valor)
        {
            return valor?.ToString() ?? string.Empty;
        }
    }
}
