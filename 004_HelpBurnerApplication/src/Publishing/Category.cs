/*
 * Numbered, named group of topics whose Topics list starts empty, ready for adding.
 */
using System.Collections.Generic;

namespace HelpBurnerApplication.Publishing
{
    public class Category
	{
        public Category()
        {
            Topics = new List<Topic>();
        }

		public int Number;
		public string Name;
        public List<Topic> Topics;
	}
}
