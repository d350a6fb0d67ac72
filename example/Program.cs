// The start: does the host page's part for the web part. It loads a content file into the SharePoint
// stand-in, sets the web part's properties as the tool pane would, and writes its HTML or its tool parts.
namespace Alromex.WebParts
{
	using System;
	using System.ComponentModel;
	using System.IO;
	using System.Linq;
	using System.Reflection;
	using System.Web.UI;
	using Microsoft.SharePoint;
	using Microsoft.SharePoint.WebPartPages;

	public class Program
	{
		public static int Main(string[] args)
		{
			if (args.Length == 0)
			{
				Console.Error.WriteLine("usage: WhatsThere.exe CONTENT.xml [Property=Value ...] [--toolpane]");
				return 1;
			}

			try
			{
				Run(args, Console.Out);
				return 0;
			}
			catch (Exception e)
			{
				Console.Error.WriteLine(e.Message);
				return 1;
			}
		}

		public static void Run(string[] args, TextWriter writer)
		{
			ContentDatabase.Load(args[0]);
			SolmeVia part = new SolmeVia();
			foreach (string setting in args.Skip(1).Where(arg => arg != "--toolpane"))
			{
				string name = setting.Split('=')[0];
				PropertyDescriptor property = TypeDescriptor.GetProperties(part)[name];
				if (property == null || name == setting)
				{
					throw new ArgumentException("Unknown setting: " + setting);
				}

				property.SetValue(part, property.Converter.ConvertFromInvariantString(setting.Substring(name.Length + 1)));
			}

			HtmlTextWriter output = new HtmlTextWriter(writer);
			if (args.Contains("--toolpane"))
			{
				foreach (ToolPart toolPart in part.GetToolParts())
				{
					// the page framework raises Init before the tool pane renders
					typeof(Control).GetMethod("OnInit", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(toolPart, new object[] { EventArgs.Empty });
					output.Write("<h3>" + toolPart.Title + "</h3>");
					toolPart.RenderControl(output);
					output.WriteLine();
				}
			}
			else
			{
				part.RenderControl(output);
			}

			output.Flush();
		}
	}
}
