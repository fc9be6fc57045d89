using BaseRazorClassLibrary.Shared;

namespace Spa.Pages;
public partial class PageNotFound 
{

}
