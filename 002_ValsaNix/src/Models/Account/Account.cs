/*
 * Holds one server account (name, address, user, password, security setting, logo and wallpaper
 * images, and a Guid identifier) and compares accounts by the values of their public properties
 * through a memberwise comparer. The validating constructor gives each new account a fresh
 * identifier, and GetCopy carries that identifier over so the copy keeps the same identity.
 */
using System;
using System.ComponentModel;
using System.Security.Cryptography;
using Equ;
using ValsaNix.Views.Account;
using Newtonsoft.Json;

namespace ValsaNix.Models.Account
{
	public class Account : INotifyPropertyChanged
	{
		private static readonly MemberwiseEqualityComparer<Account> Comparer = MemberwiseEqualityComparer<Account>.ByProperties;

		public Account()
		{
		}

		/// <summary>
		/// Name, URL and user name must be non-empty, or an ArgumentException is thrown. The
		/// password is not checked, so null or empty is accepted. Logo and wallpaper start as empty
		/// strings.
		/// </summary>
		public Account(
			string accountName,
			string accountUrl,
			string userName,
			string password,
			bool isValidated,
			SecuritySetting.SettingType security)
		{
			if (string.IsNullOrEmpty(accountName))
			{
				throw new ArgumentException("Account name may not be null or empty", nameof(accountName));
			}

			if (string.IsNullOrEmpty(accountUrl))
			{
				throw new ArgumentException("Account URL may not be null or empty", nameof(accountUrl));
			}

			if (string.IsNullOrEmpty(userName))
			{
				throw new ArgumentException("User name may not be null or empty", nameof(userName));
			}

			Name = accountName;
			Url = accountUrl;
			UserName = userName;
			Password = password;
			AccountValidated = isValidated;
			Security = security;
			LogoBase64 = string.Empty;
			WallpaperBase64 = string.Empty;
			Identifier = Guid.NewGuid();
		}

		public event PropertyChangedEventHandler PropertyChanged;

		public string Name
		{
			get;
			set;
		}

		public string Url
		{
			get;
			set;
		}

		public string UserName
		{
			get;
			set;
		}

		/// <summary>
		/// Left out of Newtonsoft.Json serialization, so a serialized account carries no password.
		/// </summary>
		[JsonIgnore]
		public string Password
		{
			get;
			set;
		}

		public bool AccountValidated
		{
			get;
			set;
		}

		public SecuritySetting.SettingType Security
		{
			get;
			set;
		}

		public string LogoBase64
		{
			get;
			set;
		}

		public string WallpaperBase64
		{
			get;
			set;
		}

		public bool IsSaml
		{
			get;
			set;
		}

		public Guid Identifier
		{
			get;
			set;
		}

		/// <summary>
		/// Fills 16 bytes, the exact length the Guid constructor requires, from the cryptographic
		/// random generator.
		/// </summary>
		public static Guid CreateEncryptionKey()
		{
			using (RandomNumberGenerator? rng = RandomNumberGenerator.Create())
			{
				byte[] buffer = new byte[16];
				rng.GetBytes(buffer);
				return new Guid(buffer);
			}
		}

		public override bool Equals(object obj)
		{
			return Comparer.Equals(this, obj as Account);
		}

		public override int GetHashCode()
		{
			return Comparer.GetHashCode(this);
		}

		public Account GetCopy()
		{
			return new Account
			{
				Name = Name,
				Url = Url,
				UserName = UserName,
				Password = Password,
				AccountValidated = AccountValidated,
				Security = Security,
				Identifier = Identifier,
				IsSaml = IsSaml
			};
		}

	}
}
