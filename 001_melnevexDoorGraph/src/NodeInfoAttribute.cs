/*
 * Attribute that gives a node class a display title and an optional menu path; DoorGraphNode uses
 * "Scene" for both.
 */
using System;

namespace melnevex.DoorGraph
{
    public class NodeInfoAttribute : Attribute
    {
        private string nodeTitle;
        private string menuItem;
        public string Title
        {
            get { return nodeTitle; }
        }
        public string MenuItem
        {
            get { return menuItem; } 
        }

        /// <summary>
        /// When menuItem is omitted, it holds an empty string.
        /// </summary>
        public NodeInfoAttribute(string title, string menuItem = "")
        {
            nodeTitle = title;
            this.menuItem = menuItem;
        }
    }
}
