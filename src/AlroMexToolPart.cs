/*
 * SharePoint tool pane part showing a fixed credit line and rule, whose title carries the
 * executing assembly's version, set during Init; it applies no changes.
 */
namespace Alromex.WebParts
{
    using System;
    using System.Web.UI;
    using Microsoft.SharePoint;
    using Microsoft.SharePoint.WebPartPages;
    using System.Reflection;

    [ToolboxData("<{0}:CustomToolPartforToolPane runat=server></{0}:CustomToolPartforToolPane>")]
    public class AlroMexToolPart : ToolPart
    {
        public AlroMexToolPart()
        {
            // Wiring Init in the constructor sets the title before the part renders.
            this.Init += new System.EventHandler(this.CustomToolPartforToolPane_Init);
        }

        private void CustomToolPartforToolPane_Init(object sender, EventArgs e)
        {
            this.Title = "What's There (" + Assembly.GetExecutingAssembly().GetName().Version.ToString() + ")";
            this.AllowMinimize = false;
        }
        
        protected override void RenderToolPart(HtmlTextWriter output)
        {
            output.Write("Created by <a href='http://www.northwind-widgets.example'  target='_blank'>Northwind Widgets</a>");
            output.Write("<br><br><hr>");
        }

        /// <summary>
        /// Empty, so applying the tool pane saves nothing.
        /// </summary>
        public override void ApplyChanges()
        {
        }

    }
}
