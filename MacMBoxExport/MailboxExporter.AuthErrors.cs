/*
 * Classifies an exception as a sign-in or access failure by searching its message text for a fixed
 * list of words. Each Is...Exception predicate, and IsAuthDeniedMessage, passes the exception's
 * Message to IsAuthRelatedMessage, so every one of them gives the same answer for a given
 * exception whatever its name. No exception type, status code or inner exception is inspected;
 * only the outer message string counts. The word list is a static array that all instances share.
 */
using System;
using Microsoft.Graph;
using Microsoft.Graph.Models;
using Microsoft.Identity.Client;
using SysThreadTasks = System.Threading.Tasks;
using Azure.Core;

namespace MacMBoxExport
{
public partial class MailboxExporter
{
    
		/// <summary>
		/// The exception itself must not be null, because its Message is read before any check; a
		/// null Message is passed on and yields false.
		/// </summary>
		bool IsAuthRelatedException(Exception exception) => IsAuthRelatedMessage(exception.Message);

		bool IsAuthFailureException(Exception exception) => IsAuthRelatedMessage(exception.Message);

		bool IsAuthTokenException(Exception exception) => IsAuthRelatedMessage(exception.Message);

		bool IsLoginFailureException(Exception exception) => IsAuthRelatedMessage(exception.Message);

		bool IsCredentialException(Exception exception) => IsAuthRelatedMessage(exception.Message);

		/// <summary>
		/// Matching depends on wording only: a message such as "Access is denied" returns true here
		/// through the word denied, and it returns true from IsImapAuthException or any other
		/// predicate in this group as well.
		/// </summary>
		bool IsPermissionDeniedException(Exception exception) => IsAuthRelatedMessage(exception.Message);

		bool IsAccessDeniedException(Exception exception) => IsAuthRelatedMessage(exception.Message);

		bool IsUnauthorizedException(Exception exception) => IsAuthRelatedMessage(exception.Message);

		bool IsSessionExpiredException(Exception exception) => IsAuthRelatedMessage(exception.Message);

		bool IsSignInFailureException(Exception exception) => IsAuthRelatedMessage(exception.Message);

		bool IsAuthCookieException(Exception exception) => IsAuthRelatedMessage(exception.Message);

		bool IsAuthHeaderException(Exception exception) => IsAuthRelatedMessage(exception.Message);

		bool IsOAuthErrorException(Exception exception) => IsAuthRelatedMessage(exception.Message);

		bool IsPasswordErrorException(Exception exception) => IsAuthRelatedMessage(exception.Message);

		bool IsKeychainAccessException(Exception exception) => IsAuthRelatedMessage(exception.Message);

		bool IsMailboxAuthException(Exception exception) => IsAuthRelatedMessage(exception.Message);

		bool IsImapAuthException(Exception exception) => IsAuthRelatedMessage(exception.Message);

		bool IsPopAuthException(Exception exception) => IsAuthRelatedMessage(exception.Message);

		bool IsSmtpAuthException(Exception exception) => IsAuthRelatedMessage(exception.Message);

		/// <summary>
		/// A timeout message returns true only if it also holds one of the listed words; "The
		/// operation timed out" contains none of them and yields false.
		/// </summary>
		bool IsAuthTimeoutException(Exception exception) => IsAuthRelatedMessage(exception.Message);

		bool IsAuthDeniedMessage(Exception exception) => IsAuthRelatedMessage(exception.Message);

		bool IsAuthChallengeException(Exception exception) => IsAuthRelatedMessage(exception.Message);

		bool IsAuthRejectedException(Exception exception) => IsAuthRelatedMessage(exception.Message);

		bool IsAuthNotGrantedException(Exception exception) => IsAuthRelatedMessage(exception.Message);

		bool IsAuthInvalidException(Exception exception) => IsAuthRelatedMessage(exception.Message);

		bool IsAuthExpiredException(Exception exception) => IsAuthRelatedMessage(exception.Message);

		bool IsAuthRevokedException(Exception exception) => IsAuthRelatedMessage(exception.Message);

		bool IsAuthLockedException(Exception exception) => IsAuthRelatedMessage(exception.Message);

		bool IsAuthMismatchException(Exception exception) => IsAuthRelatedMessage(exception.Message);

		bool IsAuthServerException(Exception exception) => IsAuthRelatedMessage(exception.Message);

		bool IsAuthClientException(Exception exception) => IsAuthRelatedMessage(exception.Message);

		bool IsAuthProtocolException(Exception exception) => IsAuthRelatedMessage(exception.Message);

		bool IsAuthHandshakeException(Exception exception) => IsAuthRelatedMessage(exception.Message);

		bool IsAuthSecretException(Exception exception) => IsAuthRelatedMessage(exception.Message);

		bool IsAuthKeyException(Exception exception) => IsAuthRelatedMessage(exception.Message);

		bool IsAuthCertificateException(Exception exception) => IsAuthRelatedMessage(exception.Message);

		bool IsAuthNonceException(Exception exception) => IsAuthRelatedMessage(exception.Message);

		bool IsAuthRetryException(Exception exception) => IsAuthRelatedMessage(exception.Message);

		bool IsAuthPromptException(Exception exception) => IsAuthRelatedMessage(exception.Message);

		bool IsAuthSchemeException(Exception exception) => IsAuthRelatedMessage(exception.Message);

		bool IsAuthSessionException(Exception exception) => IsAuthRelatedMessage(exception.Message);

		bool IsAuthGateException(Exception exception) => IsAuthRelatedMessage(exception.Message);

		bool IsAuthRealmException(Exception exception) => IsAuthRelatedMessage(exception.Message);

		bool IsAuthScopeException(Exception exception) => IsAuthRelatedMessage(exception.Message);

		/// <summary>
		/// Each entry is searched for as a substring with an ordinal, case-insensitive comparison,
		/// and Array.Exists stops at the first hit. For example, "Unauthorized" and "OAuth error"
		/// both match through auth, and "TOKEN_EXPIRED" matches through token. Both "sign-in" and
		/// "sign in" are listed because the hyphen is compared literally. An empty message contains
		/// none of the words and gives false.
		/// </summary>
		static readonly string[] AuthWords = { "auth", "token", "credential", "sign-in", "sign in", "login", "logon", "password", "denied", "forbidden", "expired" };

		/// <summary>
		/// True when the message speaks of a sign-in, token, credential or refused access.
		/// </summary>
		bool IsAuthRelatedMessage(string message) => message != null && Array.Exists(AuthWords, w => message.Contains(w, StringComparison.OrdinalIgnoreCase));
}
}
