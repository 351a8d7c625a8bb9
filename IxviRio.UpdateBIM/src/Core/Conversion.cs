using System.Collections.Generic;
using System;
using System.Linq;
using System.Data;
using System.Windows;
using Autodesk.Revit.UI;

namespace IxviRio.UpdateBIM.Core
{

    /// <summary>
    /// Static helpers that turn database and text values into usable .NET values, and that look up
    /// interface texts in the translation list held by AppCore.
    /// </summary>
    public class Conversion
    {

        #region dbnull

        public static object DbNullToNull(object valor)
        {
            // Any value other than DBNull passes through unchanged, including a real null.
            object valorResultado = null;
            if (valor != DBNull.Value)
            {
                valorResultado = valor;
            }
            return valorResultado;
        }
        public static bool? GetNullableBool(object dbValue)
        {
            if (dbValue == DBNull.Value)
            {
                // A DBNull reads as false, not as null, so callers never get null back for a
                // database null. Any other value must already be a boxed bool or null, or the cast
                // throws.
                return false;
            }
            return (bool?)dbValue;
        }
        #endregion

        /// <summary>
        /// Stands in the given string for DBNull. The result is still object, so callers cast it
        /// themselves.
        /// </summary>
        public static object DbNullToOther(object valor, string valorNotNull)
        {
            object valorResultado = valorNotNull;
            if (valor != DBNull.Value)
            {
                valorResultado = valor;
            }
            return valorResultado;
        }

        public static object DbNullToEmpty(object valor)
        {
            object valorResultado = string.Empty;
            if (valor != DBNull.Value)
            {
                valorResultado = valor;
            }
            return valorResultado;
        }
        public static object DbNullToDouble(object valor)
        {
            // The fallback is a boxed int 0, not a double, so unboxing the result straight to
            // double fails when the input was DBNull.
            object valorResultado = 0;
            if (valor != DBNull.Value)
            {
                valorResultado = valor;
            }
            return valorResultado;
        }
        /// <summary>
        /// Convierte a double la cadena proporcionada tenga la estructura que tenga
        /// </summary>
        /// <param name="valor"></param>
        /// <returns></returns>
        public static double aDoble(string valor)
        {
            // Null or empty input returns 0. Unparseable input also ends as 0, because a failed
            // TryParse writes 0 to its out value.
            double numerodouble = 0;
            if (!string.IsNullOrEmpty(valor))
            {

                #region Revisamos si es posible que tenga estructura US
                /* Primero revisamos si estan los dos separadores */
                if (!valor.Contains('.') && !valor.Contains(','))
                {
                    /*Si no contiene ninguno de los dos, cogemos el texto tal cual tomando como separador decimal el coma*/
                    double.TryParse(valor, out numerodouble);
                }
                #endregion

                #region Revisamos si es posible que tenga estructura europea
                /*3 No se ha logrado parsear con US, por tanto las posibilidades ya son minimas*/

                /*Si el float no se lee bien, sustituimos el punto por coma y seguimos la lectura*/
                if (!double.TryParse(valor, out numerodouble))
                {
                    // The first parse uses the current culture, so which separator succeeds
                    // depends on the machine's regional settings. With a comma-decimal culture,
                    // "1.5" either fails here or is read with the point as a thousands mark.
                    if (valor.Contains(','))
                    {
                        // When the text has both a comma and a point, the points are dropped as
                        // thousands marks and the comma is swapped, so "1.234,5" becomes "1234.5".
                        double.TryParse(valor.Replace(".", string.Empty).Replace(',', '.'), out numerodouble);
                    }
                    else if (valor.Contains('.'))
                    {
                        double.TryParse(valor.Replace('.', ','), out numerodouble);
                    }
                }
                else if (valor.Contains('.')) //Si se ha leido bien y alguno de los puntos es el separador decimal, pero
                                              //"perdemos los decimales" -> es que el punto no es el separador decimal
                {
                    long valorInt;
                    // valorLeido stays 0, so the second test below holds only when the parsed
                    // value itself is 0.
                    int valorLeido = 0;
                    /* Quitamos el punto de la estructura, y vemos si obtenemos el mismo valor que inicialmente nos ha leido */
                    if (long.TryParse(valor.Remove(valor.IndexOf('.'), 1), out valorInt))
                    {
                        // If removing the point gives the same number the culture parsed, the
                        // point was taken as a thousands mark. Example: "1.234" read as 1234 in a
                        // comma-decimal culture is re-read as "1,234".
                        if (valorInt == numerodouble || valorLeido == numerodouble)
                        {
                            /*  Era el punto el separador millares, por tanto lo sustituimos por la coma y leemos bien el parametro */
                            if (!double.TryParse(valor.Replace('.', ','), out numerodouble))
                            {
                            }
                        }
                    }
                    else
                    {
                        if (Convert.ToDouble(valor.Remove(valor.IndexOf('.'), 1)) == Convert.ToDouble(valor))
                        {
                            /* Era el punto el separador millares, por tanto lo sustituimos por la coma y leemos bien el parametro */
                            double releido;
                            if (double.TryParse(valor.Replace('.', ','), out releido))
                            {
                                numerodouble = releido;
                            }
                        }
                    }
                }
                else if (valor.Contains(',') && double.TryParse(valor.Remove(valor.IndexOf(','), 1), out double sinComa) && sinComa == numerodouble
                         && double.TryParse(valor.Replace(',', '.'), out double conPunto))
                {
                    // The comma was read as a thousands mark (a point-decimal culture), so it is
                    // the decimal mark: "1,5" is re-read as "1.5".
                    numerodouble = conPunto;
                }
                #endregion

            }
            // Returns whatever the last parse step left, which can be 0 after any failed TryParse.
            return numerodouble; //Retornamos sea lo que sea el valor
        }

        public static double aDoble(object valor)
        {
            // A null object throws here before parsing. An int goes through its culture-formatted
            // text, so it round-trips unchanged.
            return aDoble(valor.ToString());
        }
        #region Otros Tipos
        public static double aDoble(int valor)
        {
            return aDoble(valor.ToString());
        }
        #endregion
        /// <summary>
        /// Traduce una palabra sobre la tabla de traducciones
        /// </summary>
        /// <param name="valor"></param>
        /// <returns></returns>
        public static string Idioma(string valor, List<IxviRio.UpdateBIM.Core.Model.ManageTranslations> manageTranslations = null)
        {
            // Returns the text for the current AppCore.language, or the key itself when there is
            // no match. A key missing from a non-empty list is also inserted into the Translations
            // table, with the key in every language column, so it can be translated later.
            try
            {
                string textoResultado = valor;
                // A supplied list overrides AppCore.translations. If both are null, Count throws.
                List<IxviRio.UpdateBIM.Core.Model.ManageTranslations> ManageTranslations_ = AppCore.translations;
                if (manageTranslations != null)
                {
                    ManageTranslations_ = manageTranslations;
                }
                if (ManageTranslations_.Count > 0)
                {
                    List<IxviRio.UpdateBIM.Core.Model.ManageTranslations> records = ManageTranslations_.AsEnumerable().Where(item => item.Key == valor).ToList();
                    if (records.Count > 0)
                    {
                        // With duplicate keys, only the first match is used.
                        var result = records[0];
                        var currentIdioma = AppCore.language.ToString();
                        // Language names must match exactly, including the "Deutsh" spelling. Any
                        // other value keeps the key as the text.
                        switch (currentIdioma)
                        {
                            case "Español":
                                textoResultado = result.Español;
                                break;
                            case "English":
                                textoResultado = result.English;
                                break;
                            case "Italiano":
                                textoResultado = result.Italiano;
                                break;
                            case "Français":
                                textoResultado = result.Français;
                                break;
                            case "Deutsh":
                                textoResultado = result.Deutsh;
                                break;
                            case "Português":
                                textoResultado = result.Português;
                                break;
                        }
                    }
                    else
                    {
                        // Single quotes are doubled because the key is concatenated into the SQL
                        // text. A null key is treated as empty here, but then fails at the final
                        // Replace.
                        string valorSql = (valor ?? string.Empty).Replace("'", "''");
                        string query = "SELECT Id from Translations where Clave = '" + valorSql + "'";
                        DataTable result = Conexiones.ConsultaSql(query);
                        // The insert runs only when the key is not already in the table, so a key
                        // that is missing but repeated is stored once. It is still queried on
                        // every call while the local list lacks it.
                        if (result == null || result.Rows.Count <= 0)
                        {
                            query = "INSERT INTO Translations (Clave, IsPrimary, Español, English, Italiano, Français, Deutsh, Português) " +
                               "VALUES('" + valorSql + "', 0, '" + valorSql + "', '" + valorSql + "', '" + valorSql + "', " +
                               "'" + valorSql + "', '" + valorSql + "', '" + valorSql + "')";
                            try
                            {
                                result = Conexiones.ConsultaSql(query);
                            }
                            catch (Exception)
                            {
                                throw;
                            }
                        }
                    }
                }

                // Stored texts hold a literal backslash followed by n, and this turns it into a
                // real line break. A null column value for the language throws here.
                return textoResultado.Replace("\\n", "\n");
            }
            catch (Exception)
            {
                throw;
            }
           
        }

        /// <summary>
        /// The reverse of Idioma: finds the key whose text in the current language equals valor.
        /// Without a match, or with an unknown language, valor is returned. Unlike Idioma, it never
        /// writes to the database.
        /// </summary>
        public static string GetIdiomaKey(string valor)
        {
            try
            {
                string textoResultado = valor;
                List<IxviRio.UpdateBIM.Core.Model.ManageTranslations> ManageTranslations_ = AppCore.translations;
                if (ManageTranslations_.Count > 0)
                {
                    var currentIdioma = AppCore.language.ToString();
                    var records = new List<IxviRio.UpdateBIM.Core.Model.ManageTranslations>();

                    switch (currentIdioma)
                    {
                        case "Español":
                            {
                                records = ManageTranslations_.AsEnumerable().Where(item => item.Español == valor).ToList();
                            }
                            break;
                        case "English":
                            {
                                records = ManageTranslations_.AsEnumerable().Where(item => item.English == valor).ToList();
                            }
                            break;
                        case "Italiano":
                            {
                                records = ManageTranslations_.AsEnumerable().Where(item => item.Italiano == valor).ToList();
                            }
                            break;
                        case "Français":
                            {
                                records = ManageTranslations_.AsEnumerable().Where(item => item.Français == valor).ToList();
                            }
                            break;
                        case "Deutsh":
                            {
                                records = ManageTranslations_.AsEnumerable().Where(item => item.Deutsh == valor).ToList();
                            }
                            break;
                        case "Português":
                            {
                                records = ManageTranslations_.AsEnumerable().Where(item => item.Português == valor).ToList();
                            }
                            break;
                    }

                    if (records.Count > 0)
                    {
                        var result = records[0];
                        // With several keys sharing the same translated text, the first one in the
                        // list wins.
                        textoResultado = result.Key.ToString();
                    }
                }

                return textoResultado;
            }
            catch (Exception)
            {
                throw;
            }
            
        }
    }

    /// <summary>
    /// Permite llamar a Idioma y GetIdiomaKey sobre el propio texto ("texto".Idioma()).
    /// </summary>
    public static class ConversionExtensiones
    {
        public static string Idioma(this string valor) => Conversion.Idioma(valor);
        public static string GetIdiomaKey(this string valor) => Conversion.GetIdiomaKey(valor);
    }
}
