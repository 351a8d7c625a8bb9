using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using IxviRio.UpdateBIM.Core;
using IxviRio.UpdateBIM.Core.Model.Repositories;
using IxviRio.UpdateBIM.Manage.Model;
using IxviRio.UpdateBIM.Manage.Model.Repositories;
using IxviRio.UpdateBIM.Revit.Quarovia;
using IxviRio.UpdateBIM.Revit.VersionParameter;

namespace IxviRio.UpdateBIM.Revit
{
    /// <summary>
    /// Ejecuta, dentro del contexto de la API de Revit (Idling o ExternalEvent), la petición
    /// (RequestId) que las ventanas dejan en su Request, con los datos de comunicación de la ventana.
    /// </summary>
    public static class RequestHandler
    {
        /// <summary>
        /// Peticiones de ElementControl2 (App.IdlingElementControl). Devuelve los objetos cargados o
        /// actualizados, que la ventana recarga en su tabla.
        /// </summary>
        public static List<ManageFamilyItem> Execute(UIApplication uiapp, RequestId request, ManageFamilyItem manageFamilyItem, ManageFamilyTypes manageFamilyTypes, List<ManageFamilyItem> manageFamilyItems)
        {
            List<ManageFamilyItem> resultado = new List<ManageFamilyItem>();
            switch (request)
            {
                case RequestId.LoadFamilia:
                    manageFamilyItem.InsertedElements = new List<Element>();
                    resultado.Add(CargarObjeto(uiapp, manageFamilyItem, manageFamilyTypes, true, true));
                    break;
                case RequestId.LoadFamiliadeProyecto:
                    InsertarTipoDelProyecto(uiapp, Variables.nombreFamiliaSeleccionada, Variables.nombreTipoSeleccionado);
                    break;
                case RequestId.ActualizarFamilias:
                    resultado = ActualizarFamilias(uiapp, manageFamilyItems);
                    break;
                case RequestId.ActualizarParametrosFamilia:
                    foreach (ManageFamilyItem item in manageFamilyItems)
                    {
                        ActualizarParametros(uiapp, item);
                        resultado.Add(item);
                    }
                    break;
                case RequestId.LimpiarParametrosTyposDuplicados:
                    BorrarParametrosTyposDuplicados();
                    break;
                default:
                    // BringToFront1/2 los atiende App (WakeUp).
                    break;
            }
            return resultado;
        }

        /// <summary>
        /// Peticiones de GestorContenido (App.IdlingGestorContenido) y del enlace web (CmdInsertTypeWeb).
        /// </summary>
        public static List<ManageFamilyItem> Execute2(UIApplication uiapp, RequestId request, ManageFamilyItem manageFamilyItem, ManageFamilyTypes manageFamilyTypes, ManageFamilyClass manageFamilyClass, bool cargaDirecta)
        {
            List<ManageFamilyItem> resultado = new List<ManageFamilyItem>();
            switch (request)
            {
                case RequestId.LoadFamilia:
                    manageFamilyItem.InsertedElements = new List<Element>();
                    resultado.Add(CargarObjeto(uiapp, manageFamilyItem, manageFamilyTypes, false, true));
                    break;
                case RequestId.LoadFamiliaMultiple:
                    manageFamilyItem.InsertedElements = new List<Element>();
                    resultado.Add(CargarTiposMultiples(uiapp, manageFamilyItem));
                    break;
                case RequestId.GetProjectInfo:
                    // La carga directa sube una carpeta entera; la ventana recarga luego con
                    // ReloadCargaDirecta, por eso no devuelve objetos.
                    if (cargaDirecta)
                    {
                        CargarCarpeta(uiapp, manageFamilyItem, manageFamilyClass);
                    }
                    else
                    {
                        resultado.Add(FamilyInteractions.AnalizarDocumento(uiapp, manageFamilyItem, manageFamilyClass, manageFamilyItem.DocumentRuta, false));
                    }
                    break;
                case RequestId.TraducirContenido:
                    new Funciones().CambiarParametrosCambioIdioma(Variables.IdiomaSeleccionadoCatalogo, Variables.FabricanteSeleccionadoCatalogo, uiapp);
                    break;
                case RequestId.CargarParametros:
                    CargarParametros(uiapp, manageFamilyItem.DocumentRuta, manageFamilyItem.IdManufacturer);
                    break;
                default:
                    // BringToFront2 lo atiende App (WakeUp).
                    break;
            }
            return resultado;
        }

        /// <summary>
        /// Quita el IxviRioVersionFile de los tipos de los elementos apuntados en
        /// Variables.ElementosParaEliminarParametros(MDN), cuya versión ya no existe en UpdateBIM.
        /// </summary>
        public static void BorrarParametrosTyposDuplicados()
        {
            BorrarParametros(Variables.ElementosParaEliminarParametros, false);
            BorrarParametros(Variables.ElementosParaEliminarParametrosMDN, true);
        }

        private static void BorrarParametros(List<Element> elementos, bool quarovia)
        {
            if (elementos == null || elementos.Count == 0)
            {
                return;
            }
            // Se trabaja sobre una copia: el panel lateral puede añadir elementos mientras tanto.
            List<Element> copia = elementos.ToList();
            List<ElementId> tiposLimpios = new List<ElementId>();
            foreach (Element elemento in copia)
            {
                if (elemento == null || !elemento.IsValidObject)
                {
                    continue;
                }
                Document doc = elemento.Document;
                ElementType tipo = elemento as ElementType ?? doc.GetElement(elemento.GetTypeId()) as ElementType;
                if (tipo == null || tiposLimpios.Contains(tipo.Id))
                {
                    continue;
                }
                tiposLimpios.Add(tipo.Id);
                using (Transaction trans = new Transaction(doc, "Eliminar Datos Duplicado"))
                {
                    if (trans.Start() == TransactionStatus.Started)
                    {
                        ParametroCompartido.EstablecerValor(tipo, NombreParametroCompartido.IxviRioVersionFile.ToString(), "");
                        if (quarovia)
                        {
                            ParametrosQuarovia.ComprobarParametrosQuarovia(tipo);
                        }
                        trans.Commit();
                    }
                }
            }
            foreach (Element elemento in copia)
            {
                elementos.Remove(elemento);
            }
        }

        /// <summary>
        /// Carga en el documento activo el objeto del catálogo (familia .rfa, tipos de sistema o
        /// grupo .rvt, material) y, si insertar, lo deja listo para colocar. Los elementos cargados
        /// se añaden a InsertedElements.
        /// </summary>
        private static ManageFamilyItem CargarObjeto(UIApplication uiapp, ManageFamilyItem item, ManageFamilyTypes tipo, bool fromProject, bool insertar)
        {
            string version = item.IdManufacturer.ToString() + "_" + item.IdItem.ToString() + "_" + item.MD5;
            string nombreTipo = tipo != null ? tipo.TiposName : string.Empty;
            string uniqueId = tipo != null ? tipo.TiposUniqueId : string.Empty;
            Guid? idTipo = tipo != null ? (Guid?)tipo.IdTipos : null;

            if (insertar && tipo != null)
            {
                // Cambios especiales de nombre (Quarovia) antes de insertar; deja preparados los
                // indicadores de Variables que usa la carga.
                CambioFamiliasActualizar.ComprobarCambioNombre(item, tipo, uiapp.ActiveUIDocument.Document, uiapp);
            }

            if (item.IsGroup)
            {
                FamilyInteractions.LoadProject(item.DocumentRuta, uiapp, uniqueId, ref version, item.IdData, fromProject, nombreTipo, item.IsObsoleto, insertar, string.Empty, idTipo, true);
            }
            else if (item.IsMaterial)
            {
                Material material = FamilyInteractions.LoadProjectMaterial(item.DocumentRuta, uiapp, uniqueId, version, item.IdData, nombreTipo, item.IsObsoleto, insertar, idTipo);
                if (material != null)
                {
                    item.InsertedElements.Add(material);
                }
            }
            else if (item.IsRVT || string.Equals(Path.GetExtension(item.DocumentRuta), ".rvt", StringComparison.OrdinalIgnoreCase))
            {
                ElementType elementType = FamilyInteractions.LoadProject(item.DocumentRuta, uiapp, uniqueId, ref version, item.IdData, fromProject, nombreTipo, item.IsObsoleto, insertar, NombreCategoria(uiapp, item), idTipo, false);
                if (elementType != null)
                {
                    item.InsertedElements.Add(elementType);
                    if (insertar)
                    {
                        FamilyInteractions.InsertElementType(elementType, uiapp, version, idTipo);
                    }
                }
            }
            else
            {
                // Al actualizar no se pasa el tipo, para que la familia se recargue entera.
                Family family = FamilyInteractions.LoadFamilia(uiapp, item.DocumentRuta, ref version, item.IdData, item.DocumentName, fromProject, item.IsObsoleto, insertar, out bool actualizarVersion, insertar ? nombreTipo : string.Empty);
                if (family != null && insertar)
                {
                    FamilySymbol symbol = FamilyInteractions.ActivateFamilySymbol(uiapp, family, nombreTipo);
                    if (symbol != null)
                    {
                        item.InsertedElements.Add(symbol);
                        FamilyInteractions.InsertFamilySymbol(uiapp, symbol, version, actualizarVersion, item.IsInsertable, idTipo, family);
                    }
                }
                else if (family != null)
                {
                    item.InsertedElements.AddRange(family.GetFamilySymbolIds().Select(id => family.Document.GetElement(id)));
                }
            }
            return item;
        }

        /// <summary>
        /// Nombre de la categoría de IdCategory (la del elemento del análisis), para buscar en el
        /// proyecto el tipo de sistema del mismo nombre.
        /// </summary>
        private static string NombreCategoria(UIApplication uiapp, ManageFamilyItem item)
        {
            if (item.IdCategory != 0)
            {
                Category categoria = Category.GetCategory(uiapp.ActiveUIDocument.Document, (BuiltInCategory)item.IdCategory);
                if (categoria != null)
                {
                    return categoria.Name;
                }
            }
            return string.Empty;
        }

        /// <summary>
        /// Inserta los tipos elegidos en FrmInfoFamiliaTxt (GestorContenido.listaTiposaInsertar)
        /// de la familia GestorContenido.idItemaInsertar.
        /// </summary>
        private static ManageFamilyItem CargarTiposMultiples(UIApplication uiapp, ManageFamilyItem item)
        {
            cManageFamilyItem.SelectTipos(out List<ManageFamilyTypes> tipos, GestorContenido.idItemaInsertar, item.IdManufacturer);
            foreach (string nombreTipo in GestorContenido.listaTiposaInsertar)
            {
                ManageFamilyTypes tipo = tipos?.FirstOrDefault(t => t.TiposName == nombreTipo) ?? new ManageFamilyTypes { TiposName = nombreTipo };
                CargarObjeto(uiapp, item, tipo, false, true);
            }
            return item;
        }

        /// <summary>
        /// Coloca un tipo de familia que ya está en el proyecto (fila del análisis).
        /// </summary>
        private static void InsertarTipoDelProyecto(UIApplication uiapp, string nombreFamilia, string nombreTipo)
        {
            UIDocument uidoc = uiapp.ActiveUIDocument;
            FamilySymbol symbol = new FilteredElementCollector(uidoc.Document).OfClass(typeof(FamilySymbol)).Cast<FamilySymbol>()
                .FirstOrDefault(fs => (fs.FamilyName == nombreFamilia || fs.FamilyName == Path.GetFileNameWithoutExtension(nombreFamilia)) && fs.Name == nombreTipo);
            if (symbol != null)
            {
                symbol = FamilyInteractions.ActivateFamilySymbol(uiapp, symbol.Family, nombreTipo);
                try
                {
                    uidoc.PromptForFamilyInstancePlacement(symbol);
                }
                catch (Exception)
                {
                    // Revit termina la colocación con una excepción cuando el usuario pulsa Esc.
                }
            }
        }

        /// <summary>
        /// Recarga los objetos desactualizados del análisis y, si lo piden, sus parámetros. Los
        /// grupos se actualizan con su propio botón.
        /// </summary>
        private static List<ManageFamilyItem> ActualizarFamilias(UIApplication uiapp, List<ManageFamilyItem> manageFamilyItems)
        {
            List<ManageFamilyItem> resultado = new List<ManageFamilyItem>();
            foreach (ManageFamilyItem item in manageFamilyItems)
            {
                if (item.IsGroup)
                {
                    continue;
                }
                item.InsertedElements = new List<Element>();
                ManageFamilyTypes tipo = item.Types != null && item.Types.Count > 0 ? item.Types[0] : null;
                CargarObjeto(uiapp, item, tipo, true, false);
                if (item.ActualizarParametros)
                {
                    ActualizarParametros(uiapp, item);
                }
                resultado.Add(item);
            }
            // Para Quarovia también se sustituyen las familias con cambio especial de nombre.
            if (cManageUsers.isUserFromQuarovia())
            {
                resultado.AddRange(CambiarFamiliasQuarovia(uiapp));
            }
            return resultado;
        }

        private static List<ManageFamilyItem> CambiarFamiliasQuarovia(UIApplication uiapp)
        {
            // Con filtros en la tabla del análisis solo se cambian las filas filtradas.
            if (App.m_ElementControl != null && ((Infragistics.Windows.DataPresenter.FieldLayout)App.m_ElementControl.grdArchivos.FieldLayouts[0]).RecordFilters.Sum(recordFilter => recordFilter.Conditions.Count) > 0)
            {
                return CambioFamiliasActualizar.CambiarFamiliasDonaFiltradas(uiapp);
            }
            return CambioFamiliasActualizar.CambiarFamiliasDona(uiapp);
        }

        /// <summary>
        /// Escribe en los tipos del proyecto que vienen de este objeto los valores de sus
        /// parámetros en el catálogo.
        /// </summary>
        private static void ActualizarParametros(UIApplication uiapp, ManageFamilyItem item)
        {
            Document doc = uiapp.ActiveUIDocument.Document;
            Guid? idTipo = item.Types != null && item.Types.Count > 0 ? (Guid?)item.Types[0].IdTipos : null;
            foreach (ElementType tipo in new FilteredElementCollector(doc).OfClass(typeof(ElementType)).Cast<ElementType>().ToList())
            {
                string version = ParametroCompartido.ObtenerValorComoString(tipo, NombreParametroCompartido.IxviRioVersionFile.ToString());
                if (string.IsNullOrEmpty(version) || version.Split('_').Length != 3 || version.Split('_')[1] != item.IdItem.ToString())
                {
                    continue;
                }
                if (tipo is FamilySymbol symbol)
                {
                    UtilParameter.SetVersionParameter(uiapp, symbol, version, uiapp.ActiveUIDocument, null);
                }
                else
                {
                    UtilParameter.SetVersionParameterInSystemFamily(uiapp, tipo.Id, idTipo, version, doc);
                }
            }
        }

        /// <summary>
        /// Carga directa: sube al catálogo las familias de la carpeta y sus subcarpetas (cada
        /// subcarpeta es una clase), con la ventana de progreso.
        /// </summary>
        private static void CargarCarpeta(UIApplication uiapp, ManageFamilyItem item, ManageFamilyClass manageFamilyClass)
        {
            int archivos = Directory.GetFiles(item.DocumentRuta, "*.*", SearchOption.AllDirectories)
                .Count(f => Path.GetExtension(f).ToUpper() == ".RFA" || Path.GetExtension(f).ToUpper() == ".RVT");
            using (FrmProcessDialog frmProcess = new FrmProcessDialog(archivos))
            {
                frmProcess.Show();
                FamilyInteractions.AnalizarCarpeta(uiapp, item.DocumentRuta, item, manageFamilyClass, frmProcess);
                frmProcess.Close();
            }
        }

        /// <summary>
        /// Vuelve a leer los parámetros de los tipos de las familias de la carpeta que ya están en
        /// el catálogo del fabricante (por su MD5) y los guarda en la base de datos.
        /// </summary>
        private static void CargarParametros(UIApplication uiapp, string carpeta, Guid idManufacturer)
        {
            foreach (string archivo in Directory.GetFiles(carpeta, "*.*", SearchOption.AllDirectories)
                .Where(f => Path.GetExtension(f).ToUpper() == ".RFA" || Path.GetExtension(f).ToUpper() == ".RVT"))
            {
                if (cManageFamilyItem.yaEsDocumento(idManufacturer, AppCore.CalculateMD5(archivo)) != Guid.Empty)
                {
                    ManageFamilyItem item = new ManageFamilyItem { IdManufacturer = idManufacturer, DocumentRuta = archivo };
                    item = FamilyInteractions.AnalizarDocumento(uiapp, item, null, archivo, false);
                    cParameterManufacturer.InsertParametersFamilyItem(item);
                }
            }
        }
    }
}
