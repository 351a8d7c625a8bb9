/*
 * Resolves which language to use for a manufacturer and turns a language id into its ISO code.
 */
using IxviRio.UpdateBIM.Manage.Model.Repositories;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;

namespace IxviRio.UpdateBIM.Core.Model.Repositories
{
    public class cLanguage
    {
        /// <summary>
        /// Prefers the user's default language for the manufacturer. When that is Guid.Empty, it
        /// takes the first language flagged IsPrimary, and it returns Guid.Empty when neither
        /// exists.
        /// </summary>
        public static Guid getIdioma(Guid idManufacturer)
        {
            Guid idLangDef = cManageManufacturer.GetLanguagesManufacturerUserDefault(idManufacturer);
            
            if (idLangDef == Guid.Empty)
            {
                List<Language> langList = Manage.Model.Repositories.cManageManufacturer.GetLanguagesManufacturer(idManufacturer);

                foreach (Language iter in langList)
                {
                    if (iter.IsPrimary)
                    {
                        idLangDef = iter.Id;
                        break;
                    }
                }
            }
            return idLangDef;
        }
        /// <summary>
        /// Returns "" when no Languages row matches or when the query throws, since the exception
        /// is swallowed without a message.
        /// </summary>
        public static string getISOLanguage(Guid idLanguage)
        {
            string nameLang = "";
            string strSql = "SELECT Languages.ISO FROM Languages WHERE Languages.Id = '"+ idLanguage.ToString() + "'";
            try
            {
                using (SqlDataReader dr = AppCore.BdMelvilia.EjecutarConsulta(strSql, null, false))
                {
                    if (dr != null && dr.HasRows)
                    {
                        if (dr.Read())
                        {
                            nameLang = dr["ISO"]?.ToString() ?? "";
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
            return nameLang;

        }
    }
}
