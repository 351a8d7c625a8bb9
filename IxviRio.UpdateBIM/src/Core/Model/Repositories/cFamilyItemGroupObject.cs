/*
 * Reads, deletes and inserts FamilyItem_Group rows, each holding for a family item an object's
 * family item, manufacturer, type and count. Every method works on one family item and keeps no
 * state between calls. SelectGroup_byFamilyItem shows errors to the user, while the delete and
 * insert methods swallow them and report only through their bool result.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;

namespace IxviRio.UpdateBIM.Core.Model.Repositories
{
    public class cFamilyItemGroupObject
    {
        //Columns
        internal const string _SELECT = "SELECT IdFamilyItem, IdFamilyItemObject, IdManufacturerObject, TypeName, Count, IdTypeObject FROM FamilyItem_Group";

        /// <summary>
        /// Returns true when a reader is obtained, even with no rows; the error path shows a
        /// message and returns false.
        /// </summary>
        public static bool SelectGroup_byFamilyItem(out List<FamilyItemGroupObject> objectsGroup, Guid idFamilyItem)
        {
            bool devolver = false;
            objectsGroup = new List<FamilyItemGroupObject>();

            string sSql = _SELECT;
            sSql += " WHERE IdFamilyItem = '" + idFamilyItem.ToString() + "'";
            try
            {
                using (SqlDataReader dr = AppCore.BdMelvilia.EjecutarConsulta(sSql, null, false))
                {
                    if (dr != null)
                    {
                        while (dr.Read())
                        {
                            objectsGroup.Add(NewobjectsGroup(dr));
                        }
                        devolver = true;
                    }
                }
            }
            catch (Exception ex)
            {
                Mensajes.MostrarError(ex);
            }
            return devolver;
        }

        private static FamilyItemGroupObject NewobjectsGroup(SqlDataReader reader)
        {
            // IdTypeObject is cast to a nullable Guid, the only column here whose cast accepts a
            // null result.
            return new FamilyItemGroupObject
            {
                IdFamilyItemObject = (Guid)Conversion.DbNullToNull(reader["IdFamilyItemObject"]),
                IdManufacturerObject = (Guid)Conversion.DbNullToNull(reader["IdManufacturerObject"]),
                IdTypeObject = (Guid?)Conversion.DbNullToNull(reader["IdTypeObject"]),
                TypeName = (string)Conversion.DbNullToNull(reader["TypeName"]),
                Count = (Int32)Conversion.DbNullToNull(reader["Count"]),
            };
        }

        /// <summary>
        /// Returns true only when at least one row was deleted; a family item with no group rows
        /// and a failed statement both return false.
        /// </summary>
        public static bool DeleteGroup_byFamilyItem(Guid idFamilyItem)
        {
            bool devolver = false;
            string sSql = "DELETE FamilyItem_Group WHERE IdFamilyItem = @IdFamilyItem";

            var parametros = new Dictionary<string, object>
            {
                { "@IdFamilyItem", idFamilyItem }
            };

            try
            {
                using (SqlDataReader dr = AppCore.BdMelvilia.EjecutarConsulta(sSql, parametros, false))
                {
                    // RecordsAffected is the number of rows the statement changed.
                    if (dr != null && dr.RecordsAffected > 0)
                    {
                        devolver = true;
                    }
                }
            }
            catch (Exception)
            {
                devolver = false;
            }

            return devolver;

        }

        /// <summary>
        /// The result follows the last insert attempted: with three objects where the first two
        /// succeed and the third throws, it is false; if only the first fails, it is true. An empty
        /// list, or one where every object has an empty IdManufacturerObject, returns false.
        /// </summary>
        public static bool InsertGroupObjects(List<FamilyItemGroupObject> familyItemGroupObject, Guid IdFamilyItem)
        {
            bool devolver = false;

            foreach (FamilyItemGroupObject ItemGroupObject in familyItemGroupObject)
            {
                // Objects without a manufacturer are skipped entirely and do not affect the
                // result.
                if(ItemGroupObject.IdManufacturerObject != Guid.Empty)
                {
                    // Placeholder names differ from the columns: @IdFamilyItemTypeObject fills
                    // IdFamilyItemObject and @Number fills Count.
                    string insert = "INSERT INTO FamilyItem_Group (IdFamilyItem, IdFamilyItemObject, IdManufacturerObject, TypeName, Count, IdTypeObject) VALUES " +
                        "(@IdFamilyItem, @IdFamilyItemTypeObject, @IdManufacturer, @TypeName, @Number, @IdTypeObject)";
                    var parametros = new Dictionary<string, object>
                    {
                        { "@IdFamilyItem", IdFamilyItem },
                        { "@IdFamilyItemTypeObject", ItemGroupObject.IdFamilyItemObject },
                        { "@IdManufacturer", ItemGroupObject.IdManufacturerObject },
                        { "@TypeName", ItemGroupObject.TypeName },
                        { "@Number", ItemGroupObject.Count},
                        { "@IdTypeObject",ItemGroupObject.IdTypeObject }
                    };
                    try
                    {
                        using (SqlDataReader dr = AppCore.BdMelvilia.EjecutarConsulta(insert, parametros, false))
                        {
                            if (dr != null && dr.RecordsAffected > 0)
                            {
                                devolver = true;
                            }
                        }
                    }
                    catch (Exception)
                    {
                        devolver = false;
                    }
                }
                
            }

            return devolver;
        }
    }
}
