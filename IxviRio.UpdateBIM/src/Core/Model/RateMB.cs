/*
 * A pricing tier by megabytes: name, description, an MBMin to MBMax range, a price and a daily
 * price per megabyte.
 */
using System;

namespace IxviRio.UpdateBIM.Core.Model
{
    public class RateMB
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public int MBMin { get; set; }
        public int MBMax { get; set; }
        public decimal Price { get; set; }
        public decimal DayPriceMB { get; set; }
    }
}
