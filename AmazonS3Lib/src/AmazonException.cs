/*
 * Exception for the library that can carry an error code; constructors taking a code look up a
 * resource string keyed by that code and use it in place of the given message.
 */
using System;

namespace AmazonS3Lib
{
	public class AmazonException: Exception
	{
		/// <summary>
		/// Stays null when a constructor without a code is used.
		/// </summary>
		public readonly string code;

		public AmazonException()
		{

		}

		public AmazonException(string code, string message, Exception inner):base(LocalizeMessage(code, message), inner)
		{
			this.code = code;
		}

		public AmazonException(string message)
			: base(message)
		{

		}

		public AmazonException(string code, string message):base(LocalizeMessage(code, message))
		{
			this.code = code;
		}
		private static string LocalizeMessage(string code, string message)
		{
			System.Resources.ResourceManager rsxMgr = new System.Resources.ResourceManager(typeof(AmazonS3Lib.Properties.Resources));
			string localMessage = rsxMgr.GetString(code);
			// A missing or empty resource entry falls back to the caller's message.
			if (string.IsNullOrEmpty(localMessage))
				return message;
			return localMessage;
		}

		public AmazonException(string message, Exception inner)
			: base(message, inner)
		{

		}
	}
}
