/*
 * Collects recently changed items from SharePoint lists across one or more site collections and
 * renders the newest of them as an HTML table. RenderWebPart first calls InitialiseAll to parse
 * the list filters, allocate the fixed-size itemList and optionally start impersonation. It then
 * walks every web, and for each one ExamineWeb sorts the lists and screens them through
 * IncludeThisList. Each list that passes is queried by RunQuery, using the CAML produced by
 * ParseFilterString, and ExamineListItems feeds the results into itemList through AddItem. The
 * oldestItem field is shared state: ExamineWeb resets it for each web, and IncludeThisList,
 * RunQuery and ExamineListItems all read it. The finally block in RenderWebPart disposes namedSite
 * and undoes impersonation.
 */
namespace Alromex.WebParts
{
	using System;
	using System.Collections;
	using System.ComponentModel;
	using Microsoft.SharePoint.WebPartPages;
	using System.Xml.Serialization;
	using System.Runtime.InteropServices;
	using System.Web.UI;
	using Microsoft.SharePoint;
	using Microsoft.SharePoint.WebControls;
	using Microsoft.SharePoint.Utilities;
	using Microsoft.SharePoint.Administration;

	[DefaultProperty("Text"),
		ToolboxData("<{0}:WhatsThere runat=server></{0}:WhatsThere>"),
		XmlRoot(Namespace="Alromex.WebParts")]
	public class SolmeVia : Microsoft.SharePoint.WebPartPages.WebPart
	{
		/// <summary>
		/// Array.Sort in ExamineWeb uses this comparer. Comparing t2 to t1 reverses the natural
		/// order, so lists last modified at 10:00 and 09:00 sort as 10:00 then 09:00. Casting a
		/// non-SPList argument throws InvalidCastException.
		/// </summary>
		public class sortByModifiedClass: IComparer
		{
			int IComparer.Compare(object first, object second)
			{
				// Firstly convert the parameters into the correct
				// type, so we can use the associated members of
				// the type.

				SPList t1 = (SPList) first;
				SPList t2 = (SPList) second;

				// newest list first
				return (t2.LastItemModifiedDate.CompareTo(t1.LastItemModifiedDate));
			}
		}

		// this structure is used to hold the list of search items
		private class  NewItem
		{
			public DateTime Modified;
			public string ModifiedBy;
			public string Url;
			public string Title;
			public string ListUrl;
			public string ListTitle;
			public string fileType;
			public string ParentWeb;
			public string Status;
			public string CreatedBy;
			
			/// <summary>
			/// Placeholder slots are made with this constructor. An empty Title marks a slot as
			/// unused, and RenderWebPart skips such slots. The early sentinel in Modified lets any
			/// real item sort above the slot in AddItem.
			/// </summary>
			public NewItem()
			{
				Modified = DateTime.Parse("1/1/1900");
				ModifiedBy =	"";
				Url =	"";
				Title =	"";
				ListUrl =	"";
				ListTitle = "";
				fileType = "txt";
				ParentWeb = "";
				Status = "";
				CreatedBy = "" ;
			}
		}
		/// <summary>
		/// Its length is NumberNewItems, and AddItem keeps the array ordered from newest to oldest
		/// Modified. It is rebuilt by InitialiseAll on each render.
		/// </summary>
		private NewItem[] itemList;    // the winning list of items
		private string[] excludeLists; // eg: "Calendar ;  Shared Documents"
		private string[] includeLists; // eg: "Calendar ;  Shared Documents"
		/// <summary>
		/// ExamineWeb resets this for every web and AddItem may replace it. IncludeThisList,
		/// RunQuery and ExamineListItems all compare against it, so its value changes which lists
		/// and items are considered.
		/// </summary>
		private DateTime oldestItem;   // items older than this date are skipped
		/// <summary>
		/// Every AddItem call increments this, whether or not the item was inserted, and nothing
		/// shown resets it. AddItem uses it to pick its end slot, and RenderWebPart writes it into
		/// the link TITLE attribute when tooltips are off.
		/// </summary>
		private int itemCount = 0 ; // the count of items actually stored stored in array by
		/// <summary>
		/// ExamineListItems updates these two fields after every item it examines. It drops an item
		/// whose title and list title both equal the item examined just before it, even when that
		/// earlier item came from a different list query.
		/// </summary>
		private string previousListTitle = "" ;
		private string previousItemTitle = "" ;
		private const bool defaultDebugmode=false;				// debug mode  
		private const bool defaultShowUnAssignedTasks=true ; 
		private const int default_DaysForNew=1 ;		// how far to look back - 1 is 1 day, 2 is 2 days (days) etc
		private bool Debugmode=false;
		private bool _ShowUnAssignedTasks=true;
		private int _DaysForNew=1;
		/// <summary>
		/// InitialiseAll passes these three values to Impersonator. GetImpersonateUserid will not
		/// switch impersonation on while any of them is empty.
		/// </summary>
		private string _ImpersonationUser="";	// credential userid supplied by operator
		private string _ImpersonationDomain="";	// credential domain supplied by operator
		private string _ImpersonationPassword="";	// credential password supplied by operator
		private const string default_ImpersonationUser="" ;
		private const int defaultNumber=5;			// how many items to return
		private const string defaultListExclusion="";	// exclusions eg: "Style Guide Links ; CalLinks"
		private const string defaultListInclusion="";	// inclusions eg: "Shared Documents"
		private const string defaultFilter="";		// valid filter only eg: Modified>=line1
		private const string defaultThisSiteOnly="";				// ths current site only
		private const bool defaultImpersonateUserid=false;	// use the above userid impersonation
		private const bool defaultDocLibStyle=false;		// look displayed like a doc lib
		private const bool defaultShowTips=false;			// show the tooltips over article links
		private const bool defaultShowNewOnly=true; 		// show all or new items
		private const bool defaultUseOfficeApp=false ;		// use the real office application
		private const bool defaultShowList=false ;		// show hide the list title column
		private const bool defaultShowHeadings=true ;		// overall show hide all column title
		private const bool defaultShowParentWeb=false ;		// show the site underlying the current web
		private const bool defaultShowModifiedBy=false ;	// show the modified by
		private const bool defaultShowModified=true ;	// show the modified date
		private const bool defaultLimitList=false;	// limit the max number of an item to half the total number asked for
		
		/// <summary>
		/// This buffer collects HTML. It is written out once after the heading rows and again at
		/// the end of RenderWebPart.
		/// </summary>
		private string outText="";
		/// <summary>
		/// InitialiseAll sets this to the request's context web. RenderWebPart uses it for regional
		/// time conversion and date formatting, so InitialiseAll must run before any rendering.
		/// </summary>
		private SPWeb web=null;
		/// <summary>
		/// InitialiseAll creates this, and RenderWebPart's finally block undoes it and clears it.
		/// </summary>
		private Impersonator oImpersonation=null;	 // the impersonator class
		/// <summary>
		/// GetSite sets this, and it is disposed in RenderWebPart's finally block, because the
		/// render loop disposes only the webs that GetSite returns.
		/// </summary>
		private SPSite namedSite=null;	// the named site searched, disposed after the render



		#region Properties
		
		[Microsoft.SharePoint.WebPartPages.WebPartStorage(Microsoft.SharePoint.WebPartPages.Storage.Personal), FriendlyNameAttribute("Show debug output text"), Description("Adds trace output."), Category("Configuration"), DefaultValue(defaultDebugmode), Browsable(true)]
		public bool InDebugmode
		{
			get
			{
				return this.Debugmode;
			}

			set
			{
				this.Debugmode = value;
			}
		}

		[Microsoft.SharePoint.WebPartPages.WebPartStorage(Microsoft.SharePoint.WebPartPages.Storage.Personal), FriendlyNameAttribute("Show unassigned tasks"), Description("Show unassigned tasks as well as those assigned to me."), Category("Configuration"), DefaultValue(defaultShowUnAssignedTasks), Browsable(true)]
		public bool ShowUnAssignedTasks
		{
			get
			{
				return this._ShowUnAssignedTasks;
			}

			set
			{
				this._ShowUnAssignedTasks = value;
			}
		}

		[Microsoft.SharePoint.WebPartPages.WebPartStorage(Microsoft.SharePoint.WebPartPages.Storage.Shared), FriendlyNameAttribute("Days Defining New"), Description("How many days back to look for new items"), Category("Configuration"), DefaultValue(default_DaysForNew), Browsable(true)]
		public int DaysForNew
		{
			get
			{
				return this._DaysForNew;
			}

			set
			{
				// Only zero is replaced, so zero becomes one day. Any other value, including a
				// negative one, is stored as given and used directly by ExamineWeb in
				// Now.AddDays(-1 * days).
				if(value == 0)
				{
					value = 1;
				}

				this._DaysForNew = value;
			}
		}


		
		[Microsoft.SharePoint.WebPartPages.WebPartStorage(Microsoft.SharePoint.WebPartPages.Storage.Shared), FriendlyNameAttribute("Impersonation Account"), Description("Userid for impersonation credentials"), Category("Configuration"), DefaultValue(default_ImpersonationUser), Browsable(true)]
		public string ImpersonationUser
		{
			get
			{
				return this._ImpersonationUser;
			}

			set
			{
				this._ImpersonationUser = value;
			}
		}

		[Microsoft.SharePoint.WebPartPages.WebPartStorage(Microsoft.SharePoint.WebPartPages.Storage.Shared), FriendlyNameAttribute("Impersonation domain"), Description("Domain for impersonation credentials"), Category("Configuration"), DefaultValue(default_ImpersonationUser), Browsable(true)]
		public string ImpersonationDomain
		{
			get
			{
				return this._ImpersonationDomain;
			}

			set
			{
				this._ImpersonationDomain = value;
			}
		}

		[Microsoft.SharePoint.WebPartPages.WebPartStorage(Microsoft.SharePoint.WebPartPages.Storage.Shared), FriendlyNameAttribute("Impersonation Password"), Description("Password for impersonation credentials"), Category("Configuration"), DefaultValue(default_ImpersonationUser), Browsable(true)]
		public string ImpersonationPassword
		{
			get
			{
				return this._ImpersonationPassword;
			}

			set
			{
				this._ImpersonationPassword = value;
			}
		}

		int numberItems = defaultNumber;
	
		[WebPartStorageAttribute(Storage.Shared)]
		[DefaultValue(defaultNumber)]
		[FriendlyNameAttribute("Number of items to display")]
		[Description("Integer value between 1 and 1000.")]
		[Browsable(true)]
		[Category("Configuration")]
		public int NumberNewItems
		{
			// Clamping writes back into numberItems, so 0 becomes 1 and 2000 becomes 1000.
			// InitialiseAll reads this getter before RunQuery reads numberItems directly, which
			// means queries see the clamped value.
			get {
				if (numberItems < 1)
				{
					numberItems = 1;
				}

				if (numberItems > 1000)
				{
					numberItems = 1000;
				}

				return numberItems;
			}


			set {numberItems = value;}
			
		}

		string mListExclusion = defaultListExclusion;
	
		/// <summary>
		/// InitialiseAll splits this on ';', then lowercases and trims each entry. IncludeThisList
		/// ignores it entirely whenever ListInclusion is non-empty.
		/// </summary>
		[FriendlyNameAttribute("Lists to exclude (separate with \";\")")]
		[Description("Semicolon delimited set of lists to exclude. Leave empty to include all lists. For example: \"Shared Documents ; Announcements\"")]
		[WebPartStorageAttribute(Storage.Shared)]
		[Browsable(true)]
		[Category("Configuration")]
		[DefaultValue(defaultListExclusion)]
		public string ListExclusion
		{
			get {
				return mListExclusion;
			}

			set {mListExclusion = value;}
		}

		string mListInclusion = defaultListInclusion;
		[FriendlyNameAttribute("Lists to include (separate with \";\")")]
		[Description("Semicolon delimited set of lists to include. Leave empty to include all lists. For example: \"Shared Documents ; Announcements\"")]
		[WebPartStorageAttribute(Storage.Shared)]
		[Browsable(true)]
		[Category("Configuration")]
		[DefaultValue(defaultListInclusion)]
		public string ListInclusion
		{
			get {
				return mListInclusion;
			}

			set {mListInclusion = value;}
		}

		string mFilter = defaultFilter;
	
		[WebPartStorageAttribute(Storage.Shared)]
		[DefaultValue(defaultFilter)]
		[FriendlyNameAttribute("Filter")]
		[Description("Filter clause , column names are case sensitive. Enter as sql eg. 'Title = fred' or CAML eg. '<Eq><FieldRef Name=\"Title\"/><Value Type=\"Text\">value</Value></Eq>'")]
		[Browsable(true)]
		[Category("Configuration")]
		public string GetFilter
		{
			get {
				return mFilter;
			}

			set {mFilter = value;}
		}

		string ThisSiteOnly = defaultThisSiteOnly;
	
		/// <summary>
		/// An empty value searches every site collection on the first virtual server. "lists" (in
		/// any case) opens the local machine's /lists site. Any other value opens
		/// /sites/&lt;value&gt; on the local machine.
		/// </summary>
		[WebPartStorageAttribute(Storage.Shared)]
		[DefaultValue(defaultThisSiteOnly)]
		[FriendlyNameAttribute("Site Name")]
		[Description("search a named site or all sites and subwebs.")]
		[Browsable(true)]
		[Category("Configuration")]
		public string GetThisSiteOnly
		{
			get {
				return ThisSiteOnly;
			}

			set {ThisSiteOnly = value;}
		}

		bool ImpersonateUserid = defaultImpersonateUserid;
	
		[WebPartStorageAttribute(Storage.Shared)]
		[DefaultValue(defaultImpersonateUserid)]
		[FriendlyNameAttribute("Use Impersonation")]
		[Description("Display using impersonation account.")]
		[Browsable(true)]
		[Category("Configuration")]
		public bool GetImpersonateUserid
		{
			get {
				return ImpersonateUserid;
			}

			set {
				// A true value is discarded while any credential is empty. The credential
				// properties therefore have to be assigned before this one, or the setting is
				// lost.
				if ((value) && ((_ImpersonationUser == "") || (_ImpersonationDomain == "") || (_ImpersonationPassword == "")))
				{
					return ;
				}

				ImpersonateUserid = value;
			}
		}

		bool DocLibStyle = defaultDocLibStyle;
	
		[WebPartStorageAttribute(Storage.Shared)]
		[DefaultValue(defaultDocLibStyle)]
		[FriendlyNameAttribute("Use Doc Lib Style")]
		[Description("Display using the same style as a document library.")]
		[Browsable(true)]
		[Category("Configuration")]
		public bool GetDocLibStyle
		{
			get {
				return DocLibStyle;
			}

			set {DocLibStyle = value;}
		}

		bool ShowTips = defaultShowTips;
	
		[WebPartStorageAttribute(Storage.Shared)]
		[DefaultValue(defaultShowTips)]
		[FriendlyNameAttribute("Show Tooltips")]
		[Description("Show tool tips over document hyperlink.")]
		[Browsable(true)]
		[Category("Configuration")]
		public bool GetShowTips
		{
			get {
				return ShowTips;
			}

			set {ShowTips = value;}
		}

		bool ShowNewOnly = defaultShowNewOnly;
	
		[WebPartStorageAttribute(Storage.Shared)]
		[DefaultValue(defaultShowNewOnly)]
		[FriendlyNameAttribute("Show New Items Only")]
		[Description("Show only new items.")]
		[Browsable(true)]
		[Category("Configuration")]
		public bool GetShowNewOnly
		{
			get {
				return ShowNewOnly;
			}

			set {ShowNewOnly = value;}
		}

		bool UseOfficeApp = defaultUseOfficeApp;
	
		[WebPartStorageAttribute(Storage.Shared)]
		[DefaultValue(defaultUseOfficeApp)]
		[FriendlyNameAttribute("Use Office Applications")]
		[Description("Open office docs in the correct office app rather than browser.")]
		[Browsable(true)]
		[Category("Configuration")]
		public bool GetUseOfficeApp
		{
			get {
				return UseOfficeApp;
			}

			set {UseOfficeApp = value;}
		}

		bool showList = defaultShowList;
	
		[WebPartStorageAttribute(Storage.Shared)]
		[DefaultValue(defaultShowList)]
		[FriendlyNameAttribute("Show list name column")]
		[Description("Show or hide the list name column.")]
		[Browsable(true)]
		[Category("Configuration")]
		public bool GetShowList
		{
			get {
				return showList;
			}

			set {showList = value;}
		}

		bool ShowHeadings = defaultShowHeadings;
	
		[WebPartStorageAttribute(Storage.Shared)]
		[DefaultValue(defaultShowHeadings)]
		[FriendlyNameAttribute("Show column headings")]
		[Description("Show or hide column headings.")]
		[Browsable(true)]
		[Category("Configuration")]
		public bool GetShowHeadings
		{
			get {
				return ShowHeadings;
			}

			set {ShowHeadings = value;}
		}

		bool ShowParentWeb = defaultShowParentWeb;
	
		[WebPartStorageAttribute(Storage.Shared)]
		[DefaultValue(defaultShowParentWeb)]
		[FriendlyNameAttribute("Show parent site name column")]
		[Description("Show or hide the name of the parent site where this list lives.")]
		[Browsable(true)]
		[Category("Configuration")]
		public bool GetShowParentWeb
		{
			get {
				return ShowParentWeb;
			}

			set {ShowParentWeb = value;}
		}

		bool showModifiedBy = defaultShowModifiedBy;
	
		[WebPartStorageAttribute(Storage.Shared)]
		[DefaultValue(defaultShowModifiedBy)]
		[FriendlyNameAttribute("Show modified by column")]
		[Description("Show or hide the modified by column.")]
		[Browsable(true)]
		[Category("Configuration")]
		public bool GetShowModifiedBy
		{
			get {
				return showModifiedBy;
			}

			set {showModifiedBy = value;}
		}

		bool showModified = defaultShowModified;
	
		[WebPartStorageAttribute(Storage.Shared)]
		[DefaultValue(defaultShowModified)]
		[FriendlyNameAttribute("Show last modified column")]
		[Description("Show or hide the last modified time column.")]
		[Browsable(true)]
		[Category("Configuration")]
		public bool GetShowModified
		{
			get {
				return showModified;
			}

			set {showModified = value;}
		}

		bool limitList = defaultLimitList;
	
		/// <summary>
		/// When this is set, RunQuery halves the per-list row limit. For example, 5 requested items
		/// give at most 2 rows from each list.
		/// </summary>
		[WebPartStorageAttribute(Storage.Shared)]
		[DefaultValue(defaultLimitList)]
		[FriendlyNameAttribute("Limit items from any one list")]
		[Description("Limit the number of items to display from any one list. Limit is one half of the total number of items displayed.")]
		[Browsable(true)]
		[Category("Configuration")]
		public bool GetLimitList
		{
			get {
				return limitList;
			}

			set {limitList = value;}
		}



		#endregion
		public SolmeVia()
		{

		}
		
		/// <summary>
		/// Gathers items into itemList, then renders an optional heading row and one row per filled
		/// slot. Any exception replaces the remaining output with its message.
		/// </summary>
		protected override void RenderWebPart( HtmlTextWriter output)
		{
			try
			{
				// This must come first, because it builds itemList, sets web and starts
				// impersonation before any site is opened.
				InitialiseAll();

				if (ThisSiteOnly == "")
				{
					// Each site is disposed after all of its webs have been examined and disposed.
					foreach (SPSite oSite in GetSitesList())
					{
						if (Debugmode)
						{
							output.Write("url:" + oSite.Url + "<br/>"); 
						}

						foreach (SPWeb oWeb in GetWebs(oSite))
						{
							ExamineWeb(oWeb);
							
							if (Debugmode)
							{
								output.Write(oWeb.Name + "<br/>"); 
							}
							oWeb.Dispose();
						}
						oSite.Dispose();
					}
				}
				else
				{
					if (ThisSiteOnly.ToLower() == "lists")
					{
						// GetSite chooses the URL from the name, so this branch and the next one
						// run the same loop.
						foreach (SPWeb oWeb in GetSite(ThisSiteOnly))
						{
							ExamineWeb(oWeb);
							
							if (Debugmode)
							{
								output.Write(oWeb.Name + "<br/>"); 
							}
							oWeb.Dispose();
						}
					}
					else
					{
						foreach (SPWeb oWeb in GetSite(ThisSiteOnly))
						{
							ExamineWeb(oWeb);
							
							if (Debugmode)
							{
								output.Write(oWeb.Name + "<br/>"); 
							}
							oWeb.Dispose();
						}
					}
				}

				// we have found our collection of things , now lets output them to the HTML stream
				outText = @"<TABLE class=""ms-summarycustombody"" width=100% cellpadding=0 cellspacing=0>" ;
				
				
				/// get the local time
				DateTime localtime = web.RegionalSettings.TimeZone.UTCToLocalTime(DateTime.UtcNow);
				// Later code overwrites this for each row, once for the date-only tooltip text and
				// again for the Modified column.
				string stringDate = "" ;

				// The heading cells follow the same order as the data cells below: Title, list,
				// modified by, modified, site. Each optional column adds a spacer cell followed by
				// its content cell, and the two loops must stay in step.
				if (ShowHeadings)
				{
					outText += string.Format(@"<TR><TD style=""padding-bottom: 5px"" class=""ms-vh"">&nbsp;</TD><TD style=""padding-bottom: 5px"" class=""ms-vh"" width=100%>{0}</TD>", "Title");
					
					if (showList)
					{
						outText += string.Format(@"<TD>&nbsp;</TD><TD NOWRAP style=""padding-bottom: 5px"" class=""ms-vh"">{0}</TD>", "From List");
					}
					
					if (showModifiedBy)
					{
						outText += string.Format(@"<TD>&nbsp;</TD><TD NOWRAP style=""padding-bottom: 5px"" class=""ms-vh"">{0}</TD>", "ModifiedBy");
					}

					if (showModified)
					{
						outText += string.Format(@"<TD>&nbsp;</TD><TD NOWRAP style=""padding-bottom: 5px"" class=""ms-vh"">{0}</TD>", "Modified");
					}

					if (ShowParentWeb)
					{
						outText += string.Format(@"<TD>&nbsp;</TD><TD NOWRAP style=""padding-bottom: 5px"" class=""ms-vh"">{0}</TD>", "Site");
					}

					outText += @"</TR>";
					
					// This spacer row spans 10 columns, which is enough for the title pair plus
					// all four optional column pairs.
					outText += @"<TR><TD colspan=""10"" width=""100%""  class=""ms-vb2"">&nbsp;</TD></TR>";
					output.Write(outText);
					outText = "" ;
				}

				foreach (NewItem item in itemList)
				{
					// Slots still holding the placeholder have an empty Title and are skipped, so
					// fewer matches than NumberNewItems produce a shorter table. A real item whose
					// title is empty is skipped as well.
					if ( item.Title != "")
					{
						// Modified is treated as local time and converted back to UTC for
						// SPUtility.FormatDate, which formats it in the web's regional settings.
						DateTime utcModified =  web.RegionalSettings.TimeZone.LocalTimeToUTC(item.Modified) ;
						stringDate = Microsoft.SharePoint.Utilities.SPUtility.FormatDate(web , utcModified , Microsoft.SharePoint.Utilities.SPDateFormat.DateOnly) ;
						
						// The image name defaults to icgen, and each listed type maps to "ic" plus
						// the type. For example, "pdf" gives icpdf and the row shows
						// /_layouts/images/icpdf.gif.
						string ICO = "icgen" ;
						string officeApp = item.fileType ;
						string ProgID = ""  ;
						switch (officeApp)
						{
							case "pdf" :
							case "txt" :
							case "xml" :
							case "rtf" :
							case "eml" :
							case "doc" :
							case "dot" :
							case "jpg" :
							case "jpeg" :
							case "ppt" :
							case "xls" :
								{
									ICO = "ic" + item.fileType ;
									break ;
								}
							default :
								{
									break ;
								}
						}

						// ProgID only reaches the page through the DispDocItemEx call in the
						// doc-library-style row, and it stays empty for types not listed here.
						if (UseOfficeApp)
						{
						 	switch (officeApp)
							{
								case "rtf" :
								case "eml" :
								case "doc" :
								case "dot" :
								case "jpg" :
								case "jpeg" :
								case "ppt" :
									{
										ProgID = "SharePoint.OpenDocuments.2" ; 
										break ;
									}
								default :
									{
										break ;
									}
							}
						}
						string strTitle = "TITLE=\"" + itemCount + "\"" ;
						if ( ShowTips )
						{
							// Every user-supplied value in the tooltip is HTML-encoded. The date
							// comes from FormatDate.
							strTitle = string.Format( "TITLE=\"Modified: {0}\nBy: {1}\nList: {2}\nAuthor: {3}\" target=\"_blank\"" , stringDate , SPEncode.HtmlEncode(item.ModifiedBy) , SPEncode.HtmlEncode(item.ListTitle) , SPEncode.HtmlEncode(item.CreatedBy) );
						}
						if (DocLibStyle)
						{
							outText += string.Format(@"<TR><TD style=""padding-bottom: 5px"" class=""ms-vb-icon""><img src=""/_layouts/images/" + ICO + @".gif"" Alt=""Icon"" border=0>&nbsp;</TD><TD style=""padding-bottom: 5px"" class=""ms-vb2"" width=100%><A onfocus=""OnLink(this)"" onclick=""DispDocItemEx(this,'FALSE','FALSE','FALSE','" + ProgID + @"')""" + strTitle + @"target=""_blank"" HREF=""{0}"">{1}</A>&nbsp;&nbsp;&nbsp;</TD>", SPEncode.HtmlEncode(item.Url), SPEncode.HtmlEncode(item.Title) );
						}
						else
						{
							// Only placeholders {3} (the encoded Url) and {4} (the encoded Title)
							// appear in this format string.
							outText += string.Format(@"<TR><TD style=""padding-bottom: 5px"" class=""ms-vb""><img src=""/_layouts/images/square.gif"">&nbsp;</TD><TD style=""padding-bottom: 5px"" class=""ms-vb"" width=100%><A " + strTitle + @" HREF=""{3}"">{4}</A>&nbsp;&nbsp;&nbsp;</TD>", stringDate , SPEncode.HtmlEncode(item.ModifiedBy) , SPEncode.HtmlEncode(item.ListTitle) , SPEncode.HtmlEncode(item.Url), SPEncode.HtmlEncode(item.Title) );
						}

						if (showList)
						{
							outText += string.Format(@"<TD>&nbsp;</TD><TD NOWRAP style=""padding-bottom: 5px"" class=""ms-vb""><A HREF=""{0}"">{1}</A>&nbsp;&nbsp;&nbsp;</TD>", SPEncode.HtmlEncode(item.ListUrl), SPEncode.HtmlEncode(item.ListTitle) );
						}

						if (showModifiedBy)
						{
							outText += string.Format(@"<TD>&nbsp;</TD><TD NOWRAP style=""padding-bottom: 5px"" class=""ms-vb"">{0}&nbsp;&nbsp;&nbsp;</TD>", SPEncode.HtmlEncode(item.ModifiedBy) );
						}
						if (showModified)
						{
							// An item from the current local day shows "today" plus the time, for
							// example "today 9:15 AM". Any other item shows the date only.
							if (localtime.Date == item.Modified.Date)
							{
								stringDate = "today " + Microsoft.SharePoint.Utilities.SPUtility.FormatDate(web , utcModified , Microsoft.SharePoint.Utilities.SPDateFormat.TimeOnly) ;
							}
							else
							{
								stringDate = Microsoft.SharePoint.Utilities.SPUtility.FormatDate(web , utcModified , Microsoft.SharePoint.Utilities.SPDateFormat.DateOnly) ;
							}
							outText += string.Format(@"<TD>&nbsp;</TD><TD NOWRAP style=""padding-bottom: 5px"" class=""ms-vb"">{0}&nbsp;&nbsp;</TD>", stringDate ) ;
						}

						if (ShowParentWeb)
						{
							outText += string.Format(@"<TD>&nbsp;</TD><TD NOWRAP style=""padding-bottom: 5px"" class=""ms-vb"">{0}&nbsp;&nbsp;&nbsp;</TD>", SPEncode.HtmlEncode(item.ParentWeb) );
						}
						outText += @"</TR>";
					}
				}
				
				outText += "</TABLE>";
				
				output.Write(outText);
	
			}
			catch (Exception e)
			{
				// Heading HTML written before the failure stays on the page, and the message
				// follows it.
				output.Write(e.Message);
			}
			finally
			{
				// This runs on success and on failure. Clearing oImpersonation stops a later
				// render from undoing the same context a second time.
				if (namedSite != null)
				{
					namedSite.Dispose();
				}

				if (oImpersonation != null)
				{
					oImpersonation.Undo();
					oImpersonation = null;
				}
			}

		}
	
		/// <summary>
		/// Inserts newItem into the descending array. It finds the first slot older than the new
		/// item, shifts every later slot down by one and drops the last slot. For example, [10:00,
		/// 09:00, 08:00] with a new 09:30 item matches at index 1 and becomes [10:00, 09:30,
		/// 09:00]. An item that is not newer than any slot is not inserted.
		/// </summary>
		private DateTime AddItem(NewItem newItem, NewItem[] itemList)
		{
			bool isDone = false;

			itemCount++;
			for (int loop= 0; ((loop < itemList.Length) && (! isDone));loop++)
			{
				if (itemList[loop].Modified < newItem.Modified)
				{
					int x = itemList.Length - 1;
					for (; x > loop; x--)
					{
						itemList[x] = itemList[x - 1];
					}
					
					itemList[x] = newItem;
					isDone = true;
				}
			}

			// Reads the last slot that the count says is filled. For example, itemCount 2 with
			// length 5 reads slot 1, and itemCount 9 with length 5 reads slot 4.
			DateTime endItem = itemList[Math.Min(itemCount, itemList.Length) - 1].Modified ;

			// The slot's date is returned only when it is earlier than oldestItem and ShowNewOnly
			// is set. Otherwise oldestItem comes back unchanged.
			if ((endItem < oldestItem) && (ShowNewOnly))
			{
				return endItem;
			}
			else
			{
				return oldestItem ;
			}
		}
	
		private SPWebCollection GetWebs(SPSite site)
		{
			// AllWebs holds the root web and every subweb of the site collection, and the caller
			// disposes each one.
			return(site.AllWebs);
		}

		private SPWebCollection GetSite(string siteName)
		{
			// The site URL is built from the local machine name, so this only reaches sites hosted
			// on the server that runs the code.
			string machName = System.Environment.MachineName;

			SPSite site;
			if (siteName.ToLower() == "lists")
			{
				site = new SPSite( "http://" + machName + "/lists");
			}
			else if (siteName == "")
			{
				site = new SPSite( "http://" + machName + "" );
			}
			else
			{
				// no default site was specified - look for the site named parameter on the main site
				site = new SPSite( "http://" + machName + "/sites/" + siteName);
			}

			// The site is kept so that RenderWebPart's finally block can dispose it.
			namedSite = site;
			return(site.AllWebs);
		}

		/// <summary>
		/// Returns the site collections of the first virtual server known to SPGlobalAdmin. If any
		/// step throws, for example when no virtual server exists, it returns null.
		/// </summary>
		private SPSiteCollection GetSitesList ()
		{
			
			try 
			{
				// this is a shared site
				// the new method of finding the single site in MOSS
				SPGlobalAdmin admin = new SPGlobalAdmin() ;
				SPVirtualServer virtualServer = admin.VirtualServers[0];
				
				return virtualServer.Sites ;
			}
			catch
			{
				return null ;
			}
			
		}
						
		/// <summary>
		/// Returns the subwebs of the context web that the current user can access.
		/// </summary>
		private SPWebCollection GetMyWebsList(bool onlyMine)
		{
			
			SPWeb webContext = SPControl.GetContextWeb(this.Context);			
			SPWebCollection webs =  webContext.GetSubwebsForCurrentUser();

			return(webs);
		}

		/// <summary>
		/// Resets oldestItem, sorts the web's lists newest first, and queries and examines each
		/// list that passes IncludeThisList.
		/// </summary>
		private void ExamineWeb(SPWeb web)
		{
			SPWeb webContext = SPControl.GetContextWeb(this.Context);			

			// extract the filter parts
			string filter = ParseFilterString(mFilter);

			if (ShowNewOnly)
			{
				// The threshold is measured from the current local time. With DaysForNew 1,
				// anything not modified within the last 24 hours falls outside it.
				oldestItem = System.DateTime.Now.AddDays(-1 * this._DaysForNew);
			}
			else
			{
				oldestItem = DateTime.Parse("1/1/1900");
			}


			// get the web URL - to add to the subsites URLs for a full URL
			string webUrl = web.Url + '/';
			// sort lists by last modified date (newest first) 
			SPListCollection lists = web.Lists;
			// The collection is copied into an array so that Array.Sort can order it with
			// sortByModifiedClass.
			SPList[] listArray = new SPList[lists.Count];
			for (int l = 0; l < lists.Count; ++l) 
				listArray[l] = lists[l];
			IComparer sorter = new sortByModifiedClass();
			Array.Sort(listArray, sorter); 

			// go through the lists, find any new items, add them to our array
			foreach (SPList thisList in listArray)
			{
  				// Because && short-circuits, hidden lists and empty lists never reach
  				// IncludeThisList, and therefore never reach its date check.
  				if (! thisList.Hidden && thisList.Items.Count > 0 && IncludeThisList(thisList))
	        	{
					SPListItemCollection items = RunQuery(thisList, filter);

					// The context user's name is what task and issue assignments are compared
					// against in ExamineListItems.
					ExamineListItems(thisList, items, webContext.CurrentUser.Name , webUrl);
				}
			}
				
		}

		/// <summary>
		/// Prepares the per-render state that RenderWebPart and the examining methods rely on.
		/// </summary>
		private void InitialiseAll()
		{
			// setup the array for the exclusions list
			excludeLists = mListExclusion.Split(';');
				
			// An empty setting splits into a single empty entry, so the exclusion array holds "".
			// Only a list with an empty title would match it.
			for (int loop = 0 ; loop < excludeLists.Length; loop++)
			{
				excludeLists[loop] = excludeLists[loop].ToLower().Trim() ;
			}

			// setup the array for the inclusion list
			includeLists = mListInclusion.Split(';');
				
			for (int loop = 0 ; loop < includeLists.Length; loop++)
			{
				includeLists[loop] = includeLists[loop].ToLower().Trim() ;
			}

			// setup the array of found things
			itemList = new NewItem[NumberNewItems];
			web = SPControl.GetContextWeb(this.Context);
			
			// Every slot gets a placeholder, so AddItem and RenderWebPart can compare and read
			// slots without null checks.
			for (int loop = 0 ; loop < itemList.Length; loop++)
			{
				itemList[loop] = new NewItem();
			}
			oldestItem = DateTime.Parse("1/1/1900");

			// The Impersonator is constructed with the stored credentials, and then Impersonate is
			// called on it.
			if (ImpersonateUserid)
			{
				// get an instance of the impersonator class
				//	this class when constructed will perform the logon , and set the impersonation context
				oImpersonation = new Impersonator(_ImpersonationUser, _ImpersonationDomain, _ImpersonationPassword );
				try
				{
					oImpersonation.Impersonate();
				}
				catch
				{
					// Clearing the reference before rethrowing means the finally block in
					// RenderWebPart does not call Undo on a context that was never established.
					// The outer catch then writes the error message.
					oImpersonation = null ;
					throw ;
				}
			}
		}

		/// <summary>
		/// Returns true when the list passes the name filter and has been modified after
		/// oldestItem.
		/// </summary>
		private bool IncludeThisList(SPList list)
		{
			bool	ExcludeThis = false ;
			string  listtitle = list.Title.ToLower() ;

			// A non-empty inclusion setting takes precedence over exclusion. For "Shared Documents
			// ; Tasks", only lists whose lowercased titles are "shared documents" or "tasks" pass,
			// and exclusions are ignored.
			if (mListInclusion.Length > 0)
			{
				ExcludeThis = true ;
				foreach (string include in includeLists)
				{
					if (include == listtitle)
					{
						ExcludeThis = false ;
					}
				}
			}
			else
			{
				foreach (string exclude in excludeLists)
				{
					if (exclude == listtitle)
					{
						ExcludeThis = true ;
					}
				}
			}
			
			DateTime listDate ; 
			try
			{
				listDate = list.LastItemModifiedDate ;
			}
			catch(Exception)
			{
				throw ;
			}
			
			
			// This date check applies after either name rule. With DaysForNew 1, a list last
			// modified two days ago is rejected even if it is named in the inclusions.
			if ( listDate <= (oldestItem) )
			{
				ExcludeThis = true ;
			}

			return !(ExcludeThis);
		}

		/// <summary>
		/// Builds a CAML query with fields suited to the list template, newest first, limited to
		/// items modified on or after oldestItem's day. The query is also ANDed with the parsed
		/// filter and, for issue lists, with current-issue conditions.
		/// </summary>
		private SPListItemCollection RunQuery(SPList list, string mFilter)
		{
			// setup the query
			try
			{
	    				
				SPQuery camlQuery = new SPQuery();
				// Links lists ask for URL instead of Title, because ExamineListItems takes a links
				// item's title from its URL field. Task and issue lists also ask for AssignedTo.
				if (list.BaseTemplate.ToString() == SPListTemplateType.GenericList.ToString())
				{
	    				camlQuery.ViewFields="<FieldRef Name=\"Title\"/><FieldRef Name=\"Created\"/><FieldRef Name=\"Modified\"/><FieldRef Name=\"Author\"/><FieldRef Name=\"Editor\"/>";
	    		}
				else if ((list.BaseTemplate.ToString() == SPListTemplateType.Tasks.ToString()) || (list.BaseTemplate.ToString() == SPListTemplateType.IssueTracking.ToString()))
				{
	    				camlQuery.ViewFields="<FieldRef Name=\"AssignedTo\"/><FieldRef Name=\"Title\"/><FieldRef Name=\"Created\"/><FieldRef Name=\"Modified\"/><FieldRef Name=\"Author\"/><FieldRef Name=\"Editor\"/>";
				}
				else if (list.BaseTemplate.ToString() == SPListTemplateType.Links.ToString())
				{
	    				camlQuery.ViewFields="<FieldRef Name=\"URL\"/><FieldRef Name=\"Created\"/><FieldRef Name=\"Modified\"/><FieldRef Name=\"Author\"/><FieldRef Name=\"Editor\"/>";
				}
				else
				{
	    				camlQuery.ViewFields="<FieldRef Name=\"Title\"/><FieldRef Name=\"Created\"/><FieldRef Name=\"Modified\"/><FieldRef Name=\"Author\"/><FieldRef Name=\"Editor\"/>";
				}
				// The Where element opens here and is closed below, and each And gets exactly two
				// children. For an issue list with a filter, the result is Where, And(And(And(Eq
				// IsCurrent, And(Neq, Eq)), Geq Modified), filter). With neither, it is just
				// Where(Geq Modified).
				camlQuery.Query="<OrderBy><FieldRef Name=\"Modified\" Ascending=\"FALSE\" /></OrderBy><Where>";
				if (mFilter != "")
				{
					camlQuery.Query = camlQuery.Query + "<And>";
				}

				if (list.BaseTemplate.ToString() == SPListTemplateType.IssueTracking.ToString())
				{
	    				// include only current issues excluding related ones
	    				camlQuery.Query += "<And><And><Eq><FieldRef Name=\"IsCurrent\"/><Value Type=\"Boolean\">1</Value></Eq>";
	    				camlQuery.Query += "<And><Neq><FieldRef Name=\"IssueID\"/><Value Type=\"Integer\"><GetVar Name=\"IssueID\"/></Value></Neq>";
	    				camlQuery.Query += "<Eq><FieldRef Name=\"RelatedID\"/><Value Type=\"Guid\"><GetVar Name=\"RelatedID\"/></Value></Eq></And></And>";
				}

				// Only the date part of oldestItem is used, so the query can return items from
				// earlier that same day. ExamineListItems then re-checks each item against the
				// exact time.
				camlQuery.Query += "<Geq><FieldRef Name=\"Modified\"/><Value Type=\"DateTime\">" + SPUtility.CreateISO8601DateTimeFromSystemDateTime(oldestItem.Date) + "</Value></Geq>";

				if (list.BaseTemplate.ToString() == SPListTemplateType.IssueTracking.ToString())
				{
					camlQuery.Query += "</And>";
				}

				if (mFilter != "")
				{
					camlQuery.Query = camlQuery.Query + mFilter + "</And>";
				}

				camlQuery.Query = camlQuery.Query + "</Where>";
				
				// A halved limit is raised back to at least 1. For example, 1 requested item gives
				// 1/2 = 0, which becomes 1.
				uint limit = (uint)this.numberItems ;
				if (this.limitList)
				{
					limit = (uint)this.numberItems/2;
					if (limit == 0)
					{
						limit = 1 ;
					}
				}
	    			camlQuery.RowLimit=limit;
   				// Recursive scope includes items stored inside folders.
   				camlQuery.ViewAttributes="Scope=\"Recursive\"";
	
				return list.GetItems(camlQuery);
			}
			catch
			{
				throw ;
			}
		}		
				
		/// <summary>
		/// Turns each returned item into a NewItem by choosing its title and URL for the list kind.
		/// It then applies task assignment, duplicate and date checks, and passes each kept item to
		/// AddItem.
		/// </summary>
		private void ExamineListItems(SPList list , SPListItemCollection listItems, string WSSCurrentUserName , string webUrl)
		{
			bool KeepIt = true ;
			foreach (SPListItem item in listItems)
			{
				try
				{
					KeepIt = true;
				
					// The comparison is strict, so an item modified exactly at oldestItem is
					// skipped.
					if (((DateTime) item["Modified"] > oldestItem))
					{
							
						NewItem newItem = new NewItem();
						
						// media library
						if (list.BaseType.ToString() == SPBaseType.DocumentLibrary.ToString())
						{
							// A document library item shows its file name and links to the web URL
							// plus the file's site-relative URL.
							newItem.Title = item.File.Name;
							newItem.Url =  webUrl + item.File.Url;
						}
						else if (list.BaseTemplate.ToString() == SPListTemplateType.Links.ToString())
						{
							// links lists
							char[] automaticSplitCharacters = new Char[] {','}; 
							// A URL field value has the form "address, description", and it is
							// split at the first comma only. "A, B" gives Url "A" and Title " B".
							// A value with no comma makes urls[1] throw, and the outer catch skips
							// the item.
							string sourceUrl = item ["URL"].ToString() ;
							string[] urls = sourceUrl.Split (automaticSplitCharacters, 2); 
							newItem.Title = urls[1] ;
							newItem.Url =  urls[0] ;
						}
						else
						{
							newItem.Title = item ["Title"].ToString() ;
							// By default the link goes to the list's display form for the item's
							// ID. A non-empty Url field replaces it below, and reading a missing
							// field throws, which the inner catch treats as no URL.
							newItem.Url = webUrl + list.Forms[PAGETYPE.PAGE_DISPLAYFORM].Url + "?ID=" + item.ID;

							bool hasURL = false;
							try
							{
								if (item ["Url"].ToString() != "")
								{
									hasURL = true ;
								}
							}
							catch
							{
								hasURL = false;
							}
							
							char[] automaticSplitCharacters = new Char[] {','}; 
							if (hasURL)
							{
								string sourceUrl = item ["Url"].ToString() ;
								string[] urls = sourceUrl.Split (automaticSplitCharacters, 2); 
								newItem.Url =  urls[0] ;
							}
						}

						
						// The AssignedTo value is a lookup in the form "id;#name", and the text
						// after '#' is kept. For example, "7;#Team A" gives "Team A", which must
						// match the current user's name ignoring case for the item to be kept.
						if (list.BaseTemplate.ToString() == SPListTemplateType.Tasks.ToString()
							|| list.BaseTemplate.ToString() == SPListTemplateType.IssueTracking.ToString())
						{
							// tasks and issues has an assigned to
							// decide, does this task belong to the current userid
							try
							{
								if (item["AssignedTo"] != null)
								{
									// get the name out
									string assignedToName = item ["AssignedTo"].ToString() ;
									assignedToName = assignedToName.Substring(assignedToName.IndexOf('#') + 1);
									
									if (Debugmode)
									{
										newItem.Title += "  (assigned to " + assignedToName + ")" ;
									}
									
									if (!assignedToName.ToUpper().Equals(WSSCurrentUserName.ToUpper()))
									{
										KeepIt = false;
									}
								}
								else
								{
									// Unassigned items are marked in their title and are dropped
									// only when ShowUnAssignedTasks is off. If reading AssignedTo
									// throws, the empty catch keeps the item.
									newItem.Title += "  (unassigned)";
									// unassigned tasks are exceptions and can be included or excluded
									if (! this._ShowUnAssignedTasks)
									{
										KeepIt = false;
									}
								}
							}
							catch
							{
								// can't find AssignedTo
							}
						}
						

						newItem.Modified = (DateTime) item ["Modified"] ;
						
						
						newItem.ParentWeb = list.ParentWeb.Title.ToString();
						newItem.CreatedBy = item ["Author"].ToString() ;

						// unfortunately, list template type 100 does not include "Type" folders - set to default
						bool hasType = true;
						// Indexing a missing Type field or calling ToString on a null value
						// throws, which leaves fileType as "". That in turn gives the generic icon
						// when rendering.
						try
						{
							if (item ["Type"].ToString() != "")
							{
								hasType = true ;
							}
						}
						catch
						{
							hasType = false;
						}
						newItem.fileType = "";
						if (hasType)
						{
							newItem.fileType = item ["Type"].ToString() ;
						}

						// is this the creator of the item or last for last item modified utility
							
						string tempEditor = "" ;
						// An item modified within 5 seconds of creation is credited to its author,
						// otherwise to its editor. For example, Created 10:00:00 and Modified
						// 10:00:03 reports the author. The "id;#" prefix is stripped below.
						if ((DateTime) item["Modified"] - (DateTime) item["Created"] < TimeSpan.FromSeconds(5))
						{
							tempEditor = (string) item["Author"] ;
						}
						else
						{
							tempEditor = (string) item["Editor"] ;
						}

						newItem.ModifiedBy =  tempEditor.Substring(tempEditor.IndexOf('#') + 1) ;
							
						newItem.ListTitle =  list.Title ;
						newItem.ListUrl =  list.DefaultViewUrl ;

						// catch up with things that are identical to the previous item - its wrong but an easy get around stop the same item in the list twice

						if ((newItem.Title == previousItemTitle) && (newItem.ListTitle == previousListTitle))
						{
							KeepIt = false;
						}
						// These fields are updated even when the item is rejected, so the
						// comparison always refers to the item examined just before.
						previousItemTitle = newItem.Title ;
						previousListTitle = newItem.ListTitle ;

						if (KeepIt)
						{
							// oldestItem is replaced by AddItem's result, and later items, lists
							// and webs compare against the new value.
							oldestItem = AddItem(newItem , itemList);
						}
					}

				}
				catch
				{
					// Any failure while reading one item skips only that item.
					continue;
				}
			}
		}
		/// <summary>
		/// CAML input that starts with "&lt;" is returned unchanged. Anything else is read as
		/// "field operator value" and turned into a single CAML comparison. Input that does not
		/// split into exactly three space-separated parts becomes "", so no extra filter is
		/// applied.
		/// </summary>
		private string ParseFilterString(string mFilter)
		{
			
			if (mFilter != "")
			{
				if ( ! mFilter.StartsWith( "<" ) )
				{
					string newFilter = "";

					char[] charParam = new char[] {' '};
		
					string[] conditions = new string [1];
		
					// see if there is only one condition
					if (mFilter.IndexOf(" and " , 0) < 1)
					{
						if (mFilter.IndexOf(" or " , 0) < 1)
						{
							//first condition in the array
							conditions = new string[1] ;
							conditions[0] = mFilter;
						}
					}

					if (mFilter.IndexOf(" and " , 0) > 0)
					{
						string[] charSplit = new string[] {" and "};
						conditions = mFilter.Split(charSplit , 10 , StringSplitOptions.None) ;
					}

					// When both " and " and " or " appear, this split replaces the earlier one.
					// Only conditions[0] is translated after that.
					if (mFilter.IndexOf(" or " , 0) > 0)
					{
						string[] charSplit = new string[] {" or "};
						conditions = mFilter.Split(charSplit , 10 , StringSplitOptions.None) ;
					}
								
		
					// conditions[0] contains the original condition or the first condition of the split

					// is it a simple filter
					string[] simple = conditions[0].Split(charParam , 3) ;
					// The value part keeps any spaces, because the split stops at three parts. For
					// example, "Title = 'fred'" gives field "Title", operator "=" and value
					// "'fred'".
					if (simple.Length ==	 3)
					{
						string field = simple[0] ;
						string oper = simple[1] ;
						string value = simple[2] ;
				
						string eqString = "" ;
						// An operator not listed here leaves eqString empty, which produces
						// elements with empty names.
						switch (oper)
						{
							case "=" :
								{
									eqString = "Eq" ;
									break ;
								}
							case ">" :
								{
									eqString = "Gt" ;
									break ;
								}		
							case "<" :
								{
									eqString = "Lt" ;
									break ;
								}					
							case ">=" :
								{
									eqString = "Geq" ;
									break ;
								}					
							case "<=" :
								{
									eqString = "Leq" ;
									break ;
								}					
							case "<>" :
								{
									eqString = "Neq" ;
									break ;
								}					
						}

						string valueType = "Text" ;
						// if it has '<stuff>' around it, it must be a string
						
						if (value.StartsWith("'") && (value.EndsWith("'")))
						{
							valueType = "Text" ;
							value = value.Substring(1 , value.Length - 2);
						}
						else if ( (!value.StartsWith("'")) && (!value.StartsWith("#")))
						{
							valueType = "Numeric";
						}

						if (value.StartsWith("#") && (value.EndsWith("#")))
						{
							valueType = "DateTime";
							value = value.Substring(1 , value.Length - 2);
						}
		
						// "Title = 'fred'" becomes <Eq><FieldRef Name="Title"/><Value
						// Type="Text">fred</Value></Eq>.
						newFilter = "<" + eqString + "><FieldRef Name=\"" + field + @"""/><Value Type=""" + valueType + @""">" + value + @"</Value></" + eqString + ">";
					}

					mFilter = newFilter;
				}
			}
			return mFilter;
		}


		/// <summary>
		/// Returns the editing tool parts in display order: AlroMexToolPart, then the custom
		/// property part with its Configuration category expanded, then the standard web part part.
		/// If any constructor throws, the array comes back partly filled.
		/// </summary>
		public override Microsoft.SharePoint.WebPartPages.ToolPart[] GetToolParts()
		{
			ToolPart[] toolparts = new ToolPart[3];

			try
			{
				WebPartToolPart wptp = new WebPartToolPart();
				CustomPropertyToolPart custom = new CustomPropertyToolPart();
			
				AlroMexToolPart attp = new AlroMexToolPart();

				toolparts[0] = attp;
				toolparts[1] = custom;
				toolparts[2] = wptp;

				custom.Expand("Configuration");

				return toolparts;
			}
			catch
			{
				return toolparts;
			}
		}

	}
}
