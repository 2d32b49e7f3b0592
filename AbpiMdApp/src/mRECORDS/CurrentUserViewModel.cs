using System;

namespace AbpiMdApp.mRECORDS
{
    /// <summary>
    /// The signed-in user as returned by api/current_user. The property names are the JSON keys.
    /// </summary>
    public class CurrentUserViewModel
    {
        public Guid Id { get; set; }

        public string Email { get; set; }

        public string PhoneNumber { get; set; }
    }
}
