<%@ Page Language="C#" AutoEventWireup="true" %>
<%@ Register TagPrefix="Syvivik" Namespace="Syvivik" Assembly="Syvivik.Discussions" %>
<script runat="server">
    // The forum page again, with a Facebook app of its own: a post shared to Facebook then goes to Facebook's
    // authorize address (OAuth) instead of the maker's share page. The ID and secret are made up.
    protected void Page_PreInit(object sender, EventArgs e)
    {
        ExampleSettings.Apply(Discussions1);
    }
</script>
<!DOCTYPE html>
<html>
<head runat="server">
    <meta charset="utf-8" />
    <title>Syvivik.Discussions - Forum with a Facebook app</title>
</head>
<body>
    <form id="form1" runat="server">
        <Syvivik:Discussions ID="Discussions1" runat="server" mlMode="Forum" mlForumLayout="Smart" mlDatabaseEnum="MySQL"
            mlFacebookAppID="123456789" mlFacebookAppSecret="example-secret" />
    </form>
</body>
</html>
