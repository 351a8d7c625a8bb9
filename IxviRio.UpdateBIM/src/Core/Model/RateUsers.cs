/*
 * A pricing tier by user count: name, description, a UsersMin to UsersMax range, a price and a
 * daily price per user.
 */
using System;

namespace IxviRio.UpdateBIM.Core.Model
{
    public class RateUsers
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public int UsersMin { get; set; }
        public int UsersMax { get; set; }
        public decimal Price { get; set; }
        public decimal DayPriceUser { get; set; }
    }
}
