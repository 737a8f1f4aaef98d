/*
 * Holds the data for a username and password login. The RootId setter raises RootIdChanged only
 * when the new value differs from the stored one, so assigning the same root twice causes no
 * reload. The password itself serves as the encryption key.
 */
using System;
using Xamarin.Essentials;

namespace VelreBex.Server.User
{
    public class ZalvonixUser : IZalvonixUser
    {
        public event EventHandler<string> RootIdChanged;

        public string Username { get; set; }

        public string Password { get; set; }

        public Uri Uri { get; set; }

        public Guid Identifier { get; set; }

        private string rootId;
        public string RootId
        {
            get => this.rootId;
            set
            {
                var changed = this.rootId != value;
                this.rootId = value;
                if (changed)
                {
                    this.RootIdChanged?.Invoke(this, value);
                }
            }
        }

        public string EncryptionKey => this.Password;

        public bool InvalidateLastSessionOnLogin { get; set; } = true;
    }
}
