<%@ Page Language="C#" AutoEventWireup="true" %>
<%@ Register TagPrefix="Syvivik" Namespace="Syvivik" Assembly="Syvivik.Discussions" %>
<script runat="server">
    // The same forum as Default.aspx, shown in the other layouts: the Standard listing and the Flat discussion.
    protected void Page_PreInit(object sender, EventArgs e)
    {
        ExampleSettings.Apply(Discussions1);
    }
</script>
<!DOCTYPE html>
<html>
<head runat="server">
    <meta charset="utf-8" />
    <title>Syvivik.Discussions - Forum (Standard layout)</title>
</head>
<body>
    <form id="form1" runat="server">
        <Syvivik:Discussions ID="Discussions1" runat="server" mlMode="Forum" mlForumLayout="Standard" mlDiscussionLayout="Flat" mlDatabaseEnum="MySQL" />
    </form>
</body>
</html>
