// Stand-in for the vendor's sign-in: accounts from a file, one "username:password" a line, and
// the bearer tokens handed out for them.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;

namespace BellaTro.Server
{
    public class Accounts
    {
        private readonly Dictionary<string, string> _passwords;
        private readonly ConcurrentDictionary<string, DateTime> _tokens = new ConcurrentDictionary<string, DateTime>();

        public Accounts(Dictionary<string, string> passwords)
        {
            _passwords = passwords;
        }

        /// <summary>Seconds a token stays valid.</summary>
        public int TokenLifetime { get; set; } = 3600;

        /// <summary>Lines "username:password"; blank lines and lines starting with # are skipped.</summary>
        public static Accounts Load(string path) => new Accounts(File.ReadAllLines(path)
            .Select(l => l.Trim())
            .Where(l => l.Length > 0 && !l.StartsWith("#") && l.Contains(":"))
            .ToDictionary(l => l.Substring(0, l.IndexOf(':')), l => l.Substring(l.IndexOf(':') + 1)));

        /// <summary>A fresh random token for a right password; null for a wrong one.</summary>
        public string SignIn(string username, string password)
        {
            if (username == null || !_passwords.TryGetValue(username, out var right) || right != password) return null;
            var bytes = new byte[32];
            using (var random = RandomNumberGenerator.Create()) random.GetBytes(bytes);
            var token = Convert.ToBase64String(bytes).TrimEnd('=').Replace('+', '-').Replace('/', '_');
            _tokens[token] = DateTime.UtcNow.AddSeconds(TokenLifetime);
            return token;
        }

        public bool IsValid(string token) => token != null && _tokens.TryGetValue(token, out var expiry) && expiry > DateTime.UtcNow;
    }
}
