/*
 * Three numbered enums: the output format of an export, the kind of a content element, and whether
 * one topic or a whole project is exported.
 */
using System.Security.Cryptography;
using System.Windows;
using HelpBurnerApplication.Publishing.Helpers;

namespace HelpBurnerApplication.Publishing
{
	public enum ExportFormat
	{
		/// <summary>
		/// FormatNone is -1, below all the real formats, which count up from 0.
		/// </summary>
		FormatNone		    =	-1,
		FormatPDF           =   0,
		FormatHTML          =   1,
        FormatBlog          =   2,
        FormatZenDesk       =   3
	}
	
	public enum ElementType
	{
		etUnknown   =   0,
		etTitle     =   1,
		etRichText	=	2,
		etImage     =   3
	}

	public enum ExportType
	{
		ExportTopic     =   0,
		ExportProject   =   1
	}
	
}
