/*
 * A language entry with id, name, ISO code and a flag marking the primary one.
 */
using System;

namespace IxviRio.UpdateBIM.Core.Model
{
    public class Language
    {
        public Guid Id { get; set; }
        public string Name { get; set; }

        public string ISO { get; set; }

        public bool IsPrimary { get; set; }    
    }
}
