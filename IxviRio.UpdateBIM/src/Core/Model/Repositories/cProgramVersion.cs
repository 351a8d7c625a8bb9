/*
 * Fetches the newest ProgramVersion row, the highest Version taken via TOP(1) with descending
 * order, and maps it into a ProgramVersion object. Errors are shown through Mensajes.MostrarError
 * and leave the method returning false.
 */
using System;
using System.Data.SqlClient;

namespace IxviRio.UpdateBIM.Core.Model.Repositories
{
    public class cProgramVersion
    {

        #region Queries

        private static readonly string _SELECTLAST = "SELECT TOP(1) Id, Version, VersionNumber, Description, IsMandatory from ProgramVersion order by Version DESC";


        #endregion

        #region Metodos SELECT

        public static Boolean SelectLast(out ProgramVersion programVersion)
        {
            var resultado = false;
            // The caller receives this default instance when the table is empty or the query
            // fails.
            programVersion = new ProgramVersion();

            string consulta = _SELECTLAST;
            
            try
            {
                using (var lector = AppCore.BdMelvilia.EjecutarConsulta(consulta))
                {
                    if (lector != null)
                    {
                        // TOP(1) limits this loop to at most one iteration.
                        while (lector.Read())
                            programVersion = NuevoProgramVersion(lector);
                        // True even for an empty table, so callers must not treat true as proof
                        // that a version was found.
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

        #endregion

        #region Metodos Privados

        /// <summary>
        /// Unboxes each column after DbNullToNull. A mismatched type throws into SelectLast's
        /// catch.
        /// </summary>
        private static ProgramVersion NuevoProgramVersion(SqlDataReader reader)
        {
            return new ProgramVersion
            {
                Id = (Guid)reader["Id"].DbNullToNull(),
                Version = (int)reader["Version"].DbNullToNull(),
                Description = (String)reader["Description"].DbNullToNull(),
                IsMandatory = (bool)reader["IsMandatory"].DbNullToNull(),
                VersionNumber = (string)reader["VersionNumber"].DbNullToNull()
            };
        }

        #endregion
    }
}
