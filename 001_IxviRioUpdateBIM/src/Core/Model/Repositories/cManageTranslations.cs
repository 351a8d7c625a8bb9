/*
 * Loads translation rows, each with a key and its text in six languages, into ManageTranslations
 * objects. Select runs either the full query or a caller-supplied one such as _SELECTINICIAL,
 * which returns only IsPrimary rows, and NuevoManufacturer maps each row.
 */
using System;
using System.Collections.Generic;
using IxviRio.UpdateBIM.Manage.Model;

namespace IxviRio.UpdateBIM.Core.Model.Repositories
{
    public class cManageTranslations
    {
        public const string _SELECT = "SELECT Translations.Id, Translations.Clave, Translations.Español, Translations.English, Translations.Italiano, Translations.Français, Translations.Deutsh, Translations.Português " +
                                      "FROM Translations";

        public const string _SELECTINICIAL = "SELECT Translations.Id, Translations.Clave, Translations.Español, Translations.English, Translations.Italiano, Translations.Français, Translations.Deutsh, Translations.Português " +
                                      "FROM Translations WHERE IsPrimary = 'true'";

        public static bool Select(out List<ManageTranslations> lstSistemas, string sel = null)
        {
            bool resultado = false;
            lstSistemas = new List<ManageTranslations>();
            string select = _SELECT;

            // A custom query replaces the default entirely and must return every column
            // NuevoManufacturer reads, or the read fails and is reported.
            if (sel != null)
            {
                select = sel;
            }

            try
            {
                using (var reader = AppCore.BdMelvilia.EjecutarConsulta(select))
                {
                    if (reader != null)
                    {
                        while (reader.Read())
                        {
                            lstSistemas.Add(NuevoManufacturer(reader));
                        }

                        resultado = true;
                    }
                }
            }
            catch (Exception e)
            {
                // Failures are shown to the user and the method returns false; rows mapped before
                // the failure remain in the list.
                Mensajes.MostrarError(e);
            }

            return resultado;
        }

        private static ManageTranslations NuevoManufacturer(System.Data.SqlClient.SqlDataReader reader)
        {
            // Español must be non-null, since it is cast directly and is also the alternative
            // value passed to Conversion.DbNullToOther for every other language column.
            return new ManageTranslations()
            {
                Id = (Guid)reader["Id"],
                Key = (string)reader["Clave"],
                Español = (string)reader["Español"],
                English = (string)Conversion.DbNullToOther(reader["English"], (string)reader["Español"]),
                Italiano = (string)Conversion.DbNullToOther(reader["Italiano"], (string)reader["Español"]),
                Français = (string)Conversion.DbNullToOther(reader["Français"], (string)reader["Español"]),
                Deutsh = (string)Conversion.DbNullToOther(reader["Deutsh"], (string)reader["Español"]),
                Português = (string)Conversion.DbNullToOther(reader["Português"], (string)reader["Español"]),
            };
        }
    }
}
