<%@ Page Language="C#" %>
<%@ Assembly Name="SystemConfigApp" %>
<%@ Import Namespace="telneno" %>
<script runat="server">
    // The forms authentication storage (job W1) as a page calls it: ?user= switches to that user, keeping the earlier
    // data when keep=1, else ?value= adds ?key= to the ticket, else the answer is the value of ?key= in the ticket.
    protected void Page_Load(object oSender, EventArgs oArgs)
    {
        string sKey = Request.QueryString["key"];
        if (Request.QueryString["user"] != null)
        {
            FormsAuthenticationStorage.AddAndSwitchUser(this, Request.QueryString["user"], sKey, Request.QueryString["value"], Request.QueryString["keep"] == "1");
        }
        else if (Request.QueryString["value"] != null)
        {
            FormsAuthenticationStorage.Add(this, sKey, Request.QueryString["value"]);
        }
        else
        {
            Response.Write(FormsAuthenticationStorage.Get(this, sKey));
        }
    }
</script>
