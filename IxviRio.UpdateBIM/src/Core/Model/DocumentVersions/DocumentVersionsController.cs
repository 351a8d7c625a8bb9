/*
 * Queries and writes the FamilyItem_Document_Version and Document tables through
 * AppCore.BdMelvilia with named parameters. The three query methods share one pattern: set the out
 * value to a default, read the result inside a using block so the reader is closed, and return
 * true only when the query gave a usable result. Exceptions are caught and reported through
 * Mensajes.MostrarError instead of propagating. InsertNewVersionGroup runs two steps in order:
 * insert the Document to obtain its generated Id, then link it to the item through
 * cManageFamilyItem.insertarFamilyItem_Document.
 */
using IxviRio.UpdateBIM.Auth.Wordpress;
using IxviRio.UpdateBIM.Manage.Model;
using IxviRio.UpdateBIM.Manage.Model.Repositories;
using IxviRio.UpdateBIM.Revit;
using System;
using System.Collections.Generic;
using System.IO;

namespace IxviRio.UpdateBIM.Core.Model.DocumentVersions
{
    /// <summary>
    /// The Revit versions stored for an item: one active (Estado = 1) FamilyItem_Document_Version
    /// row per item and version. Each query method returns false only when the query fails.
    /// </summary>
    public class DocumentVersionsController
    {
        /// <summary>
        /// unicaVersion is true when the item has no active version other than versionRevit.
        /// </summary>
        public static bool IsUnicaVersion(out bool unicaVersion, Guid idItem, string versionRevit)
        {
            // Set before the query because an out parameter must be assigned on every path,
            // including the catch.
            unicaVersion = false;
            var resultado = false;
            // Counts active rows of other versions; zero means versionRevit is the only one, or
            // that the item has no active version at all.
            string consulta = "SELECT COUNT(*) AS Versiones FROM FamilyItem_Document_Version WHERE IdFamilyItem = @IdFamilyItem AND VersionRevit <> @VersionRevit AND Estado = 1";
            // A null versionRevit is sent as an empty string.
            Dictionary<string, object> pars = new Dictionary<string, object>
            {
                { "@IdFamilyItem", idItem },
                { "@VersionRevit", versionRevit ?? "" }
            };

            try
            {
                using (var reader = AppCore.BdMelvilia.EjecutarConsulta(consulta, pars))
                {
                    if (reader != null && reader.Read())
                    {
                        // For example, active rows for 2021 and 2024 with versionRevit 2024 count
                        // 1, so unicaVersion is false.
                        unicaVersion = Convert.ToInt32(reader["Versiones"]) == 0;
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

        /// <summary>
        /// existsDocumentVersion is true when the item has an active version for versionRevit.
        /// </summary>
        public static bool ExistsDocumentVersion(out bool existsDocumentVersion, Guid idItem, string versionRevit)
        {
            existsDocumentVersion = false;
            var resultado = false;
            string consulta = "SELECT IdDocument FROM FamilyItem_Document_Version WHERE IdFamilyItem = @IdFamilyItem AND VersionRevit = @VersionRevit AND Estado = 1";
            Dictionary<string, object> pars = new Dictionary<string, object>
            {
                { "@IdFamilyItem", idItem },
                { "@VersionRevit", versionRevit ?? "" }
            };

            try
            {
                using (var reader = AppCore.BdMelvilia.EjecutarConsulta(consulta, pars))
                {
                    if (reader != null)
                    {
                        // HasRows tells whether any row matched without reading it; the IdDocument
                        // values themselves are not used.
                        existsDocumentVersion = reader.HasRows;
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

        /// <summary>
        /// The lowest Revit version stored for the item, for example 2021 when 2021 and 2024 are
        /// stored. False when the item has no active version.
        /// </summary>
        public static bool SelectDocumentVersionInferior(out int versionInferior, Guid idItem)
        {
            // Int32.MaxValue is the starting minimum so the first parsed version replaces it; it
            // stays there when nothing parses.
            versionInferior = Int32.MaxValue;
            var resultado = false;
            string consulta = "SELECT VersionRevit FROM FamilyItem_Document_Version WHERE IdFamilyItem = @IdFamilyItem AND Estado = 1";
            Dictionary<string, object> pars = new Dictionary<string, object> { { "@IdFamilyItem", idItem } };

            try
            {
                using (var reader = AppCore.BdMelvilia.EjecutarConsulta(consulta, pars))
                {
                    if (reader != null)
                    {
                        while (reader.Read())
                        {
                            // Values that do not parse as an integer are skipped. For rows 2024
                            // then 2021, the first sets 2024 and the second lowers it to 2021;
                            // resultado becomes true at the first parsed value.
                            if (int.TryParse(reader["VersionRevit"]?.ToString() ?? "", out int version) && version < versionInferior)
                            {
                                versionInferior = version;
                                resultado = true;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Mensajes.MostrarError(ex);
            }
            return resultado;
        }

        /// <summary>
        /// Stores the group's uploaded data (IdData, MD5) as a new Document for the running Revit
        /// version and links it to the item as that version.
        /// </summary>
        public static bool InsertNewVersionGroup(ManageFamilyItem manageFamilyItem)
        {
            var resultado = false;
            string consulta = "INSERT INTO Document (Name, MD5, IdData, VersionRevit, IsInsertable) OUTPUT inserted.Id VALUES (@Name, @MD5, @IdData, @VersionRevit, @IsInsertable)";
            // The name falls back to the file name of DocumentRuta when DocumentName is empty, and
            // the version recorded is that of the running Revit application, not the item's
            // VersionRevit.
            Dictionary<string, object> pars = new Dictionary<string, object>
            {
                { "@Name", string.IsNullOrEmpty(manageFamilyItem.DocumentName) ? Path.GetFileName(manageFamilyItem.DocumentRuta) : manageFamilyItem.DocumentName },
                { "@MD5", manageFamilyItem.MD5 ?? "" },
                { "@IdData", manageFamilyItem.IdData },
                { "@VersionRevit", App.Application.VersionNumber },
                { "@IsInsertable", manageFamilyItem.IsInsertable }
            };

            try
            {
                Guid idDocument = Guid.Empty;
                // OUTPUT inserted.Id returns the new row's Id as a one-row result, read here as a
                // Guid.
                using (var reader = AppCore.BdMelvilia.EjecutarConsulta(consulta, pars))
                {
                    if (reader != null && reader.Read())
                    {
                        idDocument = (Guid)reader["Id"];
                    }
                }

                // Only when the insert returned an Id is it stored on the item and the link
                // written; otherwise resultado stays false.
                if (idDocument != Guid.Empty)
                {
                    manageFamilyItem.IdDocument = idDocument;
                    resultado = cManageFamilyItem.insertarFamilyItem_Document(manageFamilyItem, User.id);
                }
            }
            catch (Exception ex)
            {
                Mensajes.MostrarError(ex);
            }
            return resultado;
        }
    }
}
