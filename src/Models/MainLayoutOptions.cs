/*
 * Page title plus breadcrumb strings; BreadcrumbItems starts as an empty list, never null.
 */
using System.Collections.Generic;

namespace JalveTec.Models
{
    public class MainLayoutOptions
    {       
        public string PageTitle { get; set; }
        public List<string> BreadcrumbItems { get; set; } = new List<string>();
        
    }
}
