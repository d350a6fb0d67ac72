// Stand-in for SharePoint: the web part and tool part base classes and the attributes of a web part's
// properties; only the members the web part calls.
namespace Microsoft.SharePoint.WebPartPages
{
	using System;
	using System.Web.UI;

	public enum Storage { Personal, Shared }

	public class WebPartStorageAttribute : Attribute
	{
		public WebPartStorageAttribute(Storage storage)
		{
		}
	}

	public class FriendlyNameAttribute : Attribute
	{
		public FriendlyNameAttribute(string name)
		{
		}
	}

	public abstract class WebPart : Control
	{
		protected override void Render(HtmlTextWriter output)
		{
			this.RenderWebPart(output);
		}

		protected virtual void RenderWebPart(HtmlTextWriter output)
		{
		}

		public virtual ToolPart[] GetToolParts()
		{
			return new ToolPart[0];
		}
	}

	public class ToolPart : Control
	{
		public string Title;
		public bool AllowMinimize;

		protected override void Render(HtmlTextWriter output)
		{
			this.RenderToolPart(output);
		}

		protected virtual void RenderToolPart(HtmlTextWriter output)
		{
		}

		public virtual void ApplyChanges()
		{
		}
	}

	public class WebPartToolPart : ToolPart
	{
	}

	// shows the expanded category's name
	public class CustomPropertyToolPart : ToolPart
	{
		private string category;

		public void Expand(string category)
		{
			this.category = category;
		}

		protected override void RenderToolPart(HtmlTextWriter output)
		{
			output.Write(this.category);
		}
	}
}
