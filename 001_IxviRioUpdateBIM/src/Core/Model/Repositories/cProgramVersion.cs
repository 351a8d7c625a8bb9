/*
 * Reads the newest ProgramVersion row, ordered by Version descending, and maps it into a
 * ProgramVersion object.
 */
using IxviRio.UpdateBIM.Model;
using System;
using System.Data.SqlClient;

namespace IxviRio.UpdateBIM.Core.Model.Repositories
{
    public class cProgramVersion
    {
        // Select Ultima
        private static readonly string _SELECTLAST = "SELECT TOP(1) Id, Version, VersionNumber, Description, IsMandatory from ProgramVersion order by Version DESC";

        /// <summary>
        /// With no rows, the out value stays a new default ProgramVersion and the method still
        /// returns true; on a null reader or an exception it returns false.
        /// </summary>
        public static bool SelectLast(out ProgramVersion programVersion)
        {
            bool blnRdo = false;
            programVersion = new ProgramVersion();

            String strConsulta = _SELECTLAST;

            try
            {

                using (SqlDataReader reader = AppCore.BdMelvilia.EjecutarConsulta(strConsulta, null, false))
                {

                    if (reader != null)
                    {

                        while (reader.Read())
                        {
                            programVersion = NuevoProgramVersion(reader);

                        }

                        blnRdo = true;
                    }
                }
            }
            catch (Exception Err)
            {

                Mensajes.MostrarError(Err);
            }

            return blnRdo;
        }

        /// <summary>
        /// Version is cast to int, while VersionNumber is read as separate text.
        /// </summary>
        private static ProgramVersion NuevoProgramVersion(SqlDataReader reader)
        {
            return new ProgramVersion
            {
                Id = (Guid)Conversion.DbNullToNull(reader["Id"]),
                Version = (int)Conversion.DbNullToNull(reader["Version"]),
                Description = (string)Conversion.DbNullToNull(reader["Description"]),
                IsMandatory = (bool)Conversion.DbNullToNull(reader["IsMandatory"]),
                VersionNumber = (string)Conversion.DbNullToNull(reader["VersionNumber"])
            };
        }

    }
}
