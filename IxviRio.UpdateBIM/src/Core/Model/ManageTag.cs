/*
 * A tag with its id and name.
 */
using System;

namespace IxviRio.UpdateBIM.Core.Model
{
    public class ManageTag
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
          
    }
}
