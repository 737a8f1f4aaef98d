/*
 * Holds the data for a SAML login. The RootId setter raises RootIdChanged on every assignment,
 * even when the value is unchanged, and RemoteServer answers each one by reloading its item list.
 */
using System;
using Xamarin.Essentials;

namespace VelreBex.Server.User
{
    public class SamlUser : ISamlUser
    {
        public event EventHandler<string> RootIdChanged;

        public string SamlResponse { get; set; }

        public Uri Uri { get; set; }

        public Guid Identifier { get; set; }

        public bool InvalidateLastSessionOnLogin { get; set; } = true;

        private string rootId;
        public string RootId
        {
            get => this.rootId;
            set
            {
                this.rootId = value;
                this.RootIdChanged?.Invoke(this, value);
            }
        }

        public string EncryptionKey { get; set; }
    }
}
