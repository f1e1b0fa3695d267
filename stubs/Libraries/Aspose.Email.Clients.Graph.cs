// Stands in for Aspose.Email.Clients.Graph (paid library): a calendar client for one mailbox that hands its calls on to
// Microsoft.Graph at a given base URL with a given bearer token.
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Graph;
using Microsoft.Graph.Models;
using Microsoft.Kiota.Abstractions.Authentication;

namespace Aspose.Email.Clients.Graph
{
	public interface IGraphClient
	{
		CalendarInfoCollection ListCalendars();
		CalendarInfo CreateCalendar(string name);
	}

	public class CalendarInfo
	{
		public string Name { get; set; }
		public string ItemId { get; set; }
	}

	public class CalendarInfoCollection : List<CalendarInfo> { }

	public class GraphClient : IGraphClient
	{
		GraphServiceClient client;
		string mailbox;

		public static IGraphClient GetClient(string accessToken, string baseUrl, string mailbox) =>
			new GraphClient { client = new GraphServiceClient(new BaseBearerTokenAuthenticationProvider(new Token(accessToken)), baseUrl), mailbox = mailbox };

		public CalendarInfoCollection ListCalendars()
		{
			CalendarInfoCollection list = new CalendarInfoCollection();
			foreach (Calendar c in client.Users[mailbox].Calendars.GetAsync().GetAwaiter().GetResult().Value)
				list.Add(Info(c));
			return list;
		}

		public CalendarInfo CreateCalendar(string name) => Info(client.Users[mailbox].Calendars.PostAsync(new Calendar { Name = name }).GetAwaiter().GetResult());

		static CalendarInfo Info(Calendar c) => new CalendarInfo { Name = c.Name, ItemId = c.Id };

		class Token(string token) : IAccessTokenProvider
		{
			public AllowedHostsValidator AllowedHostsValidator { get; } = new AllowedHostsValidator();

			public Task<string> GetAuthorizationTokenAsync(Uri uri, Dictionary<string, object> context = null, CancellationToken cancellationToken = default) => Task.FromResult(token);
		}
	}
}
