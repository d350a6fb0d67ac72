// Stand-in for SharePoint: sites, webs, lists and items held in memory, loaded from a content file
// (see README); only the members the web part calls.
namespace Microsoft.SharePoint
{
	using System;
	using System.Collections.Generic;
	using System.Globalization;
	using System.IO;
	using System.Linq;
	using System.Xml.Linq;

	public static class ContentDatabase
	{
		internal static XElement Content;

		public static void Load(string path)
		{
			Content = XElement.Load(path);
		}
	}

	public enum SPListTemplateType { GenericList, DocumentLibrary, Links, Tasks, IssueTracking }

	public enum SPBaseType { GenericList, DocumentLibrary }

	public enum PAGETYPE { PAGE_DISPLAYFORM }

	public class SPSiteCollection : List<SPSite>
	{
		internal SPSiteCollection(IEnumerable<SPSite> sites) : base(sites) { }
	}

	public class SPWebCollection : List<SPWeb>
	{
		internal SPWebCollection(IEnumerable<SPWeb> webs) : base(webs) { }
	}

	public class SPListCollection : List<SPList>
	{
		internal SPListCollection(IEnumerable<SPList> lists) : base(lists) { }
	}

	public class SPListItemCollection : List<SPListItem>
	{
		internal SPListItemCollection(IEnumerable<SPListItem> items) : base(items) { }
	}

	// SPSite and SPWeb hold nothing to release here
	public class SPSite : IDisposable
	{
		private XElement element;

		internal SPSite(XElement element)
		{
			this.element = element;
		}

		public SPSite(string url)
		{
			string path = new Uri(url).AbsolutePath.TrimEnd('/');
			this.element = ContentDatabase.Content.Elements("site").FirstOrDefault(site => string.Equals(((string) site.Attribute("path")).TrimEnd('/'), path, StringComparison.OrdinalIgnoreCase));
			if (this.element == null)
			{
				throw new FileNotFoundException("There is no site at " + url + ".");
			}
		}

		public string Url
		{
			get { return "http://" + Environment.MachineName + ((string) this.element.Attribute("path")).TrimEnd('/'); }
		}

		public SPWebCollection AllWebs
		{
			get { return new SPWebCollection(this.element.Descendants("web").Select(web => new SPWeb(web))); }
		}

		public void Dispose()
		{
		}
	}

	public class SPWeb : IDisposable
	{
		private XElement element;

		internal SPWeb(XElement element)
		{
			this.element = element;
		}

		public string Name
		{
			get { return (string) this.element.Attribute("name") ?? ""; }
		}

		public string Title
		{
			get { return (string) this.element.Attribute("title"); }
		}

		public string Url
		{
			get { return this.element.Parent.Name == "site" ? new SPSite(this.element.Parent).Url : new SPWeb(this.element.Parent).Url + "/" + this.Name; }
		}

		public SPListCollection Lists
		{
			get { return new SPListCollection(this.element.Elements("list").Select(list => new SPList(list))); }
		}

		public SPRegionalSettings RegionalSettings
		{
			get { return new SPRegionalSettings(); }
		}

		public SPUser CurrentUser
		{
			get { return new SPUser((string) ContentDatabase.Content.Attribute("user")); }
		}

		public SPWebCollection GetSubwebsForCurrentUser()
		{
			// This stub returns every child web of this web and ignores the current user.
			// SharePoint returns only the subwebs that the current user has permission to see.
			return new SPWebCollection(this.element.Elements("web").Select(web => new SPWeb(web)));
		}

		public void Dispose()
		{
		}
	}

	public class SPUser
	{
		public readonly string Name;

		internal SPUser(string name)
		{
			this.Name = name;
		}
	}

	public class SPRegionalSettings
	{
		public SPTimeZone TimeZone
		{
			get { return new SPTimeZone(); }
		}
	}

	// the web's time zone is this machine's
	public class SPTimeZone
	{
		public DateTime UTCToLocalTime(DateTime date)
		{
			return DateTime.SpecifyKind(date, DateTimeKind.Utc).ToLocalTime();
		}

		public DateTime LocalTimeToUTC(DateTime date)
		{
			return DateTime.SpecifyKind(date, DateTimeKind.Local).ToUniversalTime();
		}
	}

	public class SPForm
	{
		public readonly string Url;

		internal SPForm(string url)
		{
			this.Url = url;
		}
	}

	public class SPFile
	{
		public readonly string Url;

		internal SPFile(string url)
		{
			this.Url = url;
		}

		public string Name
		{
			get { return this.Url.Substring(this.Url.LastIndexOf('/') + 1); }
		}
	}

	public class SPQuery
	{
		public string ViewFields;
		public string Query;
		public uint RowLimit;
		public string ViewAttributes;
	}

	public class SPListItem
	{
		private XElement element;

		internal SPListItem(XElement element)
		{
			this.element = element;
		}

		public int ID
		{
			get { return (int) this.element.Attribute("ID"); }
		}

		public SPFile File
		{
			get { return new SPFile((string) this.element.Attribute("File")); }
		}

		// Created and Modified are dates, the other fields text; null where the item has no such field
		public object this[string field]
		{
			get
			{
				// Any name gives an attribute lookup here, so a field that no item has returns
				// null. SharePoint throws an ArgumentException for a field name that the list does
				// not have.
				XAttribute value = this.element.Attribute(field);
				if (value != null && (field == "Created" || field == "Modified"))
				{
					return (DateTime) value;
				}

				return (string) value;
			}
		}
	}

	public class SPList
	{
		private static readonly Dictionary<string, Func<int, bool>> Comparisons = new Dictionary<string, Func<int, bool>>
		{
			{ "Eq", c => c == 0 }, { "Neq", c => c != 0 }, { "Gt", c => c > 0 }, { "Lt", c => c < 0 }, { "Geq", c => c >= 0 }, { "Leq", c => c <= 0 }
		};

		private XElement element;

		internal SPList(XElement element)
		{
			this.element = element;
		}

		public string Title
		{
			get { return (string) this.element.Attribute("title"); }
		}

		public bool Hidden
		{
			get { return (bool?) this.element.Attribute("hidden") ?? false; }
		}

		public SPListItemCollection Items
		{
			get { return new SPListItemCollection(this.element.Elements("item").Select(item => new SPListItem(item))); }
		}

		public DateTime LastItemModifiedDate
		{
			get { return this.Items.Select(item => (DateTime) item["Modified"]).DefaultIfEmpty(DateTime.MinValue).Max(); }
		}

		public SPListTemplateType BaseTemplate
		{
			get { return (SPListTemplateType) Enum.Parse(typeof(SPListTemplateType), (string) this.element.Attribute("template")); }
		}

		public SPBaseType BaseType
		{
			get { return this.BaseTemplate == SPListTemplateType.DocumentLibrary ? SPBaseType.DocumentLibrary : SPBaseType.GenericList; }
		}

		public Dictionary<PAGETYPE, SPForm> Forms
		{
			get { return new Dictionary<PAGETYPE, SPForm> { { PAGETYPE.PAGE_DISPLAYFORM, new SPForm(this.element.Attribute("url").Value + "/DispForm.aspx") } }; }
		}

		public string DefaultViewUrl
		{
			get { return this.element.Attribute("url").Value + "/AllItems.aspx"; }
		}

		public SPWeb ParentWeb
		{
			get { return new SPWeb(this.element.Parent); }
		}

		// refuses a query that is not XML or whose <Where>, <And> or <Or> is not one condition or a pair of them;
		// keeps the items that meet every comparison of the <Where> (<Or> is not evaluated, and a comparison
		// with a <GetVar> is skipped), in the <OrderBy> order, at most RowLimit of them
		public SPListItemCollection GetItems(SPQuery query)
		{
			XElement caml = XElement.Parse("<Query>" + query.Query + "</Query>");
			XElement wrong = caml.Descendants().FirstOrDefault(node => (node.Name == "Where" || node.Name == "And" || node.Name == "Or") && node.Elements().Count() != (node.Name == "Where" ? 1 : 2));
			if (wrong != null)
			{
				throw new ArgumentException("The query's <" + wrong.Name + "> holds " + wrong.Elements().Count() + " conditions.");
			}

			IEnumerable<SPListItem> items = this.Items;
			foreach (XElement test in caml.Descendants().Where(test => Comparisons.ContainsKey(test.Name.LocalName) && !test.Descendants("GetVar").Any()))
			{
				string field = (string) test.Element("FieldRef").Attribute("Name");
				XElement value = test.Element("Value");
				Func<int, bool> meets = Comparisons[test.Name.LocalName];
				items = items.Where(item => item[field] != null && meets(Compare(item[field], value.Value, (string) value.Attribute("Type"))));
			}

			XElement order = caml.Descendants("OrderBy").Elements("FieldRef").FirstOrDefault();
			if (order != null)
			{
				string field = (string) order.Attribute("Name");
				items = string.Equals((string) order.Attribute("Ascending"), "FALSE", StringComparison.OrdinalIgnoreCase) ? items.OrderByDescending(item => item[field]) : items.OrderBy(item => item[field]);
			}

			// Take(0) returns no items, so a RowLimit of 0 yields an empty collection. In
			// SharePoint, a RowLimit of 0 sets no limit and returns every matching item.
			return new SPListItemCollection(items.Take((int) query.RowLimit));
		}

		private static int Compare(object field, string value, string type)
		{
			CultureInfo invariant = CultureInfo.InvariantCulture;
			switch (type)
			{
				case "DateTime":
					return Convert.ToDateTime(field, invariant).CompareTo(DateTime.Parse(value.TrimEnd('Z'), invariant));
				case "Boolean":
					return IsTrue(field.ToString()).CompareTo(IsTrue(value));
				case "Integer":
				case "Number":
				case "Numeric":
				case "Counter":
					return Convert.ToDouble(field, invariant).CompareTo(double.Parse(value, invariant));
				default:
					return string.Compare(field.ToString(), value, StringComparison.OrdinalIgnoreCase);
			}
		}

		private static bool IsTrue(string value)
		{
			return value == "1" || value.ToUpper() == "TRUE";
		}
	}
}
