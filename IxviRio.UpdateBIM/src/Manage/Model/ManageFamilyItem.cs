using Autodesk.Revit.DB;
using IxviRio.UpdateBIM.Core.Model;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media.Imaging;

namespace IxviRio.UpdateBIM.Manage.Model
{
    /// <summary>
    /// Catalogue item (a FamilyItem with its class, document version and images), as the content
    /// manager lists, uploads and inserts it.
    /// </summary>
    public class ManageFamilyItem
    {
        public Guid IdItem { get; set; }
        public Guid IdClase { get; set; }
        public Guid IdManufacturer { get; set; }
        public Guid IdDocument { get; set; }
        public Guid IdData { get; set; }
        public Guid? IdImage { get; set; }
        public Guid? IdImageRevit { get; set; }
        /// <summary>
        /// Bump image stored for a material.
        /// </summary>
        public Guid IdImageBump { get; set; }
        public string ItemName { get; set; }
        public string DocumentName { get; set; }
        /// <summary>
        /// Names without accents, for the search box.
        /// </summary>
        public string ItemNameNormalized { get; set; }
        public string DocumentNameNormalized { get; set; }
        /// <summary>
        /// Local file of the document, and of the images to store with it.
        /// </summary>
        public string DocumentRuta { get; set; }
        /// <summary>
        /// Other file to store as the document instead of DocumentRuta, when set.
        /// </summary>
        public string DocumentRutaAlternativa { get; set; }
        public string ImageRuta { get; set; }
        public string ImageRutaRevit { get; set; }
        public string MD5 { get; set; }
        /// <summary>
        /// Revit year of the document, for example "2024".
        /// </summary>
        public string VersionRevit { get; set; }
        /// <summary>
        /// Version value of the placed element (manufacturer_item_md5).
        /// </summary>
        public string Version { get; set; }
        /// <summary>
        /// Revit category of the placed elements, and what an update must refresh in them.
        /// </summary>
        public int IdCategory { get; set; }
        public bool ActualizarMD5 { get; set; }
        public bool ActualizarParametros { get; set; }
        public bool Obsoleto { get; set; }
        public bool IsPublished { get; set; }
        public bool IsMaterial { get; set; }
        public bool IsInsertable { get; set; }
        public bool? PorDefecto { get; set; }
        public bool IsRVT { get; set; }
        public bool IsObsoleto { get; set; }
        public DateTime? Fecha { get; set; }
        public string Description { get; set; }
        public bool IsGroup { get; set; }
        public bool Usetxt { get; set; }
        /// <summary>
        /// Text of the companion .txt file, stored with the item when Usetxt.
        /// </summary>
        public string TxtFile { get; set; }
        public Clasificacion Clasifica { get; set; }

        public List<ManageFamilyTypes> Types { get; set; }
        public List<ManageFamilyTypes> Materials { get; set; }
        public List<Element> InsertedElements { get; set; }
        public List<FamilyItemGroupObject> GroupObjects { get; set; }

        /// <summary>
        /// Lowest Revit version stored for the item; Int32.MaxValue while not looked up.
        /// </summary>
        public int versionInferior { get; set; } = Int32.MaxValue;
        /// <summary>
        /// False once another Revit version of the document is found.
        /// </summary>
        public bool isUnicaVersion { get; set; } = true;

        /// <summary>
        /// WPF values kept as object so the class loads where WPF is missing.
        /// </summary>
        private object image;
        private object visibilityFavourite;
        private object visibilityNonFavourite;
        public BitmapImage Image { get { return image as BitmapImage; } set { image = value; } }
        public Visibility VisibilityFavourite { get { return (Visibility)(visibilityFavourite ?? default(Visibility)); } set { visibilityFavourite = value; } }
        public Visibility VisibilityNonFavourite { get { return (Visibility)(visibilityNonFavourite ?? default(Visibility)); } set { visibilityNonFavourite = value; } }
    }
}
