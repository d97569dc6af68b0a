namespace Brimeto.Technology.TrimBim
{
    /// <summary>
    /// The owner of a product: the owning user and the application.
    /// </summary>
    public class Owner
    {
        public Owner(string user, string application)
        {
            User = user;
            Application = application;
        }

        public string User { get; }

        public string Application { get; }
    }
}
