using System;
using System.Windows.Media.Imaging;

namespace IxviRio.UpdateBIM.Manage.Model
{
    /// <summary>
    /// Manufacturer with the user's rights on it, its logo and its storage and users plans.
    /// IsFreeRateMB and IsFreeRateUsers hold the text 'true' or 'false' as the query returns it.
    /// </summary>
    public class ManageManufacturer
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
        public bool IsPublic { get; set; }
        public bool? IsAdmin { get; set; }
        public bool? IsOwner { get; set; }
        public Guid? IdImage { get; set; }
        /// <summary>
        /// File of a new logo to store; empty when the logo does not change.
        /// </summary>
        public string ImagePath { get; set; }

        /// <summary>
        /// Kept as object so the class loads where WPF is missing.
        /// </summary>
        private object image;
        public BitmapImage Image { get { return image as BitmapImage; } set { image = value; } }

        /// <summary>
        /// MB used and members, filled by cManageManufacturer.GetMB and GetUsers.
        /// </summary>
        public long? MB { get; set; }
        public int? Users { get; set; }
        public int MBMin { get; set; }
        public int MBMax { get; set; }
        public string RateMBName { get; set; }
        public string IsFreeRateMB { get; set; }
        public int UsersMin { get; set; }
        public int UsersMax { get; set; }
        public string RateUsersName { get; set; }
        public string IsFreeRateUsers { get; set; }
        public string Slug { get; set; }
    }
}
