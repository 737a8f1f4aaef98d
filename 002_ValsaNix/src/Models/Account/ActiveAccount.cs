/*
 * Holds one account Guid, with memberwise equality from the Equ base class.
 */
using System;
using Equ;
namespace ValsaNix.Models.Account
{
	public class ActiveAccount:MemberwiseEquatable<ActiveAccount>
	{
		public Guid Identifier { get; set; }
		public ActiveAccount()
		{
		}
	}
}
