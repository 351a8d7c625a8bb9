/*
 * A user account: id, login, email and name, an optional IdWordpress, an admin flag, a
 * manufacturer limit and an authorized flag.
 */
using System;

namespace IxviRio.UpdateBIM.Core.Model
{
    public class ManageUsers
    {
        public Guid Id { get; set; }
        public string Usuario { get;  set; }

        public string Email {  get; set; }

        public string Nombre { get; set; }

        public int? IdWordpress { get; set; }

        public Boolean? IsAdmin { get; set; }

        public int? NumberManufacturerPermited { get; set; }

        public bool IsAuthorized { get; set; }

    }
}
