namespace AbpiMdApp.mRECORDS
{
    /// <summary>
    /// Backs the going-offline form, which needs an offline key for the user's working group.
    /// </summary>
    public class GoingOfflineViewModel
    {
        public string UserName { get; set; }

        /// <summary>
        /// The offline key is a licence issued for the working group; its rule is not part of this
        /// program, so no key is accepted here.
        /// </summary>
        public bool OfflineCodeValid
        {
            get { return false; }
        }
    }
}
