using IxviRio.UpdateBIM.Core.Model;
using System;
using System.Collections.Generic;
using System.Windows.Media.Imaging;

namespace IxviRio.UpdateBIM.Manage.Model
{
    /// <summary>
    /// Type of a catalogue item (a row of Tipos); enBD tells whether it is stored in the database.
    /// TiposNameOriginal is the type's name in the family, TiposName the name shown.
    /// </summary>
    public class ManageFamilyTypes
    {
        public Guid IdItem { get; set; }
        public Guid IdTipos { get; set; }
        public Guid? IdImage { get; set; }
        public string TiposName { get; set; }
        public string TiposNameOriginal { get; set; }
        public string TiposUniqueId { get; set; }
        public string Description { get; set; }
        public string ImagePath { get; set; }
        /// <summary>
        /// Image files named by the type's parameters, beside the family file.
        /// </summary>
        public string ImageName { get; set; }
        public string ImageBumpName { get; set; }
        public bool enBD { get; set; }
        public List<ParameterInType> parametros { get; set; }
        public Clasificacion clasifica { get; set; }

        /// <summary>
        /// Kept as object so the class loads where WPF is missing.
        /// </summary>
        private object image;
        public BitmapImage Image { get { return image as BitmapImage; } set { image = value; } }
    }
}
