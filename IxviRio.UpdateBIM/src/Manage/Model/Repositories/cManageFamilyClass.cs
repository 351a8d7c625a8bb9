using IxviRio.UpdateBIM.Core;
using IxviRio.UpdateBIM.Core.Model.Repositories;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;

namespace IxviRio.UpdateBIM.Manage.Model.Repositories
{
    /// <summary>
    /// Static data access for the classes (folders) of a manufacturer's catalogue tree: FamilyClass
    /// rows, linked to their manufacturer through Manufacturer_FamilyClass and to their items
    /// through FamilyClass_FamilyItem.
    /// </summary>
    public class cManageFamilyClass
    {
        public const string _SELECT = @"SELECT FamilyClass.Id, FamilyClass.Name, FamilyClass.IdNivel, FamilyClass.IdSubNivel, Manufacturer_FamilyClass.idManufacturer AS IdManufacturer FROM FamilyClass INNER JOIN Manufacturer_FamilyClass ON FamilyClass.Id = Manufacturer_FamilyClass.idFamilyClass ";

        /// <summary>
        /// With select, guid is a manufacturer and every class of it is listed. Otherwise guid is a
        /// class: with chequeoFabricante its subclasses are listed, without it the class itself,
        /// one row per manufacturer it is linked to. Returns false only when the query fails.
        /// </summary>
        public static bool Select(out List<ManageFamilyClass> lstSistemas, Guid guid, bool select, bool chequeoFabricante = false)
        {
            var resultado = false;
            string consulta = _SELECT;
            Dictionary<string, object> pars = new Dictionary<string, object> { { "@Id", guid } };
            lstSistemas = new List<ManageFamilyClass>();

            if (select)
            {
                consulta += "WHERE Manufacturer_FamilyClass.idManufacturer = @Id";
            }
            else if (chequeoFabricante)
            {
                consulta += "WHERE FamilyClass.IdSubNivel = @Id";
            }
            else
            {
                consulta += "WHERE FamilyClass.Id = @Id";
            }

            try
            {
                using (var reader = AppCore.BdMelvilia.EjecutarConsulta(consulta + " ORDER BY FamilyClass.IdNivel, FamilyClass.Name", pars))
                {
                    if (reader != null)
                    {
                        while (reader.Read())
                        {
                            lstSistemas.Add(NuevoFamilyClass(reader));
                        }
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
        /// Inserts the class and links it to its manufacturer, returning its id, or Guid.Empty on
        /// failure. With updateArbol an existing class of the same name under the same parent and
        /// manufacturer is reused instead, so loading a folder tree twice does not duplicate it.
        /// </summary>
        public static Guid Insertar(ManageFamilyClass manageFamilyClass, bool updateArbol)
        {
            Guid id = Guid.Empty;
            Dictionary<string, object> pars = new Dictionary<string, object>
            {
                { "@Name", manageFamilyClass.Name ?? "" },
                { "@IdNivel", manageFamilyClass.IdNivel },
                { "@IdSubNivel", manageFamilyClass.IdSubNivel }
            };

            try
            {
                if (updateArbol)
                {
                    string consulta = "SELECT FamilyClass.Id FROM FamilyClass INNER JOIN Manufacturer_FamilyClass ON FamilyClass.Id = Manufacturer_FamilyClass.idFamilyClass WHERE Manufacturer_FamilyClass.idManufacturer = @IdManufacturer AND FamilyClass.Name = @Name AND FamilyClass.IdSubNivel = @IdSubNivel";
                    Dictionary<string, object> parsExiste = new Dictionary<string, object>
                    {
                        { "@Name", manageFamilyClass.Name ?? "" },
                        { "@IdSubNivel", manageFamilyClass.IdSubNivel },
                        { "@IdManufacturer", manageFamilyClass.IdManufacturer }
                    };
                    using (var reader = AppCore.BdMelvilia.EjecutarConsulta(consulta, parsExiste))
                    {
                        if (reader != null && reader.Read())
                        {
                            id = (Guid)reader["Id"];
                        }
                    }
                    if (id != Guid.Empty)
                    {
                        return id;
                    }
                }

                using (var reader = AppCore.BdMelvilia.EjecutarConsulta("INSERT INTO FamilyClass (Name, IdNivel, IdSubNivel) OUTPUT inserted.Id VALUES (@Name, @IdNivel, @IdSubNivel)", pars))
                {
                    if (reader != null && reader.Read())
                    {
                        id = (Guid)reader["Id"];
                    }
                }

                if (id != Guid.Empty)
                {
                    Dictionary<string, object> parsRelacion = new Dictionary<string, object>
                    {
                        { "@IdManufacturer", manageFamilyClass.IdManufacturer },
                        { "@IdFamilyClass", id }
                    };
                    if (!AppCore.BdMelvilia.EjecutarComando("INSERT INTO Manufacturer_FamilyClass (idManufacturer, idFamilyClass) VALUES (@IdManufacturer, @IdFamilyClass)", parsRelacion))
                    {
                        id = Guid.Empty;
                    }
                }
            }
            catch (Exception ex)
            {
                Mensajes.MostrarError(ex);
            }
            return id;
        }

        /// <summary>
        /// Renames the class as the tree shows it: the translation for the manufacturer's current
        /// language when there is one, otherwise the class's own name.
        /// </summary>
        public static bool UpdateName(ManageFamilyClass manageFamilyClass)
        {
            var resultado = false;
            string consulta = "IF EXISTS (SELECT 1 FROM Translations_Content WHERE Origin_Table = 'FamilyClass' AND Origin_Field = 'Name' AND Origin_Id = @Id AND Id_Language = @IdLanguage) BEGIN UPDATE Translations_Content SET Value = @Name WHERE Origin_Table = 'FamilyClass' AND Origin_Field = 'Name' AND Origin_Id = @Id AND Id_Language = @IdLanguage END ELSE UPDATE FamilyClass SET Name = @Name WHERE Id = @Id";
            Dictionary<string, object> pars = new Dictionary<string, object>
            {
                { "@Id", manageFamilyClass.Id },
                { "@Name", manageFamilyClass.Name ?? "" },
                { "@IdLanguage", cLanguage.getIdioma(manageFamilyClass.IdManufacturer) }
            };

            try
            {
                resultado = AppCore.BdMelvilia.EjecutarComando(consulta, pars);
            }
            catch (Exception ex)
            {
                Mensajes.MostrarError(ex);
            }
            return resultado;
        }

        /// <summary>
        /// Deletes the class with its translations and its links to manufacturers and items. Its
        /// items and subclasses are not touched; the caller deletes them first.
        /// </summary>
        public static bool Eliminar(Guid id)
        {
            var resultado = false;
            Dictionary<string, object> pars = new Dictionary<string, object> { { "@Id", id } };

            try
            {
                AppCore.BdMelvilia.EjecutarComando("DELETE FROM Translations_Content WHERE Origin_Table = 'FamilyClass' AND Origin_Id = @Id", pars, false);
                AppCore.BdMelvilia.EjecutarComando("DELETE FROM FamilyClass_FamilyItem WHERE IdFamilyClass = @Id", pars, false);
                AppCore.BdMelvilia.EjecutarComando("DELETE FROM Manufacturer_FamilyClass WHERE idFamilyClass = @Id", pars, false);
                resultado = AppCore.BdMelvilia.EjecutarComando("DELETE FROM FamilyClass WHERE Id = @Id", pars, false);
            }
            catch (Exception ex)
            {
                Mensajes.MostrarError(ex);
            }
            return resultado;
        }

        /// <summary>
        /// A root class may have no parent stored; it reads as Guid.Empty.
        /// </summary>
        private static ManageFamilyClass NuevoFamilyClass(SqlDataReader reader)
        {
            return new ManageFamilyClass
            {
                Id = (Guid)reader["Id"],
                Name = reader["Name"]?.ToString() ?? "",
                IdNivel = Convert.ToInt32(Conversion.DbNullToNull(reader["IdNivel"]) ?? 1),
                IdSubNivel = (Guid?)Conversion.DbNullToNull(reader["IdSubNivel"]) ?? Guid.Empty,
                IdManufacturer = (Guid)reader["IdManufacturer"],
            };
        }
    }
}
