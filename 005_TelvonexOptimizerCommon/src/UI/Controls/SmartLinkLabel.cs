using System.ComponentModel;
using System.Drawing;
using System.Text.RegularExpressions;
using System.Windows.Forms;

using Telvonex.OptimizerCommon.UI.Util;

namespace Telvonex.OptimizerCommon.UI.Controls
{
	/// <summary>
    /// LinkLabel with support for markup.
    /// For instance starting with markup text "Arrow operator [->] can be used to access members from pointer",
    /// a LinkLabel would be created with value: "Arrow operator -> can be used to access members from pointer"
    /// and a LinkData clickable with link data 0 and name "->".
    /// 
    /// In order to support localization the "MarkupText" property is used for editing. If the "Text" property is
    /// used for editing the designer might resert the text back to default in order to be able to generate the
    /// localization .resx files.
	/// </summary>
	[Localizable(false)]
	public class SmartLinkLabel : LinkLabel
	{
		private string markupText;
		private readonly Regex linkPatternRegex = new Regex(@"\[[^\]]*\]", RegexOptions.Multiline);
		private readonly Regex linkMarkupSymbolsRegex = new Regex(@"[\[\]]");

		/// <summary>
		/// Constructor
		/// </summary>
		public SmartLinkLabel()
		{
			this.LinkColor = TelvonexColors.Blue4;
			this.ActiveLinkColor = TelvonexColors.Blue5;

			//Use the GDI TextRenderer instead of Graphics.DrawString rendering
			UseCompatibleTextRendering = false;
		}

		/// <summary>
		/// Get/Set the text with markup used for link references ([])
		/// </summary>
		[Editor("System.ComponentModel.Design.MultilineStringEditor", "System.Drawing.Design.UITypeEditor")]
		public string MarkupText
		{
			get
			{
				return markupText;
			}
			set
			{
				if (value != markupText)
				{
					markupText = value;
					UpdateLinkLabel();
				}
			}
		}

		/// <summary>
		/// Get the clicked link index
		/// </summary>
		public int ClickedLinkIndex { get; private set; }

		/// <summary>
		/// Get the clicked link text
		/// </summary>
		public string ClickedLinkName { get; private set; }

		/// <summary>
		/// Updated the clicked link index and text and pass the clicked event to the base.
		/// </summary>
		/// <param name="e">Event arguments</param>
		protected override void OnLinkClicked(LinkLabelLinkClickedEventArgs e)
		{
			ClickedLinkIndex = (int)e.Link.LinkData;
			ClickedLinkName = e.Link.Name;
			base.OnLinkClicked(e);
		}

		/// <summary>
		/// Update the link label based on the markup text. Parse the links ([]) in the text and update the text
		/// to not contain the link brackets. Save a reference to the link name using the link name and index using
		/// the link data.
		/// </summary>
		private void UpdateLinkLabel()
		{
			Links.Clear();

			MatchCollection matches = linkPatternRegex.Matches(markupText ?? string.Empty);
			int idx = 0;
			foreach (Match match in matches)
			{
				int start = match.Index - 2*idx;
				int length = match.Value.Length - 2;
				LinkLabel.Link link = new LinkLabel.Link(start, length, idx);
				link.Name = linkMarkupSymbolsRegex.Replace(match.Value, string.Empty);
				Links.Add(link);
				idx++;
			}
			Text = linkMarkupSymbolsRegex.Replace(markupText ?? string.Empty, string.Empty);
		}
	}
}
