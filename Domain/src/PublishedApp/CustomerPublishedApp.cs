namespace Domain.PublishedApp
{
    /// <summary>
    /// A published application as a customer's list shows it.
    /// </summary>
    public class CustomerPublishedApp : PublishedApp
    {
        public string PooledGroupName { get; set; }

        public Icon Icon { get; set; }

        public bool IsActive { get; set; }

        public string DomainName { get; set; }

        public int NumberOfGroups { get; set; }

        public int NumberOfUsers { get; set; }
    }
}
