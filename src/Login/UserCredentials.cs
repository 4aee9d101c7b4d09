namespace BellaTro.Ribbon.Login
{
    /// <summary>
    /// Entries with an empty ServerName act as the generic fallback for any server.
    /// </summary>
    internal class UserCredentials
    {
        public string Password { get; set; } = "";

        /// <summary>
        ///     Specify the server domain name. This allows us to compile a list for multiple servers.
        /// </summary>
        public string ServerName { get; set; } = "";

        public string Username { get; set; } = "";
    }
}
