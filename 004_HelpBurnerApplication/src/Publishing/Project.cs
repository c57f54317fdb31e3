/*
 * Top-level publishing model: a named, linked project holding categories and topics, both lists
 * created empty.
 */
using System.Collections.Generic;

namespace HelpBurnerApplication.Publishing
{
    public class Project
	{
        public Project()
        {
            Categories = new List<Category>();
            Topics = new List<Topic>();
        }

		public string Name;
        public string Link;

		public List<Category> Categories;
        public List<Topic> Topics;
	}
}
