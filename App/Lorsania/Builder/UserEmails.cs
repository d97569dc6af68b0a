/*
 * Turns free text into a list of lowercased email addresses that match a simple whole-string
 * pattern.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace Lorsania.Builder
{
	public static class UserEmails
	{
		private const string EmailPattern = @"^[\w-\.]+@([\w-]+\.)+[\w-]{2,4}$";
		private static readonly Regex EmailRegex = new Regex(EmailPattern);

		public static List<string> GetValidEmailAddresses(string commaSeparatedEmails)
		{
			if (string.IsNullOrWhiteSpace(commaSeparatedEmails))
				return null;

			string[] emails = commaSeparatedEmails.Split(new char[] { ',', ' ' }, StringSplitOptions.RemoveEmptyEntries);
			if (emails.IsNullOrEmpty())
				return null;

			List<string> validEmails = new List<string>(emails.Length);
			for (int i = 0; i < emails.Length; ++i)
			{
				string email = emails[i].Trim().ToLower();
				if (IsValidEmailAddress(email) == false)
					continue;

				validEmails.Add(email);
			}
			return validEmails;
		}

		private static bool IsValidEmailAddress(string email)
		{
			return !string.IsNullOrWhiteSpace(email) && EmailRegex.IsMatch(email);
		}
	}
}
