/*
 * Topic content with number, folder, draft flag, titles, HTML, timestamps, link, and lists of
 * elements, tags and related topics.
 */
using System;
using System.Collections.Generic;

namespace HelpBurnerApplication.Publishing
{
    public class Topic
	{
        public Topic()
        {
            Folder = null;
            Draft = false;

            // Lists start empty so callers can add without null checks; Created and Modified stay
            // DateTime.MinValue until assigned.
            Elements = new List<Element>();
            Tags = new List<string>();
            RelatedTopics = new List<RelatedTopic>();
        }

		public string Folder;
		public int Number;
        public bool Draft;

		public string Title;
		public string SubTitle;
        public string Html;

        public DateTime Created;
        public DateTime Modified;

        public string Link;

        public List<Element> Elements;
        public List<string> Tags;
        public List<RelatedTopic> RelatedTopics;
	}
}
