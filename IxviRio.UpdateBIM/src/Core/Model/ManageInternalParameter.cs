/*
 * One internal parameter held as an id, a numeric code, a name and a text value.
 */
using System;

namespace IxviRio.UpdateBIM.Core.Model
{
    public class ManageInternalParameter
    {
        public Guid Id { get; set; }
        public long IdCodigo { get; set; }
        public string IdName { get; set; }
        public string IdValue { get; set; }
    }
}
