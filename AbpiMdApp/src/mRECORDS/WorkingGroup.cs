/*
 * Working group identified by its owner; WorkingGroupString shows it as FullName (Email) and needs
 * Owner to be set.
 */
using System;

namespace AbpiMdApp.mRECORDS
{
    public class WorkingGroup
    {
        public Guid OwnerId { get; set; }

        public Owner Owner { get; set; }

        public string WorkingGroupString
        {
            get { return Owner.FullName + " (" + Owner.Email + ")"; }
        }
    }
}
