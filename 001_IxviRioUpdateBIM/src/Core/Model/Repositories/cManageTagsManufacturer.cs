/*
 * Reads one manufacturer's tags as id and display-name pairs, translated into the manufacturer's
 * language when cLanguage.getIdioma returns one. SelectManufacturerTags builds and runs the query,
 * and NuevoTag turns each row into a ManageTag or null.
 */
using System;
using System.Collections.Generic;
using IxviRio.UpdateBIM.Manage.Model;

namespace IxviRio.UpdateBIM.Core.Model.Repositories
{
    public class cManageTagsManufacturer
    {
        // Seleccionar tags de un fabricante concreto con traducciones
        public static bool SelectManufacturerTags(out List<ManageTag> lstSistemas, string manufacturerGuid)
        {
            bool resultado = false;
            lstSistemas = new List<ManageTag>();
            try
            {
                // An unparseable manufacturerGuid throws here and lands in the empty catch, so the
                // call returns false with an empty list.
                Guid idioma = cLanguage.getIdioma(Guid.Parse(manufacturerGuid));
                string query = "";
                // With a language, a LEFT JOIN picks the translated Name, and ISNULL falls back to
                // the tag's own name when no translation row exists; sorting stays on the
                // untranslated name. @IdLanguage is passed in both cases.
                if (idioma != Guid.Empty)
                    query = "SELECT Tags.Id, ISNULL(Translations_Content.Value, Tags.Name) AS Name FROM Tags " +
                        "LEFT JOIN Translations_Content ON Translations_Content.Origin_Table = 'Tags' AND Translations_Content.Origin_Field = 'Name' AND Translations_Content.Origin_Id = Tags.Id AND Translations_Content.Id_Language = @IdLanguage " +
                        "WHERE Tags.IdManufacturer = @IdManufacturer " +
                        "ORDER BY Tags.Name ASC";
                else
                    query = "SELECT Tags.Id, Tags.Name FROM Tags WHERE Tags.IdManufacturer = @IdManufacturer ORDER BY Tags.Name ASC";

                Dictionary<string, object> vals = new Dictionary<string, object>
                {
                    { "@IdLanguage", idioma },
                    { "@IdManufacturer", Guid.Parse(manufacturerGuid) }
                };

                using (var reader = AppCore.BdMelvilia.EjecutarConsulta(query, vals))
                {
                    if (reader != null)
                    {
                        while (reader.Read())
                        {
                            ManageTag item = NuevoTag(reader);
                            if (item != null)
                                lstSistemas.Add(item);
                        }

                        // True means the query ran, even when no rows came back or some rows were
                        // skipped.
                        resultado = true;
                    }
                }
            }
            catch (Exception)
            {
            }

            return resultado;
        }

        
        /// <summary>
        /// Nuevo tag
        /// </summary>
        /// <param name="reader"></param>
        /// <returns></returns>
        private static ManageTag NuevoTag(System.Data.SqlClient.SqlDataReader reader)
        {
            // A row whose Id or Name cannot be cast, such as a NULL Name, yields null and is
            // skipped by the caller instead of stopping the read.
            try
            {
                return new ManageTag
                {
                    Id = (Guid)reader["Id"],
                    Name = (string)reader["Name"]
                };
            }
            catch (Exception)
            {
                return null;
            }
        }
    }
}
