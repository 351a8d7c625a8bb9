/*
 * Writes parameter values from the database, translated where a translation exists, into the types
 * of placed Revit elements, then stamps each updated type with a server timestamp. Traducir builds
 * one SQL query covering every requested item id and runs it through Conexiones.ConsultaSql. It
 * then matches the returned rows to each ModeloDatosTraduccion by item id and type name. For each
 * match it finds the placed element by UniqueId and calls ModificarValorParametro once per row,
 * then once more for the version parameter. The helper picks the FamilySymbol or the ElementType
 * from the FamiliaSistema flag and commits each write in its own transaction.
 */
using IxviRio.UpdateBIM.Core;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using Autodesk.Revit.DB.Structure;
using Autodesk.Revit.UI;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace IxviRio.UpdateBIM.Revit.VersionParameter
{
    internal class TraducirParametros
    {
        /// <summary>
        /// Entries need both IdItem and Tipo to be updated. idIdioma selects which translation the
        /// query returns, and nothing is written when the query returns no rows.
        /// </summary>
        internal static void Traducir(List<ModeloDatosTraduccion> instanciasACambiar, string IdManufacturer,string idIdioma, UIApplication uiapp)
        {

            var uidoc = uiapp.ActiveUIDocument;
            Document doc = uidoc.Document;

            // The LEFT JOIN keeps every parameter row, and ISNULL returns the translated Valor for
            // idIdioma when one exists, otherwise the untranslated value. Only rows with
            // IsModifiedbyAdmin = 1 come back. Single quotes in inputs are doubled so they stay
            // inside the SQL literals; for example, ab'c becomes 'ab''c'.
            string sql = "SELECT " +
                        "    FamilyItem.Id, " +
                        "    Parameter_Tipos.ModifyDate, " +
                        "    Tipos.Name AS NameTipo, " +
                        "    ISNULL(Translations_Content.Value, Parameter_Tipos.Valor) AS Valor, " +
                        "    Parameter_Manufacturer.Name AS NameParameter " +
                        "FROM  " +
                        "    FamilyItem " +
                        "INNER JOIN  " +
                        "    FamilyItem_Tipos ON FamilyItem.Id = FamilyItem_Tipos.IdFamilyItem " +
                        "INNER JOIN  " +
                        "    Tipos ON FamilyItem_Tipos.IdTipos = Tipos.Id " +
                        "INNER JOIN  " +
                        "    Parameter_Tipos ON Tipos.Id = Parameter_Tipos.IdTipo " +
                        "INNER JOIN  " +
                        "    Parameter_Manufacturer ON Parameter_Tipos.IdParameter_Manufacturer = Parameter_Manufacturer.Id " +
                        "LEFT JOIN  " +
                        "    Translations_Content ON Translations_Content.Origin_Table = 'Parameter_Tipos' AND Translations_Content.Origin_Field = 'Valor' AND Translations_Content.Origin_Id = Parameter_Tipos.Id AND Translations_Content.Id_Language = '" + idIdioma?.Replace("'", "''") + "' " +
                        "WHERE  " +
                        "    Parameter_Tipos.IsModifiedbyAdmin = 1 AND FamilyItem.Id IN (";
            // Appends each id as a quoted literal followed by a comma, so ids A and B leave the
            // tail reading IN ('A','B',.
            foreach (var inst in instanciasACambiar)
            {
                sql = sql + "'" + inst.IdItem?.Replace("'", "''") + "',";
            }
            // Drops the comma after the last id before the list is closed, giving IN ('A','B').
            sql = sql.Substring(0, sql.Length - 1);
            sql = sql + ")";

            // Any exception from a query, a row filter, a value conversion or a Revit call leaves
            // the loop and is discarded. Items already written stay committed and the remaining
            // items are left unchanged.
            try
            {
                DataTable valoresBBDD = new DataTable();
                valoresBBDD = Conexiones.ConsultaSql(sql);

                // A null or empty result skips every item.
                if (valoresBBDD != null && valoresBBDD.Rows.Count > 0)
                {
                    foreach (var item in instanciasACambiar)
                    {
                        if (!string.IsNullOrEmpty(item.IdItem) && !string.IsNullOrEmpty(item.Tipo))
                        {
                            // DataTable.Select filters the in-memory rows by database id and type
                            // name, so an IdItem listed with several types only gets the rows of
                            // its own Tipo. Quotes are doubled for the filter expression syntax.
                            DataRow[] filtroValoresBBDD = valoresBBDD.Select("Id = '" + item.IdItem.Replace("'", "''") + "' AND NameTipo = '" + item.Tipo.Replace("'", "''") + "'");
                            if (filtroValoresBBDD != null && filtroValoresBBDD.Length > 0)
                            {
                                // A new collector per item scans the non-type elements of the
                                // active document.
                                FilteredElementCollector c = new FilteredElementCollector(doc);
                                // Looks the placed element up by UniqueId among non-type elements.
                                // It can be null; the helper and the stamping code below skip it.
                                Element elemento = c.WhereElementIsNotElementType().Where(x => x.UniqueId == item.UniqueId).FirstOrDefault();
                                // Each matching row sets one named parameter. A row naming a
                                // parameter the target type lacks still opens and commits a
                                // transaction, but changes nothing.
                                foreach (var num in filtroValoresBBDD)
                                {
                                    string value = num["Valor"].ToString();
                                    string nombreParametro = num["NameParameter"].ToString();
                                    string nombreTipo = num["NameTipo"].ToString();
                                    string ida = num["Id"].ToString();
                                    string uniqueId = item.UniqueId;

                                    ModificarValorParametro(elemento, nombreParametro, value, uiapp,item.FamiliaSistema);
                                }

                                // The version stamp is written after the row values, and only for
                                // items that had at least one matching row.
                                if (!item.FamiliaSistema)
                                {
                                    // Loadable-family items are stamped through the instance's
                                    // FamilySymbol. An element that is not a FamilyInstance
                                    // yields no symbol and is skipped.
                                    FamilyInstance familyInstance = elemento as FamilyInstance;
                                    FamilySymbol familySymbol = familyInstance?.Symbol;
                                    if (familySymbol != null)
                                    {
                                        // The timestamp comes from the database server clock
                                        // through GETDATE, not from the local machine.
                                        sql = "SELECT GETDATE()";
                                        DataTable selectGetdateDt = new DataTable();
                                        selectGetdateDt = Conexiones.ConsultaSql(sql);
                                        if (selectGetdateDt != null && selectGetdateDt.Rows.Count > 0)
                                        {
                                            string getDate = selectGetdateDt.Rows[0][0].ToString();

                                            string valor = string.Empty;

                                            // The stamp is the server time as DateTime.Ticks, a
                                            // count of 100-nanosecond intervals, written as
                                            // decimal text. If the server value prints empty,
                                            // valor stays empty.
                                            if (!string.IsNullOrEmpty(getDate))
                                            {
                                                valor = (Convert.ToDateTime(selectGetdateDt.Rows[0][0])).Ticks.ToString();
                                            }

                                            // The placed element is passed rather than the symbol.
                                            // The helper resolves the same FamilySymbol again and
                                            // writes the version parameter in a separate
                                            // transaction.
                                            ModificarValorParametro(elemento, NombreParametroCompartido.IxviRioVersionParameter.ToString(), valor, uiapp,item.FamiliaSistema);

                                        }
                                    }

                                }
                                else
                                {
                                    // For system families the type is read through App.Document
                                    // from the element's type id. A missing element, or a result
                                    // that is not an ElementType, skips the stamp.
                                    Element elemType = elemento != null ? App.Document.GetElement(elemento.GetTypeId()) : null;
                                    ElementType elementType = elemType as ElementType;
                                    if (elementType != null)
                                    {
                                        // Same server timestamp sequence as in the loadable-family
                                        // branch.
                                        sql = "SELECT GETDATE()";
                                        DataTable selectGetdateDt = new DataTable();
                                        selectGetdateDt = Conexiones.ConsultaSql(sql);
                                        if (selectGetdateDt != null && selectGetdateDt.Rows.Count > 0)
                                        {
                                            string getDate = selectGetdateDt.Rows[0][0].ToString();

                                            string valor = string.Empty;

                                            if (!string.IsNullOrEmpty(getDate))
                                            {
                                                valor = (Convert.ToDateTime(selectGetdateDt.Rows[0][0])).Ticks.ToString();
                                            }

                                            // The instance is passed with familiaSistema true,
                                            // so the helper resolves its type through
                                            // GetTypeId.
                                            ModificarValorParametro(elemento, NombreParametroCompartido.IxviRioVersionParameter.ToString(), valor, uiapp,item.FamiliaSistema);
                                        }
                                    }
                                }
                            }
                        }
                    }

                }

            }
            catch(Exception)
            {

            }

        }


            /// <summary>
            /// Writes valor into parameter nombreParametro on the element's type. That type is the
            /// FamilySymbol of a FamilyInstance when familiaSistema is false, and otherwise the
            /// ElementType found from GetTypeId. A null element, a non-instance in the first case
            /// or a non-type in the second does nothing. The text is converted according to the
            /// parameter's StorageType; parameters with other storage types are left as they are.
            /// </summary>
            private static void ModificarValorParametro(Element e, string nombreParametro, string valor, UIApplication uiapp,bool familiaSistema)
        {

            if (e != null)
            {
                if (!familiaSistema)
                {
                    FamilyInstance familyInstance = e as FamilyInstance;
                    FamilySymbol familySymbol = familyInstance?.Symbol;
                    if (familySymbol != null)
                    {
                        // LookupParameter matches by name, so a type without this parameter gets
                        // null here.
                        Parameter newParameter = familySymbol.LookupParameter(nombreParametro);
                        // Each call opens and commits its own transaction, so a batch of rows
                        // produces one committed transaction per parameter rather than one for the
                        // whole batch.
                        using (Transaction t = new Transaction(App.Document, "Eliminar Datos Duplicado"))
                        {

                            TransactionStatus transactionStatus = t.Start();

                            // If Start does not report Started, nothing is written and no commit
                            // is attempted.
                            if (transactionStatus == TransactionStatus.Started)
                            {

                                if (newParameter != null)
                                {
                                    if (newParameter.StorageType == StorageType.String)
                                    {

                                        newParameter.Set(valor);

                                    }
                                    else if (newParameter.StorageType == StorageType.Integer)
                                    {

                                        int num = 0;

                                        // Text that is not a whole number, such as 2.5, leaves the
                                        // integer parameter unchanged.
                                        if (int.TryParse(valor, out num))
                                        {

                                            newParameter.Set(num);

                                        }

                                    }
                                    else if (newParameter.StorageType == StorageType.Double)
                                    {

                                        double num = 0;
                                        var ci = new System.Globalization.CultureInfo("en-US");
                                        // Commas become dots and the text is read with en-US
                                        // rules, so 2,5 and 2.5 both give 2.5. Unparseable text
                                        // throws; the open transaction is then disposed
                                        // uncommitted and the exception reaches Traducir's catch.
                                        num = Convert.ToDouble(valor.Replace(',', '.'), (IFormatProvider)ci);

                                        // Conversion to internal units applies only to length
                                        // parameters; otherwise the number is stored exactly as
                                        // read.
                                        if (newParameter.Definition.GetDataType() == SpecTypeId.Length)
                                        {
                                            // A length parameter whose unit is millimetres turns
                                            // 2500 into about 8.2021 internal feet.
                                            num = UnitUtils.ConvertToInternalUnits(num, newParameter.GetUnitTypeId());
                                        }

                                        newParameter.Set(num);

                                    }
                                }


                                // Commit runs whether or not a value was set.
                                t.Commit();
                            }


                        }
                    }
                }
                else
                {
                    // The system-family path applies the same conversions to the element's type,
                    // found through App.Document.
                    Element elemType = App.Document.GetElement(e.GetTypeId());
                    ElementType elementType = elemType as ElementType;
                    if (elementType != null)
                    {
                        // As in the FamilySymbol path, a missing parameter name yields null and
                        // the transaction commits empty.
                        Parameter newParameter = elementType.LookupParameter(nombreParametro);
                        using (Transaction t = new Transaction(App.Document, "Eliminar Datos Duplicado"))
                        {

                            TransactionStatus transactionStatus = t.Start();

                            if (transactionStatus == TransactionStatus.Started)
                            {

                                if (newParameter != null)
                                {
                                    if (newParameter.StorageType == StorageType.String)
                                    {

                                        newParameter.Set(valor);

                                    }
                                    else if (newParameter.StorageType == StorageType.Integer)
                                    {

                                        int num = 0;

                                        // A failed integer parse leaves the type's parameter
                                        // unchanged.
                                        if (int.TryParse(valor, out num))
                                        {

                                            newParameter.Set(num);

                                        }

                                    }
                                    else if (newParameter.StorageType == StorageType.Double)
                                    {

                                        double num = 0;
                                        var ci = new System.Globalization.CultureInfo("en-US");
                                        // Same comma-to-dot en-US parsing as the FamilySymbol
                                        // path, and it throws on the same inputs.
                                        num = Convert.ToDouble(valor.Replace(',', '.'), (IFormatProvider)ci);

                                        if (newParameter.Definition.GetDataType() == SpecTypeId.Length)
                                        {
                                            // Only length parameters are converted from their unit
                                            // into internal units.
                                            num = UnitUtils.ConvertToInternalUnits(num, newParameter.GetUnitTypeId());
                                        }

                                        newParameter.Set(num);

                                    }
                                }


                                // Commits this type change alone, matching the other branch.
                                t.Commit();
                            }


                        }
                    }
                }
               
            }

        }
    }
}
