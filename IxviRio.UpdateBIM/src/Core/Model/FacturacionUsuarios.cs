/*
 * One user-count record: a manufacturer's current users on a date, a user id and a day label.
 */
using System;

namespace IxviRio.UpdateBIM.Core.Model
{
    public class FacturacionUsuarios
    {
        public Guid Id { get; set; }
        public Guid IdManufacturer { get; set; }
        public DateTime Fecha { get; set; }
        public int UsersActual { get; set; }
        public Guid IdUsers { get; set; }
        public string Diatexto2 { get; set; }
    }
}
