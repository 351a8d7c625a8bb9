using System;
using System.Collections.Generic;
using Autodesk.Revit.DB;

namespace IxviRio.UpdateBIM.Revit
{
    /// <summary>
    /// Estado compartido del add-in entre la aplicación, los comandos, las ventanas y las
    /// peticiones que se ejecutan en el contexto de Revit.
    /// </summary>
    public static class Variables
    {
        #region Aplicación

        /// <summary>
        /// Estado del panel acoplable de documentos (abierto/cerrado).
        /// </summary>
        public static bool PanelAbierto = false;

        /// <summary>
        /// El usuario figura en LogsControl: sus consultas se guardan en LogsPlugin.
        /// </summary>
        public static bool UsuarioenLog = false;

        /// <summary>
        /// No se ha podido obtener la IP pública.
        /// </summary>
        public static bool NoInternet = false;

        #endregion

        #region Tipos duplicados

        /// <summary>
        /// Un proceso propio está copiando tipos; sus duplicados no se tratan.
        /// </summary>
        public static bool ProcesoGeneraDuplicados = false;

        public static bool DuplicadoActivo = false;

        /// <summary>
        /// Ids de los elementos duplicados pendientes de limpiar en el Idling.
        /// </summary>
        public static List<int> ElementoDuplicado = new List<int>();

        /// <summary>
        /// "versión_nombreTipo" de los tipos ya existentes que se han copiado.
        /// </summary>
        public static List<string> TiposExistentesCopiados = new List<string>();

        public static List<Element> ElementosParaEliminarParametros = new List<Element>();

        public static List<Element> ElementosParaEliminarParametrosMDN = new List<Element>();

        /// <summary>
        /// Nombres (en mayúsculas) de los tipos de la familia que ya están en la base de datos.
        /// </summary>
        public static List<string> TiposExistentesEnFamiliaEnBD = new List<string>();

        #endregion

        #region Inserción de familias

        /// <summary>
        /// Clave "fabricante_item_md5" del archivo que se está cargando y nombre de su tipo.
        /// </summary>
        public static Dictionary<string, string> versionFileInProcess = new Dictionary<string, string>();

        /// <summary>
        /// Tipos adicionales a crear en el proyecto: nombre del tipo y su valor.
        /// </summary>
        public static Dictionary<string, string> listTypesInProject = new Dictionary<string, string>();

        /// <summary>
        /// Texturas por objeto de la carga en curso.
        /// </summary>
        public static Dictionary<string, string> texturesNamebyObject = new Dictionary<string, string>();

        public static string nombreFamiliaSeleccionada = string.Empty;

        public static string nombreTipoSeleccionado = string.Empty;

        /// <summary>
        /// Fabricante e idioma elegidos en el catálogo (Id como texto).
        /// </summary>
        public static string FabricanteSeleccionadoCatalogo = string.Empty;

        public static string IdiomaSeleccionadoCatalogo = string.Empty;

        #endregion

        #region Actualización de familias

        /// <summary>
        /// Se está cambiando el documento de una familia desde el gestor.
        /// </summary>
        public static bool ActualizandoFamilia = false;

        public static bool ActualizarTodasLasFamilias = false;

        public static bool ActualizarParametrosdeFamilias = false;

        public static bool ActualizarMD5deFamilias = false;

        #endregion

        #region Grupos

        /// <summary>
        /// Nombre del grupo que se está insertando.
        /// </summary>
        public static string NameGroup = string.Empty;

        /// <summary>
        /// Versión "fabricante_item_md5" que se escribe en IxviRioGroupFile.
        /// </summary>
        public static string GroupVersionFile = string.Empty;

        public static bool FirstInsertGroup = false;

        public static bool IsUpdateGroup = false;

        public static bool IsUpdatedGroup = false;

        /// <summary>
        /// Tipo de grupo insertado o actualizado.
        /// </summary>
        public static Element IdGroupElement = null;

        #endregion

        #region Quarovia

        /// <summary>
        /// Fabricante del catálogo Quarovia.
        /// </summary>
        public static Guid IdCatalogoQuarovia = Quarovia.Constantes.idManufacturer;

        public static bool actualizarVersionEspecialAlrorio = false;

        public static bool actualizarVersionEspecialMdona = false;

        public static bool eliminarIxviRioVersionFilePorAlrorio = false;

        public static bool eliminarIxviRioVersionFilePorMdona = false;

        /// <summary>
        /// Guids de los parámetros compartidos MDN_IDE_DonaNombres*. El código no los recoge:
        /// con Guid.Empty las búsquedas por Guid no encuentran nada y se usa la búsqueda por
        /// nombre (ObtenerValorComoStringDistintoGuid).
        /// </summary>
        public static Guid Guid_Quarovia_DonaNombresId = Guid.Empty;

        public static Guid Guid_Quarovia_DonaNombresNombre = Guid.Empty;

        public static Guid Guid_Quarovia_DonaNombresTipo = Guid.Empty;

        #endregion
    }
}
