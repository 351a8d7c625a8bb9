/*
 * One translation row: a key plus its text in six languages, one property per language.
 */
using System;

namespace IxviRio.UpdateBIM.Core.Model
{
    public class ManageTranslations
    {
        public Guid Id { get; set; }
        public string Key {  get; set; }
        public string Español { get; set; }
        public string English { get; set; }
        public string Italiano { get; set; }
        public string Français { get; set; }
        public string Deutsh { get; set; }
        public string Português { get; set; }

    }
}
