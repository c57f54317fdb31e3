/*
 * Options for a publish run: export scope, cover/contents/drafts flags, format, account and
 * template choices, and output paths.
 */
namespace HelpBurnerApplication.Publishing
{
    public class PublishSettings
    {
        #region Public Members
        public ExportType _WhatToPublishIndex;
        public bool _Cover = true;
        public bool _Contents = true;
        public bool _Drafts;
        public bool CopyToClipboard;

        public ExportFormat _FormatIndex = ExportFormat.FormatNone;

        /// <summary>
        /// Indices start at -1, which matches no list position.
        /// </summary>
        public int _AccountsIndex = -1;
        public int _TemplatesIndex = -1;

        public string TemplatePath = "";
        public string OutputFolder = "";
        public string OutputFile = "";
        #endregion Public Members
    }
}
