using IxviRio.UpdateBIM.Manage.Model;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;

namespace IxviRio.UpdateBIM.Core.Model.Repositories
{
    /// <summary>
    /// Controlador de la clase ManageTagsManufacturer
    /// </summary>
    public class cManageTagsManufacturer
    {
        #region Métodos

        /// <summary>
        /// Selecciona todas las etiquetas relacionadas con el fabricante
        /// </summary>
        /// <param name="lstSistemas">Lista de todas las etiquetas relacionadas con el fabricante</param>
        /// <param name="manufacturerGuid">Guid del fabricante</param>
        /// <returns>true si ha ido bien, false si ha habido algún fallo</returns>
        public static bool SelectManufacturerTags(out List<ManageTag> lstSistemas, string manufacturerGuid)
        {
            bool exito = false;
            lstSistemas = new List<ManageTag>();
            try
            {
                // Guid.Parse throws on a malformed id. The catch below then returns false with an
                // empty list.
                Guid idioma = cLanguage.getIdioma(Guid.Parse(manufacturerGuid));
                string consulta = "";
                Dictionary<string, object> parametros = new Dictionary<string, object> { { "@IdManufacturer", manufacturerGuid } };
                // When a language is found, a translated tag name is preferred and falls back to
                // Tags.Name. The sort still uses the untranslated name.
                if (idioma != Guid.Empty)
                {
                    consulta = "SELECT Tags.Id, ISNULL(Translations_Content.Value, Tags.Name) AS Name FROM Tags " +
                        "LEFT JOIN Translations_Content ON Translations_Content.Origin_Table = 'Tags' AND Translations_Content.Origin_Field = 'Name' AND Translations_Content.Origin_Id = Tags.Id AND Translations_Content.Id_Language = @IdLanguage " +
                        "WHERE Tags.IdManufacturer = @IdManufacturer ORDER BY Tags.Name ASC";
                    parametros.Add("@IdLanguage", idioma);
                }
                else
                {
                    consulta = "SELECT Tags.Id, Tags.Name FROM Tags WHERE Tags.IdManufacturer = @IdManufacturer ORDER BY Tags.Name ASC";
                }

                using (SqlDataReader reader = AppCore.BdMelvilia.EjecutarConsulta(consulta, parametros, false))
                {
                    if (reader != null)
                    {
                        while (reader.Read())
                        {
                            // Rows whose Id or Name cannot be cast, for example a NULL name, are
                            // skipped rather than failing the whole read.
                            ManageTag tag = NuevoTag(reader);
                            if (tag != null)
                            {
                                lstSistemas.Add(tag);
                            }
                        }
                        // Success means the query ran, even if it returned no rows.
                        exito = true;
                    }
                }
            }
            catch (Exception)
            {
            }
            return exito;
        }

        /// <summary>
        /// Añade la información del documento de manufacturas
        /// </summary>
        /// <param name="reader">Lector conectado a la base de datos</param>
        /// <returns>El elemento instanciado con los datos o null si ha habido un error</returns>
        private static ManageTag NuevoTag(SqlDataReader reader)
        {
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

        #endregion Métodos
    }
}
