/*
 * Calls CheckRight during construction, which asks PortalHelper for the current page's
 * PageSecurity before the master page handles the request.
 */
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using Vote;
using System.Data.SqlClient;
using System.Xml.Xsl;
using System.Web.SessionState;

public class BaseMaster:System.Web.UI.MasterPage
{
	private int tabid=0;
	private int treeid=0;
	private int smallid=0;


	public BaseMaster()
	{
		this.CheckRight();
	
	}
	public void CheckRight()
	{


		PageSecurity ps=PortalHelper.GetPageSecurity();

	}

}
