/*
 * A program version: a numeric version, a readable version number, a description and a flag for
 * whether it is mandatory.
 */
using System;

namespace IxviRio.UpdateBIM.Core.Model
{
    public class ProgramVersion
    {
        public Guid Id { get; set; }
        public int Version { get; set; }

        public string Description {  get; set; }

        public bool IsMandatory { get; set; }

        public string VersionNumber { get; set; }
    }
}
