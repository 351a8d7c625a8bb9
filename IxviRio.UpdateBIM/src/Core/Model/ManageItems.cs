/*
 * View models for listing Revit items in a WPF interface. ManageItems describes one family type:
 * its images, category, count, MD5, ids, version, the Revit elements it covers, and flags for
 * updating parameters and MD5. Each ManageItems can hold a breakdown as ManageIndividualItems and
 * nested ManageItemsSub rows. These repeat most of the parent's fields but leave out category,
 * group, unique id and the update flags.
 */
using Autodesk.Revit.DB;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media.Imaging;

namespace IxviRio.UpdateBIM.Core.Model
{
    public class ManageItems
    {
        public BitmapImage Image { get; set; }
        public string Category { get; set; }
        public string Family { get; set; }
        public string Type { get; set; }
        public ElementId LevelId { get; set; }
        public int Cantidad { get; set; }
        public string MD5 { get; set; }
        public string IdItem { get; set; }
        public string IdManufacturer { get; set; }
        public String Version { get; set; }
        public bool IsSystemFamily { get; set; }
        public List<ManageIndividualItems> Items { get; set; }
        public List<Element> Elements { get; set; }
        public string FamilyTypeIdentifier { get; set; }
        public List<ManageItemsSub> SubItems { get; set; }
        /// <summary>
        /// Visibility is a WPF value, so a bound list can show or hide the row directly from it.
        /// </summary>
        public Visibility Visibility { get; set; }
        public BitmapImage ManufacturerImage { get; set; }
        public bool IsGroup { get; set; }
        public string UniqueId { get; set; }
        public bool ActualizarParametros { get; set; }
        public string VersionParameter { get; set; }
        public bool ActualizarMD5 { get; set; }
    }

    public class ManageIndividualItems
    {
        /// <summary>
        /// One line of a breakdown: a level and room name, the count found there, a room id and the
        /// matching element ids.
        /// </summary>
        public string LevelName { get; set; }
        public string RoomName { get; set; }
        public int Cantidad { get; set; }
        public int IdRoom { get; set; }
        /// <summary>
        /// Despite its name, UniqueId holds a list of Revit ElementIds, not unique-id strings.
        /// </summary>
        public List<ElementId> UniqueId { get; set; }
    }

    public class ManageItemsSub
    {
        public BitmapImage Image { get; set; }
        public string Family { get; set; }
        public string Type { get; set; }
        public ElementId LevelId { get; set; }
        public int Cantidad { get; set; }
        public string MD5 { get; set; }
        public string IdItem { get; set; }
        public string IdManufacturer { get; set; }
        public String Version { get; set; }
        public bool IsSystemFamily { get; set; }
        public List<ManageIndividualItems> Items { get; set; }
        public List<Element> Elements { get; set; }
        public string FamilyTypeIdentifier { get; set; }
        public Visibility Visibility { get; set; }
        public BitmapImage ManufacturerImage { get; set; }
    }
}
