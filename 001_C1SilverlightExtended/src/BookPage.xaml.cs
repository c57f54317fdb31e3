/*
 * Renders one page of a book by hosting page content in a templated container, and switches that
 * container's template and a set of shadow elements by whether the page sits on the left or right
 * and whether it is the first or last page. IsLeftPage, IsFirstPage and IsLastPage each end in
 * UpdateShadows, so the shadows follow the latest combination of the three flags. The two template
 * properties only store a template unless it matches the page's current side.
 */
using System.Windows;
using System.Windows.Controls;

namespace C1.Silverlight.Extended
{
	internal partial class BookPage : UserControl
	{
		/// <summary>
		/// The field holds the last assigned value; the shadow grids' visibility changes only when
		/// the setter runs, so this default is not pushed to the grid by itself.
		/// </summary>
		private bool _showInnerShadows = true;
		private bool _isLeftPage;
		private bool _showOuterShadows;
		private bool _isFirstPage;
		private bool _isLastPage;

		private ControlTemplate _leftPageTemplate;
		private ControlTemplate _rightPageTemplate;

		public BookPage()
		{
			InitializeComponent();
		}

		#region Public properties

		public bool IsFirstPage
		{
			get { return _isFirstPage; }
			set
			{
				_isFirstPage = value;
				UpdateShadows();
			}
		}

		public bool IsLastPage
		{
			get { return _isLastPage; }
			set
			{
				_isLastPage = value;
				UpdateShadows();
			}
		}

		public ControlTemplate LeftPageTemplate
		{
			get { return _leftPageTemplate; }
			set
			{
				_leftPageTemplate = value;
				// Applied at once only while this page is on the left; otherwise it is stored and
				// used when IsLeftPage becomes true.
				if (IsLeftPage)
					this.container.Template = _leftPageTemplate;
			}
		}

		public ControlTemplate RightPageTemplate
		{
			get { return _rightPageTemplate; }
			set 
			{
				_rightPageTemplate = value;
				if(!IsLeftPage)
					this.container.Template = _rightPageTemplate;
			}
		}

		public ContentPresenter PageContent
		{
			get { return content; }
		}

		public bool ShowInnerShadows
		{
			get { return _showInnerShadows; }
			set
			{
				_showInnerShadows = value;
				innerShadowsGrid.Visibility = _showInnerShadows ? Visibility.Visible : Visibility.Collapsed;
			}
		}

		public bool ShowOuterShadows
		{
			get { return _showOuterShadows; }
			set
			{
				_showOuterShadows = value;
				outerShadowsGrid.Visibility = _showOuterShadows ? Visibility.Visible : Visibility.Collapsed;
			}
		}

		public bool IsLeftPage
		{
			get { return _isLeftPage; }
			set
			{
				_isLeftPage = value;
				// Changing side swaps in the stored template for that side, so a template not yet
				// assigned for the new side is applied as null.
				this.container.Template = _isLeftPage ? LeftPageTemplate : RightPageTemplate;
				UpdateShadows();
			}
		}
		#endregion

		#region Private methods

		/// <summary>
		/// Inner shadows follow the side alone, while outer edges also depend on first and last.
		/// Left outer shadows show on left pages or the first page, and right outer shadows on
		/// right pages or the last page. For example, a right page with IsFirstPage true shows both
		/// left and right outer edges, while a middle right page shows only the right ones.
		/// </summary>
		private void UpdateShadows()
		{
			innerShadowLeftPage.Visibility = IsLeftPage ? Visibility.Visible : Visibility.Collapsed;
			innerShadowRightPage.Visibility = !IsLeftPage ? Visibility.Visible : Visibility.Collapsed;
			innerShadowRightPage2.Visibility = !IsLeftPage ? Visibility.Visible : Visibility.Collapsed;

			outerShadowTopLeft.Visibility = (IsLeftPage || IsFirstPage) ? Visibility.Visible : Visibility.Collapsed;
			outerShadowLeft.Visibility = (IsLeftPage || IsFirstPage) ? Visibility.Visible : Visibility.Collapsed;
			outerShadowBottomLeft.Visibility = (IsLeftPage || IsFirstPage) ? Visibility.Visible : Visibility.Collapsed;

			outerShadowTopRight.Visibility = (!IsLeftPage || IsLastPage) ? Visibility.Visible : Visibility.Collapsed;
			outerShadowRight.Visibility = (!IsLeftPage || IsLastPage) ? Visibility.Visible : Visibility.Collapsed;
			outerShadowBottomRight.Visibility = (!IsLeftPage || IsLastPage) ? Visibility.Visible : Visibility.Collapsed;
		}
		#endregion
	}
}
