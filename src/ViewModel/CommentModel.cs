/*
 * Plain holder for a comment's name, time and content strings.
 */
using System.Windows;

namespace PriveRix.ViewModel
{
    public class CommentModel
    {
        public string Name { get; set; }
        public string Time { get; set; }
        public string Content { get; set; }
    }
}
