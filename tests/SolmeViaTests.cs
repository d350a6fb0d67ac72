// the tests load content into the stand-in's static store: they run one at a time
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace Alromex.WebParts.Tests
{
	using System;
	using System.IO;
	using System.Linq;
	using System.Text.RegularExpressions;
	using Xunit;

	/// <summary>
	/// Every render goes through Program.Run, as the console does. Settings are therefore the web
	/// part's property names, with values converted from invariant strings, and a name that is
	/// unknown or has no '=' throws before anything renders.
	/// </summary>
	public class SolmeViaTests
	{
		/// <summary>
		/// These two settings turn off the new-only filter and allow twenty rows. The sample yields
		/// fourteen rows with them, so a test using them sees every item.
		/// </summary>
		private static readonly string[] AllItems = { "GetShowNewOnly=false", "NumberNewItems=20" };

		// the web part's HTML, rendered by the start on the sample content with these settings
		private static string Render(params string[] settings)
		{
			StringWriter writer = new StringWriter();
			Program.Run(new[] { "content.xml" }.Concat(settings).ToArray(), writer);
			return writer.ToString();
		}

		// the titles of the rendered items, in order
		private static string[] Titles(params string[] settings)
		{
			// Only anchors with a TITLE attribute before their HREF are matched, such as the item
			// links. Plain links like the list link <A HREF="Shared Documents/AllItems.aspx"> are
			// not counted, and the text captured is the link text up to the next tag.
			return Regex.Matches(Render(settings), "TITLE=\"[^>]*HREF=\"[^\"]*\">([^<]*)</A>").Cast<Match>().Select(match => match.Groups[1].Value).ToArray();
		}

		[Fact]
		public void RollsUpTheNewestItemsOfAllSites()
		{
			// the default filter keeps every item, and the issues list's query is valid
			string html = Render("GetShowNewOnly=false", "NumberNewItems=6");
			Assert.Equal(new[] { "Write report", "Order paper  (unassigned)", "plan.doc", "Printer jam  (unassigned)", "one", " Example site" }, Titles("GetShowNewOnly=false", "NumberNewItems=6"));
			Assert.Contains("/Lists/Announcements/DispForm.aspx?ID=1\">one<", html);
			Assert.Contains("/Shared Documents/plan.doc\">plan.doc<", html);
			Assert.Contains("HREF=\"http://www.example.org/\"> Example site<", html);
			Assert.Equal(new[] { "Write report" }, Titles("GetShowNewOnly=false", "NumberNewItems=0"));
		}

		[Fact]
		public void SearchesANamedSiteOrTheListsSite()
		{
			Assert.Equal(new[] { "one", "Big deal" }, Titles(AllItems.Concat(new[] { "GetThisSiteOnly=sales" }).ToArray()));
			Assert.Equal(new[] { "one", "Anna" }, Titles(AllItems.Concat(new[] { "GetThisSiteOnly=Lists" }).ToArray()));
			// A missing site does not throw out of Run. The web part's whole output is the stub's
			// FileNotFoundException message, whose URL puts the name under /sites/ on this
			// machine.
			Assert.Equal("There is no site at http://" + Environment.MachineName + "/sites/nosuch.", Render("GetThisSiteOnly=nosuch"));
		}

		[Fact]
		public void IncludesAndExcludesListsByTitle()
		{
			Assert.Equal(new[] { "one", "Big deal", "one", "Anna" }, Titles(AllItems.Concat(new[] { "ListInclusion=leads ; Contacts", "ListExclusion=Leads" }).ToArray()));
			Assert.Equal(new[] { "Printer jam  (unassigned)", "one", " Example site" }, Titles("GetShowNewOnly=false", "NumberNewItems=3", "ListExclusion=tasks ; Shared Documents"));
		}

		[Fact]
		public void ShowsNewItemsOnlyWithinDaysForNew()
		{
			// the sample has no item on 2026-12-08: looking back to that day parts the newer items from the older
			string daysForNew = "DaysForNew=" + (DateTime.Now.Date - new DateTime(2026, 12, 8)).Days;
			// DaysForNew is counted from today, so the split between newer and older items holds
			// on any day. Ten days after the chosen day, for example, the setting reads
			// DaysForNew=10. No GetShowNewOnly is given, so the default new-only filter is in
			// force.
			Assert.Equal(new[] { "Write report", "Order paper  (unassigned)", "plan.doc", "Printer jam  (unassigned)", "one", " Example site" }, Titles("NumberNewItems=20", daysForNew));
			Assert.Equal(14, Titles(AllItems).Length);
		}

		[Fact]
		public void LimitsEachListToHalfTheItems()
		{
			Assert.Equal(new[] { "Write report", "Order paper  (unassigned)", "plan.doc", "Printer jam  (unassigned)" }, Titles("GetShowNewOnly=false", "NumberNewItems=4"));

			// the tasks list yields two rows, and one of them is assigned to someone else
			Assert.Equal(new[] { "Write report", "plan.doc", "Printer jam  (unassigned)", "one" }, Titles("GetShowNewOnly=false", "NumberNewItems=4", "GetLimitList=true"));
		}

		[Fact]
		public void ShowsTasksAssignedToTheCurrentUserAndUnassignedOnes()
		{
			Assert.Equal(new[] { "Write report", "Order paper  (unassigned)" }, Titles(AllItems.Concat(new[] { "ListInclusion=Tasks" }).ToArray()));
			Assert.Equal(new[] { "Write report" }, Titles(AllItems.Concat(new[] { "ListInclusion=Tasks", "ShowUnAssignedTasks=false" }).ToArray()));
		}

		[Fact]
		public void ShowsTheChosenColumnsAndTheDocLibStyle()
		{
			string html = Render("GetShowNewOnly=false", "NumberNewItems=3", "GetShowList=true", "GetShowModifiedBy=true", "GetShowParentWeb=true", "GetShowModified=false", "GetDocLibStyle=true", "GetShowTips=true", "GetUseOfficeApp=true");
			// Header cells are read from class="ms-vh". Modified is missing from the expected
			// headers because GetShowModified=false, while list, modifier and site each add one.
			Assert.Equal(new[] { "Title", "From List", "ModifiedBy", "Site" }, Regex.Matches(html, "class=\"ms-vh\"[^>]*>([^<&]+)<").Cast<Match>().Select(match => match.Groups[1].Value).ToArray());
			Assert.Contains("<A HREF=\"Shared Documents/AllItems.aspx\">Shared Documents</A>", html);
			Assert.Contains("Bob Smith&nbsp;&nbsp;&nbsp;</TD><TD>&nbsp;</TD><TD NOWRAP style=\"padding-bottom: 5px\" class=\"ms-vb\">Home&nbsp;", html);
			Assert.Contains("/_layouts/images/icdoc.gif", html);
			Assert.Contains("'SharePoint.OpenDocuments.2')\"TITLE=\"Modified: ", html);
			Assert.Contains("\nBy: Bob Smith\nList: Shared Documents\nAuthor: 2;#Bob Smith\"", html);
			Assert.Contains("/_layouts/images/icgen.gif", html);
			Assert.DoesNotContain("ms-vh", Render("GetShowNewOnly=false", "GetShowHeadings=false"));
		}

		[Fact]
		public void WritesDebugOutput()
		{
			string html = Render(AllItems.Concat(new[] { "InDebugmode=true" }).ToArray());
			// In debug mode, the URLs of the webs come before the table. Task titles then carry
			// the assignee's name instead of "(unassigned)".
			Assert.StartsWith("url:http://" + Environment.MachineName + "<br/><br/>team<br/>url:http://" + Environment.MachineName + "/sites/sales<br/>", html);
			Assert.Contains(">Write report  (assigned to Jane Doe)<", html);
		}

		[Fact]
		public void ShowsTheToolPane()
		{
			string html = Render("--toolpane");
			// The first tool part's title carries the assembly version, so it is read from the
			// assembly rather than written into the test.
			Assert.StartsWith("<h3>What's There (" + typeof(SolmeVia).Assembly.GetName().Version + ")</h3>Created by <a href='http://www.northwind-widgets.example'", html);
			Assert.Contains("</h3>Configuration", html);
		}

		[Fact]
		public void ImpersonationRendersTheSameTable()
		{
			Assert.Equal(Render(AllItems), Render(AllItems.Concat(new[] { "ImpersonationUser=jane", "ImpersonationDomain=corp", "ImpersonationPassword=secret", "GetImpersonateUserid=true" }).ToArray()));
		}

		[Fact]
		public void ImpersonationWithoutPasswordRendersTheLogonFailure()
		{
			// Program.Run applies settings in order, so the later empty ImpersonationPassword=
			// replaces the earlier one and the password is empty at render time.
			string[] blanked = { "ImpersonationUser=jane", "ImpersonationDomain=corp", "ImpersonationPassword=secret", "GetImpersonateUserid=true", "ImpersonationPassword=" };
			Assert.Equal("Logon failed for the account corp\\jane", Render(blanked));

			// it can be turned off then, and is not turned on while a credential is empty
			Assert.Equal(Render(AllItems), Render(AllItems.Concat(blanked).Concat(new[] { "GetImpersonateUserid=false" }).ToArray()));
			Assert.Equal(Render(AllItems), Render(AllItems.Concat(new[] { "GetImpersonateUserid=true" }).ToArray()));
		}

		[Fact]
		public void FiltersWithASqlLikeClause()
		{
			Assert.Equal(new[] { "fred" }, Titles("GetShowNewOnly=false", "GetFilter=Title = 'fred'"));
		}

		[Fact]
		public void ConvertsEachFormOfFilter()
		{
			Assert.Equal(new[] { "fred" }, Titles("GetShowNewOnly=false", "GetFilter=Title = 'fred' and ID = 3"));
			Assert.Equal(new[] { "other" }, Titles("GetShowNewOnly=false", "GetFilter=Title = 'other' or Title = 'fred'"));
			Assert.Equal(new[] { "Order paper  (unassigned)", "fred" }, Titles("GetShowNewOnly=false", "GetFilter=ID > 2"));
			Assert.Equal(new[] { "Big deal" }, Titles("GetShowNewOnly=false", "GetFilter=Title = 'Big deal'"));
			// A date in the filter is written between # signs.
			Assert.Equal(new[] { "one", "Welcome", "Anna" }, Titles("GetShowNewOnly=false", "GetFilter=Modified < #2026-12-04#"));
			// A filter already written as a CAML comparison is accepted as it stands.
			Assert.Equal(new[] { "other" }, Titles("GetShowNewOnly=false", "GetFilter=<Eq><FieldRef Name='Title'/><Value Type='Text'>other</Value></Eq>"));
			// A filter with no operator still renders the same fourteen rows that AllItems gives.
			Assert.Equal(14, Titles("GetShowNewOnly=false", "NumberNewItems=20", "GetFilter=Title fred").Length);
		}
	}
}
