/*
 * Holds the menu name shown as one breadcrumb entry.
 */
namespace JalveTec.Models
{
    public class BreadcrumbModel
    {        
        public string MenuName { get; set; }
        public BreadcrumbModel()
        {

        }
    }
}
