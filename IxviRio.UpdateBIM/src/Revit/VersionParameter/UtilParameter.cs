using IxviRio.UpdateBIM.Core;
using IxviRio.UpdateBIM.Manage.Model.Repositories;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.ExtensibleStorage;
using Autodesk.Revit.UI;
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Windows;
using Application = Autodesk.Revit.ApplicationServices.Application;
using CategoryType = Autodesk.Revit.DB.CategoryType;
using Element = Autodesk.Revit.DB.Element;

namespace IxviRio.UpdateBIM.Revit.VersionParameter
{
    class UtilParameter
    {
        public class DefinicionParametro
        {
            public string NombreParametro { get; set; }
            public string Descripcion { get; set; }
            public string Categoria { get; set; }
            public string TipodeDato { get; set; }
            public int IdGrupo { get; set; }
            public string Grupo { get; set; }
            public bool Visible { get; set; }
            public bool Editable { get; set; }
            public bool Compartido { get; set; }
            public string guidParameterFile { get; set; }
        }

        public class ParametrosValor
        {
            public string NombreParametro { get; set; }
            public string NombreGrupo { get; set; }
            public string TipodeDato { get; set; }
            public string Valor { get; set; }
        }

        public string idParameterManufacturer;
        public List<DefinicionParametro> definicionParametroList;

        internal static void SetVersionParameter(Autodesk.Revit.UI.UIApplication uiapp, FamilySymbol symbol, string version, Autodesk.Revit.UI.UIDocument document, Autodesk.Revit.DB.FamilyInstance familyInstance)
        {
            List<DefinicionParametro> definicionParametroList = new List<DefinicionParametro>();
            List<ParametrosValor> parametrosValorList = new List<ParametrosValor>();

            string Valor = string.Empty;
            string idParameterManufacturer = string.Empty;
            string nombreParametroPersonalizadoPadre = string.Empty;
            string tipodeDatoPadre = string.Empty;
            string nombreParametroPersonalizado = string.Empty;
            string fecha = string.Empty;

            if (symbol != null && !string.IsNullOrEmpty(version))
            {
                bool ParametroVersion = false;
                string aux = symbol.Name; //Nombre Tipo
                var auxversion = version.Split('_');//Id-Manufacturer_Id-FamiliyItem_Id-Type
                //Id Manufacturer
                string idManufacturer = auxversion[0];
                //Id FamiliItem
                string idFamiliyItem = auxversion[1];
                //Id Type
                string idType = auxversion[2];
                string sNombreParametroCompartido = string.Empty;
                Guid idLanguage = cManageManufacturer.GetLanguagesManufacturerUserDefault(new Guid(idManufacturer));

                DataTable dt = Conexiones.ConsultaSql("SELECT Tipos.Id, Parameter_Tipos.ModifyDate, Parameter_Tipos.Id, Parameter_Tipos.IdParameter_Manufacturer, ISNULL(Translations_Content.Value, Parameter_Tipos.Valor) AS Valor, Parameter_Manufacturer.Name FROM FamilyItem INNER JOIN FamilyItem_Tipos ON FamilyItem.Id = FamilyItem_Tipos.IdFamilyItem INNER JOIN Tipos ON FamilyItem_Tipos.IdTipos = Tipos.Id INNER JOIN Parameter_Tipos ON Tipos.Id = Parameter_Tipos.IdTipo INNER JOIN Parameter_Manufacturer ON Parameter_Tipos.IdParameter_Manufacturer = Parameter_Manufacturer.Id LEFT JOIN Translations_Content ON Translations_Content.Origin_Table = 'Parameter_Tipos' AND Translations_Content.Origin_Field = 'Valor' AND Translations_Content.Origin_Id = Parameter_Tipos.Id AND Translations_Content.Id_Language = '" + idLanguage + "' WHERE Parameter_Tipos.IsModifiedbyAdmin = 1 AND FamilyItem.Id = '" + idFamiliyItem.Replace("'", "''") + "' AND Tipos.Name = N'" + aux.Replace("'", "''") + "' ORDER BY Parameter_Tipos.ModifyDate DESC");
                if (dt != null && dt.Rows.Count > 0)
                {
                    if (symbol.LookupParameter(NombreParametroCompartido.IxviRioVersionParameter.ToString()) == null)
                    {
                        ParametroCompartido p = new ParametroCompartido();
                        p.CrearEnTipo(symbol, NombreGrupoParametroCompartido.Version.ToString(), NombreParametroCompartido.IxviRioVersionParameter.ToString(), uiapp, uiapp.ActiveUIDocument);
                        ParametroVersion = true;
                    }
                    else
                    {
                        ParametroVersion = true;
                    }

                    for (int i = 0; i < dt.Rows.Count; i++)
                    {
                        string idTipoFila = dt.Rows[i].ItemArray[0]?.ToString();
                        string fechaParaPonerloEnVersion = dt.Rows[i].ItemArray[1]?.ToString();
                        string Id_Parameter_Tipos = dt.Rows[i].ItemArray[2]?.ToString();
                        idParameterManufacturer = dt.Rows[i].ItemArray[3]?.ToString() ?? "";
                        string valorFila = dt.Rows[i].ItemArray[4]?.ToString();
                        if (valorFila is null)
                        {
                            valorFila = "";
                        }

                        nombreParametroPersonalizado = dt.Rows[i].ItemArray[5]?.ToString() ?? "";
                        Valor = valorFila.ToString();

                        if (ParametroVersion && i == 0)
                        {
                            fecha = (((DateTime)dt.Rows[i].ItemArray[1]).Ticks).ToString();
                            if (symbol.LookupParameter(NombreParametroCompartido.IxviRioVersionParameter.ToString()) != null)
                            {
                                ParametroCompartido.EstablecerValor(symbol, NombreParametroCompartido.IxviRioVersionParameter.ToString(), fecha, uiapp, uiapp.ActiveUIDocument);
                                ParametroVersion = true;
                            }
                        }

                        Parameter param = symbol.LookupParameter(nombreParametroPersonalizado);

                        if (param == null)
                        {
                            UtilParameter.DefinicionParametro d;
                            UtilParameter.ObtenerDefinicionParametroenBD(nombreParametroPersonalizado, idParameterManufacturer, out d);
                            definicionParametroList.Add(d);
                        }
                        else if (param.IsReadOnly && param.IsShared && param.GUID != Guid.Empty)
                        {
                            UtilParameter.DefinicionParametro d;
                            UtilParameter.ObtenerDefinicionParametroenBD(nombreParametroPersonalizado, idParameterManufacturer, out d);
                            definicionParametroList.Add(d);
                        }
                    }

                    if (definicionParametroList.Count > 0)
                    {
                        string fullPath = "";
                        UtilParameter.GenerarArchivoTemporalParametrosCompartidos(definicionParametroList, uiapp, uiapp.ActiveUIDocument, out fullPath);
                        if (File.Exists(fullPath))
                        {
                            foreach (UtilParameter.DefinicionParametro p in definicionParametroList)
                            {
                                ParametroCompartido _miParametroCompartido = new ParametroCompartido();
                                CrearParametroEnTipo(symbol, p.Grupo, p.NombreParametro, uiapp, uiapp.ActiveUIDocument, fullPath, p.TipodeDato);
                            }
                        }
                    }

                    if (dt != null && dt.Rows.Count > 0)
                    {
                        ParametroVersion = false;

                        for (int i = 0; i < dt.Rows.Count; i++)
                        {
                            string idTipoFila = dt.Rows[i].ItemArray[0]?.ToString();
                            string fechaParaPonerloEnVersion = dt.Rows[i].ItemArray[1]?.ToString();
                            string Id_Parameter_Tipos = dt.Rows[i].ItemArray[2]?.ToString();
                            idParameterManufacturer = dt.Rows[i].ItemArray[3]?.ToString() ?? "";
                            string valorFila = dt.Rows[i].ItemArray[4]?.ToString();
                            if (valorFila is null)
                            {
                                valorFila = "";
                            }

                            nombreParametroPersonalizado = dt.Rows[i].ItemArray[5]?.ToString() ?? "";
                            Valor = valorFila.ToString();

                            Parameter parametrox = symbol.LookupParameter(nombreParametroPersonalizado);

                            if (parametrox != null)
                            {
                                if (parametrox.StorageType.ToString() == "Double")
                                {
                                    CultureInfo culture = new CultureInfo("en-US");
                                    double valorAux = 0;
                                    if (!string.IsNullOrEmpty(Valor)) { valorAux = Convert.ToDouble(Valor.Replace(",", "."), culture); }
                                    if (parametrox.Definition.ParameterType.ToString() == "Length") { valorAux = Autodesk.Revit.DB.UnitUtils.ConvertToInternalUnits(valorAux, parametrox.DisplayUnitType); }
                                    ParametroCompartido.EstablecerValor(symbol, nombreParametroPersonalizado, valorAux, uiapp, uiapp.ActiveUIDocument);
                                }
                                else

                                {
                                    ParametroCompartido.EstablecerValor(symbol, nombreParametroPersonalizado, Valor, uiapp, uiapp.ActiveUIDocument);
                                }
                            }
                        }
                    }
                }
            }
        }

        /*Genera el archivo temporal para trabajar con parámetros compartidos*/
        public static void GenerarArchivoTemporalParametrosCompartidos(List<DefinicionParametro> definicionParametroList, Autodesk.Revit.UI.UIApplication uiapp, Autodesk.Revit.UI.UIDocument activeUIDocument, out string fullPath)
        {
            fullPath = Path.GetTempFileName();
            fullPath = fullPath.Replace(".tmp", ".txt");
            try
            {
                if (File.Exists(fullPath))
                {
                    File.Delete(fullPath);
                }

                using (StreamWriter w = new StreamWriter(fullPath, true))
                {
                    w.WriteLine("# This is a Revit shared parameter file.");
                    w.WriteLine("# Do not edit manually.");
                    w.WriteLine("*META	VERSION	MINVERSION");
                    w.WriteLine("META	2	1");
                    w.WriteLine("*GROUP	ID	NAME");

                    int grupoInicial = 1;

                    Dictionary<string, int> gruposUsados = new Dictionary<string, int>();
                    foreach (DefinicionParametro definicion in definicionParametroList)
                    {
                        if (!gruposUsados.ContainsKey(definicion.Grupo))
                        {
                            gruposUsados.Add(definicion.Grupo, grupoInicial);
                            definicion.IdGrupo = grupoInicial;
                            grupoInicial++;
                        }
                        else
                        {
                            int id = 0;
                            gruposUsados.TryGetValue(definicion.Grupo, out id);
                            definicion.IdGrupo = id;
                        }
                    }

                    List<string> gruposAux = new List<string>();
                    foreach (DefinicionParametro definicion in definicionParametroList)
                    {
                        if (!gruposAux.Contains(definicion.Grupo))
                        {
                            gruposAux.Add(definicion.Grupo);
                            w.WriteLine("GROUP" + "	" + definicion.IdGrupo + "	" + definicion.Grupo);
                        }
                    }

                    w.WriteLine("*PARAM	GUID	NAME	DATATYPE	DATACATEGORY	GROUP	VISIBLE	DESCRIPTION	USERMODIFIABLE");

                    foreach (DefinicionParametro definicion in definicionParametroList)
                    {
                        string Visible = "1";
                        string Modificable = "1";

                        if (!definicion.Editable) { Modificable = "0"; }
                        if (!definicion.Visible) { Visible = "0"; }
                        w.WriteLine("PARAM" + "	" + definicion.guidParameterFile + "	" + definicion.NombreParametro + "	" + definicion.TipodeDato + "	" + definicion.Categoria + "	" + definicion.IdGrupo + "	" + Visible + "	" + definicion.Descripcion + "	" + Modificable);
                    }
                }
            }
            catch (Exception)
            {
                throw;
            }
        }

        public static void ObtenerDefinicionParametroenBD(string nombreParametro, string idParameterManufacturer, out DefinicionParametro definicionParametro)
        {
            definicionParametro = new DefinicionParametro();
            DataTable dt = Conexiones.ConsultaSql("SELECT guidParameterFile, Name, Grupo, Visible, Description, UserModificable, Compartido, ParameterType.Type, IdGrupo FROM Parameter_Manufacturer INNER JOIN ParameterType ON Parameter_Manufacturer.IdParameterType = ParameterType.Id AND Parameter_Manufacturer.Id = '" + (idParameterManufacturer ?? "").Replace("'", "''") + "'");
            if (dt != null && dt.Rows.Count > 0)
            {
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    definicionParametro.guidParameterFile = dt.Rows[i].ItemArray[0]?.ToString() ?? "";
                    definicionParametro.NombreParametro = dt.Rows[i].ItemArray[1]?.ToString() ?? "";
                    definicionParametro.Categoria = "";
                    definicionParametro.Visible = Convert.ToBoolean(dt.Rows[i].ItemArray[3]);
                    definicionParametro.Descripcion = dt.Rows[i].ItemArray[4]?.ToString() ?? "";
                    definicionParametro.Editable = Convert.ToBoolean(dt.Rows[i].ItemArray[5]);
                    definicionParametro.Compartido = Convert.ToBoolean(dt.Rows[i].ItemArray[6]);
                    definicionParametro.TipodeDato = dt.Rows[i].ItemArray[7]?.ToString() ?? "";
                    definicionParametro.Grupo = dt.Rows[i].ItemArray[2]?.ToString() ?? "";
                    if (!string.IsNullOrEmpty(dt.Rows[i].ItemArray[8]?.ToString() ?? ""))
                    {
                        definicionParametro.IdGrupo = Convert.ToInt32(dt.Rows[i].ItemArray[8]);
                    }
                }
            }
        }

        public static Parameter CrearParametroEnTipo(Element element, string sNombreGrupo, string sNombreParam, UIApplication uiApp, UIDocument uiDoc, string fullPath, string tipoDato)
        {
            string uiAppSharedFilename = string.Empty;

            if (ParametroCompartido.Existe(element, sNombreParam) == null)
            {
                try
                {
                    Application app = uiApp.Application;
                    Document doc = uiDoc.Document;

                    if (fullPath != app.SharedParametersFilename)
                    {
                        uiAppSharedFilename = app.SharedParametersFilename;
                        app.SharedParametersFilename = fullPath;
                    }
                    else { uiAppSharedFilename = ""; }

                    DefinitionFile myDefinitionFile = app.OpenSharedParameterFile();
                    DefinitionGroup myGroup = myDefinitionFile.Groups.get_Item(sNombreGrupo);
                    Definitions definitions = myGroup.Definitions;
                    Definition myDefinition = definitions.get_Item(sNombreParam);

                    if (myDefinition == null)
                    {
                        ExternalDefinitionCreationOptions option = null;

                        if (tipoDato == "TEXT")
                        {
                            option = new ExternalDefinitionCreationOptions(sNombreParam, ParameterType.Text);
                        }
                        else if (tipoDato == "NUMBER")
                        {
                            option = new ExternalDefinitionCreationOptions(sNombreParam, ParameterType.Number);
                        }

                        myDefinition = definitions.Create(option);
                    }

                    Category cat = element.Category;
                    CategorySet catSet = uiApp.Application.Create.NewCategorySet();
                    catSet.Insert(cat);
                    Binding binding = uiApp.Application.Create.NewTypeBinding(catSet);
                    BindingMap bindingMap = uiApp.ActiveUIDocument.Document.ParameterBindings;

                    if (!uiDoc.Document.IsModifiable)
                    {
                        using (Transaction t = new Transaction(uiDoc.Document))
                        {
                            t.Start("New Transaction cause no transaction was open");
                            if (bindingMap.Insert(myDefinition, binding, BuiltInParameterGroup.PG_DATA))
                            {
                                t.Commit();
                            }
                            else
                            {
                                if (bindingMap.ReInsert(myDefinition, binding, BuiltInParameterGroup.PG_DATA))
                                {
                                    t.Commit();
                                }
                            }
                        }
                    }
                    else
                    {
                        bindingMap.Insert(myDefinition, binding, BuiltInParameterGroup.PG_DATA);
                    }
                }
                catch (Exception)
                {
                }
            }

            if (!string.IsNullOrEmpty(uiAppSharedFilename))
            {
                uiApp.Application.SharedParametersFilename = uiAppSharedFilename;
                uiApp.Application.OpenSharedParameterFile();
            }

            return ParametroCompartido.Existe(element, sNombreParam);
        }

        internal static void SetVersionParameterInSystemFamily(UIApplication uiapp, ElementId elemen, Guid? idTipos, string version, Document document)
        {
            List<DefinicionParametro> definicionParametroList = new List<DefinicionParametro>();
            List<ParametrosValor> parametrosValorList = new List<ParametrosValor>();

            Element elemem = document.GetElement(elemen);
            ElementType type = document.GetElement(elemem.GetTypeId()) as ElementType;
            string Valor = string.Empty;
            string idParameterManufacturer = string.Empty;
            string nombreParametroPersonalizadoPadre = string.Empty;
            string tipodeDatoPadre = string.Empty;
            string nombreParametroPersonalizado = string.Empty;
            string fecha = string.Empty;
            if (type == null)
            {
                type = elemem as ElementType;
            }

            if (type != null)
            {
                string aux = type.Name; //Nombre Tipo
                var auxversion = version.Split('_');//Id-Manufacturer_Id-FamiliyItem_Id-Type
                //Id Manufacturer
                string idManufacturer = auxversion[0];
                //Id FamiliItem
                string idFamiliyItem = auxversion[1];
                //Id Type
                string idType = auxversion[2];
                string sNombreParametroCompartido = string.Empty;
                Guid idLanguage = cManageManufacturer.GetLanguagesManufacturerUserDefault(new Guid(idManufacturer));

                DataTable dt = Conexiones.ConsultaSql("SELECT Tipos.Id, Parameter_Tipos.ModifyDate, Parameter_Tipos.Id, Parameter_Tipos.IdParameter_Manufacturer, ISNULL(Translations_Content.Value, Parameter_Tipos.Valor) AS Valor, Parameter_Manufacturer.Name FROM FamilyItem INNER JOIN FamilyItem_Tipos ON FamilyItem.Id = FamilyItem_Tipos.IdFamilyItem INNER JOIN Tipos ON FamilyItem_Tipos.IdTipos = Tipos.Id INNER JOIN Parameter_Tipos ON Tipos.Id = Parameter_Tipos.IdTipo INNER JOIN Parameter_Manufacturer ON Parameter_Tipos.IdParameter_Manufacturer = Parameter_Manufacturer.Id LEFT JOIN Translations_Content ON Translations_Content.Origin_Table = 'Parameter_Tipos' AND Translations_Content.Origin_Field = 'Valor' AND Translations_Content.Origin_Id = Parameter_Tipos.Id AND Translations_Content.Id_Language = '" + idLanguage + "' WHERE Parameter_Tipos.IsModifiedbyAdmin = 1 AND FamilyItem.Id = '" + idFamiliyItem.Replace("'", "''") + "' AND Tipos.Name = N'" + aux.Replace("'", "''") + "' ORDER BY Parameter_Tipos.ModifyDate DESC");
                if (dt != null && dt.Rows.Count > 0)
                {
                    for (int i = 0; i < dt.Rows.Count; i++)
                    {
                        string idTipoFila = dt.Rows[i].ItemArray[0]?.ToString();
                        string fechaParaPonerloEnVersion = dt.Rows[i].ItemArray[1]?.ToString();
                        string Id_Parameter_Tipos = dt.Rows[i].ItemArray[2]?.ToString();
                        idParameterManufacturer = dt.Rows[i].ItemArray[3]?.ToString() ?? "";
                        string valorFila = dt.Rows[i].ItemArray[4]?.ToString();
                        if (valorFila is null)
                        {
                            valorFila = "";
                        }
                        nombreParametroPersonalizado = dt.Rows[i].ItemArray[5]?.ToString() ?? "";
                        Valor = valorFila.ToString();

                        if (i == 0)
                        {
                            fecha = (((DateTime)dt.Rows[i].ItemArray[1]).Ticks).ToString();
                            if (type.LookupParameter(NombreParametroCompartido.IxviRioVersionParameter.ToString()) != null)
                            {
                                ParametroCompartido.EstablecerValor(type, NombreParametroCompartido.IxviRioVersionParameter.ToString(), fecha, uiapp, uiapp.ActiveUIDocument);
                            }
                            else
                            {
                                ParametroCompartido p = new ParametroCompartido();
                                p.CrearEnTipo(type, NombreGrupoParametroCompartido.Version.ToString(), NombreParametroCompartido.IxviRioVersionParameter.ToString(), uiapp, uiapp.ActiveUIDocument);
                                ParametroCompartido.EstablecerValor(type, NombreParametroCompartido.IxviRioVersionParameter.ToString(), fecha, uiapp, uiapp.ActiveUIDocument);
                            }
                        }
                        if (type.LookupParameter(nombreParametroPersonalizado) == null)
                        {
                            UtilParameter.DefinicionParametro d;
                            UtilParameter.ObtenerDefinicionParametroenBD(nombreParametroPersonalizado, idParameterManufacturer, out d);
                            definicionParametroList.Add(d);
                        }
                    }

                    if (definicionParametroList.Count > 0)
                    {
                        string fullPath = "";
                        UtilParameter.GenerarArchivoTemporalParametrosCompartidos(definicionParametroList, uiapp, uiapp.ActiveUIDocument, out fullPath);
                        if (File.Exists(fullPath))
                        {
                            foreach (UtilParameter.DefinicionParametro p in definicionParametroList)
                            {
                                ParametroCompartido _miParametroCompartido = new ParametroCompartido();
                                CrearParametroEnTipo(type, p.Grupo, p.NombreParametro, uiapp, uiapp.ActiveUIDocument, fullPath, p.TipodeDato);
                            }
                        }
                    }

                    if (dt != null && dt.Rows.Count > 0)
                    {
                        for (int i = 0; i < dt.Rows.Count; i++)
                        {
                            string idTipoFila = dt.Rows[i].ItemArray[0]?.ToString();
                            string fechaParaPonerloEnVersion = dt.Rows[i].ItemArray[1]?.ToString();
                            string Id_Parameter_Tipos = dt.Rows[i].ItemArray[2]?.ToString();
                            idParameterManufacturer = dt.Rows[i].ItemArray[3]?.ToString() ?? "";
                            string valorFila = dt.Rows[i].ItemArray[4]?.ToString();
                            if (valorFila is null)
                            {
                                valorFila = "";
                            }
                            nombreParametroPersonalizado = dt.Rows[i].ItemArray[5]?.ToString() ?? "";
                            Valor = valorFila.ToString();

                            Parameter parametrox = type.LookupParameter(nombreParametroPersonalizado);
                            if (parametrox != null)
                            {
                                if (parametrox.StorageType.ToString() == "Double")
                                {
                                    CultureInfo culture = new CultureInfo("en-US");
                                    double valorAux = 0;
                                    if (!string.IsNullOrEmpty(Valor)) { valorAux = Convert.ToDouble(Valor.Replace(",", "."), culture); }
                                    if (parametrox.Definition.ParameterType.ToString() == "Length") { valorAux = Autodesk.Revit.DB.UnitUtils.ConvertToInternalUnits(valorAux, parametrox.DisplayUnitType); }
                                    ParametroCompartido.EstablecerValor(type, nombreParametroPersonalizado, valorAux, uiapp, uiapp.ActiveUIDocument);
                                }
                                else
                                {
                                    ParametroCompartido.EstablecerValor(type, nombreParametroPersonalizado, Valor, uiapp, uiapp.ActiveUIDocument);
                                }
                            }
                        }
                    }
                }
            }
        }
    }
}
