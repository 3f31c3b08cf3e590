using System.Collections.Generic;
using System.Windows;

// <summary>
//  SearchEventArgsClass.
// </summary>
namespace BraveVel
{
    /// <summary>
    /// The parameterless constructor leaves RoutedEvent unset, and WPF requires it to be set before
    /// the event is raised.
    /// </summary>
    public class SearchEventArgs : RoutedEventArgs
    {
        /// <summary>
        /// Gets or sets keyword.
        /// </summary>
        public string Keyword
        {
            get
            {
                return this.m_keyword;
            }

            set
            {
                this.m_keyword = value;
            }
        }

        /// <summary>
        /// Starts as an empty string rather than null, though the setter accepts null.
        /// </summary>
        private string m_keyword = string.Empty;

        /// <summary>
        /// Gets or sets m_sections.
        /// </summary>
        public List<string> Sections
        {
            get
            {
                return this.m_sections;
            }

            set
            {
                this.m_sections = value;
            }
        }

        /// <summary>
        /// Starts empty; the setter keeps the caller's list itself, not a copy, and accepts null.
        /// </summary>
        private List<string> m_sections = new List<string>();

        /// <summary>
        /// Initializes a new instance of the <see cref="SearchEventArgs"/> class.
        /// </summary>
        public SearchEventArgs() : base()
        { }

        /// <summary>
        /// Initializes a new instance of the <see cref="SearchEventArgs"/> class.
        /// </summary>
        /// <param name="routedEvent">Param routedEvent</param>
        public SearchEventArgs(RoutedEvent routedEvent) : base(routedEvent)
        { }
    }
}
