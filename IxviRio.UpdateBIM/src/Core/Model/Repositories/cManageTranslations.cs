/*
 * Loads translation rows from the database into ManageTranslations objects. Select runs either the
 * default query or one the caller passes and maps each row through NuevoManufacturer. Empty
 * language columns other than Español fall back to the Español text, so each object carries a
 * value for every language when Español is set. Failures show an error and return false.
 */
using IxviRio.UpdateBIM.Manage.Model;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;

namespace IxviRio.UpdateBIM.Core.Model.Repositories
{
    /// <summary>
    /// Controlador de la clase ManageTranslations
    /// </summary>
    public class cManageTranslations
    {
        #region Atributos

        /// <summary>
        /// Reads every translation row; _SELECTINICIAL has the same columns but keeps only the rows
        /// flagged IsPrimary, and either can be passed to Select as sel.
        /// </summary>
        public const string _SELECT = "SELECT Translations.Id, Translations.Clave, Translations.Español, Translations.English, Translations.Italiano, " +
            "Translations.Français, Translations.Deutsh, Translations.Português FROM Translations";

        public const string _SELECTINICIAL = "SELECT Translations.Id, Translations.Clave, Translations.Español, Translations.English, Translations.Italiano, " +
            "Translations.Français, Translations.Deutsh, Translations.Português FROM Translations WHERE IsPrimary = 'true'";
        #endregion Atributos

        #region Métodos

        /// <summary>
        /// Selecciona todas las traducciones
        /// </summary>
        /// <param name="lstSistemas">Lista de todas las translaciones</param>
        /// <param name="sel">Consulta select a ejecutar</param>
        /// <returns>true si ha ido bien, false si ha habido algún fallo</returns>
        public static bool Select(out List<ManageTranslations> lstSistemas, string sel = null)
        {
            bool exito = false;
            lstSistemas = new List<ManageTranslations>();
            string consulta = _SELECT;
            // A caller query replaces the default entirely, so it must return Id, Clave and every
            // language column, or the mapping below throws.
            if (sel != null)
            {
                consulta = sel;
            }
            try
            {
                using (SqlDataReader reader = AppCore.BdMelvilia.EjecutarConsulta(consulta, null, false))
                {
                    if (reader != null)
                    {
                        while (reader.Read())
                        {
                            // The mapping has no catch of its own, so a row it cannot cast ends
                            // the loop in the outer catch: rows already added stay in the list but
                            // the result is false.
                            lstSistemas.Add(NuevoManufacturer(reader));
                        }
                        // Only set after every row is read without error and the reader exists; a
                        // null reader gives an empty list and false.
                        exito = true;
                    }
                }
            }
            catch (Exception ex)
            {
                Mensajes.MostrarError(ex);
            }
            return exito;
        }

        /// <summary>
        /// Añade la información del documento de manufacturas
        /// </summary>
        /// <param name="reader">Lector conectado a la base de datos</param>
        /// <returns>El elemento instanciado con los datos</returns>
        private static ManageTranslations NuevoManufacturer(SqlDataReader reader)
        {
            // For example, a row with English null and Español "Puerta" gets English = "Puerta";
            // Español itself has no fallback.
            return new ManageTranslations
            {
                Id = (Guid)reader["Id"],
                Key = (string)reader["Clave"],
                Español = (string)reader["Español"],
                English = (string)Extensions.Conversion.DbNullToOther(reader["English"],(string)reader["Español"]),
                Italiano = (string)Extensions.Conversion.DbNullToOther(reader["Italiano"], (string)reader["Español"]),
                Français = (string)Extensions.Conversion.DbNullToOther(reader["Français"], (string)reader["Español"]),
                Deutsh = (string)Extensions.Conversion.DbNullToOther(reader["Deutsh"], (string)reader["Español"]),
                Português = (string)Extensions.Conversion.DbNullToOther(reader["Português"], (string)reader["Español"])
            };
        }

        #endregion Métodos
    }
}
