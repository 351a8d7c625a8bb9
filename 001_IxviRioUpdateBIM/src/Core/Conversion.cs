/*
 * Helpers that turn database values and text into plain .NET values and translate interface text.
 * The DbNull helpers swap DBNull.Value for null, a given text, an empty string or 0, and leave
 * other values as they are. aDoble reads a number whether its decimal mark is a point or a comma,
 * whatever the current culture. Idioma and GetIdiomaKey work in opposite directions over the
 * translation rows in AppCore.translations: key to text in AppCore.language, and text back to key.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace IxviRio.UpdateBIM.Core
{
    public class Conversion
    {
        public static object DbNullToNull(object valor)
        {
            return valor == DBNull.Value ? null : valor;
        }
        public static bool? GetNullableBool(object dbValue) => dbValue != DBNull.Value ? (bool?)dbValue : false;

        public static object DbNullToOther(object valor, string valorNotNull)
        {
            return valor == DBNull.Value ? valorNotNull : valor;
        }

        public static object DbNullToEmpty(object valor)
        {
            return valor == System.DBNull.Value ? string.Empty : valor;
        }

        public static object DbNullToDouble(object valor)
        {
            return valor == DBNull.Value ? 0 : valor;
        }

        /// <summary>
        /// Parses with the current culture, then re-reads the text if the decimal mark was taken as
        /// a thousands mark. Empty, null or unreadable text yields 0.0, because a failed
        /// double.TryParse leaves its out value at 0.
        /// </summary>
        public static double aDoble(string valor)
        {
            double value = 0.0;
            if (string.IsNullOrEmpty(valor) == false)
            {
                if (valor.Contains('.') == false && valor.Contains(',') == false)
                {
                    double.TryParse(valor, out value);
                }

                // If the first parse fails, the comma and point are swapped once and the text is
                // parsed again. If that also fails, the result stays 0.
                if (double.TryParse(valor, out value) == false)
                {
                    if (valor.Contains(','))
                        double.TryParse(valor.Replace(',', '.'), out value);
                    else if (valor.Contains('.'))
                        double.TryParse(valor.Replace('.', ','), out value);
                }
                else
                {
                    // Removing the point and getting the same number shows that the culture
                    // ignored it as a thousands mark. In a comma-decimal culture, "1.5" parses as
                    // 15 and "15" also gives 15, so "1,5" is re-read as 1.5. In a point-decimal
                    // culture, "1.5" gives 1.5 and "15" gives 15, so the value is kept.
                    if (valor.Contains('.'))
                    {
                        int valueInt = 0;
                        long valueLong = 0;
                        if (long.TryParse(valor.Remove(valor.IndexOf('.'), 1), out valueLong))
                        {
                            if (valueLong == value || valueInt == value)
                            {
                                if (double.TryParse(valor.Replace('.', ','), out value) == false)
                                {

                                }
                            }
                        }
                        else
                        {
                            if (Convert.ToDouble(valor.Remove(valor.IndexOf('.'), 1)) == Convert.ToDouble(valor))
                            {
                                double releido;
                                if (double.TryParse(valor.Replace('.', ','), out releido))
                                {
                                    value = releido;
                                }
                            }
                        }
                    }
                    else if (valor.Contains(',') && double.TryParse(valor.Remove(valor.IndexOf(','), 1), out double sinComa) && sinComa == value
                             && double.TryParse(valor.Replace(',', '.'), out double conPunto))
                    {
                        // A comma read as a thousands mark (a point-decimal culture) is the
                        // decimal mark: "1,5" is re-read as "1.5".
                        value = conPunto;
                    }
                }
            }
            return value;
        }


        /// <summary>
        /// A null argument throws a NullReferenceException at ToString. Every other value is
        /// formatted with its own ToString and sent through the string overload.
        /// </summary>
        public static double aDoble(object valor)
        {
            string valorStr = valor.ToString();
            double resu = aDoble(valorStr);
            return resu;
        }
        public static double aDoble(int valor)
        {
            string valorStr = valor.ToString();
            double resu = aDoble(valorStr);
            return resu;
        }
        /// <summary>
        /// Only the first row whose Key equals valor is used. If the language name matches no case,
        /// or the list is empty, valor itself is returned.
        /// </summary>
        public static string Idioma(string valor, List<Model.ManageTranslations> manageTranslations = null)
        {
            string ret = valor;
            var manageTranslationsData = AppCore.translations;
            // A list passed by the caller replaces the cached AppCore.translations for this call
            // only.
            if (manageTranslations != null) { manageTranslationsData = manageTranslations; }

            if (manageTranslationsData.Count > 0)
            {
                List<Model.ManageTranslations> valores = manageTranslationsData.AsEnumerable().Where(
                              item => item.Key == valor).ToList();
                if (valores.Count > 0)
                {
                    Model.ManageTranslations fila = valores[0];
                    string language = AppCore.language.ToString();
                    switch (language)
                    {
                        case "Español":
                            ret = fila.Español;
                            break;
                        case "English":
                            ret = fila.English;
                            break;
                        case "Italiano":
                            ret = fila.Italiano;
                            break;
                        case "Français":
                            ret = fila.Français;
                            break;
                        case "Deutsh":
                            ret = fila.Deutsh;
                            break;
                        case "Português":
                            ret = fila.Português;
                            break;
                    }
                }
                else
                {
                    // Single quotes are doubled so the key can sit inside the quoted SQL literal
                    // built below.
                    string valorSql = valor.Replace("'", "''");
                    var sql = "SELECT Id from Translations where Clave = '" + valorSql + "'";
                    var res = Conexiones.ConsultaSql(sql);
                    if ((res != null) && (res.Rows.Count > 0))
                    {
                    }
                    else
                    {
                        // An unknown key is stored with IsPrimary 0 and the key text in every
                        // language column. It is not added to the in-memory list, so later calls
                        // with the same key query the table again.
                        sql = "INSERT INTO Translations (Clave, IsPrimary, Español, English, Italiano, Français, Deutsh, Português) VALUES('" + valorSql + "', 0, '" + valorSql + "', '" + valorSql + "', '" + valorSql + "', '" + valorSql + "', '" + valorSql + "', '" + valorSql + "')";
                        try
                        {
                            Conexiones.ConsultaSql(sql);
                        }
                        catch (Exception)
                        {
                            throw;
                        }
                    }
                }
            }
            // Turns the two characters backslash and n, as stored in translations, into a real
            // line break.
            string strReturn = ret.Replace("\\n", "\n");
            return strReturn;
        }
        /// <summary>
        /// Reverse lookup: returns the Key of the first row whose column for the current language
        /// equals valor. When no row matches, the language is not listed or the cache is empty,
        /// valor comes back unchanged. Unlike Idioma, it always reads AppCore.translations.
        /// </summary>
        public static string GetIdiomaKey(string valor)
        {
            string ret = valor;
            var manageTranslationsData = AppCore.translations;
            if (manageTranslationsData.Count > 0)
            {
                var languages = AppCore.language.ToString();
                var valores = new List<Model.ManageTranslations>();
                switch (languages)
                {
                    case "Español":
                        valores = manageTranslationsData.AsEnumerable().Where(
                             item => item.Español == valor).ToList();
                        break;
                    case "English":
                        valores = manageTranslationsData.AsEnumerable().Where(
                             item => item.English == valor).ToList();
                        break;
                    case "Italiano":
                        valores = manageTranslationsData.AsEnumerable().Where(
                             item => item.Italiano == valor).ToList();
                        break;
                    case "Français":
                        valores = manageTranslationsData.AsEnumerable().Where(
                             item => item.Français == valor).ToList();
                        break;
                    case "Deutsh":
                        valores = manageTranslationsData.AsEnumerable().Where(
                             item => item.Deutsh == valor).ToList();
                        break;
                    case "Português":
                        valores = manageTranslationsData.AsEnumerable().Where(
                             item => item.Português == valor).ToList();
                        break;
                }

                if (valores.Count > 0)
                {
                    var fila = valores[0];
                    ret = fila.Key.ToString();
                }
            }
            return ret;
        }
    }
}
