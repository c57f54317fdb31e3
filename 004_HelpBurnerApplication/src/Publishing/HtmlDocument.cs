/*
 * Holds the fields for an HTML export: a project flag, a title, a subtitle and a list of page
 * buffers. Of the render methods, only RenderTitle stores anything, and AddCoverPage returns early
 * while title or subTitle is null.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Text;

namespace HelpBurnerApplication.Publishing {
	public class HtmlDocument {
		public bool project;
		public string title;
		public string subTitle;
		/// <summary>
		/// Each StringBuilder is meant to hold one page.
		/// </summary>
		List<StringBuilder> pages = new List<StringBuilder>();
		public HtmlDocument() {
		}

		public void Export() {
		}

		public void AddCoverPage() {
			if( title == null || subTitle == null ) return;
		}

		public void AddContents( Project _project ) {
		}

		public void NewPage() {
			AddPage();
		}

		[SuppressMessage( "Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "0", Justification = "Not required")]
		void AddPage() {
		}

		public void AddCategory( string text ) {
		}

		[SuppressMessage( "Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "0", Justification = "Not required" )]
		public void RenderTitle( string text ) {
			// The text overwrites any earlier title, and null is accepted.
			title = text;
		}

		[SuppressMessage( "Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "0", Justification = "Not required" )]
		public void RenderSubTitle( string text ) {
		}

		[SuppressMessage( "Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "0", Justification = "Not required" )]
		public void RenderElementTitle( string text ) {
		}

		public void RenderHorizontalLine() {
		}
	}
}
