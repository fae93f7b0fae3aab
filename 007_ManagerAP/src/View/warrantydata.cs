/*
 * Holds an email address and content text, both set to empty strings instead of null on
 * construction.
 */
namespace ManagerAP.View
{
    public class WarrantyData
    {
        public string Email
        {
            get;
            set;
        }
        public string Content
        {
            get;
            set;
        }

        public WarrantyData()
        {
            Email = string.Empty;
            Content = string.Empty;
        }
    }
}
