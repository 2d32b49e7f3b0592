/*
 * Plain owner record with no logic: an Id plus name, specialization, activation and email strings.
 */
using System;

namespace AbpiMdApp.mRECORDS
{
    public class Owner
    {
        public Guid Id { get; set; }

        public string FirstName { get; set; }

        public string FullName { get; set; }

        public string Specialization { get; set; }

        public string Activated { get; set; }

        public string Email { get; set; }
    }
}
