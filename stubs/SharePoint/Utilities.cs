// Stand-in for SharePoint: its utilities, the context web and the server's list of sites, over the
// content that ContentDatabase loaded; only the members the web part calls.
namespace Microsoft.SharePoint.Utilities
{
	using System;
	using System.Globalization;
	using System.Web;

	public enum SPDateFormat { DateOnly, TimeOnly }

	public static class SPUtility
	{
		public static string CreateISO8601DateTimeFromSystemDateTime(DateTime date)
		{
			return date.ToString("yyyy-MM-dd'T'HH:mm:ss'Z'", CultureInfo.InvariantCulture);
		}

		// the web's local date or time of a UTC time, in short form
		public static string FormatDate(SPWeb web, DateTime utc, SPDateFormat format)
		{
			DateTime local = web.RegionalSettings.TimeZone.UTCToLocalTime(utc);
			return format == SPDateFormat.TimeOnly ? local.ToShortTimeString() : local.ToShortDateString();
		}
	}

	public static class SPEncode
	{
		public static string HtmlEncode(string text)
		{
			return HttpUtility.HtmlEncode(text);
		}
	}
}

namespace Microsoft.SharePoint.WebControls
{
	using System.Linq;
	using System.Web;

	public static class SPControl
	{
		// the web marked current in the content: a console has no request to take it from
		public static SPWeb GetContextWeb(HttpContext context)
		{
			return new SPWeb(ContentDatabase.Content.Descendants("web").First(web => (bool?) web.Attribute("current") == true));
		}
	}
}

namespace Microsoft.SharePoint.Administration
{
	using System.Linq;

	public class SPGlobalAdmin
	{
		public SPVirtualServer[] VirtualServers
		{
			get { return new SPVirtualServer[] { new SPVirtualServer() }; }
		}
	}

	public class SPVirtualServer
	{
		public SPSiteCollection Sites
		{
			get { return new SPSiteCollection(ContentDatabase.Content.Elements("site").Select(site => new SPSite(site))); }
		}
	}
}
