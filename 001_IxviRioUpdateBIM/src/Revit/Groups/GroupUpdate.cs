/*
 * A plain record for a group to update: its element id, version string, item list and an update
 * flag.
 */
using IxviRio.UpdateBIM.Core.Model;
using Autodesk.Revit.DB;
using System;
using System.Collections.Generic;

namespace IxviRio.UpdateBIM.Revit.Groups
{
    public class GroupUpdate
    {
        public string IdItem { get; set; }
        public string NameGroup { get; set; }
        public ElementId element { get; set; }
        public string version { get; set; }

        public List<ManageItemsSub> items { get; set; }

        public Boolean actualizar { get; set; }

    }
}
